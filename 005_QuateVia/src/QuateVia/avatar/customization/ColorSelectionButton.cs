/*
 * A single colour button: on click it writes its ID to the nearest BaseColorChooser above it,
 * moves the highlight onto itself and plays a click sound.
 */
using System;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.avatar.customization
{
    public class ColorSelectionButton : MonoBehaviour
    {
        /// <summary>
        /// BaseColorChooser sets this when it creates the button.
        /// </summary>
        public int ColorID { get; set; }
        private BaseColorChooser baseColorChooser;

        private void Start()
        {
            // The chooser is looked up once, so a button placed outside a chooser fails here and
            // not on its first click.
            baseColorChooser = transform.GetComponentUpwards<BaseColorChooser>();
            if (baseColorChooser == null)
            {
                throw new InvalidOperationException("Could not find BaseColorChooser in parent hierarchy");
            }
        }

        public void OnClick()
        {
            int id = GetComponent<ColorSelectionButton>().ColorID;

            baseColorChooser.SetColor(id);
            baseColorChooser.SetSelected(transform);
            SoundEngine.Instance.PlayClickEffect();
        }
    }
}
