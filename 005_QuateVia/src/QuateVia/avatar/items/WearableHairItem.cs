/*
 * Swaps hair pieces under a hat. WearHairWithHat(true) hides the upper hair objects and shows the
 * lower ones, and false does the reverse. A list that is unset or empty is skipped.
 */
using UnityEngine;

namespace QuateVia.avatar.items
{
    public class WearableHairItem : WearableItem
    {
        [Header("Hair Item")]
        [SerializeField] private GameObject[] upperHair;
        [SerializeField] private GameObject[] lowerHair;

        public void WearHairWithHat(bool hatWorn)
        {
            if (upperHair != null && upperHair.Length > 0)
            {
                foreach (GameObject g in upperHair)
                {
                    g.SetActive(!hatWorn);
                }
            }

            if (lowerHair != null && lowerHair.Length > 0)
            {
                foreach (GameObject g in lowerHair)
                {
                    g.SetActive(hatWorn);
                }
            }
        }
    }
}
