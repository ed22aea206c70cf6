/*
 * Checks once per application run whether an online XML feed lists a newer build for this
 * platform, and if so shows a hidden button whose click opens the download link. Start maps the
 * runtime platform to a device string and starts the Fetch coroutine only when the static searched
 * flag is still false and a feed URL is configured. Fetch walks every version element in order.
 * The first one that matches the game id, the device string and a date later than the local build
 * date sets the link and the button text, then ends the coroutine. Clicked opens the stored link.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;
using System.Xml;
using TMPro;
using QuateVia;
using UnityEngine.Networking;

public class VersionCheck : MonoBehaviour
{
    public GameObject button;

    private string link;
    /// <summary>
    /// Static, so it outlives this instance: once set, any later instance skips the fetch and its
    /// button stays hidden.
    /// </summary>
    private static bool searched;

    private string ourPlatform;

    void Start()
    {
        // The button stays hidden until Fetch finds a matching newer build, so Clicked can only be
        // reached after link is set.
        button.SetActive(false);

        // Platforms not listed below keep this value and still search, matching only entries whose
        // device text equals it.
        ourPlatform = "unknown";

        bool search = true;

        switch(Application.platform) {
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
                ourPlatform = "windows";
                break;
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.OSXEditor:
                ourPlatform = "osx";
                // macOS, Android and iPhone clear search, so only Windows, Linux and unlisted
                // platforms ever query the feed.
                search = false;
                break;
            case RuntimePlatform.LinuxPlayer:
                ourPlatform = "linux";
                break;
            case RuntimePlatform.Android:
                ourPlatform = "android";
                search = false;
                break;
            case RuntimePlatform.IPhonePlayer:
                ourPlatform = "iphone";
                search = false;
                break;
        }

        if (search && !searched) {
            // Set before the URL test, so a missing URL also counts as a completed search for the
            // rest of the run.
            searched = true;

            if (!string.IsNullOrEmpty(QuateVia.game.GameSettings.onlineSettings.updateInfoURL)) {
                StartCoroutine(Fetch());
            }
        }
    }

    IEnumerator Fetch()
    {
        UnityWebRequest www = new UnityWebRequest(QuateVia.game.GameSettings.onlineSettings.updateInfoURL);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        // HTTP and network failures only log the error text, and the button stays hidden.
        if(!www.isHttpError && !www.isNetworkError) {
            try {
                if(www.downloadHandler.text.Contains("<versions>")) {
                    using(XmlReader reader = XmlReader.Create(new StringReader(www.downloadHandler.text))) {
                        // ReadToFollowing moves forward through the whole document, so version
                        // entries are checked in document order.
                        while(reader.ReadToFollowing("version")) {
                            // A malformed entry, such as an unknown game id or a badly shaped
                            // date, is logged with the full response, and the loop carries on with
                            // the next entry.
                            try {
                                XmlReader subtree = reader.ReadSubtree();

                                GameID gid = 0;
                                string url = null;
                                string text = null;
                                string device = null;

                                // Tick zero is the earliest possible DateTime, so an entry without
                                // versionDate is never newer than the build.
                                System.DateTime date = new System.DateTime(0);
                                // Day, month and four-digit year separated by dots; any other
                                // shape throws, and the inner catch skips the entry.
                                string dateformat = "dd.MM.yyyy";

                                while(subtree.Read()) {
                                    if(subtree.Name == "gameid") {
                                        // Enum.Parse throws on a name that is not a GameID member,
                                        // which again skips only this entry.
                                        gid = (GameID) System.Enum.Parse(typeof(GameID), subtree.ReadString().Trim());
                                    } else if(subtree.Name == "link") {
                                        url = subtree.ReadString();
                                    } else if(subtree.Name == "device") {
                                        device = subtree.ReadString();
                                    } else if(subtree.Name == "buttontext") {
                                        text = subtree.ReadString();
                                    } else if(subtree.Name == "versionDate") {
                                        date = System.DateTime.ParseExact(subtree.ReadString(), dateformat, null);
                                    }
                                }

                                // All three must hold. device is compared case-sensitively, so
                                // "Windows" does not match "windows". A matching entry without a
                                // link throws at Trim and is skipped.
                                if(gid == GameID.GoZenochi && VersionInfo.Instance.buildDate < date && device == ourPlatform) {
                                    link = url.Trim();

                                    // Without buttontext, the button keeps its authored label. The button is still hidden
                                    // here, so the label is looked up among inactive children too.
                                    if(!string.IsNullOrEmpty(text)) {
                                        TextMeshProUGUI tui = button.GetComponentInChildren<TextMeshProUGUI>(true);

                                        if(tui != null) {
                                            tui.text = text;
                                        }
                                    }

                                    button.SetActive(true);

                                    // Stopping at the first match keeps later entries from
                                    // overwriting the link and the label.
                                    yield break;
                                }
                            } catch(System.Exception e) {
                                Debug.LogException(e);
                                Debug.Log(www.downloadHandler.text);
                            }
                        }
                    }
                }
            } catch(System.Exception e) {
                Debug.LogException(e);
                Debug.Log(www.downloadHandler.text);
            }
        } else {
            Debug.Log(www.error);
        }
    }

    public void Clicked()
    {
        Application.OpenURL(link);
    }
}
