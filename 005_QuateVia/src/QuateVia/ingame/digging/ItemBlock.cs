/*
 * Draws a foreground block tinted with the item colour while active and with the normal block
 * colour otherwise; every reset makes it active again.
 */
using UnityEngine;

namespace QuateVia.ingame.digging {
    public class ItemBlock : ForegroundBlock {
        bool _isActive = true;

        protected override Color ForegroundColor {
            get {
                return IsActive ? Ground.ItemBlockColor : Ground.BlockColor;
            }
        }

        public bool IsActive {
            get {
                return _isActive;
            }
            set {
                // Each assignment recolours through the overridden ForegroundColor.
                _isActive = value;
                UpdateColor();
            }
        }

        public override void ResetBlock() {
            base.ResetBlock();
            IsActive = true;
        }
    }
}
