/*
 * A toggle that can also show a mixed value (a dash instead of the checkmark), as when only some of
 * the selected players belong to a group. Any change of the value by the user clears the mixed look.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.player
{
    public class CustomCheckmarkToggle : Toggle
    {
        [SerializeField] private GameObject checkmark;
        [SerializeField] private GameObject mixedMark;

        private bool showMixedValue;

        public bool ShowMixedValue
        {
            get { return showMixedValue; }
            set
            {
                showMixedValue = value;
                UpdateMarks(isOn);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            onValueChanged.AddListener(on => ShowMixedValue = false);
            UpdateMarks(isOn);
        }

        private void UpdateMarks(bool on)
        {
            if (checkmark != null)
                checkmark.SetActive(on && !showMixedValue);
            if (mixedMark != null)
                mixedMark.SetActive(showMixedValue);
        }
    }
}
