/*
 * Runs the flashing-words trial. Each trial writes the target word into a hidden text and builds
 * one button per answer category. On a schedule it then shows a bullet mask, then the real word
 * for the adaptation's presentation time (whole, or one letter at a time), then the mask again
 * together with the answer panel. The trialAnimPlaying flag stays true from scheduling until the
 * word is hidden, and the trial behaviour waits on it before clearing items. After a level, the
 * ending routine turns presentation times into speeds and shows them on two gauges, with a badge
 * when a previous record is beaten.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.levels;
using QuateVia.sound;
using TMPro;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.flashingwords
{
public class FlashingWordsGame : BaseTrialGame
{
    [Header("Flashing Words")]
    [SerializeField]
    GameObject wordPanel;
    [SerializeField]
    TMP_Text wordText;
    [SerializeField]
    RectTransform answerPanel;
    [SerializeField]
    GameObject recordPanel;
    [SerializeField]
    Speedometer newRecordMeter;
    [SerializeField]
    Speedometer oldRecordMeter;
    [SerializeField]
    GameObject newRecordBadge;
    [SerializeField]
    AudioClip newRecordSound;
    [Header("Countdown")]
    [SerializeField]
    Countdown countdown;
    [Header("Default icons")]
    [SerializeField]
    Sprite correctSprite;
    [SerializeField]
    Sprite wrongSprite;

    public enum ModuleParams
    {
        [Template(typeof(TrialType))]
        trialType,
        [Template(typeof(bool))]
        dynamicSpeedMeterRange,
        [Template(typeof(float))]
        speedMeterRangeMin,
        [Template(typeof(float))]
        speedMeterRangeMax,
    }

    public enum TrialType
    {
        FlashWords,
        FlashLetters,
    }
    
    /// <summary>
    /// Chosen per level in Start; FlashLetters changes only how ShowWord presents the word.
    /// </summary>
    TrialType trialType = TrialType.FlashWords;
    FlashingWordsAdaptation flashAdaptation;

    UIItemFactory itemFactory;
    Dictionary<string, Sprite> spriteMap;

    private bool dynamicSpeedMeterRange = true;
    /// <summary>
    /// Fixed gauge range, used only when dynamicSpeedMeterRange is false.
    /// </summary>
    private float speedMeterRangeMin;
    private float speedMeterRangeMax = 5f;
    /// <summary>
    /// Shared one-second wait for the ending routine; AnimateLetters builds its own local wait with
    /// the same name.
    /// </summary>
    private WaitForSeconds wait = new WaitForSeconds(1f);

    /// <summary>
    /// Builds a level from the content file with forceWordLength set to 0, plus the feedback test
    /// settings.
    /// </summary>
    public override GameLevel GetLevelForTesting()
    {
        GameLevel level = new GameLevel("FlashingWords");
        
        level.settings.adaptationSettings.AddAdaptationParam(
            FlashingWordsAdaptation.AdaptationParams.contentFile, "levels/FlashingWordsContent.txt");
        level.settings.adaptationSettings.AddAdaptationParam(FlashingWordsAdaptation.AdaptationParams.forceWordLength, 0);
            
        ApplyFeedbackTestSettings(level);
        
        return level;
    }

    protected override void Start()
    {
        base.Start();

        // Each parameter falls back to the field's current value, which is passed as the default.
        trialType = GetModuleParam<TrialType>(ModuleParams.trialType, trialType);
        dynamicSpeedMeterRange = GetModuleParam<bool>(ModuleParams.dynamicSpeedMeterRange, dynamicSpeedMeterRange);
        speedMeterRangeMin = GetModuleParam<float>(ModuleParams.speedMeterRangeMin, speedMeterRangeMin);
        speedMeterRangeMax = GetModuleParam<float>(ModuleParams.speedMeterRangeMax, speedMeterRangeMax);
        
        // The rest of the class reads target, timing and record data through this cast, so any
        // other adaptation type stops the game here.
        flashAdaptation = adaptation as FlashingWordsAdaptation;
        if (flashAdaptation == null)
            throw new InvalidOperationException("FlashingWordsGame needs FlashingWordsAdaptation! Adaptation is " + adaptation);
        
        itemFactory = (UIItemFactory) trialItemFactory;

        // Destroy already existing answer area objects
        // (this could happen on a long load time that allows trial generation before height
        // determination of the answer area, thus generating target count too many objects)
        for (int i = answerPanel.childCount-1; i >= 0; i--)
            DestroyImmediate(answerPanel.GetChild(i).gameObject);
        
        // Both panels, the record panel and the badge start hidden; GenerateTrial and the ending
        // routine reveal them.
        SetPanelVisibility(false, false);
        recordPanel.SetActive(false);
        newRecordBadge.SetActive(false);
    }

    void SetPanelVisibility(bool wordPanel, bool answerPanel)
    {
        this.wordPanel.SetActive(wordPanel);
        this.answerPanel.gameObject.SetActive(answerPanel);
    }

    /// <summary>
    /// Builds the answer buttons, then schedules the presentation and returns the active trial's
    /// items unchanged.
    /// </summary>
    protected internal override List<TrialItem> GenerateTrial()
    {
        List<TrialItem> trialItems = activeTrial.Items;
        
        // Turns the items canvas back on, since OnSetTrialItemsVisible may have turned it off.
        Canvas itemsCanvas = itemFactory.ItemsGroup.GetComponent<Canvas>();
        if (itemsCanvas != null)
            itemsCanvas.enabled = true;
        
        // create objects
        foreach (TrialItem item in trialItems)
        {
            if (item.itemType == ItemType.MODEL)
            {
                // The model item's text is set now but kept invisible until ShowMaskedWord enables
                // it.
                wordText.text = item.RichText;
                wordText.enabled = false;
                continue;
            }
            
            if (item.itemType != ItemType.ANSWER)
                continue;

            // find adaptation category that that answer item
            
            // check if category has an icon to display (answer item name is defined in the level content)
            FlashingWordsAdaptation.Category category = flashAdaptation.GetCategory(item.name);
            if (category == null)
            {
                Debug.LogError("Didn't find category for item " + item + "!");
                continue;
            }
            
            // The image is cleared while the factory builds the object and restored afterwards.
            // The factory receives an item with no image, and the sprite is picked below from the
            // category instead.
            string itemIcon = item.Image;
            item.Image = null;
            UITrialObject itemObj = itemFactory.CreateItem(item) as UITrialObject;
            Button itemObjButton = itemObj.GetComponentInChildren<Button>();
            itemObjButton.onClick.RemoveAllListeners();
            itemObjButton.onClick.AddListener(()=>ItemClicked(itemObj));
            itemObj.gameObject.StopPulseAnimation();
            item.Image = itemIcon;

            // Items with no image keep their button but get no picture.
            if (string.IsNullOrEmpty(itemIcon))
                continue;
                
            // pictures
            if (category.Icon.EqualsIgnoreCase("CORRECT"))
            {
                // "correct" answer
                itemObj.itemImage.sprite = correctSprite;
            }
            else if (category.Icon.EqualsIgnoreCase("WRONG"))
            {
                // "wrong" answer
                itemObj.itemImage.sprite = wrongSprite;
            }
            else
            {
                // other icons
                Sprite spriteTemp = null;
                // The map is created on the first custom icon. A new map is empty, so the lookup
                // is skipped that one time.
                if (spriteMap == null)
                    spriteMap = new Dictionary<string, Sprite>();
                else
                    spriteMap.TryGetValue(category.Icon, out spriteTemp);
                
                // A null result from resources is stored too, but because the test is on null,
                // such an icon is fetched from resources again on every later trial.
                if (spriteTemp == null) // if not found in dict, try grabbing it from our resources
                {
                    spriteTemp = ResourceList.Instance.GetSprite(category.Icon);
                    spriteMap[category.Icon] = spriteTemp; // add to dict so we don't do this multiple times
                }

                itemObj.itemImage.sprite = spriteTemp;
            }

            itemObj.itemImage.gameObject.SetActive(true);
        }

        // The countdown runs only before the first trial shown. ShowMaskedWord deactivates it, so
        // later trials use the 0.2 s delay.
        if (adaptation.trialsShown == 1)
            countdown.Activate();

        // Example: with a countdownTime of 3, the mask appears at 3 s and the real word at 3.5 s.
        float delay = countdown.gameObject.activeSelf ? countdown.countdownTime : 0.2f;
        // Stays true until HideWord runs or ShowWord skips the presentation; the trial behaviour
        // waits for it to clear before fading items.
        trialBehaviour.trialAnimPlaying = true;
        SetPanelVisibility(true, false);
        EventScheduler.Instance.ScheduleEvent(ShowMaskedWord, delay);
        // Read now, so the time that is scheduled and logged is the one in force when the trial
        // was built.
        float presentationTime = flashAdaptation.WordPresentationTimeSeconds;
        EventScheduler.Instance.ScheduleEvent(()=>ShowWord(presentationTime), delay + 0.5f);
        
		if (GameSettings.logging.fullLogs)
			GameLogger.instance.LogTrialEvent(GameLogEventType.AdaptationParams, 
                new LogEventParameter("presentationTime", presentationTime));
        
        return trialItems;
    }

    /// <summary>
    /// Hides the countdown and shows the bullet mask for half a second before the real word.
    /// </summary>
    void ShowMaskedWord()
    {
        countdown.gameObject.SetActive(false);
        wordText.enabled = true;
        MaskWord();
    }

	void ShowWord(float presentationTime)
    {
        // Resets the spacing that MaskWord widened, so the real word renders at normal spacing.
        wordText.characterSpacing = 0f;
		wordText.text = flashAdaptation.CurrentTarget.word;

        // A zero or negative time skips the flash: the plain word stays visible, the flag clears
        // and the answers appear at once.
        if (presentationTime <= 0)
        {
            // word is forced to be tremendously small,
            // let's skip the whole presentation
            trialBehaviour.trialAnimPlaying = false;
            SetPanelVisibility(true, true);
            return;
        }
		
		if (GameSettings.logging.fullLogs)
			GameLogger.instance.LogTrialEvent(GameLogEventType.TrialAnimationStart);

        // In letter mode the total time is tripled and then split evenly. Example: 0.1 s becomes
        // 0.3 s, so each letter of a three-letter word shows for 0.1 s.
        if (trialType == TrialType.FlashLetters)
        {
            // animate through letters at the presentation time:	
            presentationTime *= 3;
			StartCoroutine(AnimateLetters(flashAdaptation.CurrentTarget.word, presentationTime));
        }
        else
        {
            // flash the word at the presentation time:
            EventScheduler.Instance.ScheduleEvent(HideWord, presentationTime);
        }

        if (Game.IsDebugBuild)
            Debug.Log(" - Displaying " + flashAdaptation.CurrentTarget + " for " + (presentationTime*1000) + " ms.");
    }

    /// <summary>
    /// Ends the presentation: clears the animation flag, opens the answer panel and puts the mask
    /// back, which stays until the next trial.
    /// </summary>
    void HideWord()
    {
		if (GameSettings.logging.fullLogs)
			GameLogger.instance.LogTrialEvent(GameLogEventType.TrialAnimationEnd);
		
		// masks the word (to extend the visibility a bit)
        trialBehaviour.trialAnimPlaying = false;
        SetPanelVisibility(true, true);
        MaskWord();
    }

    /// <summary>
    /// Replaces the word with one bullet per character and widens the spacing so the bullets span
    /// about the word's width. Example: word width 100, bullets 60, 5 letters gives (40 / 4) × 0.5
    /// − 2 = 3.
    /// </summary>
    private void MaskWord()
    {
        string wordToMask = flashAdaptation.CurrentTarget.word;
        
        // buf is one static builder shared by every method, so each user empties it before
        // building.
        buf.Length = 0;
        for (int i = 0; i < wordToMask.Length; ++i)
            buf.Append('•');

        string maskedWord = buf.ToString();
        Vector2 maskSize = wordText.GetPreferredValues(maskedWord);
        Vector2 wordSize = wordText.GetPreferredValues(wordToMask);

        wordText.text = maskedWord;
            
        // fill the character gaps with the masks:
        float diff = wordSize.x - maskSize.x;
        wordText.characterSpacing = wordToMask.Length > 1 ? (diff / (wordToMask.Length-1) * 0.5f) - 2f : 0f;
    }

	/// <summary>
	/// Shows one letter at a time in place. TextMeshPro alpha tags make the other letters fully
	/// transparent while they still take up space, so each letter sits where it belongs in the full
	/// word. For "cat" at i = 1 the text is &lt;alpha=#00&gt;c&lt;alpha=#ff&gt;a&lt;alpha=#00&gt;t.
	/// </summary>
	IEnumerator AnimateLetters(string word, float presentationTime)
	{
		// Seconds per letter: the total time divided by the word length.
		float ms = presentationTime / word.Length;
		WaitForSeconds wait = new WaitForSeconds(ms);

		for (int i=0;i<word.Length;i++)
		{
            buf.Length = 0;
            if (i > 0)
                buf.Append("<alpha=#00>");

            int j;
            for (j=0;j<i;j++)
                buf.Append(word[j]);
            buf.Append("<alpha=#ff>");
            buf.Append(word[j]);
            // After the last letter there is nothing left to hide, so no closing tag is added.
            if (j < word.Length-1)
                buf.Append("<alpha=#00>");
            for (j=i+1;j<word.Length;j++)
                buf.Append(word[j]);
            
            wordText.SetText(buf);

			yield return wait;
		}
		
		// aand back to the basic word text, if we need to show it further
		HideWord();
	}
    
    /// <summary>
    /// Hides both word and answer panels once the base class has ended the level.
    /// </summary>
    protected internal override void EndLevel(float waitTime = 0.5f)
    {
        base.EndLevel(waitTime);
        SetPanelVisibility(false, false);
    }
    
    /// <summary>
    /// Debug text: the target, then the presentation time in ms with one decimal; for example,
    /// 0.0425 s gives "42.5 ms".
    /// </summary>
    protected override string GetTrialInfoString()
    {
        buf.Length = 0;
        buf.AppendLine(flashAdaptation.CurrentTarget.ToString());
        buf.Append("Presentation time: ");
        buf.Append((flashAdaptation.WordPresentationTimeSeconds * 1000f).ToString("0.0"));
        buf.AppendLine(" ms");
        return buf.ToString();
    }

    /// <summary>
    /// Shows the record screen after a level; the base flow continues once this routine finishes.
    /// </summary>
    protected override IEnumerator PlayEndingAnimationRoutine()
    {
        // Nothing is shown when the level was skipped or the time was forced to zero.
        if (levelWasSkipped || flashAdaptation.WordPresentationTimeSeconds <= 0)
            yield break;
        
        yield return wait;
        
        // With a fixed presentation time the routine ends after the one-second wait, so no gauges
        // appear.
        if (flashAdaptation.FixedPresentationTime)
            yield break;
        
        if (flashAdaptation.MadeNewRecord)
            PlayVictorySequence(true, playerAvatar.GetComponentInChildren<Animator>(), "Dance");
        
        SetPanelVisibility(false, false);
        recordPanel.SetActive(true);
        
        // Speed is 1 / √time, so shorter times score higher. Example: 0.25 s gives 2 and 0.5 s
        // gives about 1.414; with no previous record the old speed is 0.
        float newSpeed = 1f / Mathf.Pow(flashAdaptation.WordPresentationTimeSeconds, .5f);
        float oldSpeed = flashAdaptation.PreviousRecordTimeSeconds > 0
            ? 1f / Mathf.Pow(flashAdaptation.PreviousRecordTimeSeconds, .5f)
            : 0f;

        Debug.LogWarning(" CUR SPEED: " + newSpeed + ", time: " + (flashAdaptation.WordPresentationTimeSeconds * 1000) + " ms\n" + 
                         "PREV SPEED: " + oldSpeed + ", time: " + (flashAdaptation.PreviousRecordTimeSeconds * 1000) + " ms");
        
        float min, max;
        if (dynamicSpeedMeterRange)
        {
            // Example with speeds 2 and 1.414: min = max(0, floor(1.414 − 0.75)) = 0 and max =
            // ceil(2 + 0.25) = 3.
            min = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(newSpeed, oldSpeed) - .75f));
            max = Mathf.CeilToInt(Mathf.Max(newSpeed, oldSpeed) + .25f);
        }
        else
        {
            min = speedMeterRangeMin;
            max = speedMeterRangeMax;
        }
        
        Debug.LogWarning("RANGE: [" + min + "," + max + "]");
        
        // Both gauges share one range, so their needles can be compared directly.
        newRecordMeter.minValue = oldRecordMeter.minValue = min;
        newRecordMeter.maxValue = oldRecordMeter.maxValue = max;
        
        newRecordMeter.Value = newSpeed;
        // Without a previous record the old gauge is hidden, and its text is not set because
        // activeInHierarchy is then false.
        if (flashAdaptation.PreviousRecordTimeSeconds > 0)
        {
            oldRecordMeter.Value = oldSpeed;
            oldRecordMeter.gameObject.SetActive(true);
        }
        else
        {
            oldRecordMeter.gameObject.SetActive(false);
        }

		newRecordMeter.SetTextualValue(flashAdaptation.WordPresentationTimeSeconds*1000);
        if (oldRecordMeter.gameObject.activeInHierarchy)
		    oldRecordMeter.SetTextualValue(flashAdaptation.PreviousRecordTimeSeconds*1000);

        // The badge appears only when an existing record is beaten; a first-ever record still
        // triggers the dance above but gets no badge.
        if (flashAdaptation.MadeNewRecord && flashAdaptation.PreviousRecordTimeSeconds > 0)
        {
            newRecordBadge.SetActive(true);
            var particles = newRecordBadge.GetComponentInChildren<ParticleSystem>();
            // The badge and its particles are tinted 90% of the needle colour at full opacity.
            Color c = newRecordMeter.NeedleColor * .9f;
            c.a = 1f;
            newRecordBadge.GetComponent<Image>().color = c;
            // The badge grows from almost zero over 1.25 s. When done, it starts pulsing and its
            // particles move under the new gauge, keeping their world position.
            GoKitLite.instance.scaleFrom(
                    newRecordBadge.transform, 1.25f, 
                    new Vector3(.001f, .001f, .001f), false)
                .setEaseFunction(GoKitLiteEasing.Back.EaseOut)
                .setCompletionHandler(
                    (tr) =>
                    {
                        tr.GetComponent<PulseAnimation>().enabled = true;
                        particles.transform.SetParent(newRecordMeter.transform, true);
                    }
                );
            var pmain = particles.main;
            pmain.startColor = c;
            
            if (newRecordSound != null)
                SoundEngine.Instance.Play(newRecordSound);
            yield return wait;
        }
        
        // Holds the record panel for six seconds before the routine ends.
        yield return new WaitForSeconds(6);
    }

    /// <summary>
    /// Items are reset after a delay instead of being faded; the destroy, fade and wait arguments
    /// are not used.
    /// </summary>
    internal protected override void FadeAndResetTrialItem(GameObject gameObject, bool destroy = false, float fadeTime = 0.6f, float waitTime = 0)
    {
        ResetTrialItemAfterDelay(gameObject);
    }
    
	public void OnSetTrialItemsVisible(List<BaseTrialObject> items, bool visible)
    {
        // doing this causes all item objects to have no collider AND hide all of its renderers.
        // this is an easy way to hide all of them neatly at once.

        Canvas itemsCanvas = itemFactory.ItemsGroup.GetComponent<Canvas>();
        if (itemsCanvas != null)
            itemsCanvas.enabled = visible;
    }
    
    /// <summary>
    /// Wraps the click as an event from the item's game object for the shared item behaviour.
    /// </summary>
    private void ItemClicked(UITrialObject trialObject)
    {
        BaseEvent e = new BaseEvent();
        e.sender = trialObject.gameObject;
        itemBehaviour.ItemClicked(e);
    }
    
    /// <summary>
    /// Counts as rapid clicking only while the answer panel is hidden, that is, while the word is
    /// still being presented; a single click is ignored.
    /// </summary>
    public void AnswerAreaClicked(int clickCount)
    {
        if (clickCount >= 2 && !answerPanel.gameObject.activeSelf)
            flashAdaptation.RapidClickingDetected(clickCount);
    }

    private static readonly StringBuilder buf = new StringBuilder();
}
}
