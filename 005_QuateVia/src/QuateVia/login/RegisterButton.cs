/*
 * Leaves the current menu, then on the next frame, after BackToPreviousMenu has run, switches the
 * login module to the registration panel.
 */
using UnityEngine;
using QuateVia.ui;
using QuateVia.ui.menus;

namespace QuateVia.login
{
    public class RegisterButton : MonoBehaviour
    {
        public void OnClick()
        {
            MenuManager.Instance.BackToPreviousMenu();

            EventScheduler.Instance.ScheduleNextFrame(() =>
            {
                GameModule.FindModule<LoginScreen>().ShowScreen(LoginScreens.RegisterUser);
            });
        }
    }
}
