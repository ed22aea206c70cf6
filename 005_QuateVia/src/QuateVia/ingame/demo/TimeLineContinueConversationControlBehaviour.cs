/*
 * Raises GarravoTimeLineController.ContinueConversation each time its timeline clip starts
 * playing.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace QuateVia.ingame.demo {
  public class TimeLineContinueConversationControlBehaviour : PlayableBehaviour {
    public override void ProcessFrame(Playable playable, FrameData info, object playerData) {
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info) {
      Debug.Log("Continue");
      GarravoTimeLineController.ContinueConversation.Invoke();
    }
  }
}
