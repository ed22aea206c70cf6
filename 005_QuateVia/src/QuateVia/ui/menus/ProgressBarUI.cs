/*
 * Holds references to a progress bar's title, its slider and progress text, and an indeterminate
 * icon with its text; it has no behavior of its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class ProgressBarUI : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public Slider slider;
        public TextMeshProUGUI sliderProgressText;
        public GameObject inderterminateProgressIcon;
        public TextMeshProUGUI inderterminateProgressText;
    }
}
