/*
 * Checks keys every frame and, only while cheats are enabled, starts the test player through the
 * PlayerSelector module when T goes down while either Control key is held.
 */
using QuateVia;
using QuateVia.playerselector;
using UnityEngine;

//added on xmas, 2022
//test player can be started by clicking the text bank version number, as before, or
//by holding ctrl and pressing t
public class TestPlayerKeycode : MonoBehaviour
{
    private void Update()
    {
        if (Ekapeli.CheatsEnabled)
        {
            if (GInput.GetKey(KeyCode.LeftControl) || GInput.GetKey(KeyCode.RightControl))
            {
                // GetKeyDown fires once per press, so holding T starts the test player only once.
                if (GInput.GetKeyDown(KeyCode.T))
                {
                    GameModule.FindModule<PlayerSelector>().StartTestPlayer();
                }
            }
        }
    }
}
