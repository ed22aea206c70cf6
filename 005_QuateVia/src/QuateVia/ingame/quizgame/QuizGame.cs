/*
 * Runs the quiz-show trial game. It opens with an intro of music, a dancing host and audience
 * sound, then shows each trial as a grid of answers under a title, and ends with credits. Trial
 * events drive short camera cuts: a selected answer cuts to the player or the host, and the end of
 * a trial cuts to the audience with a clap. Update hides the cut after camTimer's two seconds, or
 * it is hidden when the next trial becomes active. CameraPathFinished, raised by the intro
 * animation, ends the intro once and starts the instructions and the first trial.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.levels;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace QuateVia.ingame.quizgame
{
	//Script for Quizgame ingame
	public class QuizGame : BaseTrialGame
	{
		[Header("QuizGame")]
		//Grid that puts trial answer holders in a grid based on trial object count
		public GridLayoutGroup grid = null;
		public TextMeshPro titleText = null;
		public GameObject titleTextHolder;
		/// <summary>
		/// Optional HelpText module parameter, used as the title when a trial gives no instruction
		/// text.
		/// </summary>
		private string helpText;

		//Flag stops repeated calls to camera animation event
		private bool alreadyStarted = false;
		/// <summary>
		/// Module parameter keys; HelpText is read as a string in Start.
		/// </summary>
		public enum ModuleParams
		{
			[Template(typeof(string))]
			HelpText
		}

		public ExtraCameras extraCameras;
		public CameraPathAnimator zoomCameraPath;
		/// <summary>
		/// Seconds left before the current extra camera is hidden; zero or less means no countdown
		/// is running.
		/// </summary>
		private float camTimer;
		public GameObject endCredits;
		public TextMeshProUGUI endCreditsText;
		public Transform endCreditsRadial;
		public GameObject fadeToBlack;
		public GameObject quizHost;

		[Header("Sound")]
		public AudioSource titleMusic;
		public AudioSource correctClap;
		public AudioSource wrongClap;
		public AudienceReactions audience;

		public override GameLevel GetLevelForTesting()
		{
			GameLevel level = null;
			// One game ID loads a stored test level. Any other ID builds a level in code with
			// pseudo-random adaptation, 16 trials and 3 to 8 items.
			if (LaunchConfig.Instance.gameID == GameID.Colibri_C3)
			{
				level = GameLevels.Instance.GetLevel("TestLevels:QuizGame-Regular", true);
			}
			else
			{
				level = new GameLevel("QuizGame-Regular");
				level.settings.trialSettings.soundFolder = QuateVia.game.GameSettings.defaultSoundFolder;
				level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
				level.settings.adaptationSettings.AddAdaptationParam<int>(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 2);
				level.settings.adaptationSettings.AddAdaptationParam<int>(PseudoRandomAdaptation.AdaptationParams.increaseItemsNeededCount, 1);
				level.settings.adaptationSettings.trialCount = 16;
				level.settings.adaptationSettings.minItems = 3;
				level.settings.adaptationSettings.maxItems = 8;
			}

			ApplyFeedbackTestSettings(level);
			return level;
		}

		protected override void Start()
		{
			base.Start();

			titleMusic.Play();

			titleTextHolder.SetActive(false);

			// You can override the hardcoded credits with a Resource
			// The Resource TextAsset has to be named "QuizGameCreditsOverride"
			TextAsset textRes = Resources.Load("QuizGameCreditsOverride") as TextAsset;
			if (textRes != null)
			{
				endCreditsText.text = textRes.text;
			}

			// helpText is still null here and is passed as the fallback value.
			helpText = GetModuleParam(ModuleParams.HelpText, helpText);


			// Switched with true for the intro and with false once CameraPathFinished ends it.
			audience.SwitchMixerSnapshot(true);

			// AudienceReactions
			AudioSource source = audience.GetAudioSource();
			// The audience source plays the level's victory music during the intro.
			source.clip = levelSounds.victoryMusic;
			source.Play();

			// Set up extra cameras
			trialBehaviour.trialEvents.TrialActiveEvent += HideExtraCameras;
			// Camera cuts follow trial events: a trial becoming active hides the cut, a trial
			// ending cuts to the audience with a clap, and a selected item cuts to the player or
			// the host.
			trialBehaviour.trialEvents.TrialEndingEvent += Clap;
			itemBehaviour.itemEvents.TrialSelectedEvent += ShowPlayerReaction;

			// The host dances and laughs, with the expression held, until CameraPathFinished
			// releases it.
			quizHost.GetComponentInChildren<Animator>().SetBool("Dance", true);
			var expressions = quizHost.GetComponent<BaseAvatarExpressions>();
			if (expressions != null)
			{
				expressions.SetCurrentExpression(ExpressionName.Laugh);
				expressions.holdExpression = true;
			}

		}

		//Called by event component from Animator of asset QuizGameIntroAnimation at end of animation
		public void CameraPathFinished()
		{
			// The animation event can fire more than once; only the first call ends the intro.
			if (alreadyStarted)
			{
				Debug.LogWarning("CameraPathFinished called again");
				return;
			}
			alreadyStarted = true;

			zoomCameraPath.Pause();
			// The event list is cleared so that the path carries no events when
			// PlayEndingAnimationRoutine plays it again.
			zoomCameraPath.GetComponent<CameraPath>().eventList.Clear();
			//First instructions, and trial start with a delay
			PlayLevelInstructionsAndStartTrial(0.2f);

			quizHost.GetComponentInChildren<Animator>().SetBool("Dance", false);
			var expressions = quizHost.GetComponent<BaseAvatarExpressions>();
			if (expressions != null)
			{
				expressions.SetCurrentExpression(ExpressionName.Normal);
				expressions.holdExpression = false;
			}

			audience.SwitchMixerSnapshot(false);
		}

		//Generate quiz grid from trial
		protected internal override List<TrialItem> GenerateTrial()
		{
			// The title starts as the trial's text instruction.
			var items = activeTrial.Items;
			titleText.text = activeTrial.TextInstruction;
			// Remove any instructions
			for (int i = items.Count - 1; i >= 0; i--)
			{
				// Walking backwards keeps indices valid across RemoveAt. Because items are visited
				// from last to first, the earliest instruction item with rich text sets the title
				// last and wins.
				var item = items[i];
				if (item.itemType == ItemType.INSTRUCTION)
				{
					if (item.RichText != null)
					{
						titleText.text = item.RichText;
					}
					items.RemoveAt(i);
				}
			}

			if (!string.IsNullOrEmpty(titleText.text))
			{
				// The holder is only ever switched on here; Start hides it once.
				titleTextHolder.SetActive(true);
			}
			//Generate grid from trial
			var trialObjects = ((UIItemFactory)trialItemFactory).GenerateGridTrial(items, grid, true);
			var textObjects = new List<TMP_Text>(trialObjects.Count);

			for (int i = 0; i < trialObjects.Count; i++)
			{
				var holder = trialObjects[i];
				// Resets every holder to white, clearing the green or red left by MarkSelectedItem
				// or WrongItemClicked in an earlier trial. Only holders that carry an item are
				// collected for resizing.
				holder.GetComponent<Image>().color = Color.white;
				if (holder.Item != null)
				{
					textObjects.Add(holder.text);
				}

			}

			// Help text is used only when neither the trial nor its instruction items set a title.
			if (helpText != null && string.IsNullOrEmpty(titleText.text))
			{
				titleText.text = helpText;
			}

			SetTrialInstruction();
			PlayTrialInstruction(0f);

			// Canvases are updated first, so the text objects have their laid-out sizes before
			// NormalizeTextSizeTMP runs on them.
			Canvas.ForceUpdateCanvases();
			ItemTextResizer.NormalizeTextSizeTMP(textObjects, true);

			return items;
		}


		/// <summary>
		/// Editor context-menu action that reruns size normalisation on the current trial objects.
		/// </summary>
		[ContextMenu("Resize")]
		public void Resize()
		{
			ItemTextResizer.NormalizeTextSize<BaseTrialObject>(trialItemFactory.activeTrialObjects);
		}

		internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect = true, float delay = 0.66f)
		{
			// Items hide after 1.6 s, doubled to 3.2 s when the answer was not correct on the
			// first try and wrong-trial feedback is on.
			float origDelay = 1.6f;
			if (trialResult != TrialResult.CorrectOnFirst && trialBehaviour.feedback.HasWrongTrialFeedback)
			{
				origDelay *= 2;
			}

			// The scheduled reset and the wait use the same delay, so the grid and the title clear
			// at about the time the coroutine finishes.
			EventScheduler.Instance.ScheduleEvent(() =>
			{
				trialItemFactory.ResetTrialItems();
				titleText.text = string.Empty;
			}, origDelay);

			yield return new WaitForSeconds(origDelay);
		}

		protected override IEnumerator PlayEndingAnimationRoutine()
		{
			Debug.Log("Play ending anim routine");
			// Shows the credits, starts the music and both clap loops, and fades both claps out
			// over 8 s. Host and player dance and laugh, the audience camera loops its path, and
			// the zoom path plays. The routine returns after 4.5 s while all of this keeps
			// running.
			endCredits.SetActive(true);

			audience.SwitchMixerSnapshot(true);

			titleMusic.Play();
			correctClap.loop = true;
			correctClap.Play();
			wrongClap.loop = true;
			wrongClap.Play();

			StartCoroutine(FadeOut(correctClap, 8f));
			StartCoroutine(FadeOut(wrongClap, 8f));

			quizHost.GetComponentInChildren<Animator>().SetBool("Dance", true);
			PlayVictorySequence(false, playerAvatar.GetComponentInChildren<Animator>(), "Dance", true);

			var expressions = quizHost.GetComponent<BaseAvatarExpressions>();
			if (expressions != null)
			{
				expressions.SetCurrentExpression(ExpressionName.Laugh);
				expressions.holdExpression = true;
			}

			expressions = playerAvatar.GetComponent<BaseAvatarExpressions>();
			if (expressions != null)
			{
				expressions.SetCurrentExpression(ExpressionName.Laugh);
				expressions.holdExpression = true;
			}

			extraCameras.audienceCameraPath.Stop();
			extraCameras.audienceCameraPath.GetComponent<CameraPath>().loop = true;
			extraCameras.audienceCameraPath.animationMode = CameraPathAnimator.animationModes.loop;
			extraCameras.ShowCamera(ExtraCamName.audience);
			zoomCameraPath.Play();
			yield return new WaitForSeconds(4.5f);
			Debug.Log("Ending anim done");
		}

		private IEnumerator FadeOut(AudioSource sound, float time)
		{
			// Volume drops linearly, so from 1 it reaches 0 in time seconds, 8 s here, and from a
			// lower volume it ends sooner. The source is then stopped, with its volume left at 0.
			while (sound.volume > 0)
			{
				sound.volume = sound.volume - Time.deltaTime / time;
				yield return null;
			}
			sound.Stop();
		}

		public void Clap()
		{
			// The correct clap plays only for a first-try correct answer with correct feedback on.
			// Otherwise the wrong clap plays if wrong feedback is on, so a correct answer after a
			// mistake gets the wrong clap.
			if (trialResult == TrialResult.CorrectOnFirst && trialBehaviour.feedback.HasCorrectTrialFeedback)
			{
				correctClap.Play();
			}
			else if (trialBehaviour.feedback.HasWrongTrialFeedback)
			{
				wrongClap.Play();
			}
			// The audience cut lasts 2 s, counted down in Update.
			extraCameras.ShowCamera(ExtraCamName.audience);
			camTimer = 2f;
		}

		private void ShowPlayerReaction(string itemLoggingName, bool correct)
		{
			// The integer Random.Range excludes its upper bound, so this yields 0 or 1, an even
			// chance of the player or the host camera.
			if (UnityEngine.Random.Range(0, 2) == 1)
			{
				extraCameras.ShowCamera(ExtraCamName.player);
			}
			else
			{
				extraCameras.ShowCamera(ExtraCamName.host);
			}
			camTimer = 2f;
		}

		private void HideExtraCameras()
		{
			camTimer = 0f;
			extraCameras.ShowCamera(ExtraCamName.none);
		}

		protected override void Update()
		{
			base.Update();
			// Counting down only while positive means a cut hides once after 2 s; HideExtraCameras
			// sets the timer to 0, which stops the countdown.
			if (camTimer > 0f)
			{
				camTimer -= Time.deltaTime;
				if (camTimer <= 0f)
				{
					HideExtraCameras();
				}
			}
			if (endCredits.activeSelf)
			{
				// The radial spins at 45 degrees per second while the credits are shown, one full
				// turn every 8 s.
				endCreditsRadial.Rotate(0, 0, 45f * Time.deltaTime);
			}
		}
	}
}
