/*
 * Sign-up form with email, password and repeated password. Each field has its own validator, and
 * the submit button also needs AuthServer.ConnectionAvailable; Update rechecks all of these every
 * frame. A press queues a registration on the auth server. The callback closes the progress dialog
 * and turns the result into a message. Success empties the form and, once the message's callback
 * runs, returns to the login panel on the next frame.
 */
using QuateVia.connection;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.ui.menus;

namespace QuateVia.login
{
    public class UserRegistration : MonoBehaviour {

        [Header("New user")]
        public InputField newUserEmailInput;
        public InputField newUserPasswordInput;
        public InputField newUserPasswordInput2;
        public Button newUserSubmitButton;

        private InputFieldValidator emailValidator;
        private InputFieldValidator password1Validator;
        private InputFieldValidator password2Validator;

        void Awake()
        {
            emailValidator = newUserEmailInput.GetComponent<InputFieldValidator>();
            emailValidator.textValidator = EmailValidator.ValidateEmail;

            password1Validator = newUserPasswordInput.GetComponent<InputFieldValidator>();
            // The password check also receives the current email text, so its result can change
            // when only the email is edited.
            password1Validator.textValidator = ValidateNewUserPassword;

            password2Validator = newUserPasswordInput2.GetComponent<InputFieldValidator>();
            // Valid only while the first password passes its own check and both texts match. For
            // example, two identical entries still fail if the first one is rejected.
            password2Validator.textValidator = delegate (string text) { return password1Validator.isValid && newUserPasswordInput2.text == newUserPasswordInput.text; };
        }

        public void CreateNewUser()
        {
            Debug.Log("Create new user");

            ProgressDialogUI.ShowProgressDialog(Language.Get("registering_wait", "Servers"), true);
            
            AuthServer.Instance.QueueNetworkCall(() =>
            {
                // The field texts are read when the queued call runs, not at the press.
                AuthServer.Instance.RegisterUser(newUserEmailInput.text, newUserPasswordInput.text, new AuthServer.RegisterUserCallback(UserRegisteredCallback));
            }, 10);
        }
        
        void UserRegisteredCallback(AuthServer.RegisterUserResult result)
        {
            ProgressDialogUI.CloseProgressDialog();
            switch (result)
            {
                case AuthServer.RegisterUserResult.succeeded:
                    MenuManager.Instance.ShowMessageDialog(null, Language.Get("registration_successInfo", "Servers"), delegate 
                    {
                        // The fields are emptied so a later return to registration starts blank.
                        // The button is disabled at once, and Update reevaluates it every frame
                        // after that.
                        newUserEmailInput.text = string.Empty;
                        newUserPasswordInput.text = string.Empty;
                        newUserPasswordInput2.text = string.Empty;
                        newUserSubmitButton.interactable = false;

                        EventScheduler.Instance.ScheduleNextFrame(() =>
                        {
                            GameModule.FindModule<LoginScreen>().ShowScreen(LoginScreens.LoginUser);
                        });
                    });
                    break;

                case AuthServer.RegisterUserResult.userexists:
                    // An existing account opens a dialog whose link jumps to the forgot-password
                    // panel.
                    MenuManager.Instance.SwitchMenu("LoginErrorDialog", delegate (GameObject go)
                    {
                        LoginFailDialog loginFailDialog = go.GetComponent<LoginFailDialog>();
                        loginFailDialog.message.text = Language.Get("registrationFailedUserAlreadyExists", "Servers");
                        loginFailDialog.forgotPasswordListener = delegate
                        {
                            // Switch to forgot password screen
                            GameModule.FindModule<LoginScreen>().ShowScreen(LoginScreens.ForgotPassword);
                        };
                        
                    });
                    break;

                case AuthServer.RegisterUserResult.usernamebad :
                    MenuManager.Instance.ShowErrorDialog(null, Language.Get("registrationFailedBadUserName", "Servers"));
                    break;

                case AuthServer.RegisterUserResult.passwordbad:
                    // The password rules tooltip is appended so the error also states what a
                    // strong password needs.
                    MenuManager.Instance.ShowErrorDialog(null, Language.Get("passwordNotStrongEnough", "Servers") + " "
                        + Language.Get("newuser_password_tooltip", "Servers"));
                    break;

                case AuthServer.RegisterUserResult.connectiondown:
                    MenuManager.Instance.ShowErrorDialog(null, Language.Get("loginFailedNoConnection", "Servers"));
                    break;

                case AuthServer.RegisterUserResult.bruteforced:
                    MenuManager.Instance.ShowErrorDialog(null, Language.Get("loginscreen_bruteforce", "Servers"));
                    break;
                // otherfailure and any unlisted value share the generic message.
                case AuthServer.RegisterUserResult.otherfailure:
                default:
                    MenuManager.Instance.ShowErrorDialog("Error", "Unknown error.");
                    break;
            }
        }

        public void Update()
        {
            newUserSubmitButton.interactable = emailValidator.isValid && password1Validator.isValid && password2Validator.isValid && AuthServer.ConnectionAvailable;
        }

        bool ValidateNewUserPassword(string password)
        {
            return PasswordValidator.ValidatePassword(password, newUserEmailInput.text);
        }
    }
}
