/*
 * Button handler that activates the configured scene module through Game, passing false.
 */
using UnityEngine;
using QuateVia;

public class StartModule : MonoBehaviour
{
	public SceneName sceneToStart;

	public void OnClick()
	{
		Game.Instance.ActivateModule(sceneToStart, false);
	}
}
