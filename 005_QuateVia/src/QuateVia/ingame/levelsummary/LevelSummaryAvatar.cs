/*
 * Animates the end-of-level summary. ShowSummaryRoutine resets all state, works out the stars,
 * starts HandleStarsAnim, and then waits until okPressed is set and no feedback sound is playing.
 * Update then runs through the phases in order: it slides the panel in, fills the wrong bar, fills
 * the correct bar, plays the spoken feedback once, and drops gems from the feedback phase onward.
 * HandleStarsAnim waits for the panel to be in place and for the correct-answer phase before it
 * lights the stars and makes the avatar react. A click or Esc jumps to the final state through
 * SkipUIAnimations, and a later close press ends the summary. Hide then slides the panel out and
 * destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.levels;
using QuateVia.sound;
using QuateVia.Analysis;
using QuateVia.Protobuf.Player;
using QuateVia.player;
using Prime31.GoKitLite;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.ingame.levelsummary
{
  public class LevelSummaryAvatar : LevelSummaryBase, IPointerClickHandler
  {
    /// <summary>
    /// The enum's order matters, because the code compares phases by their integer value with &lt;
    /// and &gt;=.
    /// </summary>
    private enum LevelSummaryPhase
    {
      notstarted = 0,
      start,
      wrongAnswers,
      correctAnswers,
      feedback,
      end
    }

    /// <summary>
    /// starImages and starGlow are paired by index, so starGlow needs at least as many entries as
    /// starImages.
    /// </summary>
    [Header("Stars")]
    [SerializeField]
    private Image[] starImages;
    [SerializeField]
    private Image[] starGlow;
    [SerializeField]
    private AudioSource starAudioSource;
    [SerializeField]
    private ParticleSystem starBurstEffect;
    [SerializeField]
    private AudioClip threeStarEffect;

    [Header("Avatar")]
    [SerializeField]
    private GameObject avatarPrefab;
    [SerializeField]
    private Transform avatarParent;
    [SerializeField]
    private Light avatarLight;
    [SerializeField]
    private Transform avatarCamera;

    /// <summary>
    /// This camera position is used only when the spawned avatar is not the new avatar model.
    /// </summary>
    [SerializeField]
    private Vector3 legacyAvatarCameraPos = Vector3.zero;

    [Header("Answer bar")]
    [SerializeField]
    private Slider correctSlider;
    [SerializeField]
    private Slider wrongSlider;
    [SerializeField]
    private TMP_Text correctCountText;
    [SerializeField]
    private TMP_Text wrongCountText;
    [SerializeField]
    private AudioClip wrongSound;
    [SerializeField]
    private AudioClip correctSound;
    [SerializeField]
    private Transform correctImage;
    [SerializeField]
    private Transform wrongImage;
    [SerializeField]
    private TMP_Text percentageText;

    [Header("Dropping gems")]
    [SerializeField]
    private GameObject dropGemModel;
    [SerializeField]
    private Transform gemShadow;
    [SerializeField]
    private SoundSet landingSounds;
    /// <summary>
    /// Every gem spawned in Update is kept in this list.
    /// </summary>
    private List<GameObject> droppedGems = new List<GameObject>();

    [Space]
    [SerializeField]
    private GameObject layoutSpacer;
    [SerializeField]
    private GameObject feedbackArea;
    [SerializeField]
    private TMP_Text feedbackText;

    [SerializeField]
    private GameObject endButton;

    private GameObject avatarInstance;
    private BaseAvatar avatarScript;

    private LevelStars levelStars;
    private LevelResultStats levelResultStats;

    private bool threeStarEffectPlayed;

    /// <summary>
    /// Taken from resultStats.rewardCoins, one gem per coin.
    /// </summary>
    private int maxGems;
    private float timer;
    /// <summary>
    /// Set by a close press in the end phase, by Ctrl+T, or after 20 s in the end phase. It
    /// releases the wait loop in ShowSummaryRoutine.
    /// </summary>
    private bool okPressed;
    private LevelSummaryPhase phase;

    private int correctCount, wrongCount, dropGemCount;
    private float dropGemTimer, dropAnimationsTime;
    private int wrongSoundCount;
    private float wrongSoundPitch;
    private int correctSoundCount;
    private float correctSoundPitch;

    private Vector3 moveInVelocity;
    private float correctImageScale, wrongImageScale, correctVelocity, wrongVelocity;
    private Sprite starSprite, starSpriteUnlit;

    private bool inPosition;
    /// <summary>
    /// Both bar phases share this counter and reset it when the phase changes, so the newly
    /// counting text starts updating from 0.
    /// </summary>
    private int lastTextCount;
    /// <summary>
    /// Saved in Awake; this is the target the panel slides into.
    /// </summary>
    private Vector3 origPosition;
    private Coroutine starsRoutine;
    /// <summary>
    /// Cleared when the feedback phase starts, so a later skip cannot replay stars, avatar and
    /// feedback.
    /// </summary>
    private bool canSkip;

    private GameLevel currentLevel;
    /// <summary>
    /// Holds the ignore-collision state of the Clipped layer with itself from before OnEnable, so
    /// OnDisable can put it back.
    /// </summary>
    private bool clippedLayerWasColliding;

    private void Awake()
    {
      // The first star image's sprite serves as the lit look and the last one's as the unlit look.
      // The prefab therefore has to be set up with the first star lit and the last star unlit.
      starSprite = starImages[0].sprite;
      starSpriteUnlit = starImages[starImages.Length - 1].sprite;
      // The shadow starts invisible and grows by 0.05 for each dropped gem.
      gemShadow.localScale = Vector3.zero;
      origPosition = transform.localPosition;
      feedbackArea.SetActive(false);
    }

    private bool OnEscPressed()
    {
      ClosePressed();
      return true;
    }

    private void OnEnable()
    {
      GInput.OnEscapePressedEvent += OnEscPressed;
      // Collisions between objects on the Clipped layer are switched on while the summary is
      // enabled. The previous setting is saved so OnDisable can restore it.
      int clippedLayerNum = LayerMask.NameToLayer("Clipped");
      clippedLayerWasColliding = Physics.GetIgnoreLayerCollision(clippedLayerNum, clippedLayerNum);
      Physics.IgnoreLayerCollision(clippedLayerNum, clippedLayerNum, false);
    }

    private void OnDisable()
    {
      GInput.OnEscapePressedEvent -= OnEscPressed;
      int clippedLayerNum = LayerMask.NameToLayer("Clipped");
      Physics.IgnoreLayerCollision(clippedLayerNum, clippedLayerNum, clippedLayerWasColliding);
    }

    private void Update()
    {
      // Ctrl+T confirms the summary at once, the same as the timeout does.
      if (GInput.GetKey(KeyCode.LeftControl) || GInput.GetKey(KeyCode.RightControl))
      {
        if (GInput.GetKeyDown(KeyCode.T))
        {
          okPressed = true;
        }
      }

      // The fill speed grows with the number of answers. With 3 right and 3 wrong, speedUp is 1 +
      // 6 × 0.333 = 2.998 units per second, so a 3-unit bar fills in about one second.
      float speedUp = 1f + (correctCount + wrongCount) * 0.333f;

      switch (phase)
      {
        case LevelSummaryPhase.notstarted:
          return;
        case LevelSummaryPhase.start:
          timer += Time.deltaTime;
          Vector3 targetPosition = origPosition;
          // The panel eases toward origPosition in about 0.25 s. It counts as arrived once it is
          // within about 0.03 units (squared distance < 0.001).
          transform.localPosition = Vector3.SmoothDamp(transform.localPosition, targetPosition, ref moveInVelocity, 0.25f);
          if ((transform.localPosition - targetPosition).sqrMagnitude < 0.001f)
          {
            timer = 0;
            inPosition = true;
            endButton.GetComponent<Button>().interactable = true;
            lastTextCount = 0;
            
            // With no wrong answers, the wrong bar is skipped and the correct bar starts counting
            // straight away.
            if (wrongCount > 0)
              phase = LevelSummaryPhase.wrongAnswers;
            else
              phase = LevelSummaryPhase.correctAnswers;
          }
          break;

        case LevelSummaryPhase.wrongAnswers:
          if (wrongSlider.value < wrongCount)
            wrongSlider.value += Time.deltaTime * speedUp;

          // Clamping removes the overshoot of the last frame's step, so the bar stops exactly at
          // the count.
          if (wrongSlider.value > wrongCount)
            wrongSlider.value = wrongCount;

          if (wrongSlider.value >= wrongCount)
          {
            timer += Time.deltaTime;
            // There is a 0.25 s pause after the wrong bar. The correct bar pauses 1 s before
            // feedback.
            if (timer > 0.25f)
            {
              timer = 0;
              phase = LevelSummaryPhase.correctAnswers;
              lastTextCount = 0;
            }
          }

          // A tick plays each time the bar passes a whole unit. Each wrong tick is pitched 5%
          // lower (0.95, then about 0.90), and each tick pops the icon up to at most 1.1 scale.
          if (wrongSoundCount < (int)wrongSlider.value)
          {
            wrongSoundCount = (int)wrongSlider.value;
            wrongSoundPitch *= 0.95f;
            SoundEngine.Instance.Play(wrongSound, 0.2f, wrongSoundPitch);
            wrongImageScale = Mathf.Min(1.1f, wrongImageScale * 1.1f);
            wrongVelocity = 0;
          }

          int textCount = (int)wrongSlider.value;
          // The text is rewritten only when the whole number changes, not on every frame.
          if (textCount != lastTextCount)
          {
            wrongCountText.SetText("{0}", textCount);
            lastTextCount = textCount;
          }
          break;

        case LevelSummaryPhase.correctAnswers:
          if (correctSlider.value < correctCount)
            correctSlider.value += Time.deltaTime * speedUp;

          if (correctSlider.value > correctCount)
            correctSlider.value = correctCount;

          if (correctSlider.value >= correctCount)
          {
            timer += Time.deltaTime;
            if (timer > 1f)
            {
              timer = 0;
              phase = LevelSummaryPhase.feedback;
            }
          }

          if (correctSoundCount < (int)correctSlider.value)
          {
            correctSoundCount = (int)correctSlider.value;
            // Correct ticks rise in pitch instead, 1.05 and then about 1.10.
            correctSoundPitch *= 1.05f;
            SoundEngine.Instance.Play(correctSound, 0.2f, correctSoundPitch);
            correctImageScale = Mathf.Min(1.1f, correctImageScale * 1.1f);
            correctVelocity = 0;
          }

          textCount = (int)correctSlider.value;
          if (textCount != lastTextCount)
          {
            correctCountText.SetText("{0}", textCount);
            lastTextCount = textCount;
          }
          break;

        case LevelSummaryPhase.feedback:
          // This phase lasts a single frame. It disables skipping, starts the spoken feedback and
          // moves straight to end.
          canSkip = false;
          PlayGenericFeedback(levelResultStats, levelStars.stars, levelStars.maxStars);
          phase = LevelSummaryPhase.end;
          timer = 0;
          break;

        case LevelSummaryPhase.end:
          // The 20 s auto-confirm applies only to a real level. A test run with a null level waits
          // for input.
          if (!okPressed && currentLevel != null)
          {
            timer += Time.deltaTime;
            if (timer > 20f)
            {
              okPressed = true;
            }
          }
          break;
      }

      if (correctImageScale > 1f)
      {
        // The icon eases back toward scale 1 over about 0.15 s after each pop.
        correctImageScale = Mathf.SmoothDamp(correctImageScale, 1f, ref correctVelocity, 0.15f);
        correctImage.localScale = new Vector3(correctImageScale, correctImageScale, correctImageScale);
      }

      if (wrongImageScale > 1f)
      {
        wrongImageScale = Mathf.SmoothDamp(wrongImageScale, 1f, ref wrongVelocity, 0.15f);
        wrongImage.localScale = new Vector3(wrongImageScale, wrongImageScale, wrongImageScale);
      }

      // Gems keep dropping in the end phase too, including after a skip that jumps straight to
      // end.
      if ((int)phase >= (int)LevelSummaryPhase.feedback)
      {
        dropGemTimer += Time.deltaTime;
        // The number of gems grows in proportion to elapsed time. With 10 gems the drop takes
        // min(3, 0.5 + 1) = 1.5 s, so at 0.75 s round(0.5 × 10) = 5 gems exist. The while loop
        // catches up if a frame covers several gems.
        int gemsToDrop = Mathf.Min(Mathf.RoundToInt((dropGemTimer / dropAnimationsTime) * maxGems), maxGems);
        while (dropGemCount < gemsToDrop)
        {
          // Each gem is a clone of the hidden template, placed at its position with a random
          // rotation and spin.
          GameObject gemInstance = Instantiate(dropGemModel, dropGemModel.transform.position, UnityEngine.Random.rotation, dropGemModel.transform.parent);
          gemInstance.GetComponent<Rigidbody>().angularVelocity = new Vector3(UnityEngine.Random.Range(-100f, 100f), UnityEngine.Random.Range(-100f, 100f), UnityEngine.Random.Range(-100f, 100f));
          gemInstance.SetActive(true);

          // The landing sound is timed to 0.2 s after the spawn, not to a physics contact.
          StartCoroutine(PlayGemSound(0.2f));

          droppedGems.Add(gemInstance);
          dropGemCount++;

          // The shadow grows by 0.05 per gem and reaches its full size of 1 at 20 gems.
          var newGemCount = gemShadow.localScale.x + 0.05f;
          if (newGemCount > 1) newGemCount = 1f;
          gemShadow.localScale = new Vector3(newGemCount, newGemCount, newGemCount);

        }
      }
    }



    public override IEnumerator ShowSummaryRoutine(GameLevel currentLevel, LevelResultStats resultStats)
    {
      levelResultStats = resultStats;
      
      this.currentLevel = currentLevel;
      // Runs before the avatar is spawned and removes the avatar light's layers from all other
      // scene lights.
      AdjustLighting();

      // The avatar is created only once and reused on later calls.
      if (avatarInstance == null)
      {
        avatarInstance = Instantiate(avatarPrefab, avatarParent);
        avatarScript = avatarInstance.GetComponentInChildren<BaseAvatar>();
        if (!avatarScript.IsNewAvatarModel)
        {
          avatarCamera.localPosition = legacyAvatarCameraPos;
        }
        avatarInstance.GetComponent<EyeFollower>().lookAt = avatarCamera;
      }

      var playedResult = new ProtoPlayedLevelResult((short)resultStats.answersCorrect, (short)resultStats.answersWrong, -1L);
      // Without a current player or level, the stars are random test values (1 to 3 if passed,
      // otherwise 0). The feedback area and its text are random as well.
      if (PlayerHandler.CurrentPlayer != null && currentLevel != null)
      {
        levelStars = PlayerHandler.CurrentPlayer.playedLevels.GetLevelStars(currentLevel, resultStats.levelPassed, playedResult);
      }
      else
      {
        levelStars = new LevelStars() { maxStars = 3, stars = (resultStats.levelPassed) ? Random.Range(1, 4) : 0 };
        feedbackArea.SetActive(Random.value < 0.6f);
        feedbackText.text = Random.value < 0.5f ? "Mediocre." : "Game over, man, it's game over!";
      }

      // The spacer takes the feedback area's place in the layout when that area is hidden.
      layoutSpacer.SetActive(!feedbackArea.activeSelf);

      // The panel starts one parent height above its resting place, and the start phase slides it
      // down.
      transform.localPosition = new Vector3(0, transform.parent.GetComponent<RectTransform>().sizeDelta.y, 0);
      moveInVelocity = Vector3.zero;
      correctSlider.value = 0;
      wrongSlider.value = 0;
      correctCountText.text = "0";
      wrongCountText.text = "0";
      dropGemCount = 0;
      dropGemTimer = 0;

      correctCount = resultStats.answersCorrect;
      wrongCount = resultStats.answersWrong;

      // Both bars share the total as their maximum, so their lengths are proportional. With 7
      // right and 3 wrong, the maximum is 10, the correct bar fills to 7 and the wrong bar to 3.
      correctSlider.maxValue = correctCount + wrongCount;
      wrongSlider.maxValue = correctCount + wrongCount;

      timer = 0;
      wrongSoundCount = 0;
      wrongSoundPitch = 1f;
      correctSoundCount = 0;
      correctSoundPitch = 1f;
      correctImageScale = wrongImageScale = 1f;

      phase = LevelSummaryPhase.start;
      inPosition = false;

      dropGemModel.SetActive(false);
      endButton.GetComponent<Button>().interactable = false;
      threeStarEffectPlayed = false;
      canSkip = true;

      maxGems = resultStats.rewardCoins;
      // The drop time is capped at 3 s. For example, 30 coins would give min(3, 3.5) = 3 s.
      dropAnimationsTime = Mathf.Min(3f, 0.5f + (maxGems * 0.1f));

      if (!QuateVia.game.GameSettings.rewardSettings.hideLevelSummaryPercent)
      {
        float percentage = 0;
        // With no answers the division is skipped and the text shows 0%. With 7 of 10 right it
        // shows 70%.
        if (resultStats.answersCorrect + resultStats.answersWrong > 0)
        {
          percentage = 100.0f * resultStats.answersCorrect / (resultStats.answersCorrect + resultStats.answersWrong);
        }
        percentageText.text = string.Format("{0}%", Mathf.RoundToInt(percentage));
        percentageText.gameObject.SetActive(true);
      }
      else
      {
        percentageText.gameObject.SetActive(false);
      }

      // The coroutine handle is kept so SkipUIAnimations can stop the star animation.
      starsRoutine = StartCoroutine(HandleStarsAnim(levelStars));

      WaitForSeconds wait = new WaitForSeconds(0.25f);
      // The routine polls every 0.25 s and finishes only when the player has confirmed and the
      // spoken feedback has ended.
      while (!okPressed || feedbackSoundIsPlaying)
      {
        yield return wait;
      }

      // Hide destroys this object. The extra 0.6 s gives the slide-out time before the caller
      // resumes.
      StartCoroutine(Hide());
      yield return new WaitForSeconds(0.6f);
    }

    /// <summary>
    /// Every star is first reset to unlit and unglowing. Star i then lights 0.5 s after star i-1,
    /// pops to 1.4 scale over 0.33 s and back over 0.45 s, and plays a click pitched 0.1 higher
    /// than the previous one.
    /// </summary>
    IEnumerator HandleStarsAnim(LevelStars levelStars)
    {
      for (int i = 0; i < starImages.Length; ++i)
      {
        starImages[i].sprite = starSpriteUnlit;
        starImages[i].transform.localScale = Vector3.one;
        starGlow[i].gameObject.SetActive(false);
      }

      while (!inPosition || (int)phase < (int)LevelSummaryPhase.correctAnswers)
      {
        yield return null;
      }

      WaitForSeconds wait = new WaitForSeconds(0.5f);

      int stars = levelStars.stars;
      // No more stars are lit than there are images.
      int lightStars = Mathf.Min(stars, starImages.Length);

      for (int i = 0; i < lightStars; ++i)
      {
        starImages[i].sprite = starSprite;
        starGlow[i].gameObject.SetActive(true);

        GoKitLite.instance.scaleTo (starImages[i].transform, 0.33f, new Vector3 (1.4f, 1.4f, 1.4f)).setEaseFunction (GoKitLiteEasing.Cubic.EaseOut).setCompletionHandler (delegate (Transform tr) {
          GoKitLite.instance.scaleTo (tr, 0.45f, Vector3.one).setEaseFunction (GoKitLiteEasing.Cubic.EaseInOut);
        });

        starAudioSource.pitch = 1f + (i * 0.1f);
        starAudioSource.Play();
        yield return wait;
      }

      // Full stars add a burst, a sound and a second pop on every lit star. The flag stops
      // SkipUIAnimations from playing the effect again.
      if (stars >= levelStars.maxStars)
      {
        yield return new WaitForSeconds(0.3f);
        threeStarEffectPlayed = true;
        starBurstEffect.Play();
        SoundEngine.Instance.Play(threeStarEffect, 1f);
        for (int i = 0; i < lightStars; ++i)
        {
          GoKitLite.instance.scaleTo (starImages[i].transform, 0.2f, new Vector3 (1.4f, 1.4f, 1.4f)).setEaseFunction (GoKitLiteEasing.Cubic.EaseOut).setCompletionHandler (delegate (Transform tr) {
            GoKitLite.instance.scaleTo (tr, 0.6f, Vector3.one).setEaseFunction (GoKitLiteEasing.Cubic.EaseInOut);
          });
        }
      }

      HandleAvatarReaction(stars);

    }

    private void HandleAvatarReaction(int stars)
    { //Animate avatar
      BaseAvatarExpressions baseAvatarExpressions = avatarInstance.GetComponent<BaseAvatarExpressions>();

      var newAvatarSystem = baseAvatarExpressions as NewAvatarExpressions;
      if (newAvatarSystem != null)
      {
        newAvatarSystem.expressionTransitionTime = 1f;
      }

      // The mapping is 0 stars Disappointed, 1 Sad, 2 Smile, 3 or more Laugh.
      if (stars < 1)
      {
        baseAvatarExpressions.SetCurrentExpression(ExpressionName.Disappointed, 4);
      }
      else if (stars <= 1)
      {
        baseAvatarExpressions.SetCurrentExpression(ExpressionName.Sad, 4);
      }
      else if (stars == 2)
      {
        baseAvatarExpressions.SetCurrentExpression(ExpressionName.Smile, 3);
      }
      else if (stars > 2)
      {
        baseAvatarExpressions.SetCurrentExpression(ExpressionName.Laugh, 3);
      }

      // The trigger name is built from the count, so 2 stars fires the trigger "2Stars".
      avatarScript.GetAnimator().SetTrigger(stars + "Stars");
    }

    private IEnumerator Hide()
    {
      // The panel slides back to the same off-screen height it started from and stops within about
      // 0.1 units of that spot.
      Vector3 target = new Vector3(0, transform.parent.GetComponent<RectTransform>().sizeDelta.y, 0);

      moveInVelocity = Vector3.zero;
      while ((transform.localPosition - target).sqrMagnitude > 0.01f)
      {
        transform.localPosition = Vector3.SmoothDamp(transform.localPosition, target, ref moveInVelocity, 0.25f);
        yield return null;
      }

      // The whole summary object is destroyed; it is not merely hidden.
      Destroy(gameObject);
    }

    private IEnumerator PlayGemSound(float delay)
    {
      yield return new WaitForSeconds(delay);
      SoundEngine.Instance.Play(landingSounds, 0.15f, Random.Range(0.9f, 1.1f));
    }

    /// <summary>
    /// During the animation a press skips to the end. In the end phase it confirms and lets
    /// ShowSummaryRoutine finish.
    /// </summary>
    public void ClosePressed()
    {
      if ((int)phase < (int)LevelSummaryPhase.end)
      {
        if (inPosition)
          SkipUIAnimations();
      }
      else
      {
        okPressed = true;
      }
    }

    /// <summary>
    /// Shows the final state at once: the bars are full, the counts are final and the lit stars are
    /// at normal scale. It stops the star coroutine, plays the full-star effect if it has not
    /// played yet, and triggers the avatar and the feedback. Because phase jumps to end, the
    /// feedback phase in Update never runs.
    /// </summary>
    private void SkipUIAnimations()
    {
      if (!canSkip)
        return;

      int stars = levelStars.stars;
      phase = LevelSummaryPhase.end;
      wrongSlider.value = wrongCount;
      correctSlider.value = correctCount;

      wrongCountText.SetText("{0}", (int)wrongSlider.value);
      correctCountText.SetText("{0}", (int)correctSlider.value);

      int lightStars = Mathf.Min(stars, starImages.Length);
      for (int i = 0; i < lightStars; ++i)
      {
        starImages[i].sprite = starSprite;
        starGlow[i].gameObject.SetActive(true);
        starImages[i].transform.localScale = Vector3.one;
      }
      StopCoroutine(starsRoutine);
      starsRoutine = null;
      if (stars >= levelStars.maxStars && !threeStarEffectPlayed)
      {
        starBurstEffect.Play();
        SoundEngine.Instance.Play(threeStarEffect, 1f);
        threeStarEffectPlayed = true;
      }

      HandleAvatarReaction(stars);

      PlayGenericFeedback(levelResultStats, levelStars.stars, levelStars.maxStars);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
      // Clicks are ignored while the panel is still sliding in and after the end phase has been
      // reached.
      if (inPosition && (int)phase < (int)LevelSummaryPhase.end)
      {
        SkipUIAnimations();
      }
    }

    /// <summary>
    /// Takes the avatar light's layers out of every other light's culling mask, so only avatarLight
    /// lights the avatar. For example, an avatar mask 0b100 and a scene light 0b110 leave the scene
    /// light at 0b010.
    /// </summary>
    private void AdjustLighting()
    {
      int avatarMask = avatarLight.cullingMask;
      Light[] sceneLights = FindObjectsOfType<Light>();

      foreach (Light light in sceneLights)
      {
        if (light != avatarLight && (light.cullingMask & avatarMask) != 0)
        {
          light.cullingMask = light.cullingMask & ~avatarMask;
        }
      }
    }
  }
}
