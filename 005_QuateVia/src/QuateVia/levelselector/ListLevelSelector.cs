/*
 * Shows the level list: one button per stream and, for the selected stream, one button per level
 * with its try count and passed colour. Start builds the stream buttons and reselects the stream
 * from the last visit. SelectStream fills the level panel, reusing old buttons. A click on a level
 * goes to StartLevel. For a Random level, StartLevel first shows a module chooser whose buttons
 * call StartLevel again on a copy of the level. After a module is chosen, or for any other level,
 * the level is handed to GameHandler. The selector disables itself once a level is picked.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

using QuateVia.Analysis;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.ui;

namespace QuateVia.levelselector {
	public class ListLevelSelector : BaseLevelSelector {

		GameLevels levels;
		System.Collections.Generic.IList<string> streams;


		[Header("ListLevelSelector")]
		public GameObject streamSelectionButtonPrefab;
		public GameObject levelSelectionButtonPrefab;
		public GameObject moduleChooserPrefab;
		public GameObject moduleChooseButtonPrefab;

		[SerializeField]
		Sprite missingLevelIconSprite;

		[SerializeField]
		Sprite demoLevelIconSprite;

		public RectTransform streamButtonsPanel;
		public RectTransform levelButtonsPanel;
		[SerializeField]
		ScrollRect streamScrollRect;
		Color defaultStreamButtonColor;
		public Color selectedStreamButtonColor = Color.cyan;
		[Header("Colors")]
		[SerializeField]
		Color passedColor = Color.green;
		[SerializeField]
		Color normalButtonColor = Color.white;


		Button selectedStreamButton;
		GameObject moduleChooser;
		PlayedLevels playedLevels;

		/// <summary>
		/// Static, so it outlives this component and the next selector opens on the same stream.
		/// </summary>
		static int lastSelectedStreamIndex = 0;

		protected override void Start() {

			base.Start();

			levels = GameLevels.Instance;
			streams = levels.GetStreamNamesList();

			// Read once here. The passed colours and the try and pass counts all come from this
			// player's record.
			playedLevels = PlayerHandler.CurrentPlayer.playedLevels;

			MenuManager.Instance.OnLeavingMenusListener += OnLeavingMenusListener;

			for (int i = 0; i < streams.Count; i++) {
				var stream = streams[i];
				var streamButton = Instantiate(streamSelectionButtonPrefab);

				streamButton.GetComponentInChildren<TMP_Text>().text = stream;
				streamButton.transform.SetParent(streamButtonsPanel, false);
				var b = streamButton.GetComponent<Button>();
				SetStreamClickEvent(b, stream);
				streamButton.name = stream;

				var gameLevelStream = this.levels.GetStream(stream);

				if (i == 0) {
					// Taken from the first button before any passed colour is applied, so
					// SelectStream can later put an unselected, unpassed stream back to its prefab
					// colour.
					defaultStreamButtonColor = b.image.color;
				}

				if (playedLevels.IsStreamPassed(gameLevelStream)) {
					b.image.color = this.passedColor;
				}
			}

			// This local hides the field, which is still null at this point. SelectStream
			// therefore never takes its early return here and always fills the level panel.
			var selectedStreamButton = streamButtonsPanel.GetChild(lastSelectedStreamIndex).GetComponent<Button>();
			SelectStream(selectedStreamButton, streams[lastSelectedStreamIndex]);

			// Only scrolls when the remembered stream is past the fifth button. For example, with
			// 10 streams and index 6, the position is 6 / (10 - 4) = 1, the far right.
			if (lastSelectedStreamIndex > 4) {
				streamScrollRect.horizontalNormalizedPosition = lastSelectedStreamIndex / ((float)streams.Count - 4);
			}
		}

		/// <summary>
		/// When the player leaves an error dialog, such as the one StartLevel shows on a failed
		/// start, the module chooser's modal state is ended too.
		/// </summary>
		private void OnLeavingMenusListener(GameObject lastMenu) {
			if (lastMenu.name.Contains("ErrorDialog")) {
				GUIHandler.EndModalObject(moduleChooser);
			}
		}

		private void SetStreamClickEvent(Button button, string streamName) {
			button.onClick.AddListener(() => {
				SelectStream(button, streamName);
			});
		}

		private void SetLevelClickEvent(Button button, GameLevel level) {
			// Level buttons are reused between streams, so old listeners must go. Otherwise one
			// click would also start the level the button showed before.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => {
				StartLevel(level);
			});

			var trigger = button.GetComponent<LongPressEventTrigger>();
			trigger.onLongPress.RemoveAllListeners();
			trigger.onCancel.RemoveAllListeners();

			trigger.enabled = true;

			// A long press starts a repeating robot loop, but only while cheats are on. Otherwise
			// the trigger fires and nothing happens.
			trigger.onLongPress.AddListener(() => {
				if (!Ekapeli.CheatsEnabled) return;
				StartRobotLoop(level);
			});
		}

		private void StartRobotLoop(GameLevel level) {
			Ekapeli.EkapeliInstance.SetRobotLevelLoop(level);

			this.enabled = false;

			if (level.moduleSettings.gameModule == ingame.IngameModule.Random) {
				// We need to copy the level for the whole loop to use the same random module
				var c = level.DeepCopy();
				genericModuleChooser.ChooseGenericModule(c, null);
				base.StartLevel(c, true);
			} else {
				base.StartLevel(level, true);
			}
		}

		/// <summary>
		/// Clicking the already selected stream does nothing. Otherwise the old button gets back
		/// its passed or default colour, and the new one gets the selection colour.
		/// </summary>
		public void SelectStream(Button streamButton, string streamName) {
			if (streamButton == selectedStreamButton)
				return;

			if (selectedStreamButton != null) {
				if (playedLevels.IsStreamPassed(levels.GetStream(selectedStreamButton.name))) {
					selectedStreamButton.image.color = passedColor;
				}
				else {
					selectedStreamButton.image.color = defaultStreamButtonColor;
				}
			}

			selectedStreamButton = streamButton;
			selectedStreamButton.image.color = selectedStreamButtonColor;

			lastSelectedStreamIndex = streams.IndexOf(streamName);

			var stream = this.levels.CopyStream(streamName, true);

			// The panel's children act as a pool. Extra buttons are made only when this stream has
			// more levels than there are children. Surplus buttons are hidden further down.
			var buttonCount = levelButtonsPanel.childCount;
			for (int i = 0; i < stream.streamLevels.Count; i++) {
				var level = stream.streamLevels[i];
				GameObject levelButtonGo;

				if (i >= buttonCount) {
					levelButtonGo = Instantiate(levelSelectionButtonPrefab);
					levelButtonGo.transform.SetParent(levelButtonsPanel, false);
				}
				else {
					levelButtonGo = levelButtonsPanel.GetChild(i).gameObject;
					levelButtonGo.SetActive(true);
				}

				levelButtonGo.GetComponentInChildren<TMP_Text>().text = level.LevelName;

				var levelIcon = levelButtonGo.transform.Find("LevelIcon");
				levelIcon.GetComponent<Image>().sprite = level.GetLevelPicture(levelIcons, missingLevelIconSprite, demoLevelIconSprite);

				var tooltipTrigger = levelButtonGo.GetComponentInChildren<TouchTooltipTrigger>();
				if (tooltipTrigger != null)
					tooltipTrigger.tooltipText = level.description;

				int level_tries = playedLevels.GetTimesTried(level.FullName);
				int level_passes = playedLevels.GetTimesPassed(level);
				bool show_tries = level_tries > 0;
				bool show_passes = level_passes > 0;

				// Child index 2 of the level button prefab is taken to be the try counter. It is
				// hidden until the level has been tried at least once.
				var mainCount = levelButtonGo.transform.GetChild(2).gameObject;
				mainCount.GetComponent<TMP_Text>().text = level_tries.ToString();
				mainCount.SetActive(show_tries);

				// One pass of the level is enough to paint the whole button in the passed colour.
				levelButtonGo.GetComponent<Image>().color = show_passes ? passedColor : normalButtonColor;

				levelButtonGo.transform.Find("SupportLevel").gameObject.SetActive(level.IsSupportLevel);

				SetLevelClickEvent(levelButtonGo.GetComponent<Button>(), level);
			}

			// Hidden spare buttons lose their click listeners so they cannot start the levels they
			// showed before. Their long-press listeners are left as they were.
			for (int i = stream.streamLevels.Count; i < buttonCount; i++) {
				var levelButtonGo = levelButtonsPanel.GetChild(i).gameObject;
				levelButtonGo.SetActive(false);
				levelButtonGo.GetComponent<Button>().onClick.RemoveAllListeners();
			}
		}

		public override bool ExitModule() {
			// Goes back to the player selector when players and levels are chosen together.
			// Otherwise it restarts the level selector. It always reports the exit as handled.
			if (QuateVia.game.GameSettings.levelSelection.levelSelector == game.LevelSelectorType.PlayersAndLevels) {
				QuateVia.playerselector.PlayerSelector.StartPlayerSelector();
			}
			else {
				StartLevelSelector();
			}

			return true;
		}

		protected internal override void ProcessLevelCheat() {
			if (QuateVia.game.GameSettings.levelSelection.levelSelector == game.LevelSelectorType.PlayersAndLevels) {
				QuateVia.playerselector.PlayerSelector.StartPlayerSelector();
			}
		}

		public override void StartLevel(GameLevel level) {
			// A Random level does not start directly. It opens a chooser with one button per
			// possible module, and it throws when the level lists no modules.
			if (level.settings.moduleSettings.gameModule == IngameModule.Random) {
				if (level.settings.moduleSettings.possibleGameModules == null || level.settings.moduleSettings.possibleGameModules.Length == 0)
					throw new System.InvalidOperationException("No possible modules for " + level.FullName);

				if (moduleChooser == null) {
					moduleChooser = Instantiate(moduleChooserPrefab);
				}
				moduleChooser.SetActive(true);
				var panel = (RectTransform)moduleChooser.transform.FindTransformInChildren("ModuleButtons");
				// Buttons from an earlier Random level are destroyed first. Unity delays Destroy
				// to the end of the frame, so counting children while destroying them in this loop
				// still visits each one.
				for(int i = 0; i < panel.childCount; i ++) {
					Destroy(panel.GetChild(i).gameObject);
				}
				moduleChooser.transform.Find("Text").GetComponent<TMP_Text>().text = "Choose module for " + level.FullName;
				foreach (var ingameModule in level.settings.moduleSettings.possibleGameModules) {
					var text = ingameModule.ToString();
					var go = Instantiate(moduleChooseButtonPrefab);
					var image = go.GetComponent<Image>();
					var sprite = ingameModule.GetOverrideLevelIcon();

					// With no icon override, the module name gives the path. For example, a module
					// whose name is Foo looks for "LevelIcons/Foo.png". Any failure to load the
					// icon falls back to the generic icon.
					if (sprite == null) {
						sprite = "LevelIcons/" + text + ".png";
					}
					try {
						image.sprite = levelIcons.GetLevelIcon(sprite);
					} catch {
						image.sprite = ResourceList.Instance.GetSprite("LevelIcons/Generic.png");
					}

					go.GetComponentInChildren<TMP_Text>().text = ingameModule.ToString();
					go.transform.SetParent(panel, false);
					// Each button gets its own deep copy, so setting a module on that copy leaves
					// the listed level untouched.
					SetModuleButtonListener(go.GetComponent<Button>(), level.DeepCopy(), ingameModule);
				}
			}
			else {
				// A false result from GameHandler shows an error dialog. Leaving that dialog later
				// ends the chooser's modal state through OnLeavingMenusListener.
				if (!ingame.GameHandler.Instance.StartLevel(level)) {
					MenuManager.Instance.ShowErrorDialog("Failed to start level", "Failed to start level <b>" + level.FullName + "</b>! Perhaps there is something wrong with the level specifications in levels.txt?");
				};
				if (moduleChooser != null) {
					moduleChooser.SetActive(false);
				}
			}
			// Reached on both branches, so the selector is disabled even while the module chooser
			// is still waiting for a click.
			this.enabled = false;
		}

		private void SetModuleButtonListener(Button button, GameLevel level, ingame.IngameModule module) {
			button.onClick.AddListener(() => {
				StartLevelWithModule(level, module);
			});
		}

		/// <summary>
		/// Applies the chosen module's base settings and then the level's overrides to the copy,
		/// then runs it through StartLevel again.
		/// </summary>
		void StartLevelWithModule(GameLevel level, ingame.IngameModule module) {
			level.SetModule(module);
			StartLevel(level);
		}
	}
}
