/*
 * Runs one trial of the gap-marking game. GenerateTrial shows the sentence with its word spacing
 * squeezed and creates one pin per required gap. Pin and WordClickListener call HandlePinPosition
 * to snap pins to gaps and register them through AddUsedPin and RemoveUsedPin, and ApplyPins
 * grades the result. The shared state is the used-pin list with its gap indices and the layout in
 * trialText.textInfo, which HandlePinPosition, CountPinsNeeded and GetFormedSentence read after
 * the mesh is rebuilt. Correct pins are remembered for the next attempt, and feedback reveals the
 * real spaces by easing the spacing open or by emitting smoke.
 */
using QuateVia.adaptation;
using QuateVia.levels;
using Prime31.GoKitLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.ingame.segmentation
{
  public class SegmentationTask : BaseTrialGame, ITextClickingModule
  {
    /// <summary>
    /// Level settings read in Start: whether feedback animates the spacing open, and a font size
    /// multiplier.
    /// </summary>
    public new enum ModuleParams
    {
      [Template(typeof(bool))]
      showSpaceAnimation,
      [Template(typeof(float))]
      fontSize,
    }

    [Header("SegmentationTask")]
    public TextMeshProUGUI trialText;
    /// <summary>
    /// Pins currently placed in gaps, in no particular order until ApplyPins sorts them by gap
    /// index.
    /// </summary>
    private List<Pin> pins;
    public WordClickListener wordClickListener;
    public Button applyButton;
    public ParticleSystem highlightParticles;
    public ParticleSystem smokeParticles;
    public Transform pinContainer;
    public Transform usedPinsContainer;
    public Pin pinPrefab;
    public Canvas levelCanvas;

    [SerializeField]
    private UnityEngine.UI.Button continueFinishingButton;

    private Camera guiCam;
    private WispTarget wispTarget;
    /// <summary>
    /// Trimmed sentence with real line breaks. It is used for grading and to check which pin
    /// indices fall on spaces.
    /// </summary>
    private string originalStr;
    /// <summary>
    /// Number of pins created for this trial. The apply button only becomes usable once this many
    /// are placed.
    /// </summary>
    private int availablePins;

    public bool AllowAdjustPins
    {
      get { return _allowAdjustPins; }
      set
      {
        _allowAdjustPins = value;
        // Clicks on the text are switched with this flag. When pins are locked, clicks stop
        // placing pins and GetRobotClickPosition reports nothing.
        wordClickListener.enabled = value;
      }
    }
    private bool _allowAdjustPins;
    private bool showSpaceAnimation = true;
    private float fontSizeMul = 1;

    public override GameLevel GetLevelForTesting()
    {
      GameLevel l = new GameLevel("SegmentationTask");
      l.moduleSettings.AddModuleParam(SegmentationTask.ModuleParams.fontSize, 1f);
      l.contentRawData.Add("Das Gespenst hat Angst vor Spinnen.");
      l.contentRawData.Add("One space!");
      l.contentRawData.Add("Mark the spaces with the pins!");
      l.contentRawData.Add("Just a sentence\non two lines.");
      l.contentRawData.Add("This is a quite long sentence which should result in several lines of text.");
      ApplyFeedbackTestSettings(l);
      return l;
    }

    protected override void Awake()
    {
      base.Awake();

      guiCam = Game.GetGUICamera();
      pins = new List<Pin>();
      trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;
    }

    protected override void Start()
    {
      base.Start();

      showSpaceAnimation = GetModuleParam<bool>(ModuleParams.showSpaceAnimation, showSpaceAnimation);
      // The multiplier is clamped to 0.1–2, and the minimum size is only scaled when shrinking.
      // For example, 0.5 halves the minimum, maximum and current size, while 1.5 grows only the
      // maximum and current size.
      fontSizeMul = Mathf.Clamp(GetModuleParam<float>(ModuleParams.fontSize, fontSizeMul), 0.1f, 2);
      if (fontSizeMul < 1)
      {
        trialText.fontSizeMin *= fontSizeMul;
      }
      trialText.fontSizeMax *= fontSizeMul;
      trialText.fontSize *= fontSizeMul;
    }

    private void OnTrialEnding()
    {
      // A canceled trial is not graded. Input is locked, every placed pin is destroyed and the
      // canvas is closed at once.
      if (trialResult == TrialResult.Canceled)
      {
        AllowAdjustPins = false;
        for (int i = pins.Count - 1; i >= 0; i--)
        {
          Pin pin = pins[i];
          pins.RemoveAt(i);
          Destroy(pin.gameObject);
        }
        ContinueFinishingTrial();
      }
    }

    protected override void Update()
    {
      base.Update();
      if (Game.Paused) { return; }
      applyButton.interactable = pins.Count == availablePins;
    }


    // This method is called at the time when the trial is being initialized.
    // It should also return any possible feedback items that can be used in the trial.
    internal protected override List<TrialItem> GenerateTrial()
    {
      levelCanvas.gameObject.SetActive(true);
      List<TrialItem> items = activeTrial.Items;

      // remove any pins from the last trial
      for (int i = pins.Count - 1; i >= 0; i--)
      {
        Destroy(pins[i].gameObject);
      }
      pins.Clear();

      // Build text
      var s = items[0].RichText;
      // Measures the rendered width of one space in world units. The negative word spacing is
      // scaled by the font multiplier and divided by that width, so the words look run together.
      TMP_CharacterInfo offsetInfo = trialText.GetTextInfo(" ").characterInfo[0];
      Vector3 p0 = trialText.rectTransform.TransformPoint(offsetInfo.topLeft);
      Vector3 p1 = trialText.rectTransform.TransformPoint(offsetInfo.topRight);
      trialText.wordSpacing = -0.7f * fontSizeMul / (p1.x - p0.x);
      // Literal backslash-n sequences in the item text become line breaks, and the result is
      // trimmed.
      originalStr = s.Replace("\\n", "\n").Trim();
      trialText.text = originalStr;
      // The mesh is rebuilt here so textInfo holds the new layout before pins are counted or
      // snapped.
      trialText.ForceMeshUpdate();

      // A practice trial only shows the answer: no pins, the spaces revealed, and the trial ended
      // on the next frame. The continue button is made usable here only when no spacing animation
      // will enable it later.
      if (activeTrial.practiceTrial)
      {
        // hide pins for feedback screen
        pinContainer.gameObject.SetActive(false);
        AllowAdjustPins = false;
        applyButton.gameObject.SetActive(false);
        continueFinishingButton.gameObject.SetActive(false);
        ShowSmokePuffs();
        continueFinishingButton.interactable = !showSpaceAnimation;
        EventScheduler.Instance.ScheduleNextFrame(trialBehaviour.EndTrial);
        lastTrialCorrectPinPositions.Clear();
      }
      else
      {
        pinContainer.gameObject.SetActive(true);
        availablePins = CountPinsNeeded(trialText);
        CreatePins(availablePins);
        AllowAdjustPins = true;
        applyButton.gameObject.SetActive(true);
        continueFinishingButton.gameObject.SetActive(false);
        // Pins placed correctly in the previous graded attempt are put back into their gaps.
        if (lastTrialCorrectPinPositions.Count > 0)
        {
          RestoreCorrectPins();
        }
      }

      return items;
    }

    /// <summary>
    /// Saved world position and gap index of a correctly placed pin.
    /// </summary>
    private struct PinPos
    {
      public Vector3 pos;
      public int index;
    }

    /// <summary>
    /// Filled by ApplyPins in descending gap order. It is emptied by RestoreCorrectPins, by a fully
    /// correct answer and by a practice trial.
    /// </summary>
    List<PinPos> lastTrialCorrectPinPositions = new List<PinPos>();

    private void RestoreCorrectPins()
    {
      // pins are restored Right-to-left but they have to be accessed the first pin in container from left
      foreach (PinPos pinPos in lastTrialCorrectPinPositions)
      {
        // SetParent below moves this pin out of pinContainer, so child 0 is a fresh pin on each
        // pass.
        Pin pin = pinContainer.GetChild(0).GetComponent<Pin>();
        pin.positioned = true;
        pin.transform.SetParent(usedPinsContainer, true);
        pin.pinIndex = pinPos.index;
        pin.transform.position = pinPos.pos;
        pin.enabled = false;    // prevents layout rebuild
        AddUsedPin(pin);
      }
      lastTrialCorrectPinPositions.Clear();
      UpdateWisp();
    }

    private void CreatePins(int pinsNeeded)
    {
      // Destroy previous pins
      for (int i = pinContainer.childCount - 1; i >= 0; i--)
      {
        // Immediate destruction empties the container at once, so the layout and the childCount
        // loop below see only the new pins.
        DestroyImmediate(pinContainer.GetChild(i).gameObject);
      }

      // Create pins
      GridLayoutGroup grid = pinContainer.GetComponent<GridLayoutGroup>();
      ContentSizeFitter fitter = pinContainer.GetComponent<ContentSizeFitter>();
      fitter.enabled = true;
      grid.enabled = true;
      // Fewer than 12 pins use one row or column of the grid's constraint; 12 or more use two.
      grid.constraintCount = pinsNeeded < 12 ? 1 : 2;
      for (int i = 0; i < pinsNeeded; i++)
      {
        Pin p = Instantiate(pinPrefab);
        p.transform.SetParent(pinContainer, false);
        p.segmentationModule = this;
      }

      // The layout is forced once so every pin gets its slot. The grid and fitter are then turned
      // off so that moving pins out later does not shift the ones that remain.
      LayoutRebuilder.ForceRebuildLayoutImmediate(pinContainer as RectTransform);
      grid.enabled = false;
      fitter.enabled = false;

      for (int i = 0; i < pinContainer.childCount; i++)
      {
        Pin p = pinContainer.GetChild(i).GetComponent<Pin>();
        p.containerPosition = p.transform.position;
      }
    }



    public void ApplyPins()
    {
      // Sorted ascending by gap index. GetFormedSentence walks the pins from the end so that
      // inserted spaces never shift indices still to be handled.
      pins.Sort();

      string formedSentence = GetFormedSentence();
      // The built sentence must equal the original with line breaks read as spaces. Missing pins
      // make this false even when every placed pin sits on a space.
      bool allCorrect = formedSentence.Equals(originalStr.Replace('\n', ' '));
      lastTrialCorrectPinPositions.Clear();

      // Popup incorrect spaces
      for (int i = pins.Count - 1; i >= 0; i--)
      {
        Pin p = pins[i];
        if (originalStr[p.pinIndex] != ' ')
        {
          allCorrect = false;
          Highlight(p.transform.position, false);
          pins.RemoveAt(i);
          p.BackToContainer();
        }
        else
        {
          Highlight(p.transform.position, true);
          PinPos pp = new PinPos() { pos = p.transform.position, index = p.pinIndex };
          lastTrialCorrectPinPositions.Add(pp);
        }
      }

      if (allCorrect)
      {

        // Running tweens are stopped before the pins they move are destroyed.
        GoKitLite.instance.stopAllTweens();

        // Remove pins in a highlight-animation
        for (int i = pins.Count - 1; i >= 0; i--)
        {
          Pin p = pins[i];
          Highlight(p.transform.position, true);
          Destroy(p.gameObject);
        }
        pins.Clear();
        lastTrialCorrectPinPositions.Clear();

        UpdateTrialResult(true);
        ((sentenceforming.SentenceItemBehaviour)itemBehaviour).SentenceFormed(formedSentence, true);
        trialBehaviour.EndTrial();
      }
      else
      {
        UpdateTrialResult(false);
        ((sentenceforming.SentenceItemBehaviour)itemBehaviour).SentenceFormed(formedSentence, false);
        trialBehaviour.EndTrial();
        // After a wrong answer the correct pins stay where they are. The continue button leads to
        // ContinueFinishingTrial, which ends the wait in HideTrialItemsAfterDelay.
        continueFinishingButton.gameObject.SetActive(true);
        continueFinishingButton.interactable = true;
      }

      // Pins stay locked after grading either way.
      AllowAdjustPins = false;
    }

    /// <summary>
    /// Count spaces between words and subtract one for each line except the last.
    /// For the last line, the space at the end of line is not required.
    /// </summary>
    private static int CountPinsNeeded(TMP_Text text)
    {
      int pinsNeeded = 0;
      TMP_TextInfo textInfo = text.textInfo;
      for (int i = 0; i < textInfo.lineCount; i++)
      {
        int space = textInfo.lineInfo[i].spaceCount;
        // For example, a wrapped line with four spaces, one of them at the break, needs 3 pins,
        // and a last line with one space needs 1, giving 4. The gap at a line break is never
        // marked.
        if (i < textInfo.lineCount - 1) { space--; }
        pinsNeeded += space;
      }
      return pinsNeeded;
    }

    public void AddUsedPin(Pin pin)
    {
      if (!pins.Contains(pin))
      {
        pins.Add(pin);
      }
    }

    public void RemoveUsedPin(Pin pin)
    {
      pins.Remove(pin);
    }

    /// <summary>
    /// Builds the sentence the pins describe. Spaces in the text become '|' placeholders and wrap
    /// points become line breaks. Each pin then turns its placeholder back into a space, or inserts
    /// a new space after the letter it follows. Leftover placeholders are dropped. For example, 'ab
    /// cd' becomes 'ab|cd'. A pin at 2 gives 'ab cd', while a lone pin at 0 gives 'a b|cd' and then
    /// 'a bcd'.
    /// </summary>
    private string GetFormedSentence()
    {
      StringBuilder formed = new StringBuilder();
      TMP_TextInfo ti = trialText.textInfo;
      formed.Append(trialText.text);
      formed.Replace(" ", "|");

      // Restore line breaks
      if (ti.lineCount > 1)
      {
        for (int line = 0; line < ti.lineCount - 1; line++)
        {
          // Only a placeholder at the last character of a wrapped line is swapped. The break
          // therefore keeps a separator without needing a pin.
          int i = ti.lineInfo[line].lastCharacterIndex;
          if (formed[i] == '|')
          {
            formed[i] = '\n';
          }
        }
      }

      // Add spaces from formed sentence
      for (int i = pins.Count - 1; i >= 0; i--)
      {
        Pin p = pins[i];
        if (formed[p.pinIndex] == '|') // change placeholder for a space
        {
          formed[p.pinIndex] = ' ';
        }
        else // add extra space inside word
        {
          formed.Insert(p.pinIndex + 1, ' ');
        }
      }

      formed.Replace("|", string.Empty);  // remove leftover pins
      formed.Replace('\n', ' ');

      if (Game.IsDebugBuild)
        Debug.Log($"Segmented text: '{formed}'");

      return formed.ToString().Trim();
    }

    /// <summary>
    /// Reveals the real spaces. One path eases the word spacing back to normal; the other sets it
    /// to normal at once and emits smoke over the text. Both paths end with the continue button
    /// usable.
    /// </summary>
    internal void ShowSmokePuffs()
    {
      if (showSpaceAnimation)
      {
        trialText.text = originalStr;
        StartCoroutine(ShowSpacesAnimRoutine());
      }
      else
      {
        trialText.wordSpacing = 0;
        trialText.ForceMeshUpdate();

        TMP_TextInfo ti = trialText.textInfo;

        // Show smoke puffs at correct spaces
        for (int i = 0; i < ti.lineCount; i++)
        {
          TMP_LineInfo line = ti.lineInfo[i];
          float ascender = line.ascender;
          float descender = line.descender;
          // The line's vertical middle is taken from its ascender and descender. Every character
          // of the line then gets one puff at its horizontal centre, at that height.
          Vector3 p0 = trialText.transform.TransformPoint(new Vector3(ti.characterInfo[line.firstCharacterIndex].bottomLeft.x, descender, 0));
          Vector3 p1 = trialText.transform.TransformPoint(new Vector3(ti.characterInfo[line.lastCharacterIndex].topRight.x, ascender, 0));
          float y = (p0.y + p1.y) * 0.5f;
          for (int j = line.firstCharacterIndex; j <= line.lastCharacterIndex; j++)
          {
            TMP_CharacterInfo charInfo = ti.characterInfo[j];
            Vector3 bl = trialText.transform.TransformPoint(charInfo.bottomLeft);
            Vector3 br = trialText.transform.TransformPoint(charInfo.bottomRight);
            Vector3 m = (bl + br) * 0.5f;
            m.y = y;
            SmokePuff(m);
          }  // chars
        }  // lines

        continueFinishingButton.gameObject.SetActive(true);
        continueFinishingButton.interactable = true;
      }
    }

    private IEnumerator ShowSpacesAnimRoutine()
    {
      // After a half-second pause, the spacing eases from its squeezed value to 0 over 0.75 s. It
      // is then set to exactly 0, since the last frame's step can stop short.
      yield return new WaitForSeconds(0.5f);

      const float duration = 0.75f;
      float noWordSpacing = trialText.wordSpacing;
      float t = 0;
      while (t < duration)
      {
        trialText.wordSpacing = Mathf.SmoothStep(noWordSpacing, 0, t / duration);
        t += Time.deltaTime;
        yield return null;
      }

      trialText.wordSpacing = 0;
      continueFinishingButton.interactable = true;
      continueFinishingButton.gameObject.SetActive(true);
    }

    private void Highlight(Vector3 position, bool correct)
    {
      // Emits one green or red particle at the given point, followed by a white one at a third of
      // the system's start size.
      ParticleSystem.EmitParams ep = new ParticleSystem.EmitParams();
      ep.position = position;
      ep.startColor = correct ? Color.green : Color.red;
      highlightParticles.Emit(ep, 1);
      // Maybe a little white spatter to give some more sparkle
      ep.startColor = Color.white;
      ep.startSize = highlightParticles.main.startSize.constant * 0.33f;
      highlightParticles.Emit(ep, 1);
    }

    private void SmokePuff(Vector3 position)
    {
      ParticleSystem.EmitParams ep = new ParticleSystem.EmitParams();
      ep.position = position;
      smokeParticles.Emit(ep, 1);
    }

    /// <summary>
    /// Finds the gap nearest a world point that lies inside a line's extents, scanning the line's
    /// characters left to right. Each counted character whose centre the point has passed sets the
    /// gap's left side at its right edge. The first one the point lies left of becomes the right
    /// side. The pin index is that character's index minus one, and the position is midway between
    /// the two sides. For example, in 'ab cd', a point between the centres of 'b' and 'c' gives
    /// index 3 and pin index 2, the space.
    /// </summary>
    public bool HandlePinPosition(Vector3 worldPosition, int currentIndex, out int newPinIndex, out Vector3 pinPosition)
    {
      if (trialText.textInfo.characterCount > 0)
      {
        for (int i = 0; i < trialText.textInfo.lineCount; i++)
        {
          TMP_LineInfo line = trialText.textInfo.lineInfo[i];
          Vector3 v0 = trialText.transform.TransformPoint(line.lineExtents.min);
          Vector3 v1 = trialText.transform.TransformPoint(line.lineExtents.max);

          // Mouse is in the line rect
          if (worldPosition.x >= v0.x && worldPosition.x <= v1.x && worldPosition.y >= v0.y && worldPosition.y <= v1.y)
          {
            Vector3 left = Vector3.zero;
            Vector3 right = Vector3.zero;

            // Find the letters nearby
            int index = -1;
            for (int j = line.firstCharacterIndex; j <= line.lastCharacterIndex; j++)
            {
              TMP_CharacterInfo ch = trialText.textInfo.characterInfo[j];
              // Dots and commas count only when they are not among the last two characters of the
              // line.
              if (char.IsLetterOrDigit(ch.character) || ((ch.character == '.' || ch.character == ',') && j < line.lastCharacterIndex - 1))
              {
                Vector3 bl = trialText.transform.TransformPoint(ch.vertex_BL.position);
                Vector3 br = trialText.transform.TransformPoint(ch.vertex_BR.position);
                Vector3 m = (bl + br) * 0.5f;

                // logic for dragging the pin: if the mouse is on the right side of a character's center, the pin goes to the right of that character
                if (worldPosition.x >= m.x)
                {
                  if (j < line.lastCharacterIndex)  // Not the last character on the line
                  {
                    TMP_CharacterInfo nextChar = trialText.textInfo.characterInfo[j + 1];
                    if (char.IsLetterOrDigit(nextChar.character) || char.IsWhiteSpace(nextChar.character))
                    {
                      // This character's right edge serves as a gap's left side only if a letter,
                      // digit or whitespace follows it.
                      left = br;
                    }
                  }
                }
                else if (worldPosition.x <= m.x)
                {
                  if (!(char.IsLetterOrDigit(ch.character) || char.IsWhiteSpace(ch.character)))
                  {
                    break;  // Loop has looped once onto previous character and still not found relevant character -> there is no suitable character for this line
                  }

                  // we found the right character: now show the pin left of this character
                  if (j > line.firstCharacterIndex && j < trialText.textInfo.characterCount - 1)  // Not first character on the line or last character of the text
                  {
                    // only place a new pin after a character that is a letter or number or separator
                    TMP_CharacterInfo previousChar = trialText.textInfo.characterInfo[j - 1];
                    if (!char.IsLetterOrDigit(previousChar.character) && previousChar.character != ' '
                        && previousChar.character != '.' && previousChar.character != ',')
                    {
                      break;  // Can't place pin after other punctuation
                    }
                    
                    right = m;
                    index = j;
                  }

                  break;
                }
              }
            }

            if (index >= 0 && !IndexReserved(currentIndex, index - 1))
            {
              // place the pin between the left and the right character, vertically in the middle of the line
              Vector3 pos = (left + right) * 0.5f;
              // The pin is centred vertically on the line's extents, not on the characters.
              pos.y = (v0.y + v1.y) * 0.5f;

              newPinIndex = index - 1;
              pinPosition = pos;
              return true;
            }
          }
        }
      }

      newPinIndex = -1;
      pinPosition = Vector3.zero;
      return false;
    }

    /// <param name="currentPinIndex">currently checked pin index. -1 if this is not a pin (a new one)</param>
    /// <returns> false if new pin index is same as current pin index OR if new index is unreserved </returns>
    private bool IndexReserved(int currentPinIndex, int newPinIndex)
    {
      for (int i = 0; i < pins.Count; i++)
      {
        int pinIndex = pins[i].pinIndex;
        // A click passes -1, so any pin already on the index blocks it. A dragged pin may stay on
        // its own index.
        if (pinIndex == newPinIndex)
        {
          if (pinIndex == currentPinIndex) { return false; }
          else { return true; }
        }
      }
      return false;
    }

    /// <summary>
    /// Hide the apply button and wait until the player continues.
    /// </summary>
    internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay)
    {
      applyButton.gameObject.SetActive(false);
      // ContinueFinishingTrial clears levelAnimPlaying, so this waits until the player continues
      // or the trial is canceled.
      levelAnimPlaying = true;
      while (levelAnimPlaying)
      {
        yield return null;
      }
    }

    public void ContinueFinishingTrial()
    {
      continueFinishingButton.gameObject.SetActive(false);
      levelAnimPlaying = false;
      levelCanvas.gameObject.SetActive(false);
    }

    /// <summary>
    /// Picks the next move for automatic play. The first choice is any placed pin not on a space,
    /// which a click sends home. Otherwise it aims at the first real space inside a line that has
    /// no pin, midway between the neighbouring characters. Returns false when pins are locked or
    /// nothing is left.
    /// </summary>
    public bool GetRobotClickPosition(out GameObject clickable, out Vector3 clickPos)
    {
      if (wordClickListener.enabled)
      {
        // First try to click existing pins
        for (int i = 0; i < pins.Count; i++)
        {
          Pin pin = pins[i];
          if (originalStr[pin.pinIndex] != ' ')
          {
            clickable = pin.gameObject;
            clickPos = guiCam.WorldToScreenPoint(pin.transform.position);
            return true;
          }
        }

        TMP_TextInfo ti = trialText.textInfo;
        for (int i = 0; i < ti.lineCount; i++)
        {
          TMP_LineInfo lineInfo = ti.lineInfo[i];
          for (int j = lineInfo.firstCharacterIndex; j <= lineInfo.lastCharacterIndex; j++)
          {
            // Spaces at a line's end are skipped, matching CountPinsNeeded.
            if (originalStr[j] == ' ' && j != lineInfo.lastCharacterIndex)
            {
              // Are there pins here already?
              bool hasPin = false;
              for (int k = 0; k < pins.Count; k++)
              {
                if (pins[k].pinIndex == j)
                {
                  hasPin = true;
                  break;
                }
              }

              if (!hasPin)
              {
                TMP_CharacterInfo ch0 = ti.characterInfo[j - 1];
                TMP_CharacterInfo ch1 = ti.characterInfo[j + 1];
                Vector3 v0 = trialText.transform.TransformPoint(ch0.vertex_BR.position);
                Vector3 v1 = trialText.transform.TransformPoint(ch1.vertex_TL.position);
                Debug.DrawLine(v0, v1, Color.red);    // Draw lines here to debug positioning of the spaces
                Vector3 worldPos = (v0 + v1) * 0.5f;
                Vector3 screenPos = guiCam.WorldToScreenPoint(worldPos);

                clickable = trialText.gameObject;
                clickPos = screenPos;
                return true;
              }
            }
          }
        }
      }

      clickPos = Vector3.zero;
      clickable = null;
      return false;
    }

    /// <summary>
    /// The target object is created once and reused. It points at the next robot click, converted
    /// back to world space, or at the apply button when nothing is left to click.
    /// </summary>
    public WispTarget GetWispTarget()
    {
      Debug.Log("GetWispTarget");
      if (wispTarget == null)
      {
        GameObject wispTargetGo = new GameObject("WispTarget");
        wispTarget = wispTargetGo.AddComponent<WispTarget>();
      }

      GameObject clickable;
      Vector3 pos;
      if (wordClickListener.enabled && GetRobotClickPosition(out clickable, out pos))
      {
        wispTarget.transform.position = guiCam.ScreenToWorldPoint(pos);
      }
      else
      {
        wispTarget.transform.position = applyButton.transform.position;
      }
      return wispTarget;
    }
  }



}
