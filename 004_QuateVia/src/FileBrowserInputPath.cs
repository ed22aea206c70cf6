/*
 * Path-entry panel that moves the browser to a typed folder. OpenPanel prefills the field with the
 * shown path, and ApplyPath passes a non-empty, changed path to ShowDirectory.
 */
using UnityEngine;
using UnityEngine.UI;

public class FileBrowserInputPath : MonoBehaviour
{
    [SerializeField]
    private InputField pathInputField = null;

    [SerializeField]
    private FileBrowser browser = null;

    private string oldInputPath = string.Empty;

    public string InputPath {
        get { return this.pathInputField.text; }
        set { this.pathInputField.text = value; }
    }

    public void ApplyPath()
    {
        // The comparison is with the path OpenPanel prefilled, so only an edited path navigates.
        // An unreadable path keeps the old listing.
        if (string.IsNullOrEmpty(InputPath) == false && string.Equals(this.oldInputPath, InputPath) == false) {
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(InputPath);
            this.browser.ShowDirectory(di);
        }
    }

    public void OpenPanel()
    {
        InputPath = browser.currentDirText.text;
        this.oldInputPath = InputPath;
        gameObject.SetActive(true);
    }

    public void ClosePanel()
    {
        gameObject.SetActive(false);
    }
}
