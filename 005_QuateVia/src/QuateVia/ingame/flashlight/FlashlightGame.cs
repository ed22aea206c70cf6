/*
 * Runs the flashlight reading trial: a sentence sits on a dark wall while a spotlight sweeps along
 * it, then the player answers in a dialog or image panel. Start reads module params for spotlight
 * size, height and reading speed, and measures the ground tiling. Each GenerateTrial places and
 * measures the text, sets the sweep path and duration, and enables the moving light.
 * MovementFinished hides the text and light and opens the answer panel. Each finished trial's
 * result feeds the speed adjuster, so the next sweep duration adapts.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using QuateVia.game.Logging;
using QuateVia.levels;
using QuateVia.avatar;
using QuateVia.sound;
using QuateVia.game;
using QuateVia.adaptation;

namespace QuateVia.ingame.flashlight
{
	public class FlashlightGame : BaseTrialGame
	{
		public enum ModuleParams
		{
			[Template(typeof(TrialType))]
			TrialType,
			[Template(typeof(float))]
			FlashlightSize,
			[Template(typeof(float))]
			FlashlightHeight,
			[Template(typeof(float))]
			ReadingSpeedValue,
			[Template(typeof(bool))]
			SeparateWallTextOnSpace,
			[Template(typeof(float))]
			ConstantLightSpeed,
			
		}


		private const float SPOTLIGHT_MIN_SIZE = 2f;
		private const float SPOTLIGHT_MAX_SIZE = 10f;
		[SerializeField]
		AnimationCurve spotlightSizeCurve = AnimationCurve.Linear(0, 0, 1, 1);

		[Header("Flashlight Game")]
		[SerializeField]
		TextMeshPro wallText;
		[SerializeField]
		MoveLightTarget lightTarget = null;
		[SerializeField]
		ZoomFill spotLightMask = null;
		[SerializeField]
		GameObject dialogContainer = null;
		[SerializeField]
		TMP_Text dialogueText = null;
		[SerializeField]
		GameObject imageSelection = null;
		[SerializeField]
		TMP_Text imageText;
		[SerializeField]
		Transform ground = null;
		[SerializeField]
		FollowWithOffset spotlightFollow;
		[SerializeField]
		FollowWithOffset playerFollow;
		[SerializeField]
		FollowWithOffset cameraFollow;

		[Header("Trial type")]
		[SerializeField]
		ItemFactory dialogTrials = null;
		[SerializeField]
		ItemFactory imageTrials = null;
		[SerializeField]
		ItemFactory classicTrials = null;

		private TrialType trialType;

		private ReadingSpeedAjuster speedAdjuster;

		private GameObject flashlightHalo;

		private AnimatorLookAtTarget lookAt;

		/// <summary>
		/// Ground's starting x and the world width of one texture repeat, used to keep the ground
		/// pattern at the same phase under the camera between trials.
		/// </summary>
		private float originalGroundX;
		private float groundTileSize;

		private float flashlightSize = 0;

		private RandomSound previewSound;

		/// <summary>
		/// Level for running this scene directly: a known level for the image or pretest launch
		/// IDs. Otherwise a built-in dialog level whose groups hold a PREVIEW wall text, a MODEL
		/// question and answer lines, one marked target="true", with a random flashlight size and
		/// height.
		/// </summary>
		override public GameLevel GetLevelForTesting()
		{
			GameLevel level = null;
			if (LaunchConfig.Instance.gameID == GameID.FlashlightImages)
			{
				level = GameLevels.Instance.GetLevel("Testing:FlashlightImages");
			}
			if(LaunchConfig.Instance.gameID == GameID.FlashlightPretest)
			{
				level = GameLevels.Instance.GetLevel("Stream 11:Level 1");
			}
			if (level == null)
			{
				// use this as a dummy
				level = new GameLevel("FlashlightGameDialog");
				level.AddContentRawData("group:");
				level.AddContentRawData("\"Maitoa voi juoda.\" itemType=\"PREVIEW\"");
				level.AddContentRawData("Valitse <color=#004906FF>'Oikein'</color>, jos väite oli totta.\n\n" +
							"Valitse <color=#490000FF>'Väärin'</color>, jos väite oli väärin." +
							"\" itemType=\"MODEL\"");
				level.AddContentRawData("<color=#004906FF>Oikein.</color> " +
						"target=\"true\" sound=\"\"");
				level.AddContentRawData("<color=#490000FF>Väärin.</color>");
				level.AddContentRawData("group:");
				level.AddContentRawData("\"Tämä on väittämä.\" itemType=\"PREVIEW\"");
				level.AddContentRawData("No oliko se väittämä? itemType=\"MODEL\"");
				level.AddContentRawData("Olihan se target=\"true\" sound=\"\"");
				level.AddContentRawData("Ei kai?");
				level.AddContentRawData("Ei välttämättä.");
				level.AddContentRawData("group:");
				level.AddContentRawData("\"Osaatko lukea?\" itemType=\"PREVIEW\"");
				level.AddContentRawData("Valitse vastaus. itemType=\"MODEL\"");
				level.AddContentRawData("Joo target=\"true\" sound=\"\"");
				level.AddContentRawData("Ei");
				level.AddContentRawData("group:");
				level.AddContentRawData("\"Tässä on monivalintakysymys! Mitäs pidät? (Kannattaa vastata, että pidit). Jatkuukohan tämä kuinka pitkään vielä? Ei kai enää kovin kauan..? No nyt! " +
					"\" itemType=\"PREVIEW\"");
				level.AddContentRawData("Valitse sopiva vaihtoehto\" itemType=\"MODEL\"");
				level.AddContentRawData("En pitänyt.");
				level.AddContentRawData("Mitä?");
				level.AddContentRawData("Pidin kovasti! target=\"true\" sound=\"\"");
				level.AddContentRawData("En lukenut tekstiä...");

				level.moduleSettings.AddModuleParam(ModuleParams.FlashlightSize, Random.Range(SPOTLIGHT_MIN_SIZE, SPOTLIGHT_MAX_SIZE));
				level.moduleSettings.AddModuleParam(ModuleParams.FlashlightHeight, Random.Range(0.5f, 1f));
			}
			ApplyFeedbackTestSettings(level);

			return level;
		}

		/// <summary>
		/// Chooses the item factory and behaviours by TrialType, and any type other than Dialog or
		/// Classic uses the image setup. Classic creates items with classicTrials but takes its
		/// trial and item behaviours from imageTrials.
		/// </summary>
		protected override void InitItemFactory()
		{
			trialType = GetModuleParam(ModuleParams.TrialType, TrialType.Dialog);

			if (trialType == TrialType.Dialog)
			{
				dialogTrials.gameObject.SetActive(true);
				trialItemFactory = dialogTrials;
				_trialBehaviour = dialogTrials.GetComponent<BaseTrialBehaviour>();
				_itemBehaviour = dialogTrials.GetComponent<BaseItemBehaviour>();
			}
			else if (trialType == TrialType.Classic)
			{
				classicTrials.gameObject.SetActive(true);
				trialItemFactory = classicTrials;
				_trialBehaviour = imageTrials.GetComponent<BaseTrialBehaviour>();
				_itemBehaviour = imageTrials.GetComponent<BaseItemBehaviour>();
			}
			else
			{
				imageTrials.gameObject.SetActive(true);
				trialItemFactory = imageTrials;
				_trialBehaviour = imageTrials.GetComponent<BaseTrialBehaviour>();
				_itemBehaviour = imageTrials.GetComponent<BaseItemBehaviour>();
			}
		}

		protected override void Start()
		{
			base.Start();

			// Feeds each finished trial's result to the speed adjuster before the next
			// GenerateTrial reads it.
			trialBehaviour.trialEvents.TrialFinishedEvent += UpdateTrialSpeed;

			var avatarAnim = sceneAvatar.GetComponentInChildren<Animator>();
			// Added at runtime so the avatar looks at PlayerLookTarget and its left hand reaches
			// FlashlightIKPosition; both must exist in the scene under those names.
			lookAt = avatarAnim.gameObject.AddComponent<AnimatorLookAtTarget>();
			lookAt.animator = avatarAnim;
			lookAt.lookAtTarget = GameObject.Find("PlayerLookTarget").transform;
			lookAt.leftHandIKTarget = GameObject.Find("FlashlightIKPosition").transform;
			lookAt.lookAtBodyWeight = 0.125f;

			originalGroundX = ground.position.x;
			// World width of one texture repeat: e.g. a ground scale of 40 with a texture scale of
			// 10 gives 4 units.
			groundTileSize = ground.localScale.x / ground.GetComponent<MeshRenderer>().sharedMaterial.mainTextureScale.x;

			flashlightHalo = GameObject.Find("Halo");
			flashlightHalo.SetActive(false);

			// Setup flashlight
			flashlightSize = Mathf.Clamp(GetModuleParam(ModuleParams.FlashlightSize, 3.3333f), SPOTLIGHT_MIN_SIZE, SPOTLIGHT_MAX_SIZE);
			// Size is clamped to 2–10 before the curve is evaluated, so the default 3.3333 or any
			// out-of-range param stays within the bounds.
			spotLightMask.Zoom = spotlightSizeCurve.Evaluate(flashlightSize);
			spotLightMask.gameObject.SetActive(false);

			// The height param is clamped to 0–1 and scales only the mask's y axis; the default of
			// 1 leaves y unscaled.
			spotLightMask.scaleMul = new Vector3(1f, Mathf.Clamp01(GetModuleParam(ModuleParams.FlashlightHeight, 1f)), 1f);
			speedAdjuster = new ReadingSpeedAjuster();

			// A default of -1 means unset; any param of 0 or above is passed as the adjuster's
			// FixedValue.
			float fixedSpeed = GetModuleParam(ModuleParams.ReadingSpeedValue, -1f);
			if (fixedSpeed >= 0)
			{
				speedAdjuster.FixedValue = fixedSpeed;
			}

			separateWallTextOnSpace = GetModuleParam(ModuleParams.SeparateWallTextOnSpace, false);

			// Everything GenerateTrial reads is set up above this call.
			PlayLevelInstructionsAndStartTrial(0.2f);
		}

		bool separateWallTextOnSpace;

		void UpdateTrialSpeed()
		{
			speedAdjuster.UpdateValue(trialResult);
		}

		/// <summary>
		/// Fills the wall text, question and answer items from the active trial. Then it measures
		/// the wall text's first line to choose alignment, camera mode and sweep path, sets the
		/// sweep duration and turns the light on.
		/// </summary>
		protected internal override List<TrialItem> GenerateTrial()
		{
			var items = activeTrial.Items;
			imageText.text = string.Empty;
			dialogueText.text = string.Empty;
			wallText.GetComponent<Renderer>().enabled = true;
			TrialItem postViewItem = null;

			// Text components of the created answer items, used only to equalize font sizes in
			// Classic trials.
			var charCountInTrial = new List<TMP_Text>();

			for (int i = 0; i < items.Count; i++)
			{
				var item = items[i];
				if (item.itemType == ItemType.PREVIEW)
				{
					wallText.text = item.RichText;

					if (this.separateWallTextOnSpace)
					{
						// Widens every gap between words to ten spaces, e.g. "a b c" becomes "a",
						// ten spaces, "b", ten spaces, "c". The loop adds all but the last two
						// words and the branch below joins the final pair; Split always returns at
						// least one part, so a single word is kept as is.
						var wordsInWall = item.RichText.Split(' ');
						var textBuilder = new System.Text.StringBuilder();

						int spaceLength = 10;

						string extraSpace = new System.Text.StringBuilder(spaceLength).Insert(0, " ", spaceLength).ToString();
						for(int w = 0; w < wordsInWall.Length - 2; w++)
						{
							textBuilder.Append(wordsInWall[w] + extraSpace);
						}
						if (wordsInWall.Length >= 2)
							textBuilder.Append(wordsInWall[wordsInWall.Length - 2] + extraSpace + wordsInWall[wordsInWall.Length - 1]);
						else if (wordsInWall.Length == 1)
							textBuilder.Append(wordsInWall[0]);
						
						wallText.text = textBuilder.ToString();
					}


					if (!string.IsNullOrEmpty(item.presetSoundName))
					{
						previewSound = ResourceList.Instance.GetRandomSound(item.SoundFolder, item.presetSoundName);
					}
				}
				else if (item.itemType == ItemType.POSTVIEW)
				{
					postViewItem = item;
				}
				else if (item.itemType == ItemType.MODEL)
				{
					if (trialType == TrialType.Dialog)
						dialogueText.text = item.RichText;
					else
					{
						imageText.text = item.RichText;
					}
				}
				else
				{
					var trialItem = trialItemFactory.CreateItem(item);
					charCountInTrial.Add(trialItem.text);
				}
			}


			if (trialType == TrialType.Classic)
			{
				ItemTextResizer.NormalizeTextSize(charCountInTrial);

				// Classic only: when RepeatSoundAfterCorrect is set and a POSTVIEW item exists,
				// its sound becomes OnCorrectSound.
				if (GetModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterCorrect, false) && postViewItem != null)
				{
					OnCorrectSound = ResourceList.Instance.GetRandomSound(postViewItem.SoundFolder, postViewItem.presetSoundName);
				}
			}


			wallText.ForceMeshUpdate();
			var textInfo = wallText.textInfo;
			// Only the first line is measured, converted from world space to fractions of the main
			// camera's viewport.
			TMP_LineInfo lineInfo = textInfo.lineInfo[0];

			Camera cam = Camera.main;
			Vector3 lineViewPointStart = cam.WorldToViewportPoint(lineInfo.lineExtents.min);
			Vector3 lineViewPointEnd = cam.WorldToViewportPoint(lineInfo.lineExtents.max);

			// True when the first line spans more than 90% of the viewport width, i.e. when the
			// text is too wide to show at once.
			var textTooWide = lineViewPointEnd.x - lineViewPointStart.x > 0.9f;
			if (textTooWide)
			{
				Debug.Log("The text does NOT fit the screen!");
			}
			else
			{
				Debug.Log("The text DOES fit the screen!");
			}

			float wallTextY = wallText.transform.position.y;
			wallText.transform.position = new Vector3(0, wallTextY, wallText.transform.position.z);

			// Wide text is left-aligned with its pivot on the left edge, so it starts at x = 0 and
			// runs right for the sweep to follow; narrower text stays centred on x = 0.
			if (textTooWide)
			{
				wallText.alignment = TextAlignmentOptions.MidlineLeft;
				wallText.rectTransform.pivot = new Vector2(0f, 0.5f);
				wallText.transform.position = new Vector3(0, wallTextY, wallText.transform.position.z);
			}
			else
			{
				wallText.alignment = TextAlignmentOptions.Center;
				wallText.rectTransform.pivot = new Vector2(0.5f, 0.5f);
			}

			wallText.ForceMeshUpdate();

			// after moving may need more fresh data
			textInfo = wallText.textInfo;
			lineInfo = textInfo.lineInfo[0];

			// The sweep starts 2.2 units left of the line and ends 3.3 units right of it, so the
			// light begins and ends beyond the text.
			float moveOut = 2.2f;

			lightTarget.start = new Vector3(lineInfo.lineExtents.min.x - moveOut, wallTextY, 0);
			lightTarget.end = new Vector3(lineInfo.lineExtents.max.x + (moveOut*1.5f), wallTextY, 0);

			// A positive ConstantLightSpeed overrides the adaptive duration: e.g. a path from -5
			// to 8 at speed 2 gives a moveTime of 13 / 2 = 6.5 s.
			var constLightSpeed = GetModuleParam(ModuleParams.ConstantLightSpeed, 0f);
			if (constLightSpeed > 0)
			{
				print("Using constant light target velocity " + constLightSpeed);
				lightTarget.constantVelocity = constLightSpeed;
				lightTarget.moveTime = (lightTarget.end.x - lightTarget.start.x) / constLightSpeed;
			}
			else
			{
				print("Using dynamic light target velocity");
				lightTarget.moveTime = speedAdjuster.GetValue(textInfo.characterCount, textInfo.wordCount);
			}

			// Phase of the ground pattern under the camera before the camera moves; C# % keeps the
			// dividend's sign, so this can be negative.
			float cameraFollowOffsetX = (ground.position.x - cameraFollow.transform.position.x) % groundTileSize;

			playerFollow.enabled = false;
			cameraFollow.enabled = false;

			if (GameSettings.logging.fullLogs)
			{
				var adaptationValues = new List<LogEventParameter>();
				adaptationValues.Add(new LogEventParameter("rawSpeedValue", speedAdjuster.GetRawSpeedValue(textInfo.characterCount, textInfo.wordCount)));
				adaptationValues.Add(new LogEventParameter("textShowTime", lightTarget.moveTime));
				adaptationValues.Add(new LogEventParameter("flashlightSize", flashlightSize));
				GameLogger.instance.LogTrialEvent(GameLogEventType.AdaptationParams, adaptationValues);
			}

			spotlightFollow.transform.position = lightTarget.start + spotlightFollow.offset;
			// For wide text, the camera starts at the sweep start and later follows it. Otherwise
			// the camera and avatar are parked at the centred text and stay still while only the
			// light moves.
			if (textTooWide)
			{
				cameraFollow.transform.position = lightTarget.start + cameraFollow.offset;
			}
			else
			{
				cameraFollow.transform.position = wallText.transform.position + cameraFollow.offset;
				playerFollow.transform.position = wallText.transform.position + playerFollow.offset;
			}

			// Phase after the move. The difference is how far the ground must shift to look
			// unchanged under the camera, e.g. 1.5 before and 0.5 after shifts it by +1.
			float lpCurrentOffset = (ground.position.x - cameraFollow.transform.position.x) % groundTileSize;

			// Offset the ground from the camera to avoid seeing the out of bounds area.
			float offset = cameraFollowOffsetX - lpCurrentOffset;
			float moveTo = ground.position.x + offset;
			// Keeps the ground from ending up right of its original x by stepping it back left in
			// units of SPOTLIGHT_MAX_SIZE.
			while (moveTo > originalGroundX)
			{
				moveTo -= SPOTLIGHT_MAX_SIZE;
			}
			Vector3 newPos = new Vector3(moveTo, ground.position.y, ground.position.z);
			ground.position = newPos;

			// Enabling the light target runs its OnEnable, which reads the start, end and moveTime
			// set above, so this must come after them.
			lightTarget.enabled = true;
			spotLightMask.gameObject.SetActive(true);
			flashlightHalo.SetActive(true);

			if (textTooWide)
			{
				cameraFollow.enabled = true;

				playerFollow.transform.position = lightTarget.start + playerFollow.offset;
				playerFollow.enabled = true;
			}


			this.trialBehaviour.trialAnimPlaying = true;

			if (GameSettings.logging.fullLogs)
			{
				GameLogger.instance.LogTrialEvent(GameLogEventType.TrialAnimationStart);
			}

			return items;
		}

		/// <summary>
		/// Ends a sweep: hides the wall text, spotlight and halo, stops the light target and opens
		/// the answer UI, with the dialog after a 0.3 s delay. The preview sound is queued only
		/// now, after the text is gone.
		/// </summary>
		public void MovementFinished()
		{
			if (GameSettings.logging.fullLogs)
			{
				GameLogger.instance.LogTrialEvent(GameLogEventType.TrialAnimationEnd);
			}

			wallText.GetComponent<Renderer>().enabled = false;
			this.trialBehaviour.trialAnimPlaying = false;

			flashlightHalo.SetActive(false);
			spotLightMask.gameObject.SetActive(false);

			lightTarget.enabled = false;

			if (trialType == TrialType.Dialog)
			{
				EventScheduler.Instance.ScheduleEvent(() => { dialogContainer.SetActive(true); }, 0.3f);
			}
			else if (trialType == TrialType.Classic)
			{
				imageSelection.SetActive(true);
			}
			else
			{
				imageSelection.SetActive(true);
			}

			if (previewSound != null)
			{
				trialSoundEngine.LoadAndQueueSound(previewSound);
			}
		}

		/// <summary>
		/// Waits delay plus 1 s (1.66 s by default), then resets the answer items and hides both
		/// answer panels.
		/// </summary>
		internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect = true, float delay = 0.66f)
		{
			yield return new WaitForSeconds(delay + 1f);
			trialItemFactory.ResetTrialItems();
			dialogContainer.SetActive(false);
			imageSelection.SetActive(false);
		}
	}
}
