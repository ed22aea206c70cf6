/*
 * Button handler that toggles the test robot on the game's Ekapeli instance.
 */
using QuateVia;

using UnityEngine;

public class RobotButton : MonoBehaviour
{
	/// <summary>
	/// Called when UI button pressed.
	/// </summary>
	public void OnClick()
	{
		Ekapeli.EkapeliInstance.ToggleTestRobot();
	}
}
