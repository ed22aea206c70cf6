/*
 * Posts user feedback as a multipart form to the feedback server URL from LaunchConfig. The first
 * overload optionally turns the saved screenshot into JPEG bytes and passes them to the second.
 * The second builds the form fields and starts the request. The returned operation belongs to the
 * caller, who must await it to learn the outcome.
 */
using System.Text;
using QuateVia;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.shared.Script.BelvoTia.Connection
{
    public static class FeedbackSender
    {
        public static UnityWebRequestAsyncOperation SendFeedback(string text, string email, bool sendScreenshot, string log, string currentLevelName = null)
        {
            byte[] screenshot = null;
            if (sendScreenshot) {
                var texture = QuateVia.camera.ScreenShotTaker.LoadScreenshot();
                // If no screenshot is available, the feedback is still sent without one.
                if (texture != null) {
                    screenshot = texture.EncodeToJPG();
                }
            }
            return SendFeedback(text, email, screenshot, log, currentLevelName);
        }

        public static UnityWebRequestAsyncOperation SendFeedback(string text, string email, byte[] screenshot, string log, string currentLevelName)
        {
            WWWForm form = new WWWForm();
            form.AddField("feedback", text);
            form.AddField("email", email);
            // log must not be null, because Encoding.UTF8.GetBytes throws on null.
            form.AddBinaryData("log", Encoding.UTF8.GetBytes(log));

            // Example shape: gameID 3 gives "(3)" followed by the game name, the build date, "v"
            // and the version code, and the platform.
            string version = "(" + (int)LaunchConfig.Instance.gameID + ")" + LaunchConfig.Instance.GameName + " " + VersionInfo.Instance.BuildDateString() + " v" + VersionInfo.Instance.versionCode + " " + Application.platform;
            form.AddField("version", version);
            if (!string.IsNullOrEmpty(currentLevelName)) {
                form.AddField("currentLevel", currentLevelName);
            }
            if (screenshot != null) {
                form.AddBinaryData("screenshot", screenshot);
            }

            var www = UnityWebRequest.Post(LaunchConfig.Instance.FeedbackServerSettings.ServerURL, form);

            Debug.Log("Sending feedback:\n" + text);
            
            return www.SendWebRequest();
        }
    }
}
