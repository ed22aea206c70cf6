/*
 * Runs one conversation at a time. A segment's text is parsed into dialogue lines, each tagged
 * with a side. The lines are shown one by one with a portrait, a tinted bubble, a voice clip and
 * one-time triggers. A segment with replies gets an extra empty line that holds the reply buttons.
 * BeginConversation loads the lines, slides and fades the panel in and zooms the map camera.
 * GoForward steps through the lines, or jumps to the chosen reply's next segment through
 * SwitchConversationSegment. CloseConversation reverses the animation and fires the end callbacks.
 * Portraits appear only if SetParticipantPortraits ran before BeginConversation, because
 * PrepareDialogue checks the cameras that call stored.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Prime31.GoKitLite;
using QuateVia.sound;
using TMPro;

namespace QuateVia.adventuremap.conversation
{
	public class ConversationSystem : MonoBehaviour
	{
		public enum TalkingSide { Left, Right }
		/// <summary>
		/// Square brackets split the segment text so that even tokens are side markers and odd
		/// tokens are the spoken text.
		/// </summary>
		private static readonly char[] DIALOGUE_SEPARATORS = new[] {'[', ']'};
		/// <summary>
		/// Splits the comma-separated trigger names that follow a colon inside a side marker, as in
		/// "[C:wave,jump]".
		/// </summary>
		private static readonly char[] TRIGGER_SEPARATORS = new[] {','};

		public const string LEFT_PORTRAIT_LAYER = "Player";
		public const string RIGHT_PORTRAIT_LAYER = "3D";

		[SerializeField] private TextWithImages textBox;
		[SerializeField]
		private GameObject contents;
		[SerializeField]
		private Image bubbleImage;
		[SerializeField] private GameObject title;
		[SerializeField] private GameObject replyButtonPrefab;
		[SerializeField] private AudioSource audioSource;
		[SerializeField] private Color chosenReplyColor = Color.white;

		/// <summary>
		/// Pivot y that the panel is tweened from when it opens and back to when it closes;
		/// contentPivot holds the resting value.
		/// </summary>
		private const float bottomPivot = -3;
		[Header("Portraits")]
		[SerializeField]
		private GameObject leftPortrait;
		[SerializeField]
		private GameObject rightPortrait;
		[SerializeField]
		private GameObject leftPortraitArrow;
		[SerializeField]
		private GameObject rightPortraitArrow;
		[SerializeField]
		private GameObject leftSpacer;
		[SerializeField]
		private GameObject rightSpacer;

		private ConversationCamera leftCam;
		private ConversationCamera rightCam;
		private GameObject leftParticipant;
		private GameObject rightParticipant;
		private RenderTexture leftPortraitRT;
		private RenderTexture rightPortraitRT;
		[Header("Navigation")]
		[SerializeField]
		private GameObject previousDialogButton;
		[SerializeField]
		private GameObject nextDialogButton;
		[SerializeField]
		private GameObject exitButton;
		private Vector2 contentPivot;
		[SerializeField] private float tweenDuration = 1f;
		/// <summary>
		/// Tween ids from GoKitLite; zero means no tween is running, which is how StopTweens
		/// decides what to stop.
		/// </summary>
		private int animTweenID;
		private int fadeTweenID;
		private Color defaultTextColor;
		private GameObject playerAvatarObject; //< For avatar color comparison

		private Conversation followConversation; //< This will be followed when loading the next conversation segment
		private ConversationSegment currentConversationSegment;
		private string nextConversationSegmentID; //< Can be null
		private bool needToWaitForPlayerReply;
		/// <summary>
		/// Index of the empty dialogue line that shows the reply buttons, or -1 when the current
		/// segment has no replies.
		/// </summary>
		private int repliesAppearOnIndex;

		private List<Button> replyButtons = new List<Button>();
		/// <summary>
		/// Colour taken from the reply button prefab, later dimmed to mark the replies that were
		/// not chosen.
		/// </summary>
		private Color origReplyColor;
		private AudioClip currentLineSoundClip;
		private string currentLineSoundFile;

		private static ConversationSystem _instance;
		/// <summary>
		/// Starts at -1 so that the first assignment of 0 counts as a change and displays the line.
		/// </summary>
		private int _currentDialogueIndex = -1;

		/** Called when conversation starts. */
		public event DefaultDelegate conversationStartCallback;
		/** Called before each conversation end callback. */
		public event DefaultDelegate conversationEndCallback;
		/** Called when conversation ends. */
		private event DefaultDelegate currentConversationEndCallback;

		/** ID of the latest player reply, or null if not available. */
		public string LastPlayerReplyID { get; private set; }


		private void Awake()
		{
			// A later instance replaces the earlier one after logging an error, so Instance always
			// points at the newest one.
			if(_instance!=null)
				Debug.LogError("Several ConversationSystem instances!");
			_instance = this;

			contentPivot = contents.GetComponent<RectTransform>().pivot;
			// Disabling the component stops LateUpdate from reading keys until BeginConversation
			// enables it.
			enabled = false;
			GetComponent<EmptyBlockingGraphic>().raycastTarget = false;
			contents.SetActive(false);
			title.SetActive(false);
			// Kept so that lines spoken by the player avatar can return to the normal text colour
			// after a tinted line.
			defaultTextColor = textBox.GetTextModel().GetComponent<TMP_Text>().color;
		}


		private void OnDestroy()
		{
			_instance = null;
			StopTweens();

			// Release render textures too
			currentConversationSegment = null;
			followConversation = null;
			// The portrait render textures are created lazily in SetParticipantPortraits, so
			// either one may still be null here.
			if(leftPortraitRT != null)
			{
				leftPortraitRT.Release();
				leftPortraitRT = null;
			}
			if(rightPortraitRT != null)
			{
				rightPortraitRT.Release();
				rightPortraitRT = null;
			}
		}


		private void StopTweens()
		{
			// Skips stopping tweens when GoKitLite has no instance, for example during teardown;
			// ids are reset only after a stop.
			if(GoKitLite.HasInstance)
			{
				if(animTweenID > 0)
				{
					GoKitLite.instance.stopTween(animTweenID, false);
					animTweenID = 0;
				}

				if(fadeTweenID > 0)
				{
					GoKitLite.instance.stopTween(fadeTweenID, false);
					fadeTweenID = 0;
				}
			}
		}


		private void LateUpdate()
		{
			// While reply buttons are waiting for a click, the keyboard does nothing, so a key
			// press cannot skip the choice.
			if(needToWaitForPlayerReply)
				return;

			// CanGoBack always returns false, so in practice this branch never runs.
			if(CanGoBack && GInput.GetKeyUp(KeyCode.LeftArrow))
				GoBack();
			else if(CanGoForward && GInput.GetKeyUp(KeyCode.RightArrow) || GInput.GetKeyUp(KeyCode.Space) || GInput.GetKeyUp(KeyCode.Return))
			{
				if(CanGoForward)
					GoForward();
				else
				{
					CloseConversation();
				}
			}
		}


		/// <summary>
		/// Loads the given segment, remembers the conversation so that reply links can follow into
		/// its other segments, then starts the display. Returns false, without showing anything,
		/// when the segment is missing or its text fails to parse.
		/// </summary>
		public bool BeginConversation(Conversation conversation, string segmentID, DefaultDelegate conversationEndCallback = null)
		{
			LastPlayerReplyID = null; // If conversation has a player reply at the beginning, we have the ID only after the user has clicked one

			if(DialogueCount > 0)
				Debug.LogWarning("Already have dialogue lines, they are automatically handled and should not be provided manually!");

			// SwitchConversationSegment rebuilds DialogueLines through ParseDialogue, so any lines
			// that existed before are replaced here.
			if(!SwitchConversationSegment(conversation, segmentID))
				return false;

			followConversation = conversation;

			return BeginConversation(conversationEndCallback);
		}


		/// <summary>
		/// Starts showing whatever DialogueLines currently holds, for example lines that
		/// ParseDialogue set up directly. Returns false when there are no lines.
		/// </summary>
		public bool BeginConversation(DefaultDelegate conversationEndCallback = null)
		{
			LastPlayerReplyID = null; // If conversation has a player reply at the beginning, we have the ID only after the user has clicked one
			nextConversationSegmentID = null;
			// The line clip is destroyed on close, so clearing the cached file name forces the
			// next PlayConversationClip call to load its clip again.
			currentLineSoundFile = null;

			if(DialogueCount == 0)
				return false;

			playerAvatarObject = null;
			// The avatar object is compared with the left participant later, so player lines get a
			// white bubble instead of a camera-based tint.
			if(AvatarNavigator.HasInstance)
				playerAvatarObject = AvatarNavigator.Instance.gameObject;

			PrepareDialogue();

			// Paired with the unsubscribe in CloseConversation; a second BeginConversation without
			// a close in between would subscribe OnEscPressed twice.
			GInput.OnEscapePressedEvent += OnEscPressed;

			// Resets to -1 before assigning 0, so that the setter sees a change and calls
			// DisplayDialogue even when the previous conversation also ended at index 0.
			_currentDialogueIndex = -1;
			CurrentDialogueIndex = 0;
			enabled = true;
			GetComponent<EmptyBlockingGraphic>().raycastTarget = true;
			contents.SetActive(true);
			// Stops any closing slide or fade still running from a previous CloseConversation
			// before the opening tweens start.
			StopTweens();

			RectTransform rt = contents.GetComponent<RectTransform>();
			// Jumps the panel to the off-position pivot and tweens back to the resting pivot over
			// tweenDuration, while the canvas group fades its alpha from 0 to 1.
			rt.pivot = new Vector2(contentPivot.x, bottomPivot);
			Vector2TweenProperty tp = new Vector2TweenProperty(rt, "pivot", contentPivot);
			animTweenID = GoKitLite.instance.propertyTween(tp, tweenDuration).setEaseFunction(GoKitLiteEasing.Exponential.EaseOut).getId();

			CanvasGroup cg = GetComponent<CanvasGroup>();
			cg.interactable = true;
			cg.alpha = 0;
			FloatTweenProperty ftp = new FloatTweenProperty(cg, "alpha", 1);
			fadeTweenID = GoKitLite.instance.propertyTween(ftp, tweenDuration).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).getId();

			// Adjust zoom, unless map has camera volume that disables it
			if(ShouldAdjustZoom())
			{
				MapCamera mapCam = AdventureMap.Instance.MapCamera.GetComponent<MapCamera>();
				// Zooms in by moving the map camera to 75% of its original orbit distance;
				// CloseConversation restores the original distance.
				mapCam.orbitDistance = mapCam.OriginalOrbitDistance * 0.75f;
			}

			if(conversationStartCallback != null)
				conversationStartCallback();

			// Stored after the start callback has run, so a start handler cannot overwrite the end
			// callback for this conversation.
			currentConversationEndCallback = conversationEndCallback;

			return true;
		}


		/// <summary>
		/// Tears down input, audio and the line state right away, but deactivates the panel and
		/// stops the portrait cameras only when the slide-out tween completes.
		/// </summary>
		public void CloseConversation()
		{
			GInput.OnEscapePressedEvent -= OnEscPressed;

			if(!_externalControlMode)
				SoundEngine.Instance.PlayClickEffect();

			enabled = false;
			GetComponent<EmptyBlockingGraphic>().raycastTarget = false;
			playerAvatarObject = null;
			followConversation = null;
			currentConversationSegment = null;
			// The line list is cleared, so DialogueCount is 0 and a later parameterless
			// BeginConversation fails until new lines are parsed.
			DialogueLines.Clear();
			// Only the list is cleared; the reply button objects stay under the text layout until
			// the completion handler calls ClearLayout.
			replyButtons.Clear();

			audioSource.Stop();
			audioSource.clip = null;
			if(currentLineSoundClip != null)
			{
				// The clip came from BaseSoundEngine.LoadClip and is owned here, so it is
				// destroyed rather than just dropped.
				Destroy(currentLineSoundClip);
				currentLineSoundClip = null;
			}

			StopTweens();

			RectTransform rt = contents.GetComponent<RectTransform>();
			Vector2TweenProperty tp = new Vector2TweenProperty(rt, "pivot", new Vector2(contentPivot.x, bottomPivot));
			GoKitLite.Tween tw = GoKitLite.instance.propertyTween(tp, tweenDuration).setEaseFunction(GoKitLiteEasing.Exponential.EaseOut);
			animTweenID = tw.getId();
			tw.setCompletionHandler(delegate(Transform tr) {
				textBox.ClearLayout();
				contents.SetActive(false);
				if(title)
					title.SetActive(false);

				if(leftCam)
					leftCam.StopRendering();
				if(rightCam)
					rightCam.StopRendering();
				leftParticipant = null;
				rightParticipant = null;
			});

			CanvasGroup cg = GetComponent<CanvasGroup>();
			cg.interactable = false;
			FloatTweenProperty ftp = new FloatTweenProperty(cg, "alpha", 0);
			fadeTweenID = GoKitLite.instance.propertyTween(ftp, tweenDuration).setEaseFunction(GoKitLiteEasing.Exponential.EaseOut).getId();

			// Reset zoom, if needed
			if(ShouldAdjustZoom())
			{
				MapCamera mapCam = AdventureMap.Instance.MapCamera.GetComponent<MapCamera>();
				mapCam.orbitDistance = mapCam.OriginalOrbitDistance;
			}

			// The shared end event fires first, then the callback that was passed to this
			// particular BeginConversation.
			if(conversationEndCallback != null)
				conversationEndCallback();

			if(currentConversationEndCallback != null)
			{
				var cb = currentConversationEndCallback;
				currentConversationEndCallback = null; // Clear before call, as might spawn new conversations in the callback
				cb();
			}
		}


		/// <summary>
		/// Escape behaves like the forward keys: it advances a line or closes at the end, and does
		/// nothing while a reply is pending. It returns true in every case.
		/// </summary>
		private bool OnEscPressed()
		{
			if(needToWaitForPlayerReply)
				return true;

			if(CanGoForward)
				GoForward();
			else
				CloseConversation();
			return true;
		}


		/** Setups the player and other participant portraits. Left portrait is usually player
		 * if the participant is player by default, right portrait is for the non-player participant.
		 * Args can be null. */
		public void SetParticipantPortraits(GameObject left, GameObject right)
		{
			// Either argument may be null; that side then has no camera, so PrepareDialogue hides
			// its portrait and CallTriggers sends that side no triggers.
			leftParticipant = left;
			rightParticipant = right;

			// Get portrait cameras
			leftCam = rightCam = null;
			if(left != null)
				leftCam = left.GetComponentInChildren<ConversationCamera>(true);
			if(right != null)
				rightCam = right.GetComponentInChildren<ConversationCamera>(true);

			// Choose portrait resolution: use smaller resolution on mobile platforms with very low
			// quality level
			int rtSize = 256;
			// Halves the size to 128 pixels on mobile when the quality level is below 2; otherwise
			// the size is 256.
			if(Application.isMobilePlatform && QualitySettings.GetQualityLevel() < 2)
				rtSize /= 2;

			// Ensure that we have portrait textures
			if(leftPortraitRT == null)
			{
				leftPortraitRT = new RenderTexture(rtSize, rtSize, 16, RenderTextureFormat.ARGBHalf);
				leftPortraitRT.Create();
				leftPortrait.GetComponentInChildren<RawImage>().texture = leftPortraitRT;
			}

			if(rightPortraitRT == null)
			{
				rightPortraitRT = new RenderTexture(rtSize, rtSize, 16, RenderTextureFormat.ARGBHalf);
				rightPortraitRT.Create();
				rightPortrait.GetComponentInChildren<RawImage>().texture = rightPortraitRT;
			}

			// Start rendering
			if(leftCam != null)
			{
				leftCam.RT = leftPortraitRT;
				leftPortrait.GetComponentInChildren<RawImage>().material = leftCam.portraitMaterial;
				// The left camera renders objects on the "Player" layer and the right camera
				// renders objects on the "3D" layer, as set by the layer constants.
				leftCam.SetupRenderering(left);
				leftCam.TargetLayer = LayerMask.NameToLayer(LEFT_PORTRAIT_LAYER);
			}
			if(rightCam != null)
			{
				rightCam.RT = rightPortraitRT;
				rightPortrait.GetComponentInChildren<RawImage>().material = rightCam.portraitMaterial;
				rightCam.SetupRenderering(right);
				rightCam.TargetLayer = LayerMask.NameToLayer(RIGHT_PORTRAIT_LAYER);
			}
		}


		/// <summary>
		/// Turns segment text into DialogueLines and optionally sets the title. For example,
		/// "(title=Inn)[L]Hi[C:wave]Hello" shows the title "Inn" and splits into the tokens L, Hi,
		/// C:wave and Hello. That gives two lines, and the right-side line carries the trigger
		/// "wave". Returns false when the tokens do not pair up.
		/// </summary>
		public bool ParseDialogue(string dialogue)
		{
			repliesAppearOnIndex = -1;
			int titlePos = dialogue.IndexOf("(title=");
			title.SetActive(false);
			if(titlePos >= 0)
			{
				int endPos = dialogue.IndexOf(")", titlePos);
				// 7 is the length of "(title=", so the title text runs from just after it up to
				// the closing bracket, and the whole marker is then removed from the dialogue.
				int titleStart = titlePos + 7;
				string titleText = dialogue.Substring(titleStart, endPos - titleStart);
				dialogue = dialogue.Remove(titlePos, endPos - titlePos + 1);
				title.GetComponentInChildren<TMP_Text>().text = titleText;
				title.SetActive(true);
			}

			dialogue = dialogue.Trim();

			if(DialogueLines == null)
				DialogueLines = new List<DialogueLine>();
			else
				DialogueLines.Clear();

			textBox.ClearLayout();
			textBox.wordSpacingMul = 1; // Reset to default value for each conversation text

			// Empty text gives zero lines but still counts as success; SwitchConversationSegment
			// then accepts it only if the segment has replies.
			if(string.IsNullOrEmpty(dialogue))
			{
				return true;
			}
			// Whole text is for left side by default
			if(dialogue.IndexOf('[') < 0 && dialogue.IndexOf(']') < 0)
				dialogue = "[L]" + dialogue;

			string[] tokens = dialogue.Split(DIALOGUE_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
			// With empty entries removed, "[L][R]Hi" yields three tokens, and an odd count means
			// some marker has no text, so the whole segment is rejected.
			if(tokens == null || tokens.Length == 0 || tokens.Length % 2 == 1)
			{
				Debug.LogError("Invaliding dialogue syntax:\n" + dialogue);
				title.SetActive(false);
				return false;
			}

			for(int i = 0; i < tokens.Length; i += 2)
			{
				string marker = tokens[i].Trim();
				string[] triggers = null;
				int colonLoc = marker.IndexOf(':');
				// Requires the colon to come after at least one character, so a marker that starts
				// with a colon is not split and falls to the default case below.
				if(colonLoc > 0) // Check if there's a trigger
				{
					triggers = marker.Substring(colonLoc + 1).Split(TRIGGER_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
					marker = marker.Substring(0, colonLoc);
				}
				string markerKey = marker.ToUpperInvariant();
				string text = tokens[i+1].Trim();

				TalkingSide side = TalkingSide.Left;

				switch(markerKey)
				{
					case "L":
					case "P":
						side = TalkingSide.Left; // Player side
						break;

					case "R":
					case "C":
						side = TalkingSide.Right; // Character side
						break;

					// Unknown markers still add a line, spoken from the left side.
					default:
						Debug.LogWarning("Unknown side marker: '" + markerKey + "'! Should be L or P for left side, R or C for right side.");
						break;
				}

				DialogueLines.Add(new DialogueLine(side, text, triggers));
			}

			return true;
		}


		/// <summary>
		/// Hides a portrait whose participant had no ConversationCamera, so only sides with a
		/// rendered portrait are shown.
		/// </summary>
		private void PrepareDialogue()
		{
			leftPortrait.SetActive(leftCam != null);
			rightPortrait.SetActive(rightCam != null);
		}


		private void DisplayDialogue(int index)
		{
			if(index < 0 || index >= DialogueCount)
			{
				Debug.LogError("Invalid dialogue index: " + index);
				return;
			}

			DialogueLine dialogueLine = DialogueLines[index];
			// Stops the previous line's audio even when the new line has no sound of its own.
			audioSource.Stop();

			// Play conversation sound if it exists
			if(dialogueLine.soundFile != null && ResourceList.Instance.ExistsSoundResource(dialogueLine.soundFile))
				PlayConversationClip(dialogueLine.soundFile);

			// Call triggers, if there are some and not already called
			CallTriggers(ref dialogueLine.triggerUsed, dialogueLine.triggers, dialogueLine.talkingPortrait);

			TalkingPortraitSide = dialogueLine.talkingPortrait;

			// Player lines on the left use a white bubble and the default text colour. Other lines
			// are tinted from the speaker's portrait camera. If neither branch matches, the
			// colours from the previous line remain.
			if(TalkingPortraitSide == TalkingSide.Left && leftParticipant == playerAvatarObject)
			{
				bubbleImage.color = Color.white;
				leftPortraitArrow.GetComponent<Image>().color = bubbleImage.color;
				textBox.GetTextModel().GetComponent<TMP_Text>().color = defaultTextColor;
			}
			else if(TalkingPortraitSide == TalkingSide.Left && leftCam != null)
			{
				SetSpeechBubbleColor(leftCam, leftPortraitArrow);
			}
			else if(TalkingPortraitSide == TalkingSide.Right && rightCam != null)
			{
				SetSpeechBubbleColor(rightCam, rightPortraitArrow);
			}
			textBox.LayoutText(dialogueLine.text);

			// Next reply options if this dialogue line has them
			replyButtons.Clear();
			needToWaitForPlayerReply = false;
			// Only the extra empty line that SwitchConversationSegment appends gets reply buttons;
			// each listener captures its own copy of the loop index.
			if(repliesAppearOnIndex == index && currentConversationSegment != null)
			{
				// Add replies
				Transform parent = textBox.GetRowLayout();
				for(int i = 0; i < currentConversationSegment.replies.Count; ++i)
				{
					ConversationReply reply = currentConversationSegment.replies[i];
					GameObject go = GameObject.Instantiate(replyButtonPrefab, parent);
					go.transform.Find("Text").GetComponent<TMP_Text>().text = reply.replyText;
					Button btn = go.GetComponent<Button>();
					int replyIndex = i;
					replyButtons.Add(btn);
					btn.onClick.AddListener(() => SelectReply(replyIndex));
					origReplyColor = btn.image.color;
					Transform soundButtonArea = go.transform.Find("SoundButtonArea");

					string replySoundFile = currentConversationSegment.GetSoundForReply(reply);
					if(ResourceList.Instance.ExistsSoundResource(replySoundFile))
					{
						// Enable dedicated button for playing the sound
						soundButtonArea.GetComponentInChildren<Button>().onClick.AddListener(() => PlayReplySound(replyIndex));
					}
					else
					{
						// Disable sound button altogether
						GameObject.DestroyImmediate(soundButtonArea.gameObject);
					}
				}

				// Counts the children of the row layout after the buttons are added; only more
				// than one child blocks keyboard input and hides the navigation buttons.
				needToWaitForPlayerReply = parent.childCount > 1;
			}

			// Only enable navigation buttons if the dialogue provides multiple lines to read
			if(!needToWaitForPlayerReply && !_externalControlMode)
			{
				previousDialogButton.SetActive(CanGoBack);
				// The next button also appears on the last line when a chosen reply has queued a
				// follow-up segment; the exit button appears whenever the next button does not.
				nextDialogButton.SetActive(nextConversationSegmentID != null || CanGoForward);
				exitButton.SetActive(!nextDialogButton.activeSelf);
			}
			else
			{
				previousDialogButton.SetActive(false);
				nextDialogButton.SetActive(false);
				exitButton.SetActive(false);
			}
		}


		/// <summary>
		/// Records the reply and its follow-up segment, and shows the next button if a segment
		/// follows or the exit button if not. The pending-reply flag stays set, so keys and Escape
		/// remain ignored. Clicking another reply replaces the choice.
		/// </summary>
		private void SelectReply(int replyIndex)
		{
			if(repliesAppearOnIndex < 0)
				return; // We shouldn't even be here!

			ConversationReply reply = currentConversationSegment.replies[replyIndex];
			LastPlayerReplyID = reply.replyID;
			nextConversationSegmentID = reply.nextSegmentID;

			SoundEngine.Instance.PlayClickEffect();

			nextDialogButton.SetActive(!string.IsNullOrEmpty(nextConversationSegmentID));
			exitButton.SetActive(!nextDialogButton.activeSelf);

			// Every reply is dimmed to half alpha of the prefab colour, and then the chosen one is
			// painted in chosenReplyColor.
			Color c = origReplyColor;
			c.a = 0.5f;
			foreach(Button btn in replyButtons)
				btn.image.color = c;
			replyButtons[replyIndex].image.color = chosenReplyColor;
		}


		private void PlayReplySound(int replyIndex)
		{
			string replySoundFile = currentConversationSegment.GetSoundForReply(replyIndex);
			PlayConversationClip(replySoundFile);
		}


		/// <summary>
		/// Loads a clip only when the file name differs from the last one loaded, so replaying the
		/// same line or reply reuses the cached clip. On a load failure it logs a warning and plays
		/// nothing.
		/// </summary>
		private void PlayConversationClip(string soundFile)
		{
			if(soundFile != currentLineSoundFile)
			{
				if(currentLineSoundClip != null)
				{
					audioSource.Stop();
					audioSource.clip = null;
					Destroy(currentLineSoundClip);
					currentLineSoundFile = null;
				}
				currentLineSoundClip = BaseSoundEngine.LoadClip(soundFile);
				if(currentLineSoundClip == null)
				{
					Debug.LogWarning("Could not find conversation sound clip " + soundFile);
					return;
				}
				else
				{
					currentLineSoundFile = soundFile;
				}
			}

			audioSource.clip = currentLineSoundClip;
			audioSource.Play();
		}


		/// <summary>
		/// Makes the given segment current and rebuilds DialogueLines from its text after
		/// player-name replacement. Throws on a null conversation or an empty id, and returns false
		/// when the segment is missing, does not parse, or has neither lines nor replies.
		/// </summary>
		private bool SwitchConversationSegment(Conversation conversation, string segmentID)
		{
			if(conversation == null)
				throw new ArgumentNullException("conversation");

			if(string.IsNullOrEmpty(segmentID))
				throw new ArgumentNullException("segmentID");

			audioSource.Stop();

			currentConversationSegment = conversation.GetConversationSegment(segmentID);
			if(currentConversationSegment == null)
			{
				Debug.LogError("Didn't find conversation segment with ID " + segmentID);
				return false;
			}

			string conversationText = MapQuest.DoPlayerNameReplacement(currentConversationSegment.text);

			if(!ParseDialogue(conversationText))
			{
				Debug.LogError("Failed to parse conversation segment text: " + currentConversationSegment.text);
				return false;
			}

			// Sounds are assigned by line position before any reply line is appended, so the extra
			// reply line never gets a sound.
			for(int i=0; i<DialogueLines.Count; ++i)
				DialogueLines[i].soundFile = currentConversationSegment.GetSoundForLine(i);

			if(currentConversationSegment.HasReplies)
			{
				// Set before the append, so it equals the new line's index; for example, three
				// parsed lines put the replies on index 3, the fourth line.
				repliesAppearOnIndex = DialogueCount;
				DialogueLine extraLine = new DialogueLine(TalkingSide.Left, string.Empty);
				DialogueLines.Add(extraLine);
			}
			else
			{
				if(DialogueLines.Count == 0)
				{
					Debug.LogError("Error in conversation segment " + segmentID + ", empty dialogue and no replies!");
					return false;
				}

				repliesAppearOnIndex = -1;
			}

			return true;
		}


		private void CallTriggers(ref bool triggerUsed, string[] triggers, TalkingSide talkingPortrait)
		{
			if(triggerUsed)
				return;
			
			if(triggers != null && triggers.Length > 0)
			{
				ConversationEvent ce = null;
				// Triggers go to the ConversationEvent of the participant on the speaking side.
				if(talkingPortrait == TalkingSide.Left && leftParticipant != null)
					ce = leftParticipant.GetComponentInChildren<ConversationEvent>();
				else if(talkingPortrait == TalkingSide.Right && rightParticipant != null)
					ce = rightParticipant.GetComponentInChildren<ConversationEvent>();

				if(ce != null)
				{
					foreach(string trigger in triggers)
						ce.HandleTrigger(trigger);
				}

				// The flag is set even when no ConversationEvent was found, so the triggers are
				// not retried later.
				triggerUsed = true;
			}
		}


		/// <summary>
		/// Uses the portrait camera's background hue for the bubble at lightness 0.9, and for the
		/// text at half saturation and lightness 0.2. For example, a background with saturation 0.6
		/// gives a bubble (h, 0.6, 0.9) and text (h, 0.3, 0.2).
		/// </summary>
		private void SetSpeechBubbleColor(ConversationCamera portraitCam, GameObject portraitArrow)
		{
			float h,sl,l;
			portraitCam.GetComponent<Camera>().backgroundColor.ToHSL(out h, out sl, out l);
			l = 0.9f;
			bubbleImage.color = ColorExtensions.HSLToColor(h, sl, l);
			portraitArrow.GetComponent<Image>().color = bubbleImage.color;
			Color c = ColorExtensions.HSLToColor(h, sl * 0.5f, 0.2f);
			textBox.GetTextModel().GetComponent<TMP_Text>().color = c;
		}


		/// <summary>
		/// Returns false when there is no AdventureMap, or when the active camera volume overrides
		/// the distance. That override is read from cameraParams when present, and otherwise from
		/// the volume itself.
		/// </summary>
		private bool ShouldAdjustZoom()
		{
			if(!AdventureMap.HasInstance)
				return false; // Not available etc; don't break!

			MapCameraVolume mapCamVolume = MapCameraVolume.ActiveCameraVolume;
			if(mapCamVolume != null && mapCamVolume.cameraParams != null && mapCamVolume.cameraParams.overrideDistance)
				return false;
			else if(mapCamVolume != null && mapCamVolume.cameraParams == null && mapCamVolume.overrideDistance)
				return false;

			return true;
		}


		public void GoBack()
		{
			SoundEngine.Instance.PlayClickEffect();

			--CurrentDialogueIndex;
		}


		/// <summary>
		/// When a reply has queued a segment, switches to it and shows its first line, or closes
		/// the conversation if the switch fails. Otherwise it steps one line forward; on the last
		/// line the clamp in CurrentDialogueIndex leaves the index unchanged, so nothing is
		/// redrawn.
		/// </summary>
		public void GoForward()
		{
			if(!_externalControlMode)
				SoundEngine.Instance.PlayClickEffect();

			// Check if we should go to next segment
			if(nextConversationSegmentID != null)
			{
				string nextSegmentID = nextConversationSegmentID;
				nextConversationSegmentID = null;
				if(!SwitchConversationSegment(followConversation, nextSegmentID))
				{
					CloseConversation();
					return;
				}

				_currentDialogueIndex = -1;
				CurrentDialogueIndex = 0;
			}
			else
				++CurrentDialogueIndex;
		}


		public List<DialogueLine> DialogueLines { get; set; }
		/// <summary>
		/// Treats a null list as empty; the list stays null until ParseDialogue first runs.
		/// </summary>
		public int DialogueCount { get { return DialogueLines == null ? 0 : DialogueLines.Count; } }
		public TalkingSide TalkingPortraitSide
		{
			get { return _talkingPortraitSide; }
			// Shows only the arrow of the speaking side and keeps both spacers hidden whatever the
			// side.
			set
			{
				_talkingPortraitSide = value;
				leftPortraitArrow.SetActive(value == TalkingSide.Left);
				leftSpacer.SetActive(false);
				rightPortraitArrow.SetActive(value == TalkingSide.Right);
				rightSpacer.SetActive(false);
			}
		}
		TalkingSide _talkingPortraitSide;
		[SerializeField] bool _externalControlMode;

		public static bool HasInstance { get { return _instance != null; } }
		public static ConversationSystem Instance { get { return _instance; } }

		public int CurrentDialogueIndex
		{
			get { return _currentDialogueIndex; }
			// Clamps to the range 0 to DialogueCount-1 and redraws only on a real change, so
			// repeated or out-of-range steps at either end show nothing new.
			set
			{
				int lastIndex = _currentDialogueIndex;
				_currentDialogueIndex = Mathf.Clamp(value, 0, DialogueCount - 1);
				if(lastIndex != _currentDialogueIndex)
					DisplayDialogue(_currentDialogueIndex);
			}
		}

		public bool CanGoBack { get { return false; } }
		/// <summary>
		/// False while a reply is pending and on the last line.
		/// </summary>
		public bool CanGoForward { get { return !needToWaitForPlayerReply && _currentDialogueIndex < DialogueCount - 1; } }

		/// <summary>
		/// One parsed line, holding its side, text, optional triggers and sound, and whether its
		/// triggers have already fired.
		/// </summary>
		public class DialogueLine
		{
			public DialogueLine(TalkingSide side, string text, string[] triggers = null)
			{
				this.talkingPortrait = side;
				this.text = text;
				this.soundFile = null;

				// Trigger names are trimmed one by one, and triggers stays null when none are
				// given.
				if(triggers != null && triggers.Length > 0)
				{
					this.triggers = new string[triggers.Length];
					for(int i=0; i<triggers.Length; ++i)
						this.triggers[i] = triggers[i].Trim();
				}
			}

			public override string ToString()
			{
				return "[" + talkingPortrait + ": " + text + ", triggers:'" + triggers.ArrToString(",") + "']";
			}
			public TalkingSide talkingPortrait;
			public string text;
			public string[] triggers; //< Can be null
			public string soundFile; //< Can be null
			public bool triggerUsed; //< Used to indicate that triggers have been already processed
		}
	}
}
