/*
 * Shows the licence text, which is either left as set on the text component or replaced by a text
 * resource. A version marker in it is replaced with the game name and version. Acceptance is
 * stored in PlayerPrefs, and accepting or declining raises the matching event. The override text
 * is loaded only by the HasEULAText getter, into a static field, so that getter must be read
 * before Start runs or the override is not shown.
 */
using UnityEngine;
using UnityEngine.Events;

public class EULAForm : MonoBehaviour
{
    private const string EULA_OVERRIDE_RES = "EULA override";

    [SerializeField] private TMPro.TMP_Text eulaText;
    
    public UnityEvent onEulaAccepted = new UnityEvent();
    public UnityEvent onEulaDeclined = new UnityEvent();
    
    private const string EULA_ACCEPTED_KEY = "eula_Accepted";
    private const string VERSION_INFO = "<VERSION_INFO>";

    private bool versionInjected = false;
    
    /// <summary>
    /// -1 means not yet checked, 0 means no licence text, 1 means text exists; the check runs once
    /// and the result is cached for the process.
    /// </summary>
    private static int hasEula = -1;
    private static string eulaOverrideText;

    public static bool HasEULAText
    {
        get
        {
            if (hasEula < 0)
            {
                TextAsset overrideFile = Resources.Load<TextAsset>(EULA_OVERRIDE_RES);
                
                if (overrideFile != null)
                {
                    eulaOverrideText = overrideFile.text;
                    // An override resource that exists but is empty counts as no licence, without
                    // falling back to the language entry.
                    if (eulaOverrideText != null && eulaOverrideText.Length <= 0)
                        eulaOverrideText = null;
                    
                    hasEula = string.IsNullOrEmpty(eulaOverrideText) ? 0 : 1;
                }
                else
                {
                    // Without an override resource, the licence exists only if this language entry
                    // is neither null nor empty.
                    hasEula = string.IsNullOrEmpty(Language.Get("newuser_eula", "Servers")) ? 0 : 1;
                }
            }
            return hasEula == 1;
        }
    }
    
    public static bool IsEULAAccepted
    {
        get
        {
            // A missing key reads as 0, so a fresh install counts as not accepted.
            return PlayerPrefs.GetInt(EULA_ACCEPTED_KEY, 0) == 1;
        }
    }

    void Start()
    {
        if (eulaText != null && eulaOverrideText != null)
        {
            eulaText.text = eulaOverrideText;
        }
        
        if (!versionInjected && eulaText != null &&
            eulaText.text.Contains(VERSION_INFO))
        {
            // Replace swaps every occurrence of the marker, not only the first.
            eulaText.text = eulaText.text.Replace(VERSION_INFO,
                QuateVia.LaunchConfig.Instance.GameName + " " + QuateVia.VersionInfo.Instance.versionName);
            versionInjected = true;
        }
    }

    public void AcceptEULA()
    {
        PlayerPrefs.SetInt(EULA_ACCEPTED_KEY, 1);
        // Saving right away keeps the acceptance stored even if the app quits straight after the
        // event.
        PlayerPrefs.Save();

        Debug.Log("User accepted EULA.");

        onEulaAccepted.Invoke();
    }

    public void DeclineEULA()
    {
        // Declining leaves the stored value untouched, so an earlier acceptance still stands.
        Debug.Log("User declined EULA.");
        onEulaDeclined.Invoke();
    }

    public void Quit()
    {
        Application.Quit();
    }
}
