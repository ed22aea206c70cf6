/*
 * Fetches a notices file once per run and, if one of its entries is in date, shows it on a
 * separate info screen. FindInfo creates a single persistent InfoLookup whose coroutine downloads
 * the file and reads its entry elements. It keeps the first entry whose date range contains the
 * current time, then activates the info screen module. InfoScreen reads that shared static
 * instance to show the text, hide the read-more button when there is no link, open the link and
 * move on to the chosen next module.
 */
using System;
using System.Xml;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// Exteran lookup to inform users about possible game modifications on intervals
/// </summary>
public class InfoLookup : MonoBehaviour {
    private UnityWebRequest www;

    /// <summary>
    /// Shared instance; it is non-null once FindInfo has started a lookup, which also prevents a
    /// second one.
    /// </summary>
    public static InfoLookup lookup = null;
    
    public string TextToShow;
    public string link;
    public SceneName NextModule;

    public static void FindInfo() {
        QuateVia.files.DevSettingsManager devSettings = new QuateVia.files.DevSettingsManager();
        // Because && binds tighter than ||, the lookup runs on any platform other than the Windows
        // editor and player, or on those when the dev settings enable test notices.
        if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.WindowsPlayer || devSettings.TestNotices()) {
            if (QuateVia.LaunchConfig.Instance.infoURL != null && lookup == null) {
                var go = new GameObject();
                lookup = go.AddComponent<InfoLookup>();
                // Kept across scene loads so that InfoScreen can still read the results in a later
                // scene.
                DontDestroyOnLoad(lookup);
                lookup.StartCoroutine(lookup.LoadInfo());
            }
        }
    }

    // GET request for the info file
    private System.Collections.IEnumerator LoadInfo() {
        www = new UnityWebRequest(QuateVia.LaunchConfig.Instance.infoURL);
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (!www.isHttpError && !www.isNetworkError) {
            try {
                // A response that arrives while any other scene is active is ignored.
                if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "SponsorScreen" ||
                    UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "PlayerSelector") {
                    using(XmlReader reader = XmlReader.Create(new System.IO.StringReader(www.downloadHandler.text))) {
                        while(reader.ReadToFollowing("entry")) {
                            XmlReader entryReader = reader.ReadSubtree();
                            String content = null;
                            String linkIn = null;
                            // Missing fields default to enum value 0 for the next module and
                            // DateTime.MinValue for the dates, so an entry without an endDate
                            // never falls in range.
                            SceneName nextModule = 0;
                            DateTime startDate = new DateTime();
                            DateTime endDate = new DateTime();
                            // Day, month and four-digit year, separated by dots.
                            const string format = "dd.MM.yyyy";
                            while (entryReader.Read()) {
                                if (entryReader.Name == "startDate") {
                                    startDate = DateTime.ParseExact(entryReader.ReadString(), format, null);
                                } else if(entryReader.Name == "endDate") {
                                    endDate = DateTime.ParseExact(entryReader.ReadString(), format, null);
                                } else if(entryReader.Name == "content") {
                                    content = entryReader.ReadString();
                                } else if(entryReader.Name == "link") {
                                    linkIn = entryReader.ReadString();
                                } else if (entryReader.Name == "nextModule") {
                                    // Enum.Parse throws on a name that is not in SceneName; the
                                    // general catch below logs the error and nothing is shown.
                                    nextModule = (SceneName)Enum.Parse(typeof(SceneName), entryReader.ReadString().Trim());
                                }
                            }

                            DateTime now = DateTime.UtcNow;
                            // Both bounds are exclusive, and the break means only the first entry
                            // in range is used.
                            if(now > startDate && now < endDate) {
                                TextToShow = content.Trim();
                                link = linkIn?.Trim();
                                NextModule = nextModule;
                                break;
                            }
                        }
                        // The info screen opens only when the chosen text is not empty.
                        if(!String.IsNullOrEmpty(TextToShow)) {
                            QuateVia.Game.Instance.ActivateModule(SceneName.INFO_SCREEN);
                        }

                    }
                }
            }
            catch(XmlException e) {
                Debug.Log("Broken xml, probably could not read info file");
                Debug.Log(www.downloadHandler.text);
            } catch(Exception e) {
                Debug.Log("Error reading from " + QuateVia.LaunchConfig.Instance.infoURL);
                Debug.Log(www.downloadHandler.text);
                Debug.LogException(e);
            }
        } else {
            Debug.Log(www.error);

        }
        www.Dispose();
    }
}

public class InfoScreen : MonoBehaviour {
	public GameObject continueButton;
	public GameObject readMoreButton;
    public TextMeshProUGUI text;

    // Start is called before the first frame update
    protected void Start() {
        if (InfoLookup.lookup != null) {
            var instance = InfoLookup.lookup;
            // link is null only when the chosen entry had no link element; otherwise it holds the
            // trimmed text.
            if(instance.link == null) {
				readMoreButton.SetActive(false);
			}
            text.text = instance.TextToShow;
        }
    }

    public void StartNextModule() {
        // NextModule is the parsed entry value, or enum value 0 if the entry gave none.
        QuateVia.Game.Instance.ActivateModule(InfoLookup.lookup.NextModule);
    }

    public void OpenLink() {
        Application.OpenURL(InfoLookup.lookup.link);
    }
}
