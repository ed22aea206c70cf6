/*
 * Opens the player creation scene directly while the current group has fewer than seven players,
 * and behind a parental gate from seven on. A failed gate does nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using QuateVia.game;
using QuateVia.ui.menus;

namespace QuateVia.playerselector
{
    public class NewPlayerButton : MonoBehaviour
    {
        public void OnClick()
        {
            OpenNewPlayerCreation();
        }

        public static void OpenNewPlayerCreation()
        {
                // For example, 6 players opens creation at once, while 7 requires the gate.
                if (QuateVia.user.UserHandler.Instance.CurrentUser.CurrentGroup.playerIDs.Count < 7)
                {
                    StartNewPlayerCreation();
                }
                else
                {
                    ParentalGate.ShowParentalGate((result) =>
                {
                    if (result)
                    {
                        StartNewPlayerCreation();
                    }
                });
                }
           
        }
        static void StartNewPlayerCreation()
        {
            Game.Instance.ActivateModule(GameSettings.playerCreation.playerCreationScene, false);
        }
    }
}
