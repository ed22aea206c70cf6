/*
 * Leaves the current menu, then on the next frame, after BackToPreviousMenu has run, shows the
 * login module's forgot-password panel.
 */
using UnityEngine;
using QuateVia.ui;
using QuateVia.ui.menus;

namespace QuateVia.login
{
    public class ForgotPasswordButton : MonoBehaviour
    {
        public void OnClick()
        {
            MenuManager.Instance.BackToPreviousMenu();

            EventScheduler.Instance.ScheduleNextFrame(() =>
            {
                GameModule.FindModule<LoginScreen>().ShowScreen(LoginScreens.ForgotPassword);
            });
        }
    }
}
