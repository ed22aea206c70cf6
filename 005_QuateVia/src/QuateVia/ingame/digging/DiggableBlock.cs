/*
 * Draws a sprite block partly covered by a mask whose rotation follows the digging direction and
 * whose alpha fades as progress rises. Progress is clamped to 0 to 1. Once it reaches 1, the
 * block's renderer and the mask are both hidden, and lower values show them again. ResetBlock
 * returns progress to 0 and direction to Down.
 */
using Candlelight;
using UnityEngine;

namespace QuateVia.ingame.digging {
    /// <summary>
    /// SpriteBlock that can be digged. 
    /// </summary>
    public class DiggableBlock : SpriteBlock {
        [SerializeField]
        SpriteRenderer mask;

        /// <summary>
        /// Starts at Left, so the first reset to Down counts as a change and rotates the mask.
        /// </summary>
        DigStep _direction = DigStep.Left;

        /// <summary>
        /// Serialized so the inspector can show it through the DiggingProgress property.
        /// </summary>
        [SerializeField, PropertyBackingField("DiggingProgress")]
        float _progress;

        public DigStep DiggingDirection {
            get {
                return _direction;
            }
            set {
                // Only a real change rotates the mask.
                if (_direction != value) {
                    _direction = value;
                    UpdateMaskDirection();
                }
            }
        }

        public virtual float DiggingProgress {
            get {
                return _progress;
            }
            set {
                // Out-of-range input is clamped, e.g. 1.3 becomes 1 and hides the block.
                value = Mathf.Clamp(value, 0f, 1f);

                // Update only after bigger change in value
                if (Mathf.Abs(_progress - value) > (1e-6f)) {
                    _progress = value;

                    UpdateProgress();
                }
            }
        }

        /// <summary>
        /// True once progress reaches 1.
        /// </summary>
        public bool IsDigged => DiggingProgress >= 1f;

        public override void ResetBlock() {
            base.ResetBlock();
            DiggingProgress = 0;
            DiggingDirection = DigStep.Down;
        }

        void UpdateMaskDirection() {
            Vector3 rotation = Vector3.zero;
            // Left keeps the mask unrotated, Right turns it half a turn and Down a quarter turn;
            // any other value leaves zero rotation.
            switch (DiggingDirection) {
                case DigStep.Left:
                    rotation = new Vector3(0, 0, 0);
                    break;
                case DigStep.Right:
                    rotation = new Vector3(0, 0, 180);
                    break;
                case DigStep.Down:
                    rotation = new Vector3(0, 0, 90);
                    break;
            }

            mask.transform.eulerAngles = rotation;
        }

        void UpdateProgress() {
            float progress = DiggingProgress;

            if (progress >= 1f) {
                CurrentRenderer.enabled = false;
                mask.enabled = false;
                return;
            }

            SetStencilThresholdValue(progress);
            CurrentRenderer.enabled = true;
            mask.enabled = true;
        }

        void SetStencilThresholdValue(float value) {
            var color = mask.color;
            // Alpha is 1 minus progress, so a progress of 0.25 leaves the mask at 0.75 alpha.
            color.a = Mathf.Clamp01(1 - value);
            mask.color = color;
        }
    }
}
