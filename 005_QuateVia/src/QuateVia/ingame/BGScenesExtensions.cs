/*
 * Flag helpers for BackgroundScene: one tests for shared bits and one lists every named scene set
 * in a combined value.
 */
using System;
using System.Collections.Generic;
using QuateVia.adaptation;

namespace QuateVia.ingame
{
	public static class BGScenesExtensions
    {			
		public static bool HasFlag(this BackgroundScene scenes, BackgroundScene sceneToCheck)
		{
			return (scenes & sceneToCheck) != 0;
		}

		public static List<BackgroundScene> GetFlaggedScenes(this BackgroundScene scenes)
		{
			List<BackgroundScene> returnScenes = new List<BackgroundScene>();
			foreach(BackgroundScene scene in Enum.GetValues(typeof(BackgroundScene)) as BackgroundScene[])
			{
				// Resolves to System.Enum.HasFlag, which C# prefers over the extension, so a scene
				// counts only if all its bits are set.
				if(scene != BackgroundScene.None && scenes.HasFlag(scene))
				{
					returnScenes.Add(scene);
				}
			}
			return returnScenes;
		}
    }
}
