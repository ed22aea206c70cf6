/*
 * Links a timeline to the cutscene. When the PlayableDirector stops, it raises
 * AnimationCutsceneDemo.AnimationEnded. Each ContinueConversation event from a timeline clip moves
 * the conversation on. It relies on scene objects named AnimationCutsceneController and
 * ConversationView.
 */
using QuateVia.adventuremap.conversation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace QuateVia.ingame.demo {
  public class GarravoTimeLineController : MonoBehaviour {
    private AnimationCutsceneDemo demoController;
    private PlayableDirector director;
    private ConversationSystem conversationSystem;

    public static UnityEvent ContinueConversation;

    private void OnEnable() {
      director = GetComponent<PlayableDirector>();
      director.stopped += OnPlayableDirectorStopped;
      demoController = GameObject.Find("AnimationCutsceneController").GetComponent<AnimationCutsceneDemo>();
    }

    private void OnPlayableDirectorStopped(PlayableDirector aDirector) {
      AnimationCutsceneDemo.AnimationEnded.Invoke();
    }

    private void OnDisable() {
      director.stopped -= OnPlayableDirectorStopped;
    }

    private void OnDestroy() {
      if (ContinueConversation != null) {
        ContinueConversation.RemoveListener(OnContinueConversation);
      }
    }

    private void Start() {
      director = GetComponent<PlayableDirector>();
      conversationSystem = GameObject.Find("ConversationView").GetComponent<ConversationSystem>();

      if (ContinueConversation == null) {
        ContinueConversation = new UnityEvent();
      }
      ContinueConversation.AddListener(OnContinueConversation);
    }

    public void OnContinueConversation() {
      // No lines means no conversation is open (none yet, or the last one closed), so the next
      // segment is started. Otherwise the conversation steps forward, and it closes after the
      // last line.
      if (conversationSystem.DialogueCount == 0) {
        demoController.BeginConversation();
      } else if (conversationSystem.CanGoForward) {
        conversationSystem.GoForward();
      } else {
        conversationSystem.CloseConversation();
      }
    }
  }
}
