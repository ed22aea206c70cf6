/*
 * Login module that owns the login, register, forgot-password, EULA and intro panels and shows one
 * of them at a time. Opening it clears any saved auto-login, forces a player reload, hides
 * offline-play controls when local mode is disallowed, and starts on the login panel. Other login
 * components reach it through GameModule.FindModule and call ShowScreen. It hands off to the
 * player selector after a login or when offline play is chosen.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.ui;
using QuateVia.ui.menus;
using QuateVia.user;
using QuateVia.playerselector;
using QuateVia.connection;
using QuateVia.game;
using QuateVia.avatar;

namespace QuateVia.login
{
    public class LoginScreen : GameModule
    {
        [Header("LoginScreen")]
        public GameObject loginUserGroup;
        public InputField loginDefaultInput;

        public GameObject registerUserGroup;
        public InputField registerDefaultInput;

        public GameObject forgottenPasswordGroup;

        public GameObject eulaGroup;
        public ScrollRect eulaScroll;

        public GameObject introGroup;

        /// <summary>
        /// Objects hidden in Awake when local mode is not allowed.
        /// </summary>
        [SerializeField]
        GameObject[] offlinePlayRelated;

        void Awake()
        {
            UserHandler.Instance.RemoveAutoLogin(true);
            PlayerSelector.ForcePlayersReload();

            // Disallow local play?
            if (!GameSettings.onlineSettings.AllowLocalMode)
            {
                // Hide local play buttons
                foreach (GameObject offlineObject in offlinePlayRelated)
                {
                    offlineObject.SetActive(false);
                }
            }

            ShowScreen(LoginScreens.LoginUser);
        }

        /// <summary>
        /// Leaving the login module exits the game; returning true reports the exit as handled.
        /// </summary>
        public override bool ExitModule()
        {
            Ekapeli.ExitGame();
            return true;
        }

        /// <summary>
        /// Int overload for UI events, cast to the enum. A number with no matching case hides and
        /// shows nothing.
        /// </summary>
        public void ShowScreen(int screen)
        {
            ShowScreen((LoginScreens)screen);
        }
        /// <summary>
        /// Every case calls Hide first, so only the chosen panel stays active. Focus goes to the
        /// default field only on non-mobile platforms. UI objects are re-enabled after every call,
        /// even for an unknown screen.
        /// </summary>
        public void ShowScreen(LoginScreens screen)
        {
            switch (screen)
            {
                case LoginScreens.RegisterUser:
                    Hide();
                    registerUserGroup.SetActive(true);

                    if (!Application.isMobilePlatform)
                    {
                        registerDefaultInput.Select();
                    }

                    break;
                case LoginScreens.LoginUser:
                    Hide();
                    loginUserGroup.SetActive(true);

                    if (!Application.isMobilePlatform)
                    {
                        loginDefaultInput.Select();
                    }

                    break;
                case LoginScreens.ForgotPassword:
                    Hide();
                    forgottenPasswordGroup.SetActive(true);

                    break;
                case LoginScreens.eula:
                    Hide(); 
                    // Without EULA text the step is skipped and registration shows directly.
                    // Otherwise the EULA scroll is reset to the top, where 1 is the top position.
                    if (!EULAForm.HasEULAText)
                    {
                        registerUserGroup.SetActive(true);
                    }
                    else
                    {
                        eulaGroup.SetActive(true);
                        eulaScroll.verticalNormalizedPosition = 1f;
                    }
                    break;
                case LoginScreens.intro:
                    Hide();
                    introGroup.SetActive(true);
                    break;
            }

            GUIHandler.DisabledUIObjects = false;

        }

        void Hide()
        {
            loginUserGroup.SetActive(false);
            forgottenPasswordGroup.SetActive(false);
            registerUserGroup.SetActive(false);
            eulaGroup.SetActive(false);
            introGroup.SetActive(false);
        }
        
        public void LoginSuccess()
        {
            Debug.Log("Got auth token, load player selector");
            
            PlayerSelector.StartPlayerSelector();
        }

        public void PlayOffline()
        {
            UserHandler.Instance.RemoveAutoLogin(true);
            // User id 0 is the local user. It replaces any previous auto-login and is saved as the
            // new one before the player selector starts.
            UserHandler.Instance.SelectUser(0);//select local user
            UserHandler.Instance.SaveAutoLogin(UserHandler.Instance.CurrentUser);
            
            PlayerSelector.StartPlayerSelector();
        }
    }
}
