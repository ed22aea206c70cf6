/*
 * A map node for the jukebox. OpenJukebox returns if the extra-activities restriction applies.
 * Otherwise it blocks map input and, on the next frame, switches to JukeboxMenu if MenuManager
 * allows it; JukeboxMenu turns input back on when hidden. The node never blocks the path and saves
 * no state.
 */
using QuateVia.ui.menus;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class MapJukeboxNode : MapNodeState, IPathBlockingObject
    {
        public override NodeType Type { get { return NodeType.JukeboxNode; } }

        public void OpenJukebox()
        {
            if (LimitExtraActivitiesHandler.HandleRestriction())
            {
                return;
            }

            AdventureMapLevelSelector.Instance.EnableInputs = false;

            EventScheduler.Instance.ScheduleNextFrame(() =>
            {
                // open jukebox menu
                if (MenuManager.Instance.CanSwitchToMenu("JukeboxMenu"))
                {
                    MenuManager.Instance.SwitchMenu("JukeboxMenu");
                }
            });
        }

        /// <summary>
        /// Level creation waits while the extra-activities restriction applies.
        /// </summary>
        public override bool PostponeLevelCreation()
        {
            return LimitExtraActivitiesHandler.QueryRestriction();
        }

        public bool BlocksPathUntilActivated() { return false; }
        public void UnblockPath() { }

        /// <summary>
        /// No state to save: it serializes to null, and any bytes are ignored on load.
        /// </summary>
        public override byte[] SerializeBytes() { return null; }
        public override void DeserializeBytes(byte[] bytes) { }
    }
}
