/*
 * Shows which kind of user is signed in when the scene starts, but only when servers are in use;
 * otherwise every panel keeps its scene state. A local user gets the local panel, a cleared name
 * and hidden connection warnings. An online user gets the online panel, their user name and
 * visible warnings.
 */
using QuateVia.ui.menus;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QuateVia.user;
using QuateVia.game;
using QuateVia.files;
using QuateVia.player;

namespace QuateVia.playerselector
{
    public class LoggedUserName : MonoBehaviour
    {
        public GameObject onlinePanel;
        public GameObject localPanel;

        public TextMeshProUGUI userName;
        public ConnectionWarnings warnings;

        /// <summary>
        /// Runs once, so later user changes are not shown until the object starts again.
        /// </summary>
        void Start()
        {
            if(GameSettings.onlineSettings.useServers)
            {
                UpdateUserNamePanel();
            }
        }
        
        void UpdateUserNamePanel()
        {
            // Every reference is null-checked, so any of the four can be left unassigned in the
            // inspector.
            if (UserHandler.Instance.CurrentUser.isLocal)
            {
                if (localPanel != null)
                {
                    localPanel.SetActive(true);
                }
                if (onlinePanel != null)
                {
                    onlinePanel.SetActive(false);
                }
                if (userName != null)
                {
                    userName.text = null;
                }
                if (warnings != null)
                {
                    warnings.gameObject.SetActive(false);
                }

            }
            else
            {
                if (userName != null)
                {
                    userName.text = UserHandler.Instance.CurrentUser.UserName;
                }
                if (onlinePanel != null)
                {
                    onlinePanel.SetActive(true);
                }
                if (localPanel != null)
                {
                    localPanel.SetActive(false);
                }
                if (warnings != null)
                {
                    warnings.gameObject.SetActive(true);
                }
            }
        }
    }
}
