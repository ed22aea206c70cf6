/*
 * Handles a flower being picked in the frog game. The pick starts the frog's eating frame, freezes
 * the flower's bee and queues it for eating, then answers right and wrong picks with FrogGame's
 * flower animations, fades and tints. Both paths raise Answered and reparent flowers with their
 * animator disabled, so only the routines started here move them. Which flowers fade after a wrong
 * pick depends on the wrong-answer feedback mode. Forced-correct handling disables distractors,
 * then waits for the trial to settle before it acts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.game;
using Prime31.GoKitLite;

namespace QuateVia.ingame.froggame
{
  /// <summary>
  /// Contains all additional information about trial item objects,
  /// is notified by the controller when item is selected
  /// and does the item highlighting and animation code.
  /// </summary>
  public class FrogGameItemBehaviour : BaseItemBehaviour
  {
    /// <summary>
    /// MarkSelectedItem applies these tints through the _Color material property. Center colours go
    /// to the child named Center, and the leaf colour goes to the flower itself.
    /// </summary>
    [Header("FrogGameItemBehaviour")]
    public Color correctCenterColor = Color.green;
    public Color wrongLeafColor = Color.red;
    public Color wrongCenterColor = Color.red;

    public delegate void FlowerClickEvent(bool correct);
    public event FlowerClickEvent Answered;

    /// <summary>
    /// These steps run before the base click handling. The collider is disabled so the same flower
    /// cannot be picked twice, the bee stops wandering, and its transform is added to FrogGame's
    /// beesBeingEaten list.
    /// </summary>
    internal override void ItemClicked(BaseEvent e)
    {
      FrogGame m = (FrogGame)baseModule;
      GameObject gameFlower = e.sender;
      m.frogFrame = FrogGame.FrogFrames.EAT;
      gameFlower.GetComponent<Collider2D>().enabled = false;
      gameFlower.GetComponent<ScriptFlower>().StopBeeMovement();
      Transform bee = gameFlower.transform.Find("Bee");
      m.beesBeingEaten.Add(bee);
      base.ItemClicked(e);
    }

    private void Start()
    {
      scheduleEvents = false;
    }

    protected override void ScheduleForceCorrectAfterWrong()
    {
      StartCoroutine(ScheduleForceCorrectAfterWrongRoutine());
    }

    private IEnumerator ScheduleForceCorrectAfterWrongRoutine()
    {
      // Waits the configured delay and then until any trial animation has finished, so the
      // forced-correct step never starts mid-animation.
      yield return new WaitForSeconds(GameSettings.generalSettings.defaultWaitAfterWrong);
      while (baseModule.trialBehaviour.trialAnimPlaying) yield return null;

      // Only do actions if trial is still active (player might have guessed a right answer between
      // the shortest timer of any distractor).
      if (baseModule.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active)
      {
        AfterWrongAnswersFaded();
      }
    }

    /// <summary>
    /// Add some item specific behaviors and pass the information to the trial coordinator's event handler.
    /// </summary>
    protected internal override void CorrectItemClicked(GameObject gameItem)
    {
      base.CorrectItemClicked(gameItem);
      if (Answered != null) Answered(true);
      MoveToInactive(baseModule.trialItemFactory, gameItem.transform); // no anims for flowers allowed
      StartCoroutine(((FrogGame)baseModule).CorrectFlowerAnimRoutine(gameItem));

      // All other objects disappear too since the correct item has been found
      if (baseModule.trialItemFactory.activeTrialObjects.CountHowMany(i => i.Item.isTarget) <= 0)
      {
        foreach (var item in new List<BaseTrialObject>(baseModule.trialItemFactory.activeTrialObjects))
        {
          if (!item.Item.isTarget)
            FadeAndMoveToInactive(item.gameObject);
        }
      }
    }

    /// <summary>
    /// Takes a flower out of the active trial items and stops its animator: no anims for flowers
    /// allowed.
    /// </summary>
    internal static void MoveToInactive(BaseItemFactory factory, Transform flower)
    {
      factory.SetTrialItemParent(flower, false);
      Animator animator = flower.GetComponentInChildren<Animator>();
      if (animator != null) animator.enabled = false;
    }

    private void FadeAndMoveToInactive(GameObject item)
    {
      MoveToInactive(baseModule.trialItemFactory, item.transform);
      baseModule.FadeItem(item, false, 0.6f, 0f); // no anims for flowers allowed
    }

    /// <summary>
    /// Add some item specific behaviors and pass the information to the trial coordinator's event handler.
    /// </summary>
    protected internal override void WrongItemClicked(GameObject gameItem)
    {
      base.WrongItemClicked(gameItem);
      if (Answered != null) Answered(false);

      // With wrong feedback, the picked flower fades and plays the wrong animation. Without it,
      // the flower gets the same animation as a correct pick, so no wrong cue is shown.
      if (baseModule.trialBehaviour.feedback.HasWrongTrialFeedback)
      {
        FadeAndMoveToInactive(gameItem);
        StartCoroutine(HandleWrongAnswerAnimationRoutine(gameItem));
      }
      else // no anims for flowers allowed
      {
        MoveToInactive(baseModule.trialItemFactory, gameItem.transform);
        StartCoroutine(((FrogGame)baseModule).CorrectFlowerAnimRoutine(gameItem));
      }

      // We're in control of fading, but anything else uses base feedback
      if (baseModule.trialBehaviour.feedback.wrong != TrialWrongFeedback.DisableAnswer)
      {
        // Unless the mode is DisableAnswer, all distractors fade here, and targets fade too when
        // the mode is FadeCorrectAnswer. Under DisableAnswer every other flower stays for another
        // try.
        foreach (var item in new List<BaseTrialObject>(baseModule.trialItemFactory.activeTrialObjects))
        {
          if (!item.Item.isTarget || baseModule.trialBehaviour.feedback.wrong == TrialWrongFeedback.FadeCorrectAnswer)
            FadeAndMoveToInactive(item.gameObject);
        }
      }
    }

    private IEnumerator HandleWrongAnswerAnimationRoutine(GameObject gameItem)
    {
      yield return StartCoroutine(((FrogGame)baseModule).WrongFlowerAnimRoutine(gameItem));

      // Only under DisableAnswer is clicking restored, and only after the wrong animation has
      // fully played, optionally replaying the instruction at once.
      if (baseModule.trialBehaviour.feedback.wrong == TrialWrongFeedback.DisableAnswer)
      {
        if (baseModule.trialBehaviour.feedback.repeatSoundAfterWrong)
        {// Play the sound right away if we have given wrong feedback
          baseModule.PlayTrialInstruction(0);
        }
        baseModule.trialBehaviour.SetTrialItemsClickable(true);
      }
    }

    /// <summary>
    /// Handling wrong answers.
    /// </summary>
    protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime, float delay)
    {
      // The distractor is not faded here. It is blocked from clicks, set to DISABLED and tinted by
      // MarkSelectedItem, so it stays visible.
      SetCanClickItem(itemObject, false);
      itemObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
      MarkSelectedItem(itemObject);
    }

    protected internal override void MakePlayerClickCorrect()
    {
      // If no active target is found, the trial cannot be completed, so it is ended instead of
      // scheduling a forced correct pick.
      bool correctAnswerAlreadyExists = false;

      if ((baseModule.trialItemFactory != null) && (baseModule.GetActiveIngameObjectsCount() > 0))
      {

        // iterate backwards so that the physics correct is run in the correct order
        for (int i = baseModule.trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--)
        {
          BaseTrialObject itemObject = baseModule.trialItemFactory.activeTrialObjects[i];

          // Hidden objects and objects without an item are skipped, so they neither count as
          // targets nor get disabled.
          if (itemObject.gameObject.activeSelf != true)
          {
            continue;
          }

          else if (itemObject.Item == null)
          {
            continue;
          }

          if (itemObject.Item.isTarget)
          {
            correctAnswerAlreadyExists = true;
          }
          else if (CanAutoDisableDistractor(itemObject))
          {
            DisableTrialItem(itemObject, 0.6f, 0); // no anims for flowers allowed
          }
        }

        if (correctAnswerAlreadyExists == true)
        {
          ScheduleForceCorrectAfterWrong();
        }
        else
        {
          Debug.LogError("No correct answers left!");
          baseModule.trialBehaviour.EndTrial();
        }
      }
    }

    protected override void MarkSelectedItem(BaseTrialObject trialObject)
    {
      // When any correct or wrong feedback is set, targets get the correct center colour, while
      // distractors have leaf and center tinted with the wrong colours over 0.5 s. With no
      // feedback at all, every marked item gets the correct center colour, so a wrong pick looks
      // like a right one.
      if (trialObject != null && trialObject.Item != null)
      {
        Transform center = trialObject.transform.Find("Center");
        if (baseModule.trialBehaviour.feedback.HasCorrectTrialFeedback || baseModule.trialBehaviour.feedback.HasWrongTrialFeedback)
        {
          if (trialObject.Item.isTarget)
          {
            GoKitLite.instance.colorTo(center, 0.5f, correctCenterColor, "_Color")
            .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
          }
          else
          {
            GoKitLite.instance.colorTo(trialObject.transform, 0.5f, wrongLeafColor, "_Color");
            GoKitLite.instance.colorTo(center, 0.5f, wrongCenterColor, "_Color")
            .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
          }
        }
        else
        {
          GoKitLite.instance.colorTo(center, 0.5f, correctCenterColor, "_Color")
          .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
        }
      }
    }
  }
}
