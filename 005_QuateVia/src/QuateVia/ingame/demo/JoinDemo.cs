/*
 * Shows parts joining into a whole. GenerateTrial creates trial objects, keeps the MODEL item as
 * the whole and lays the others out in a row as parts, hides them, and starts AppearRoutine after
 * any trial instruction. The routine shows each part with its sound and moves each one halfway to
 * the model. It then spins and shrinks the parts into the model while the model grows with an
 * effect, plays the model sound twice and shows the buttons. ReplayTrial and NextTrial set the
 * trial result and end the trial.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using QuateVia.adaptation;
using QuateVia.levels;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.SceneManagement;
using QuateVia.sound;
using QuateVia.game;

namespace QuateVia.ingame.demo {
  public class JoinDemo : BaseTrialGame {

    private BaseTrialObject model;
    private List<BaseTrialObject> joinItems;

    [Header("JoinDemo")]
    public GameObject appearEffect;
    public GameObject buttons;

    /// <summary>
    /// Kept so EndLevel can stop the animation.
    /// </summary>
    private Coroutine appearRoutine = null;

    protected override void Start() {
      base.Start();
      joinItems = new List<BaseTrialObject>();
      PlayLevelInstructionsAndStartTrial(0.2f);
    }

    protected internal override void EndLevel(float waitTime = 0.5f) {
      if (appearRoutine != null) {
        ErrorLog.LogInfo("stopping demo!");
        StopCoroutine(appearRoutine);
      }
      base.EndLevel(waitTime);
    }

    public override GameLevel GetLevelForTesting() {
      var level = new GameLevel("JoinDemo");
      level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
      // Two content lines for testing, with the default sound folder.
      level.AddContentRawData("it ip ap");
      level.AddContentRawData("Wald,Rand");
      return level;
    }


    protected internal override List<TrialItem> GenerateTrial() {
      var items = activeTrial.Items;
      joinItems.Clear();
      
      for (int i = 0; i < items.Count; i++) {
        var item = items[i];
        var trialObject = trialItemFactory.CreateItem(item);
        if (item.itemType == ItemType.MODEL) {
          model = trialObject;
        } else {
          joinItems.Add(trialObject);
        }
      }

      // Position the join models in a straight line.
      int joinCount = joinItems.Count;
      float maxLength = 1.5f;
      // Spreads the parts evenly over 1.5 units centred on 0. Example: 3 parts give an offset of
      // 0.75 and x positions -0.75, 0 and 0.75.
      float offset = (maxLength) / (joinCount - 1);
      float posX = -maxLength * 0.5f;
      for (int i = 0; i < joinCount; i++) {
        GameObject gO = joinItems[i].gameObject;

        gO.SetLogicalPosition(
            posX,
            -0.66f);
        posX += offset;
        // Text sorts above its own sprite; the model's orders 3 and 4 below draw it over all
        // parts.
        gO.GetComponent<SpriteRenderer>().sortingOrder = -1;
        gO.GetComponentInChildren<TextMeshPro>().sortingOrder = 1;
      }

      // Normalised before hiding, so all parts share one text size.
      ItemTextResizer.NormalizeTextSize(joinItems);

      // Hide and disable base trial objects for animation.
      for (int i = 0; i < joinCount; i++) {
        joinItems[i].gameObject.SetActive(false);
      }

      // Prepare model for the animation.
      model.GetComponent<SpriteRenderer>().sortingOrder = 3;
      model.transform.position = new Vector3(0, 0, -0.2f);
      model.GetComponentInChildren<TextMeshPro>().enableAutoSizing = true;
      model.GetComponentInChildren<TextMeshPro>().sortingOrder = 4;
      // The model stays deactivated until it reappears at the end of AppearRoutine.
      model.ItemState = BaseTrialObject.TrialItemState.DEACTIVATED;

      if (activeTrial.HasInstructions()) {
        PlayTrialInstruction(
            0.2f,
        (QueuedSound sound) => {
          appearRoutine = StartCoroutine(AppearRoutine());
        }, false);
      } else {
        appearRoutine = StartCoroutine(AppearRoutine());
      }

      return items;
    }

    private IEnumerator AppearRoutine() {
      int count = joinItems.Count;
      float moveTime = 0.6f;
      // Wait objects are built once and reused.
      var tinyWait = new WaitForSeconds(0.2f);
      var smallWait = new WaitForSeconds(0.5f);
      var moveWait = new WaitForSeconds(moveTime);

      yield return smallWait;
      // Show all join models
      for (int i = 0; i < count; i++) {
        var trialObject = joinItems[i];
        trialObject.gameObject.SetActive(true);
        trialObject.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
        // Polls each frame until the queued sound ends; a part without sound waits 0.5 s instead.
        if (trialObject.Item.HasItemSound) {
          trialSoundEngine.QueueSound(trialObject.SoundClip, null, null, 0, (int)SoundType.SOUND_TYPE_TRIAL);
          while (trialSoundEngine.IsPlaying()) {
            yield return null;
          }
        } else {
          yield return smallWait;
        }
        yield return smallWait;
        trialObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
      }
      yield return smallWait;
      // Move join models to model and play sounds
      for (int i = 0; i < count; i++) {
        var trialObject = joinItems[i];
        // Moves each part halfway to the model.
        GoKitLite.instance.positionTo(trialObject.transform, moveTime, Vector3.Lerp(
            trialObject.transform.position, model.transform.position, 0.5f));
        trialObject.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
        if (trialObject.Item.HasItemSound) {
          trialSoundEngine.QueueSound(trialObject.SoundClip, null, null, 0, (int)SoundType.SOUND_TYPE_TRIAL);
          while (trialSoundEngine.IsPlaying()) {
            yield return null;
          }
        } else {
          yield return smallWait;
          yield return tinyWait;
        }
        trialObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
      }
      yield return tinyWait;
      // Spin and scale down join models.
      for (int i = 0; i < count; i++) {
        var trialObject = joinItems[i].transform;
        // All parts start at once: each spins 720 degrees, shrinks to 0.1 scale and ends on the
        // model over moveTime.
        GoKitLite.instance.positionTo(trialObject, moveTime, model.transform.position).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
        GoKitLite.instance.rotationTo(trialObject, moveTime, new Vector3(0, 0, 360 * 2)).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
        GoKitLite.instance.scaleTo(trialObject, moveTime, new Vector3(0.1f, 0.1f, 0.1f)).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
      }
      // Add effect to model and scale it up.
   
      var go = Object.Instantiate(appearEffect);
      Object.Destroy(go, 2f);
      model.gameObject.SetActive(true);
      // The model grows from 0.1 to full size over the same 0.6 s.
      model.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
      GoKitLite.instance.scaleTo(model.transform, moveTime, new Vector3(1, 1, 1)).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
      model.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
      trialSoundEngine.QueueSound(model.SoundClip, null, null, 0, (int)SoundType.SOUND_TYPE_TRIAL);
      yield return moveWait;

      for (int i = 0; i < count; i++) {
        joinItems[i].ItemState = BaseTrialObject.TrialItemState.DEACTIVATED;
      }

      // After the second model sound finishes, the model is disabled and the buttons appear.
      SoundListener listernerSuccess = new SoundListener((QueuedSound sound) => {
        model.ItemState = BaseTrialObject.TrialItemState.DISABLED;
        buttons.SetActive(true);
      });
      trialSoundEngine.QueueSound(model.SoundClip, listernerSuccess, null, 0.75f, (int)SoundType.SOUND_TYPE_TRIAL);

      yield return null;
    }

    protected override void StartReward() {
      this.enabled = false;
      // Disables this component, then reports the level finished to GameHandler with the next
      // scene name.
      GameHandler.Instance.LevelFinished(SceneName.DemoBalloonGameScene1);
    }

    public void ReplayTrial() {
      // The result is set before EndTrial, so it is already in place when the trial ends.
      trialResult = TrialResult.Wrong;
      buttons.SetActive(false);
      trialBehaviour.EndTrial();
    }

    public void NextTrial() {
      trialResult = TrialResult.CorrectOnFirst;
      buttons.SetActive(false);
      trialBehaviour.EndTrial();
    }

    public override void ProcessModuleCheat() {
      SkipLevel(false);
    }
  }
}
