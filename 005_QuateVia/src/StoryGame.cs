/*
 * Runs a story trial. Each trial item becomes a tappable text object in one horizontal row, and
 * the whole row is shrunk together when it is wider than the canvas. A coroutine then walks the
 * items in order, highlighting each word, showing its picture and playing its sound before moving
 * on. When the full pass ends, skip and replay are enabled, and tapping a word or pressing replay
 * reuses the same highlight-and-play coroutine. The shared clickCount lets a later call own the
 * highlight, so an earlier call that finishes does not clear it.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.sound;
using QuateVia.ui;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Text;

public class StoryGame : BaseTrialGame
{
	[Header("StoryGame")]
	public GameObject textPrefab;
	public RectTransform itemTextPanel;
	public RectTransform highlightPanel;
	public Image image;
	public GameObject skipButton;
	[SerializeField] private Color[] wordColors = null;

	private List<StoryItemHolder> textItems;
	private int       colorIndex;
	private float	  fontSize		   = 70;
	private float	  wordSpacing;
	private bool	  highlightItems   = true;
	private bool	  canSkip          = false;
	private int clickCount = 0;
	private bool wordWrapItems = false;

	public GameObject StoryReplayButton;
	/// <summary>
	/// Returns a fixed level so the game can be launched for testing. Two IDs get levels built
	/// inline from raw content lines, three more load named demo levels, and any other ID throws.
	/// </summary>
	public override QuateVia.levels.GameLevel GetLevelForTesting()
	{
		switch (LaunchConfig.Instance.gameID)
		{
			case GameID.JIRGM:
				{
					QuateVia.levels.GameLevel level = new QuateVia.levels.GameLevel("StoryGame");
					level.settings.trialSettings.soundFolder = "tarinat/Tarina13";
					level.settings.theme = "aarresaari";
					level.settings.background = "Backgrounds/HauntedHouse.jpg";

					level.contentRawData.Add("group:");
					level.contentRawData.Add("Sa-lis-sa");
					level.contentRawData.Add("on");
					level.contentRawData.Add("hil-jais-ta. tositositositositosipitkäsana. Diibadaaba. JEEJEE! Tää varmaan pitäis pienentyä.");
					level.contentRawData.Add("frame image=\"tarinat/Tarina13/Lause1/frame.png\"");
					level.contentRawData.Add("group:");
					level.contentRawData.Add("Yht-äk-kiä");
					level.contentRawData.Add("kuu-luu");
					level.contentRawData.Add("ko-li-naa.");
					level.contentRawData.Add("frame image=\"tarinat/Tarina13/Lause2/frame.png\"");
					return level;
				}

			case GameID.SE:
				{
					QuateVia.levels.GameLevel level = new QuateVia.levels.GameLevel("StoryGame");
					level.settings.trialSettings.soundFolder = "susi-aasi-tarinat/Tarina13";
					level.settings.theme = "aarresaari";
					level.settings.background = "Backgrounds/HauntedHouse.jpg";

					level.contentRawData.Add("group:");
					level.contentRawData.Add("Sa-lis-sa");
					level.contentRawData.Add("on");
					level.contentRawData.Add("hil-jais-ta...");
					level.contentRawData.Add("frame image=\"susi-aasi-tarinat/Tarina13/Lause1/frame.png\"");
					level.contentRawData.Add("group:");
					level.contentRawData.Add("Yht-äk-kiä");
					level.contentRawData.Add("kuu-luu");
					level.contentRawData.Add("ko-li-naa.");
					level.contentRawData.Add("frame image=\"susi-aasi-tarinat/Tarina13/Lause2/frame.png\"");
					return level;
				}
			case GameID.JIRES:
				return QuateVia.levels.GameLevels.Instance.GetLevel("Stream 11:Level 6Demo", true);

			case GameID.SIS:
			case GameID.CHE:
				return QuateVia.levels.GameLevels.Instance.GetLevel("Stream 1:Level 1Demo", true);

			case GameID.ENAT:
				return QuateVia.levels.GameLevels.Instance.GetLevel("Stream 1:Level 3 Jingle AT", true);

			default:
				throw new System.NotImplementedException("StoryGame can't be tested with random items!");
		}
	}

	protected override void Start()
	{
		base.Start();
		// Uses the serialized button if one is set, otherwise an existing scene object named
		// ReplayButton, otherwise a new instance from Resources. That instance is renamed because
		// Instantiate adds "(Clone)" to the name.
		if (StoryReplayButton == null)
		{
			StoryReplayButton = GameObject.Find("ReplayButton");
			if (StoryReplayButton == null)
			{
				StoryReplayButton = Instantiate(Resources.Load("GUI/ReplayButton")) as GameObject;
				StoryReplayButton.name = "ReplayButton";
			}
		}

		StoryReplayButton.GetComponent<Button>().onClick.AddListener(() =>
		{
			ReplayStimuli();
		});

		UseTemplateBackground();

		// The panel's original spacing is cached here because GenerateTrial may shrink it. Each
		// trial then scales from this base and not from the previous trial's shrunk value.
		wordSpacing = itemTextPanel.gameObject.GetComponent<HorizontalLayoutGroup>().spacing;
		textItems = new List<StoryItemHolder>();

		fontSize		= GetModuleParam(ModuleParams.fontSize, fontSize);
		highlightItems	= GetModuleParam(ModuleParams.highlightItems, highlightItems);
		wordWrapItems = GetModuleParam(ModuleParams.wordWrapItems, wordWrapItems);
		// With wrapping on, both anchors are set to the same point, which pins the skip button to
		// the right edge at 60% of the height.
		if (wordWrapItems)
		{
			RectTransform rt = skipButton.transform as RectTransform;
			rt.anchorMax = new Vector2(1f, 0.6f);
			rt.anchorMin = new Vector2(1f, 0.6f);
		}

		PlayLevelInstructionsAndStartTrial(0.5f);
	}

	protected internal override List<TrialItem> GenerateTrial()
	{
		StoryReplayButton.SetActive(false);
		textItems.Clear();
		itemTextPanel.gameObject.SetActive(true);
		float totalTxtLength = 0;

		var trialItems = activeTrial.Items;
		for (int i = 0; i < trialItems.Count; i++)
		{
			var item = trialItems[i];

			// MODEL and POSTVIEW items are kept with a null text, so the playback loop still plays
			// their sound and image without adding a word to the row.
			if (item.itemType == ItemType.MODEL || item.itemType == ItemType.POSTVIEW)
			{
				textItems.Add(new StoryItemHolder(item, null));
				continue;
			}

			var textObject = Instantiate(textPrefab);
			TextMeshProUGUI text = textObject.GetComponent<TextMeshProUGUI>();
			ItemFactory.SetOverrideFont(text, activeTrial.OverrideFont);
			string txt = item.RichText;
			// Syllable hyphens are removed and the text is prefixed with a black color tag. The
			// highlight later turns the word white by overriding color tags.
			txt = "<#000000>" + txt.Replace("-","");
			if (QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetLetterCase() == ItemCase.UPPER)
			{
				txt = txt.ToUpperInvariant();
			}
			text.text = txt;
			text.enableWordWrapping = wordWrapItems;
			if (wordWrapItems)
			{
				HorizontalLayoutGroup hlg = itemTextPanel.GetComponent<HorizontalLayoutGroup>();
				hlg.childForceExpandHeight = false;
				hlg.childForceExpandWidth = false;
				text.enableAutoSizing = false;
				text.fontSize = fontSize;
			}

			textObject.transform.SetParent(itemTextPanel, false);

			// The size is measured after parenting. With wrapping on, only the width is fixed and
			// the height is left to the layout.
			Vector2 itemSize = text.GetPreferredValues();
			float length = itemSize.x;

			LayoutElement le = textObject.GetComponent<LayoutElement>();
			if (!wordWrapItems)
			{
				le.preferredHeight = itemSize.y;
			}
			le.preferredWidth = itemSize.x;

			// Adds one spacing per gap between words. For example, three words 200 wide with
			// spacing 20 give 640.
			totalTxtLength += length;

			if (i < trialItems.Count-1)
			{
				totalTxtLength += wordSpacing;
			}

			StoryItemHolder holder = new StoryItemHolder(item, text);
			textItems.Add(holder);

			StoryItemObject sio = textObject.AddComponent<StoryItemObject>();
			sio.Setup(holder, this);
		}

		itemTextPanel.GetComponent<Image>().enabled = itemTextPanel.childCount > 1;
		
		// ratio is 95% of the canvas width divided by the row width. For example, canvas 1920 and
		// row 2400 give 1824/2400 = 0.76, so spacing, widths and, without wrapping, heights and
		// font sizes all shrink by 0.76. With no words the total is 0, the division gives
		// infinity, and the else branch only restores the cached spacing.
		float ratio = QuateVia.ui.GUIHandler.FindUGUIHolder().GetComponentInChildrenRecursive<Canvas>().GetComponent<RectTransform>().sizeDelta.x * 0.95f / totalTxtLength;
		if (ratio < 1)
		{
			itemTextPanel.gameObject.GetComponent<HorizontalLayoutGroup>().spacing = wordSpacing * ratio;
			for (int i = 0; i < textItems.Count; i++)
			{
				if (textItems[i].text != null)
				{
					textItems[i].text.GetComponent<LayoutElement>().preferredWidth *= ratio;
					if (!wordWrapItems)
					{
						textItems[i].text.GetComponent<LayoutElement>().preferredHeight *= ratio;
						textItems[i].text.fontSize *= ratio;
					}
				}
			}
		}
		else
		{
			itemTextPanel.gameObject.GetComponent<HorizontalLayoutGroup>().spacing = wordSpacing;
		}

		// Playback is started but not awaited, so the items are returned while the coroutine runs.
		StartCoroutine(PlaySoundsRoutine());

		if (GetModuleParam(ModuleParams.alwaysShowSkipButton,false))
		{
			if (skipButton)
			{
				skipButton.SetActive(true);
			}
		}
		return trialItems;
	}

	protected internal override void ReplayStimuli()
	{
		// Replay is ignored while sounds are still queued, so a second pass cannot start on top of
		// the first.
		if (!trialSoundEngine.HasQueuedSounds()) StartCoroutine(PlaySoundsRoutine());
	}

	/// <summary>
	/// Plays one item. Taps pass true and are refused until the first full pass has set canSkip;
	/// the playback loop passes false. Each call bumps clickCount and keeps its own copy, and at
	/// the end it clears the highlight only if no newer call started in the meantime.
	/// </summary>
	IEnumerator HighlightAndPlayText(bool refuseIfSentenceStillPlaying, TextMeshProUGUI text, TrialItem item)
	{
		if (refuseIfSentenceStillPlaying && !canSkip) {
			yield break;
		}
		// Stopping all sounds first cuts off whatever item or tapped word was playing before.
		trialSoundEngine.StopAllSounds(true);
		clickCount++;
		int tempClickCount = clickCount;

		// Disable highlight on all texts
		for (int i = 0; i < textItems.Count; ++i) {
			var textHolder = textItems [i];
			if (textHolder.text != null) {
				textHolder.text.overrideColorTags = false;
			}
		}

		// The highlight panel takes the word's preferred width plus 25 and its preferred height,
		// and moves onto the word. Overriding the color tags lets the white color replace the
		// black tag.
		if (text != null && highlightItems) {
			highlightPanel.gameObject.SetActive (true);
			RectTransform txtTransform = (RectTransform)text.transform;
			highlightPanel.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, UnityEngine.UI.LayoutUtility.GetPreferredWidth (txtTransform) + 25);
			highlightPanel.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, UnityEngine.UI.LayoutUtility.GetPreferredHeight (txtTransform));
			highlightPanel.position = txtTransform.position;
			text.overrideColorTags = true;
			text.color = Color.white;
		} else {
			highlightPanel.gameObject.SetActive (false);
		}

		// A four-character .png or .jpg ending is stripped before the sprite lookup. An item
		// without an image leaves the previous picture showing.
		if (item.Image != null) {
			string img = item.Image;
			if (img.EndsWith (".png") || img.EndsWith (".jpg")) {
				img = img.Substring (0, img.Length - 4);
			}
			image.sprite = QuateVia.ResourceList.Instance.GetSprite (img);
			image.enabled = true;
		}

		if (item.HasItemSound) {
			if (item.FirstItemSound != null) {
				PlayingSound sound = trialSoundEngine.LoadAndPlay (item.FirstItemSound, 1f);
				if (sound != null && sound.length > 0) {
					// Waits for the sound's length, then keeps waiting while the engine still
					// plays, unless the test robot is active.
					yield return new WaitForSeconds (GetWait(sound.length));
					while (trialSoundEngine.IsPlaying() && !QuateVia.Ekapeli.EkapeliInstance.testRobotActive)
						yield return null;
				}
			} else {
				yield return new WaitForSeconds(1f);
			}

			// After each word comes a pause: 1.3 s if the word ends in a full stop, otherwise 0.6
			// s plus 0.06 s per character. For example, 10 characters give 1.2 s.
			if (item.RichText.EndsWith (".")) {
				yield return new WaitForSeconds (GetWait(1.3f));
			} else {
				yield return new WaitForSeconds (GetWait(0.6f + item.RichText.Length * 0.06f)); 
			}
		} else {
			yield return new WaitForSeconds (0.5f);
		}

		if (clickCount == tempClickCount) {
			if (text != null) {
				text.overrideColorTags = false;
			}
			highlightPanel.gameObject.SetActive (false);
		}
	}

	IEnumerator PlaySoundsRoutine()
	{
		StoryReplayButton.SetActive(false);

		if (QuateVia.game.GameSettings.logging.fullLogs)
			QuateVia.game.Logging.GameLogger.instance.LogTrialEvent(QuateVia.game.Logging.GameLogEventType.TrialSoundStart);

		// Defers the loop by one frame. Items then play strictly in order because each
		// HighlightAndPlayText is awaited before the next one starts.
		yield return null;

		for (int i = 0; i < textItems.Count; ++i) {
			var textHolder = textItems [i];
			yield return StartCoroutine (HighlightAndPlayText (false, textHolder.text, textHolder.item));
		}

		if (QuateVia.game.GameSettings.logging.fullLogs)
			QuateVia.game.Logging.GameLogger.instance.LogTrialEvent(QuateVia.game.Logging.GameLogEventType.TrialSoundEnd);

		// Only after a complete pass do skip, replay and tapping on words become available.
		highlightPanel.gameObject.SetActive(false);
		skipButton.SetActive(true);
		canSkip = true;
		StoryReplayButton.SetActive(true);
	}

	/// <summary>
	/// Shortens waits for test robot runs to a tenth, so 1.3 s becomes 0.13 s.
	/// </summary>
	float GetWait(float time)
	{
		if (QuateVia.Ekapeli.EkapeliInstance.testRobotActive) return time * 0.1f;
		return time;
	}

	/// <summary>
	/// Stops every coroutine on the game, including an unfinished pass, before ending the trial.
	/// canSkip is reset, so taps are refused until the next pass completes. The highlight panel is
	/// spared when the row's children are destroyed because it can sit under the same panel.
	/// </summary>
	internal override void SkipTrial()
	{
		Debug.Log("Skiptrial");
		base.StopAllCoroutines();
		trialSoundEngine.StopAllSounds (true);
		canSkip = false;
		image.sprite = null;
		image.enabled = false;
		for (int i = itemTextPanel.childCount - 1; i >= 0; i--)
		{
			if (itemTextPanel.GetChild(i) != highlightPanel)
			{
				Destroy(itemTextPanel.GetChild(i).gameObject);
			}
		}
		itemTextPanel.gameObject.SetActive(false);
		trialBehaviour.EndTrial();
		skipButton.SetActive(false);
	}

	/// <summary>
	/// Stops coroutines, this trial's sounds and the global sound engine before the base class ends
	/// the level, so no sentence keeps playing afterwards.
	/// </summary>
	protected internal override void EndLevel(float waitTime = 0.5f)
	{
		base.StopAllCoroutines ();
		trialSoundEngine.StopAllSounds(false);
		QuateVia.sound.SoundEngine.Instance.StopAllSounds(false);
		base.EndLevel(waitTime);
	}

	string ColorHyphenate(string text)
	{
		StringBuilder sb = new StringBuilder();

		string[] sentenceItems = text.Split('-');

		for (int i = 0; i < sentenceItems.Length; ++i) 
		{
			sb.Append("<#");
			sb.Append(ColorUtility.ToHtmlStringRGB(wordColors[colorIndex % wordColors.Length]));
			sb.Append('>');
			sb.Append(sentenceItems[i]);

			if (i < sentenceItems.Length - 1) {
				sb.Append("<#000000>·");
			}
		}
		++colorIndex;

		return sb.ToString();
	}

    internal override void SetTestRobotActive(bool testRobotActive)
    {
        HandleAudioSpeed();
    }

    /// <summary>
    /// Added to each word object so that pressing the word replays it. Selectable supplies the
    /// interactable check.
    /// </summary>
    public class StoryItemObject : Selectable, IPointerDownHandler
    {
        private StoryGame storygame;
        private StoryGame.StoryItemHolder sih;

        public void Setup(StoryItemHolder storyitemholder, StoryGame game)
        {
            this.storygame = game;
            this.sih = storyitemholder;
        }

        private StoryItemHolder GetStoryItemHolder()
        {
            return sih;
        }
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!IsInteractable()) return;

            // The coroutine runs on the word's own object, so it ends if that object is destroyed.
            if (!storygame.trialSoundEngine.HasQueuedSounds())
                StartCoroutine(storygame.HighlightAndPlayText(true, sih.text, sih.item));
        }
    }

    protected override void Update()
    {
        base.Update();
        // When the test robot runs, the trial is skipped as soon as the first pass has made
        // skipping possible.
        if (canSkip && QuateVia.Ekapeli.EkapeliInstance.testRobotActive)
        {
            SkipTrial();
        }
    }

    public enum ModuleParams{
		[Template(typeof(float))] fontSize,
		[Template(typeof(bool))] coloredHyphenation,
		[Template(typeof(bool))] alwaysShowSkipButton,
		[Template(typeof(bool))] highlightItems,
		[Template(typeof(bool))] wordWrapItems
	}

	/// <summary>
	/// Pairs a trial item with its text object. The text is null for MODEL and POSTVIEW items,
	/// which have no word in the row.
	/// </summary>
	public class StoryItemHolder{
		public StoryItemHolder(TrialItem item, TextMeshProUGUI tmp)
		{
			this.item = item;
			this.text = tmp;
		}

		public TrialItem item;
		public TextMeshProUGUI text;
	}
}
