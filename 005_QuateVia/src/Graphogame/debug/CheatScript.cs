/*
 * Handlers for developer buttons that show a numpad, toggle cheat mode and the test robot, run a
 * module cheat, export profiles, skip or fail a level, queue assessment levels, reset a chooser
 * and open the debug console. Cheat mode is the static Ekapeli.CheatsEnabled flag. ToggleCheats
 * flips it, and HighlightCheatButtons then shows or hides the buttons object and sets the alpha of
 * every child button of the scene object named CheatButtons. Only the robot and module handlers
 * check the flag themselves.
 */
namespace Graphogame.debug
{
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.SceneManagement;
	using UnityEngine.Networking;

	using QuateVia;
	using QuateVia.ingame;
	using QuateVia.levelselector;
	using QuateVia.levelchooser;
	using QuateVia.player;
	using QuateVia.user;
	using QuateVia.game;
	using QuateVia.playerselector;
	using QuateVia.files;

	public class CheatScript : MonoBehaviour
	{
		/// <summary>
		/// Taken in Awake from the same GameObject; ExportProfileCheat and ToggleCheats play it, so
		/// the object needs an AudioSource.
		/// </summary>
		AudioSource audioSource;
		
		[SerializeField] GameObject numpad;

		private void Awake()
		{
			audioSource = GetComponent<AudioSource>();
		}

		private void Start()
		{
			// Applies the current flag at scene start, so the buttons match a cheat mode that is
			// still set from an earlier scene.
			HighlightCheatButtons();
		}

		public void CheatButton1()
		{
			numpad.gameObject.SetActive(true);
		}
		
		public GameObject buttons;

		public void RobotCheatButton()
		{
			if (Ekapeli.CheatsEnabled) {
				Ekapeli.EkapeliInstance.ToggleTestRobot();
			}
		}

		public void ModuleCheatButton()
		{
			GameModule gm = FindObjectOfType<GameModule>();
			
			if (gm && Ekapeli.CheatsEnabled)
			{   
				gm.ProcessModuleCheat();
			}
		}
		
		public void ExportProfileCheat()
		{
			audioSource.Play();
			ProfileExporter.ExportProfiles(false);
		}

		public void ToggleCheats()
		{
			Ekapeli.CheatsEnabled = !Ekapeli.CheatsEnabled;
			if (Ekapeli.CheatsEnabled) {
				audioSource.Play();
			}

			HighlightCheatButtons();
		}

		private void HighlightCheatButtons()
		{
			if (buttons != null) {
				buttons.SetActive(Ekapeli.CheatsEnabled);
			}

			GameObject cheatButtons = GameObject.Find("CheatButtons");

			if (cheatButtons != null) {
				for (int i = 0; i < cheatButtons.transform.childCount; i++) {
					Transform buttonTr = cheatButtons.transform.GetChild(i);

					ModifyColors(buttonTr);
				}
			}
		}

		/// <summary>
		/// The colors of the first button seen are captured once per instance, and their alphas
		/// serve as the originals for every button.
		/// </summary>
		private bool origButtonColorsSet;
		private ColorBlock origButtonColors;

		private void ModifyColors(Transform buttonTr)
		{
			Button cheatButton = buttonTr.GetComponent<Button>();

			if (cheatButton != null) {
				ColorBlock c = cheatButton.colors;

				if (!origButtonColorsSet) {
					origButtonColors = c;
					origButtonColorsSet = true;
				}

				c.normalColor = AdjustAlpha(c.normalColor, 0.25f, origButtonColors.normalColor.a);
				c.highlightedColor = AdjustAlpha(c.highlightedColor, 0.25f, origButtonColors.highlightedColor.a);
				c.pressedColor = AdjustAlpha(c.pressedColor, 0.25f, origButtonColors.pressedColor.a);
				c.disabledColor = AdjustAlpha(c.disabledColor, 0.25f, origButtonColors.disabledColor.a);

				cheatButton.colors = c;
			}
		}
		
		private Color AdjustAlpha(Color col, float delta, float origA)
		{
			// Adds delta to the current alpha, clamped to 0..1. With cheats on, the alpha never
			// drops below the original: an original of 0.1 and a current of 0.1 give 0.35, and a
			// second call while still on gives 0.6. With cheats off, it returns to the original
			// alpha.
			Color ret = new Color(col.r, col.g, col.b, Mathf.Clamp01(col.a + delta));
			
			if (Ekapeli.CheatsEnabled) {
				ret.a = Mathf.Max(origA, ret.a);
			} else {
				ret.a = origA;
			}
			
			return ret;
		}

		public void ShowDebugConsole()
		{
			DebugCommands.ShowDebugConsole();
		}

		public void SuperPassLevel()
		{
			BaseTrialGame game = GameModule.FindModule<BaseTrialGame>();
			if (game != null)
			{   
				game.DoLevelSkip(true);
			}
		}

		public void EndAndFailLevel()
		{
			BaseTrialGame game = GameModule.FindModule<BaseTrialGame>();
			if (game != null)
			{   
				game.EndAndFailLevel();
			}
		}

		public void QueueAssessment()
		{
			LevelChooser levelChooser = GameSettings.levelSelection.levelChooser;
			GeneralDimensionLevelChooser dimensionChooser = levelChooser as GeneralDimensionLevelChooser;
			if (dimensionChooser != null) {

				bool assessmentQueued = dimensionChooser.QueueAssessmentLevels();
				if (assessmentQueued) {
					BaseLevelSelector level = GameModule.FindModule <BaseLevelSelector> ();
					if (level != null) {
						level.RecreateNextPlayLevels(true);
					}
				}
			}
		}

		public void ResetMonilukutaitoLevelChooser()
		{
			LevelChooser levelChooser = GameSettings.levelSelection.levelChooser;
			MonilukutaitoLevelChooser monilukutaitoChooser = levelChooser as MonilukutaitoLevelChooser;
			if (monilukutaitoChooser != null) {
				monilukutaitoChooser.Reset();
			}
		}
	}
}
