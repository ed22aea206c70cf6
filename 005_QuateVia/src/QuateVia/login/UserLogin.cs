/*
 * Email-and-password login form. Both fields only need more than two characters to enable the
 * submit button, which Update rechecks every frame. A press shows a progress dialog and queues a
 * password login on the auth server. The callback closes the dialog and turns the status code into
 * either loginSuccessEvent or an error message.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using QuateVia.connection;
using QuateVia.ui.menus;
using QuateVia.ui;

namespace QuateVia.login
{
    public class UserLogin : MonoBehaviour
    {
        [Header("Login")]
        public InputField loginEmailInput;
        public InputField loginPasswordInput;

        public Button loginSubmitButton;

        public Toggle stayLoggedToggle;

        public UnityEvent loginSuccessEvent = new UnityEvent();

        private InputFieldValidator emailValidator;
        private InputFieldValidator passwordValidator;

        void Awake()
        {
            emailValidator = loginEmailInput.GetComponent<InputFieldValidator>();
            // Length only: "ab" is invalid and "abc" is valid; the email format is not checked
            // here.
            emailValidator.textValidator = delegate (string text) { return text.Length > 2; };

            passwordValidator = loginPasswordInput.GetComponent<InputFieldValidator>();
            passwordValidator.textValidator = delegate (string text) { return text.Length > 2; };
        }

        public void LoginButtonPressed()
        {
            ProgressDialogUI.ShowProgressDialog(Language.Get("login_wait", "Servers"), true);
            // The device name is read at the press. The email, password and stay-logged-in toggle
            // are read when the queued call runs.
            string deviceName = Ekapeli.deviceName;
            
            AuthServer.Instance.QueueNetworkCall(() =>
            {
                AuthServer.Instance.LoginWithPassword(loginEmailInput.text, loginPasswordInput.text, deviceName, stayLoggedToggle.isOn, 
                    new AuthServer.LoginCallback(LoginWithPasswordCallback));
            }, 10);
        }
        
        void LoginWithPasswordCallback(GraphoStatusCode result, long secondsLeftToLoginAgain)
        {
            ProgressDialogUI.CloseProgressDialog();
            switch (result)
            {
                // A mailed second-factor code counts as success here too, so both statuses fire
                // loginSuccessEvent.
                case GraphoStatusCode.DONE:
                case GraphoStatusCode.LOGIN2FACTORMAILSENT:
                    if (loginSuccessEvent != null)
                    {
                        loginSuccessEvent.Invoke();
                    }
                    break;
                case GraphoStatusCode.INTERNALHTTPERROR:
                    MenuManager.Instance.ShowErrorDialog(null, Language.Get("loginFailedNoConnection", "Servers"));
                    break;
                case GraphoStatusCode.INACTIVATEDEVICE:
                    MenuManager.Instance.ShowErrorDialog(null, Language.Get("loginFailedUserInactive", "Servers"));
                    break;
                // Wrong credentials open a dialog whose forgot-password link switches straight to
                // the reset panel, instead of showing a plain error.
                case GraphoStatusCode.AUTHDENIED:
                    
                    MenuManager.Instance.SwitchMenu("LoginErrorDialog", delegate (GameObject go)
                    {    
                        LoginFailDialog loginFailDialog = go.GetComponent<LoginFailDialog>();
                        loginFailDialog.message.text = Language.Get("loginscreen_usernameOrPasswordFailed", "Servers");
                        loginFailDialog.forgotPasswordListener = delegate
                        {
                            // Switch to forgot password screen
                            GameModule.FindModule<LoginScreen>().ShowScreen(LoginScreens.ForgotPassword);
                        };
                        
                    });
                    break;
                case GraphoStatusCode.LOGINBRUTED:
                    MenuManager.Instance.ShowErrorDialog(null, Language.Get("loginscreen_bruteforce", "Servers"));
                    break;
                // A bad second factor shows the same message as a brute-force block.
                case GraphoStatusCode.LOGIN2FACTORBAD:
                    MenuManager.Instance.ShowErrorDialog(null, Language.Get("loginscreen_bruteforce", "Servers"));
                    break;
                // Any other status shows its name in an untranslated message.
                default:
                    MenuManager.Instance.ShowErrorDialog("Error", "Error during login - " + result);
                    break;
            }
        }

        public void Update()
        {
            // Enabled from field lengths alone; server state is not checked here.
            loginSubmitButton.interactable = emailValidator.isValid && passwordValidator.isValid;
        }
    }
}
