/*
 * Timeline clip asset with no clip capabilities; it creates a playable that runs
 * TimeLineContinueConversationControlBehaviour.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace QuateVia.ingame.demo {
  public class TimeLineContinueConversationControl : PlayableAsset, ITimelineClipAsset {
    public ClipCaps clipCaps {
      get { return ClipCaps.None; }
    }


    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
      var playable = ScriptPlayable<TimeLineContinueConversationControlBehaviour>.Create(graph);
      var behaviour = playable.GetBehaviour();

      return playable;
    }
  }
}
