/*
 * Leaves the current screen on Escape or on a button click. While enabled, it subscribes to the
 * Escape event and ignores it when the object's Button is not interactable. DoExit activates
 * SceneToStart when one is set. Otherwise it calls ExitModule on the assigned or found GameModule,
 * and falls back to the player selector if none is found.
 */
using QuateVia;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class ExitModule : MonoBehaviour
{

	[SerializeField]
	private GameModule gameModule;
	public SceneName SceneToStart = SceneName.None;
	public bool exitInMenus = false;

	private void OnEnable()
	{
		GInput.OnEscapePressedEvent += OnEscPressed;
	}

	private void OnDisable()
	{
		GInput.OnEscapePressedEvent -= OnEscPressed;
	}

	/// <summary>
	/// Returns false without exiting when the Button is disabled, and true after exiting.
	/// </summary>
	private bool OnEscPressed()
	{
		Button b = GetComponent<Button>();
		if (b != null && !b.IsInteractable())
		{
			return false;
		}
		Debug.Log("ExitModule");
		QuateVia.sound.SoundEngine.Instance.PlayClickEffect();
		DoExit();
		return true;
	}

	public void OnClick()
	{
		if (enabled)
		{
			// Clicks are ignored while a menu is open, unless exitInMenus is set.
			if (exitInMenus || !MenuManager.Instance.InMenus())
			{
				DoExit();
			}
		}
	}

	public void DoExit()
	{
		if (SceneToStart != SceneName.None)
		{
			Game.Instance.ActivateModule(SceneToStart, false);
			return;
		}

		if (gameModule == null)
		{
			// A found module is stored in the field, so later exits skip the search.
			gameModule = GameModule.FindModule();
			if (gameModule == null)
			{
				Debug.LogError("Could not find GameModule!");
				QuateVia.playerselector.PlayerSelector.StartPlayerSelector();
				return;
			}
		}
		gameModule.ExitModule();
	}

}
