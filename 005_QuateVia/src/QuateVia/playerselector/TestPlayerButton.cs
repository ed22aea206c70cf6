/*
 * Forwards a UI button click to the assigned PlayerSelector to start a test player.
 */
using UnityEngine;

namespace QuateVia.playerselector
{
    public class TestPlayerButton : MonoBehaviour
    {
        public PlayerSelector playerSelector;

        public void OnClick()
        {
            playerSelector.StartTestPlayer();
        }
    }    
}
