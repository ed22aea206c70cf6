/*
 * Ties a trial object to an item block and keeps the block's active colour in step with whether
 * its text is greyed out.
 */
#pragma warning disable 0649

using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.digging {
    /// <summary>
    /// Stimulus object which is related to a Block
    /// </summary>
    public class BlockTrialObject : TrialObject {
        bool _grayOut;

        public ItemBlock Block { get; set; }

        public bool GrayOutText {
            get {
                return _grayOut;
            }

            set {
                // Only a real change recolours the text and toggles the block, which is active
                // exactly when the text is not grey.
                if (_grayOut != value) {
                    _grayOut = value;
                    text.color = value ? Color.gray : Color.white;

                    if (Block != null) {
                        Block.IsActive = !value;
                    }
                }
            }
        }

        public override void ResetTrialObject() {
            base.ResetTrialObject();

            if (Block != null) {
                Block.IsActive = false;
            }
            // The block is unlinked before GrayOutText is cleared, so clearing the grey does not
            // reactivate the old block.
            Block = null;

            GrayOutText = false;
        }
    }
}
