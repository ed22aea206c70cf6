/*
 * Draws a diggable block in front of a cell's background, tinted with the theme's block colour. It
 * copies the background's sprite and flips so the two line up. Its reset needs the group to
 * already hold a BackgroundBlock, which Blocks.UpdateBlocks creates for every cell.
 */
using UnityEngine;

namespace QuateVia.ingame.digging {
    /// <summary>
    /// DiggableBlock with masking not visible when background is digged.
    /// </summary>
    public class ForegroundBlock : DiggableBlock {
        /// <summary>
        /// Subclasses override this to change the tint that UpdateColor applies.
        /// </summary>
        protected virtual Color ForegroundColor => Ground.BlockColor;

        BackgroundBlock GetBackgroundBlock() {
            Transform blockGroup = transform.parent;
            BackgroundBlock background = Ground.GetBlock<BackgroundBlock>(blockGroup);
            // Throws rather than leave the sprite unset when the group has no background.
            if (background == null) {
                throw new System.InvalidOperationException(string.Format("Unable to find BackgroundBlock for foreground block: {0}", this));
            }

            return background;
        }

        private void Start() {
            UpdateColor();
        }

        protected void UpdateColor() {
            CurrentRenderer.color = ForegroundColor;
        }

        protected void UpdateSprite() {
            var bg = GetBackgroundBlock();
            CurrentRenderer.sprite = bg.CurrentRenderer.sprite;
            CurrentRenderer.flipX = bg.CurrentRenderer.flipX;
            CurrentRenderer.flipY = bg.CurrentRenderer.flipY;
        }

        public override void ResetBlock() {
            // The base reset runs first, so progress and mask direction are back at their start
            // before recolouring.
            base.ResetBlock();

            UpdateColor();
            UpdateSprite();
        }
    }
}
