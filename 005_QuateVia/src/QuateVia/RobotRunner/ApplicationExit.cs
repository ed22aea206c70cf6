/*
 * Quits the application with an exit code (the robot runner's report result). Inside the Unity
 * editor quitting needs exitAlsoEditor; elsewhere that flag changes nothing.
 */
using UnityEngine;

public static class ApplicationExit
{
	public static int exitCode;
	public static bool exitAlsoEditor;

	public static void Exit()
	{
		if (Application.isEditor && !exitAlsoEditor)
		{
			return;
		}
		Application.Quit(exitCode);
	}
}
