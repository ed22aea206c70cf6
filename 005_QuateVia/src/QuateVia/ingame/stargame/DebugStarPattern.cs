/*
 * A debug shortcut. Pressing the key, with the modifier held unless the modifier is KeyCode.None,
 * switches the star pattern to the one named after patternFile and adds StarsLeft minus one to its
 * Progress.
 */
using UnityEngine;

namespace QuateVia.ingame.stargame
{
    /// <summary>
    /// Debugging star pattern for star game
    /// </summary>
    public class DebugStarPattern : MonoBehaviour
    {

        [SerializeField] private StarPattern pattern;
        [SerializeField] private TextAsset patternFile;

        [SerializeField] private KeyCode keyModifier = KeyCode.AltGr;
        [SerializeField] private KeyCode key = KeyCode.H;

        private void Update()
        {
            if (Input.GetKeyDown(key))
            {
                if (keyModifier == KeyCode.None || Input.GetKey(keyModifier))
                {
                    // The key press is ignored while a star is animating.
                    if (!pattern.IsAnimating)
                    {
                        pattern.PatternId = patternFile.name;
                        pattern.Progress += pattern.StarsLeft - 1;
                    }
                }
            }
        }
    }

}
