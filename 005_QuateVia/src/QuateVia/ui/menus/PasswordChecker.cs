/*
 * Confirms that the person at the screen knows the current user's password before a sensitive
 * action, and reports OK, WRONG or CANCELED to a callback. Local users are answered with CANCELED
 * at once. A success for the same user within PASSWORD_TIMEOUT seconds is reused without asking.
 * Otherwise it shows a password dialog and queues a verify call on the auth server behind a
 * progress dialog. On success it stores the user and time in the static fields that the next call
 * checks.
 */
using QuateVia;
using QuateVia.connection;
using QuateVia.user;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// Utility class to ask password or PIN to ensure it belongs to current user.
    /// </summary>
    public class PasswordChecker : MonoBehaviour
    {
        /// <summary>
        /// Last user whose password was verified.
        /// </summary>
        public static long lastUserID = 0;
        /// <summary>
        /// Time last password was verified.
        /// </summary>
        public static DateTime lastPWVerifiedTime;
        /// <summary>
        /// Password timeout in seconds after which password should be asked again on sensitive actions.
        /// </summary>
        public const double PASSWORD_TIMEOUT = 120;

        /// <summary>
        /// Delegate for Password Check User Interface.
        /// </summary>
        public delegate void PasswordDelegate(PasswordResult result);

        /// <summary>
        /// Password verify result.
        /// </summary>
        public enum PasswordResult
        {
            /// <summary>
            /// User has entered the correct password.
            /// </summary>
            OK,
            /// <summary>
            /// User has entered an incorrect password.
            /// </summary>
            WRONG,
            /// <summary>
            /// User canceled the password input.
            /// </summary>
            CANCELED
        }

        /// <summary>
        /// Ask password or PIN of current user to confirm the action.
        /// </summary>
        /// <param name="listener">Called when an answer has been given.</param>
        /// <param name="title">Title to be used.<para/>If emptry, will use the default "Enter your password"</param>
        public static void PasswordCheck(PasswordDelegate listener, string title = null)
        {
            // Local users have nothing to check on the server, so they always get CANCELED and
            // never see the dialog.
            if (QuateVia.user.UserHandler.Instance.CurrentUser.isLocal)
            {
                // The return keeps the cache and dialog steps from running, so the listener is
                // called exactly once, synchronously inside this call.
                listener.Invoke(PasswordResult.CANCELED);
                return;
            }

            // The cached success only holds for the same user ID; switching users forces a new
            // prompt even inside the timeout.
            if (lastUserID == QuateVia.user.UserHandler.Instance.CurrentUser.UserID)
            {
                // Example: a check 90 seconds after the last success is within 120 and passes
                // straight through; one 121 seconds after prompts again.
                if ((DateTime.Now - lastPWVerifiedTime).TotalSeconds <= PASSWORD_TIMEOUT)
                {
                    // Returns before any dialog, so here too the listener runs before
                    // PasswordCheck returns; callers must not assume the answer always arrives
                    // later.
                    listener.Invoke(PasswordResult.OK);
                    return;
                }
            }

            // Null and empty titles both fall back to the localized default prompt.
            if (string.IsNullOrEmpty(title))
            {
                title = Language.Get("general_enter_password");
            }

            // The callback receives whether the dialog was cancelled and the typed text;
            // everything inside it runs later, when the user closes the dialog.
            MenuManager.Instance.ShowTextFieldDialog(title,
                                                     Language.Get("loginscreen_passfield", "Servers"),
                                                     delegate (bool canceled, string password)
                                                     {
                                                         // A missing AuthServer instance is treated the same
                                                         // as the user cancelling, so the listener still gets
                                                         // an answer.
                                                         if (!canceled
                                                             && connection.AuthServer.hasInstance)
                                                         {
                                                             ProgressDialogUI.ShowProgressDialog(Language.Get("contactingServer", "Servers"), true, false);
                                                             connection.AuthServer.Instance.QueueNetworkCall(delegate
                                                                {
                                                                    // The current user is read again when the queued
                                                                    // call runs, so the check is made for whoever is
                                                                    // current at that moment.
                                                                    connection.AuthServer.Instance.VerifyPassword(QuateVia.user.UserHandler.Instance.CurrentUser,
                                                                                                          password,
                                                                                                          delegate (connection.AuthServer.VerifyPasswordResult result)
                                                                                                          {
                                                                                                              // Closed first on every result, so no outcome leaves
                                                                                                              // the progress dialog on screen.
                                                                                                              ProgressDialogUI.CloseProgressDialog();
                                                                                                              if (result == connection.AuthServer.VerifyPasswordResult.passwordok)
                                                                                                              {
                                                                                                                  // Remember the password was verified time so 
                                                                                                                  // later password protection won't ask for
                                                                                                                  // same password over and over again
                                                                                                                  lastUserID = QuateVia.user.UserHandler.Instance.CurrentUser.UserID;
                                                                                                                  lastPWVerifiedTime = DateTime.Now;
                                                                                                                  listener.Invoke(PasswordResult.OK);
                                                                                                              }
                                                                                                              else if (result == connection.AuthServer.VerifyPasswordResult.passwordwrong)
                                                                                                              {
                                                                                                                  // For a wrong password, WRONG is delivered only after
                                                                                                                  // the error dialog is dismissed. A connection failure
                                                                                                                  // reaches neither branch.
                                                                                                                  MenuManager.Instance.ShowErrorDialog(
                                                                                                                      Language.Get("loginscreen_passfield", "Servers"),
                                                                                                                      Language.Get("playerManager_passwordVerifyFailed"),
                                                                                                                      delegate { listener.Invoke(PasswordResult.WRONG); });
                                                                                                              }
                                                                                                          });
                                                                }, 10);
                                                         }
                                                         else
                                                         {
                                                             listener.Invoke(PasswordResult.CANCELED);
                                                         }
                                                     }
                     )
                    .IsPassword = true;
        }
    }
}
