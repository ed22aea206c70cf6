/*
 * Switches a given Image's color between two colors set in the Inspector, both white by default.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.statistics
{
    public class TabButtonColor : MonoBehaviour
    {
        public Color activeColor = Color.white;
        public Color inactiveColor = Color.white;

        public void SetActive(Image button)
        {
            button.color = activeColor;
        }

        public void SetInactive(Image button)
        {
            button.color = inactiveColor;
        }
    }
}
