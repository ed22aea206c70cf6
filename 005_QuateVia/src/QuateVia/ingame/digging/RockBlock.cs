/*
 * Draws a diggable block that returns itself to its pool as soon as digging progress reaches 1;
 * its visibility maps straight to its sprite renderer.
 */
using UnityEngine;

namespace QuateVia.ingame.digging {
    /// <summary>
    /// DiggableBlock that is recycled when digging has been finished.
    /// </summary>
    public class RockBlock : DiggableBlock {
        public bool IsVisible {
            get {
                return CurrentRenderer.enabled;
            }
            set {
                CurrentRenderer.enabled = value;
            }
        }

        public override float DiggingProgress {
            get {
                return base.DiggingProgress;
            }
            set {
                base.DiggingProgress = value;

                // Digging has been finished
                if (value >= 1) {
                    this.Recycle();
                }
            }
        }
    }
}
