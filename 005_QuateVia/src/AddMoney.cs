/*
 * Adds deltaCoinCount coins to the current player's progress on left Ctrl+Shift+L. Awake
 * deactivates the object, so this stays inert unless it is re-enabled.
 */
using UnityEngine;
using QuateVia;
using QuateVia.player;

public class AddMoney : MonoBehaviour
{
	public int deltaCoinCount = 100;

	private void Awake ()
	{
		gameObject.SetActive (false);
	}

	private void Update ()
	{
		if (GInput.GetKey (KeyCode.LeftControl) && GInput.GetKey (KeyCode.LeftShift) && GInput.GetKeyDown (KeyCode.L)) {
			PlayerHandler.CurrentPlayer.progress.ChangeCoinCount (deltaCoinCount);
		}
	}
}
