/*
 * On start, fills the assigned text with the game name, version name, build code and build date.
 */
using TMPro;
using UnityEngine;

namespace QuateVia {
    public class VersionInfoText : MonoBehaviour {

        public TextMeshProUGUI versionInfoText;

        private void Start() {
            var vInfo = VersionInfo.Instance;
            versionInfoText.text = $"{LaunchConfig.Instance.GameName} {vInfo.versionName} | Build ({vInfo.versionCode}) | {vInfo.BuildDateString()}";
        }
    }
}
