/*
 * Shows an in-game folder picker built from a prefab loaded from Resources. ShowFileBrowser
 * instantiates the prefab, wires the selected and canceled callbacks and opens a start directory;
 * if that fails, it shows the drive list instead. SetupDirButtons draws each listing into a pool
 * of reused FolderButton rows: an up row first, then subfolders, then files, depending on
 * FileListType. currentDirectory is the shared state, where null means the drive list, and GoUp,
 * CreateFolder and SelectFolder all act on it. Selecting or canceling fires the listeners and
 * destroys the browser, while Escape closes the new-folder panel before it cancels.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using QuateVia;
using QuateVia.files;
using TMPro;

public class FileBrowser : MonoBehaviour {

    public enum FileListType {
        FilesOnly,
        DirectoriesOnly,
        FilesAndDirectories
    }

    public Button okButton;
    public Button newFolderButton;

    public GameObject folderButtonPrefab;
    private DirectoryInfo currentDirectory;
    public TextMeshProUGUI currentDirText;

    public InputField newFolderName;

    public AudioSource errorSound;
    public RectTransform contentPanel;
    public GameObject newFolderCanvas;
    private List<FolderButton> folderButtons = new List<FolderButton>();

    public TextMeshProUGUI titleText;

    public Sprite folderIcon;
    public Sprite fileIcon;
    public Sprite backIcon;

    private FileListType fileListType;

    public delegate void DirectorySelectedDelegate(DirectoryInfo directory);

    /// <summary>
    /// Callers get no instance back, so results arrive only through the two delegates. The
    /// FileBrowserCanvas prefab must have a FileBrowser in its children. listType must be set
    /// before Show, because the first listing already reads it.
    /// </summary>
    public static void ShowFileBrowser(string title, DirectoryInfo defaultDirectory, FileListType listType, DirectorySelectedDelegate selectedListener, DefaultDelegate canceledListener) {

        GameObject go = GameObject.Instantiate(Resources.Load("FileBrowserCanvas") as GameObject);

        FileBrowser fileBrowser = go.GetComponentInChildren<FileBrowser>();

        fileBrowser.titleText.text = title;
        fileBrowser.directorySelectedListeners += selectedListener;
        fileBrowser.canceledListeners += canceledListener;
        fileBrowser.fileListType = listType;
        fileBrowser.Show(defaultDirectory);
    }

    public event DirectorySelectedDelegate directorySelectedListeners;
    protected event DefaultDelegate canceledListeners;

    private void OnEnable()
    {
        // Escape is subscribed only while the browser is enabled and is removed in OnDisable, so a
        // destroyed browser stops receiving it.
        GInput.OnEscapePressedEvent += OnEscPressed;
    }

    private void OnDisable()
    {
        GInput.OnEscapePressedEvent -= OnEscPressed;
    }

    /// <summary>
    /// A missing start directory is created first. Any exception thrown here, for example by
    /// Create, drops back to the drive list instead of leaving an empty view.
    /// </summary>
    private void Show(DirectoryInfo directory)
    {
        if (directory != null) {
            try {
                if (!directory.Exists) {
                    directory.Create();
                    directory.Refresh();
                }
                ShowDirectory(directory);
            }
            catch {
                ListDrives();
            }
        } else {
            ListDrives();
        }
    }

    /// <summary>
    /// Drives form the root level. currentDirectory becomes null, no up row is added, and OK and
    /// new-folder are disabled because no folder is chosen.
    /// </summary>
    private void ListDrives()
    {
        string[] drives = System.IO.Directory.GetLogicalDrives();
        currentDirectory = null;
        DirectoryInfo[] driveInfos = new DirectoryInfo[drives.Length];
        for (int i=0; i<drives.Length; i++) {
            driveInfos[i] = new DirectoryInfo(drives[i]);
        }
        SetupDirButtons(driveInfos, null, true);
        okButton.interactable = false;
        newFolderButton.interactable = false;

        currentDirText.text = "Volumes";
    }

    private void AddClickListener(Button button, DirectoryInfo directory)
    {
        // Pooled buttons keep listeners from earlier listings, so those listeners are cleared
        // before the new target is bound.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(delegate { ShowDirectory(directory); });
    }

    /// <summary>
    /// Both lists are read before any state changes. If either call throws, the error sound plays
    /// and the previous listing and currentDirectory stay as they were. OK and new-folder are
    /// enabled only when the folder is writable, so a read-only folder can be browsed but not
    /// chosen.
    /// </summary>
    protected internal void ShowDirectory(DirectoryInfo directory)
    {
         
        DirectoryInfo [] directories = null;
        FileInfo [] files = null;

        try {
            directories = directory.GetDirectories();
            files = directory.GetFiles();
        } catch {
            errorSound.Play();
            Debug.Log("No access to " + directory.FullName);
            return;
        }

        currentDirectory = directory;

        SetupDirButtons(directories, files, false);

        bool hasWriteAccess = QuateVia.files.FileOperations.CheckWriteAccess(directory);

        if (!hasWriteAccess) {
            Debug.Log(currentDirectory.FullName + " is readonly");
        }

        okButton.interactable = hasWriteAccess;
        newFolderButton.interactable = hasWriteAccess;

        currentDirText.text = currentDirectory.FullName;
    }

    /// <summary>
    /// Rows are taken from folderButtons in order starting at index 0, and new rows are
    /// instantiated only past the pool's end. For example, with 5 pooled rows and a folder holding
    /// 2 visible subfolders, the up row and the subfolders use rows 0 to 2, and rows 3 and 4 are
    /// hidden.
    /// </summary>
    private void SetupDirButtons(DirectoryInfo [] subDirs, FileInfo [] files, bool isRoot)
    {
        //Count existing buttons
        int buttonCount = folderButtons.Count;

        //Count buttons needed
        int neededButtonCount = 0;

        //Up dir button is first it one is needed
        if (!isRoot && fileListType != FileListType.FilesOnly) {
            FolderButton folderButton;

            // buttonCount was read before any row was created here. A row made in this step is
            // therefore not treated as reusable, and the rows after it are freshly created too.
            if (buttonCount > 0) {
                folderButton = folderButtons[0];
            }
            else {
                folderButton = CreateNewButton();
            }

            folderButton.text.text = "...";
            folderButton.icon.sprite = backIcon;

            folderButton.button.onClick.RemoveAllListeners();
            folderButton.button.onClick.AddListener(delegate { GoUp(); });

            folderButton.gameObject.SetActive(true);
            neededButtonCount++;
        }

        if (fileListType != FileListType.FilesOnly) {
            foreach (DirectoryInfo dir in subDirs) {
                if (dir != null && dir.Exists) {
                    
                    //Skip directories not readable (hidden, system etc.)
                    if(!isRoot && ((dir.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden ||
                        (dir.Attributes & FileAttributes.System) == FileAttributes.System)) {
                        // Hidden and system folders are skipped only below the drive list, so
                        // every drive is shown whatever its attributes.
                        continue;
                    }

                    FolderButton folderButton;

                    if (neededButtonCount < buttonCount) {
                        folderButton = folderButtons[neededButtonCount];
                    }
                    else {
                        folderButton = CreateNewButton();
                    }

                    InitDirectoryButton(folderButton, dir);

                    neededButtonCount++;
                }
            }
        }

        //Files
        if (fileListType == FileListType.FilesOnly || fileListType == FileListType.FilesAndDirectories) {
            // files is null for the drive list. Elsewhere, files are filtered by attributes at
            // every level and drawn as inactive rows, so they can be seen but not opened or
            // chosen.
            if (files != null) {
                foreach (FileInfo file in files) {
                    if (file != null && file.Exists) {

                        //Skip files not readable (hidden, system etc.)
                        if ((file.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden ||
                            (file.Attributes & FileAttributes.System) == FileAttributes.System) {
                            continue;
                        }

                        FolderButton folderObject;

                        if (neededButtonCount < buttonCount) {
                            folderObject = folderButtons[neededButtonCount];
                        }
                        else {
                            folderObject = CreateNewButton();
                        }

                        InitFileButton(folderObject, file);

                        neededButtonCount++;
                    }
                }
            }
        }

        //Disable all existing buttons we don't need
        for (int i=neededButtonCount; i<buttonCount; i++) {
            // Leftover rows are hidden rather than destroyed, so later listings can reuse them.
            folderButtons[i].gameObject.SetActive(false);
        }

        // Rebuilds canvas layout now, so the scroll content reflects the new rows immediately.
        Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    /// Holds cached references to one row's parts, so a row can be refilled without looking up its
    /// components again.
    /// </summary>
    protected class FolderButton
    {
        public GameObject gameObject;
        public Button button;
        public TextMeshProUGUI text;
        public Image icon;
    }

    private FolderButton CreateNewButton()
    {
        GameObject go = GameObject.Instantiate(folderButtonPrefab);
        go.transform.SetParent(contentPanel, false);

        FolderButton folderButton = new FolderButton();
        folderButton.button = go.GetComponent<Button>();
        // The prefab must keep its Image as child 0 and its TextMeshProUGUI as child 1.
        folderButton.icon = go.transform.GetChild(0).GetComponent<Image>();
        folderButton.text = go.transform.GetChild(1).GetComponent<TextMeshProUGUI>();
        folderButton.gameObject = go;
        folderButtons.Add(folderButton);

        return folderButton;
    }

    private void InitDirectoryButton(FolderButton folderObject, DirectoryInfo directory)
    {
        folderObject.text.text = directory.Name;
        folderObject.icon.sprite = folderIcon;
        folderObject.button.interactable = true;
        AddClickListener(folderObject.button, directory);
        folderObject.gameObject.SetActive(true);
    }

    private void InitFileButton(FolderButton folderObject, FileInfo file)
    {
        folderObject.text.text = file.Name;
        folderObject.icon.sprite = fileIcon;
        // File rows are never clickable, so any click listener left on this row from an earlier
        // folder use is not reached.
        folderObject.button.interactable = false;

        folderObject.gameObject.SetActive(true);
    }

    /// <summary>
    /// Going up from a drive root (whose Parent is null) or from the drive list shows the drives.
    /// </summary>
    public void GoUp()
    {
        if (currentDirectory == null || currentDirectory.Parent == null) {
            ListDrives();
        } else {
            ShowDirectory(currentDirectory.Parent);
        }
    }

    /// <summary>
    /// Creates the subfolder named in the new-folder input under the current folder, then relists
    /// that folder so the new entry appears.
    /// </summary>
    public void CreateFolder()
    {
        Debug.Log("Create folder " + newFolderName.text);
        currentDirectory.CreateSubdirectory(newFolderName.text);
        ShowDirectory(currentDirectory);
    }

    /// <summary>
    /// Passes currentDirectory to every subscriber and then closes. okButton is interactable only
    /// while a writable folder is listed.
    /// </summary>
    public void SelectFolder()
    {
        if (directorySelectedListeners != null) {
            directorySelectedListeners(currentDirectory);
        }
        Close();
    }

    public void Cancel()
    {
        if (canceledListeners != null) {
            canceledListeners();
        }
        Close();
    }

    /// <summary>
    /// Destroying this GameObject also runs OnDisable, which drops the Escape subscription. Assets
    /// that are no longer referenced are then released.
    /// </summary>
    private void Close()
    {
        Destroy(this.gameObject);
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Each Escape press undoes one step: it closes the new-folder panel if that panel is open, and
    /// otherwise cancels the whole browser.
    /// </summary>
    private bool OnEscPressed()
    {
        if (newFolderCanvas.activeSelf) {
            newFolderCanvas.SetActive(false);
        }
        else {
            Cancel();
        }
        return true;
    }
}
