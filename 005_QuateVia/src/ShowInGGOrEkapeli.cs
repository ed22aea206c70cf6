/*
 * Deactivates its GameObject on enable when the running variant, Ekapeli or GraphoGame as
 * GameSettings reports, is not flagged to show it; it never reactivates the object.
 */
using QuateVia.game;

using UnityEngine;

public class ShowInGGOrEkapeli : MonoBehaviour
{
	/// <summary>
	/// Show the gameobject if we are in Ekapeli version.
	/// </summary>
	public bool ShowInEkapeli;

	/// <summary>
	/// Show the gameobject if we are in GraphoGame version.
	/// </summary>
	public bool ShowInGraphoGame;

	private void OnEnable()
	{
		if ((!ShowInEkapeli && GameSettings.isEkapeli) ||
			(!ShowInGraphoGame && GameSettings.isGraphoGame))
		{
			gameObject.SetActive(false);
		}
	}
}
