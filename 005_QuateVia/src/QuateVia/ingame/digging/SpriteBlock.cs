/*
 * Draws a block with a SpriteRenderer on the same object, looked up once and cached, and takes its
 * bounds from the sprite.
 */
using UnityEngine;

namespace QuateVia.ingame.digging {
    /// <summary>
    /// Block whose visual representation is a sprite.
    /// </summary>
    [RequireComponent(typeof(SpriteRenderer))]
    public class SpriteBlock : Block {
        SpriteRenderer _renderer;

        public SpriteRenderer CurrentRenderer {
            get {
                if (_renderer == null) {
                    // RequireComponent adds a SpriteRenderer when this component is added in the
                    // editor, so the lookup has one to find.
                    _renderer = GetComponent<SpriteRenderer>();
                }

                return _renderer;
            }
        }

        public override Bounds GetBounds() {
            // Sprite bounds are in the sprite's own units and ignore the transform's scale, which
            // is what Blocks needs when measuring a prefab.
            Bounds bounds = CurrentRenderer.sprite.bounds;
            bounds.size = new Vector3(bounds.size.x, bounds.size.y, bounds.size.z);
            return bounds;
        }

        /// <summary>
        /// Left empty so subclasses can call base.ResetBlock at any level.
        /// </summary>
        public override void ResetBlock() {
            // Nothing to do here.
        }
    }
}
