/*
 * On click, makes its object unclickable, then calls GiveCards on it and its parents.
 */
using UnityEngine;

namespace QuateVia.treasure { 
    public class ChestClicked : MonoBehaviour {

        public void OnClick() {
            gameObject.SetClickable(false);
            gameObject.SendMessageUpwards("GiveCards");
        }
    }
}
