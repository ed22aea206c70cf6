/*
 * Draws the background tile under every cell, coloured by whether it is dug, with a random sprite
 * and random flips chosen when its Start runs.
 */
using UnityEngine;

namespace QuateVia.ingame.digging {
    /// <summary>
    /// Block that is usually drawn under everything else. 
    /// </summary>
    public class BackgroundBlock : SpriteBlock {
        bool _isDigged;

        public bool IsDigged {
            get {
                return _isDigged;
            }
            set {
                // Recolours on every assignment, even when the value is unchanged.
                _isDigged = value;
                UpdateColor();
            }
        }

        void UpdateColor() {
            CurrentRenderer.color = IsDigged ? Ground.DiggedBlockColor : Ground.BlockColor;
        }

        private void Start() {
            UpdateColor();

            // Start runs once per component, so a pooled instance keeps its sprite and flips
            // across recycles; ResetBlock only resets the colour.
            CurrentRenderer.sprite = Ground.BlockSprites[RandRange.RandInt(0, Ground.BlockSprites.Length)];

            CurrentRenderer.flipX = Random.value < 0.5f;
            CurrentRenderer.flipY = Random.value < 0.5f;
        }

        public override void ResetBlock() {
            base.ResetBlock();
            IsDigged = false;
            UpdateColor();
        }
    }
}
