/*
 * Sticker book stop: opens the sticker book scene when the extra-activity limit allows it, never
 * blocks the path, and keeps no saved state.
 */
using System;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class MapStickerBookNode : MapNodeState, IPathBlockingObject
    {

        public override NodeType Type { get { return NodeType.StickerBookNode; } }

        public void OpenStickerBook() {
            if (LimitExtraActivitiesHandler.HandleRestriction())
            {
                return;
            }
            if (AdventureMapLevelSelector.HasInstance)
            {
                AdventureMapLevelSelector.Instance.SaveAndChangeScene(SceneName.StickerBookScene, true, true, transform.position);
            }
        }

        public override bool PostponeLevelCreation()
        {
            return LimitExtraActivitiesHandler.QueryRestriction();
        }

        public bool BlocksPathUntilActivated() {
            return false;
        }

        public void UnblockPath() { }

        public override byte[] SerializeBytes() {
            // Nothing is stored, and DeserializeBytes ignores its input.
            return null;
        }

        public override void DeserializeBytes(byte[] bytes) {}
    }
}
