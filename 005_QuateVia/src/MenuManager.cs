/*
 * Keeps a stack of menu instances that are opened by resource name. SwitchMenu loads the prefab
 * from GUI/MenuPrefabs, instantiates it once and caches the instance, pushes it, hides the
 * previous top and shows the new one. BackToPreviousMenu, CloseMenu and the Esc handler remove
 * entries and show whatever is left on top; the entering and leaving events fire only when the
 * stack goes from empty to non-empty or back. Each switch and close sets
 * GUIHandler.DisabledUIObjects and calls the BaseMenu hooks. A single scene load clears the stack,
 * the instance cache and all event subscribers, but keeps the prefab cache.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuateVia;
using QuateVia.camera;
using QuateVia.ingame;
using QuateVia.sound;
using QuateVia.ui;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



/// <summary>
/// Component that handles the menu stack and the menu structure.
/// </summary>
public class MenuManager : MonoBehaviour
{
    // attach any new menu prefabs to MenuPrefabs/Prefabs/GUI/MenuPrefabs
    /// <summary>
    /// Resource name for pause menu
    /// </summary>
    public const string PAUSE_MENU = "Pause Menu";

    /// <summary>
    /// Resource name for player selector exit menu
    /// </summary>
    public const string PLAYER_SELECTOR_EXIT_MENU = "Exit Menu";

    /// <summary>
    /// Resource name for confirm exit menu
    /// </summary>
    public const string EXIT_CONFIRMATION_MENU = "Exit Confirmation Menu";

    /// <summary>
    /// Resource name for settings menu
    /// </summary>
    public const string SETTINGS_MENU = "SettingsMenu";

    /// <summary>
    /// Resource name for feedback menu
    /// </summary>
    public const string FEEDBACK_FORM = "Feedback Form";

    /// <summary>
    /// Resource name for player selector resolution menu
    /// </summary>
    public const string RESOLUTION_MENU = "Resolution Menu";

    /// <summary>
    /// Resource name for player selector sound menu
    /// </summary>
    public const string SOUND_MENU = "SoundMenu";

    /// <summary>
    /// Resource name for read playername dialog
    /// </summary>
    public const string TEXT_FIELD_DIALOG = "TextFieldDialog";

    /// <summary>
    /// Resource name for player adoption dialog
    /// </summary>
    public const string PLAYER_ADOPTION = "PlayerAdoption";

    /// <summary>
    /// Resource name for login prompt
    /// </summary>
    public const string LOGIN_MENU = "LoginMenu";

    /// <summary>
    /// Resource name for player manager exit menu
    /// </summary>
    public const string PLAYERMANAGER_EXIT_MENU = "PlayerManagerExitMenu";

    public const string NEW_PLAYERGROUP_DIALOG = "NewPlayerGroupDialog";
    public const string PLAYER_GROUP_ASSIGN_DIALOG = "PlayerGroupAssignDialog";
    public const string SHARE_PLAYERS_DIALOG = "ShareDialog";

    public const string USER_MENU = "UserMenu";

    public const string PLAYER_PIN = "PlayerCodeDialog";
    public const string PLAYER_HOUSE_PASSCODE = "HousePassCode";

    public const string CONFIRM_SHARE = "ConfirmShareDialog";
    public const string ENTER_SHARED_CODE_DIALOG = "EnterSharedCodeDialog";
    public const string PENDING_SHARES_DIALOG = "PendingSharesDialog";
    public const string SHARING_MENU = "SharingSubmenu";

    public const string PLAYER_SETTINGS_MENU = "PlayerSettingsMenu";

    public const string PARENTAL_GATE_MENU = "ParentalGate";

    public const string EDIT_LEVEL_QUEUE_MENU = "EditLevelQueueMenu";

    public const string LOGIN_DIALOG = "LoginDialog";
    public const string LOGIN_FAIL_DIALOG = "LoginErrorDialog";

    public const string FORCE_SYNC_DIALOG = "ForceSyncDialog";

    public const string JUKEBOX_MENU = "JukeboxMenu";

    public const string LEVEL_PICKER_MENU = "LevelPickerMenu";

    public const string ERROR_LOG_VIEW = "ErrorLogView";

    /// <summary>
    /// Private because the tooltip is loaded through GetMenuPrefab from the same GUI/MenuPrefabs
    /// folder but never goes on the menu stack.
    /// </summary>
    private const string TOOLTIP_PREFAB = "TooltipContainer";

    public const string LEVEL_INSTRUCTION = "LevelInstructions";

    /// <summary>
    /// Resource name for Message dialog
    /// </summary>
    public const string MESSAGE_DIALOG = "MessageDialog";

    /// <summary>
    /// Resource name for Error dialog
    /// </summary>
    public const string ERROR_DIALOG = "ErrorDialog";

    /// <summary>
    /// Resource name for confirm dialog
    /// </summary>
    public const string CONFIRM_DIALOG = "ConfirmDialog";

    /// <summary>
    /// Passed straight to Resources.Load, so this path is relative to the Resources root, not to
    /// GUI/MenuPrefabs.
    /// </summary>
    private const string GLOBAL_BACK_BUTTON_PREFAB = "GUI/MenuBackButton";

    /// <summary>
    /// Singleton instance of this component.
    /// </summary>
    private static MenuManager instance;

    /// <summary>
    /// Singleton instance of this component.
    /// </summary>
    public static MenuManager Instance
    {
        get
        {
            // Creates the manager lazily under Game.PersistentObject. Once Game.Exited or this
            // class's exited flag is set, no new manager is created, so during shutdown this can
            // return null.
            if (instance == null && !Game.Exited && !exited)
            {
                GameObject go = new GameObject("Menu Manager");
                Game.PersistentObject.AddChild(go);
                instance = go.AddComponent<MenuManager>();
            }
            return instance;
        }
    }

    /// <summary>
    /// Is the singleton instance of this component initialized.
    /// </summary>
    /// <returns><c>true</c>, if initialized, <c>false</c> otherwise.</returns>
    public static bool IsInitialized()
    {
        // Unlike Instance, this never creates the manager.
        return instance != null;
    }

    /// <summary>
    /// Read only by OnEscPressed. When it is false and menus are open, Esc is still reported as
    /// handled but nothing closes.
    /// </summary>
    private bool processInput = true;

    /// <summary>
    /// Property that determines whether menu manager should process user input (currently esc only).
    /// </summary>
    /// <value><c>true</c> if process input; otherwise, <c>false</c>.</value>
    public bool ProcessInput
    {
        get { return processInput; }
        set { processInput = value; }
    }

    public delegate void MenuDelegate(GameObject menu);

    /// <summary>
    /// The last element is the top menu and the only visible one; each menu appears at most once,
    /// and each entry is also a value in menuCache.
    /// </summary>
    private List<GameObject> activeMenuStack;
    /// <summary>
    /// Maps each resource name to one live instance, which is reused on every SwitchMenu until a
    /// single scene load clears the map.
    /// </summary>
    private Dictionary<string, GameObject> menuCache;
    private Dictionary<string, GameObject> menuPrefabCache;
    private GameObject backButtonPrefab;
    private GameObject globalBackButton;
    private Tooltip tooltip;
    public event MenuDelegate OnLeavingMenusListener;
    public event MenuDelegate OnEnteringMenusListener;
    public event BoolDelegate OnTakeFeedbackScreenshot;
    /// <summary>
    /// OnEscPressed ignores Esc on the frame when a menu was pushed, so the same press cannot open
    /// and close a menu.
    /// </summary>
    private int lastMenuAddedOnFrame = -1;
    /// <summary>
    /// Static so that Instance, which is static, can still read it after the component is gone.
    /// </summary>
    private static bool exited = false;

    private void OnApplicationQuit()
    {
        exited = true;
    }

    void Awake()
    {
        activeMenuStack = new List<GameObject>();
        menuCache = new Dictionary<string, GameObject>();
        menuPrefabCache = new Dictionary<string, GameObject>();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
    private void OnSceneLoaded(Scene scene, LoadSceneMode loadMode)
    {

        // Additive loads keep the current menus; only single loads reset the menu state.
        if(loadMode != LoadSceneMode.Single)
        {
            return;
        }
        // Subscribers from the previous scene are dropped, so listeners must register again after
        // every single scene load.
        OnLeavingMenusListener = null;
        OnEnteringMenusListener = null;
        OnTakeFeedbackScreenshot = null;
        for (int i = 0; i < activeMenuStack.Count; i++)
        {
            GUIHandler.DisabledUIObjects = false;
        }
        activeMenuStack.Clear();
        // The cached instances were created in the active scene, which a single load destroys, so
        // GetMenu must instantiate fresh ones.
        menuCache.Clear();

        // The back button instance goes the same way, but backButtonPrefab stays loaded for reuse.
        globalBackButton = null;
    }

    /// <summary>
    /// Get the topmost menu from menu stack, or null if it is empty.
    /// </summary>
    /// <returns>The topmost menu from menu stack.</returns>
    public GameObject GetTopmostMenu()
    {
        if (activeMenuStack.Count > 0)
        {
            return activeMenuStack[activeMenuStack.Count - 1];
        }
        return null;
    }

    /// <summary>
    /// Check if there are menus in the menu stack.
    /// </summary>
    /// <returns><c>true</c>, if there are menus in the menu stack, <c>false</c> otherwise.</returns>
    public bool InMenus()
    {
        return activeMenuStack.Count > 0;
    }

    /// <summary>
    /// Switch to a menu prefab loaded from resources, instantiating the prefab if necessary.
    /// </summary>
    /// <param name="menuResource">Path to the menu prefab in resources directory</param>
    /// <param name="preShowAction">Action that will be run immediately after the menu was first instantiated, but before switching (or pushing) it on the stack.</param>
    /// <returns>Menu GameObject instance</returns>
    public GameObject SwitchMenu(string menuResource, System.Action<GameObject> preShowAction = null)
    {
        // GetMenu throws if the prefab cannot be loaded, so this call propagates the exception
        // rather than returning null.
        GameObject menu = GetMenu(menuResource);
        // A menu can be in the stack only once; asking for one that is already open returns the
        // existing instance and changes nothing.
        if (activeMenuStack.Contains(menu))
        {
            Debug.LogError("Tried to switch to an already active menu: " + menu + " / " + menuResource + "! It would create a cycle, which is not supported.");
            return menu;
        }

        // Evaluated before the push, because after it InMenus is always true; the entering event
        // fires only on the empty-to-non-empty change.
        bool callOnEnteringMenus = !InMenus() && OnEnteringMenusListener != null;

        // Captured before PushMenu, since after the push the new menu is the top.
        GameObject topMenu = GetTopmostMenu();
        PushMenu(menu);
        // Runs on every call, with a cached instance as well as a new one, after the push and
        // before ShowMenu, so fields set here are already in place when OnShowMenu runs.
        if (preShowAction != null)
        {
            preShowAction(menu);
        }

        if (topMenu != menu)
        {
            // When the stack was empty, topMenu is null and HideMenu returns at once.
            HideMenu(topMenu);
        }
        ShowMenu(menu);

        // Each switch sets this to true; the close paths set it back to false.
        GUIHandler.DisabledUIObjects = true;

        if (callOnEnteringMenus)
        {
            OnEnteringMenusListener(menu);
        }

        BaseMenu bm = menu.GetComponent<BaseMenu>();
        if (bm == null)
        {
            Debug.LogError("BaseMenu derived menu script was not found on menu prefab: " + menuResource);
        }
        // A menu without a BaseMenu is treated as not using the shared back button.
        bool useGlobalBackButton = bm != null && bm.useGlobalBackButton;
        if (useGlobalBackButton)
        {
            try
            {
                // Built once per scene, and a click goes through Instance.BackToPreviousMenu like
                // Esc does.
                if (globalBackButton == null)
                {
                    if(backButtonPrefab == null)
                    {
                        backButtonPrefab = Resources.Load<GameObject>(GLOBAL_BACK_BUTTON_PREFAB);
                    }
                    globalBackButton = Instantiate(backButtonPrefab);
                    globalBackButton.GetComponent<Button>().onClick.AddListener(delegate
                    {
                        MenuManager.Instance.BackToPreviousMenu();
                    });
                    // The button is parented under the holder's ModalCanvas; if no uGUI holder
                    // exists, it stays at the scene root.
                    GameObject uGUIHolder = GUIHandler.FindUGUIHolder();
                    if (uGUIHolder != null)
                    {
                        Transform modalCanvasTr = uGUIHolder.transform.Find("ModalCanvas");
                        if (modalCanvasTr == null)
                        {
                            Debug.LogWarning("Didn't find ModalCanvas under uGUI holder!");
                            return menu;
                        }
                        globalBackButton.transform.SetParent(modalCanvasTr, false);
                        modalCanvasTr.gameObject.SetActive(true);
                    }
                }
                globalBackButton.SetActive(true);
                // Made the last child so it draws above the other ModalCanvas children.
                globalBackButton.transform.SetAsLastSibling();
            }
            catch (System.Exception e)
            {
                // A failure here is only logged; the menu has already been pushed and shown.
                Debug.LogException(e);
            }
        }
        else if (globalBackButton != null)
        {
            // The button is hidden for menus that do not use it and shown again by the next switch
            // to one that does.
            globalBackButton.SetActive(false);
        }

        return menu;
    }

    private void CallListeners(GameObject topMenu)
    {
        // Called from the close paths after a menu has been hidden, never from SwitchMenu.
        BaseMenu bm = topMenu.GetComponent<BaseMenu>();
        if (bm != null)
        {
            bm.CallListeners();
        }
    }

    /// <summary>
    /// Query if switch to the specified menu is possible.
    /// </summary>
    /// <returns><c>true</c>, if switch to specified menu is possible, <c>false</c> otherwise.</returns>
    /// <param name="menuResource">Path to the prefab of the menu in resources directory.</param>
    public bool CanSwitchToMenu(string menuResource)
    {
        // GetMenu instantiates and caches the menu if it is not cached yet, so this query can
        // create an instance and can throw for an unknown prefab.
        GameObject menu = GetMenu(menuResource);
        if (activeMenuStack.Contains(menu))
        {
            return false;
        }
        return true;
    }


    /// <summary>
    /// Closes the menu instance, enabling the ones before it in the stack.
    /// If menu is null, closes all menus.
    /// </summary>
    /// <param name="menu">Menu Instance to close, or null to close all menus.</param>
    /// <returns>True if there was a menu to close, false otherwise.</returns>
    public bool CloseMenu(GameObject menu)
    {
        GameObject topMenu = GetTopmostMenu();
        if (menu == null)
        {
            CloseAllMenus();
            return topMenu != null;
        }

        int idx = activeMenuStack.LastIndexOf(menu);
        if (idx < 0)
        {
            // Handles a cached instance that is active but not in the stack: it is hidden and its
            // listeners called, and the stack is left as it is.
            if (menuCache.ContainsValue(menu))
            {
                if (menu.activeSelf)
                {
                    HideMenu(menu);
                    GUIHandler.DisabledUIObjects = false;
                    CallListeners(menu);
                }
            }
            else
            {
                Debug.LogError("Menu not in stack or cache", menu);
            }
            return topMenu != null;
        }

        // The top menu takes the normal back path, so the menu below it is shown and the leaving
        // events can fire.
        if (idx == activeMenuStack.Count - 1)
        {
            return BackToPreviousMenu();
        }
        else
        {
            // Removing a covered menu does not change which menu is visible.
            HideMenu(menu);
            activeMenuStack.RemoveAt(idx);
            GUIHandler.DisabledUIObjects = false;
            CallListeners(menu);
            return true;
        }
    }


    /// <summary>
    /// Go back to the previous menu in the menu stack, instantiating the prefab if it's not already instantiated.
    /// </summary>
    /// <returns>True if there is a menu to go back to.</returns>
    public bool BackToPreviousMenu()
    {
        // On an empty stack PopMenu returns null and the method returns false.
        GameObject currentMenu = PopMenu();
        if (currentMenu != null)
        {
            GameObject topMenu = GetTopmostMenu();
            // When the stack becomes empty, the leaving hooks fire and the shared back button is
            // hidden here; CloseMenu's other paths never do either.
            if (topMenu == null)
            {
                BaseMenu bm = currentMenu.GetComponent<BaseMenu>();
                if (bm)
                {
                    bm.OnLeavingMenus();
                }
                if (OnLeavingMenusListener != null)
                {
                    OnLeavingMenusListener(currentMenu);
                }
                if (globalBackButton != null)
                {
                    globalBackButton.SetActive(false);
                }
            }

            // Hides before showing; ShowMenu ignores null, so when the stack has emptied only the
            // hide happens.
            HideMenu(currentMenu);
            ShowMenu(topMenu);
            GUIHandler.DisabledUIObjects = false;
            CallListeners(currentMenu);
            // Example: with stack [A, B], B is popped, A is shown and the result is true; with
            // stack [A], A is popped, the leaving events fire and the result is false.
            return topMenu != null;
        }
        return false;
    }

    /// <summary>
    /// Close all the menus.
    /// </summary>
    public void CloseAllMenus()
    {
        // Each pass pops exactly one menu; every lower menu is shown again, with OnShowMenu,
        // before the next pass hides it.
        while (InMenus())
        {
            BackToPreviousMenu();
        }
    }

    /// <summary>
    /// Handles the escape key being pressed - goes back to the previous menu if there is one.
    /// </summary>
    private bool OnEscPressed()
    {
        // Returns false only when no menu is open; otherwise it returns true even when nothing was
        // closed.
        if (!InMenus())
        {
            return false;
        }
        if (ProcessInput && Time.frameCount != lastMenuAddedOnFrame)
        {
            bool canPressBackOn = true;

            GameObject topMenu = GetTopmostMenu();
            if (topMenu != null)
            {
                // unskipabble progress dialog cannot be closed
                ProgressDialogUI dialog = topMenu.GetComponent<ProgressDialogUI>();
                if (dialog != null)
                {
                    if (!dialog.allowCancel)
                    {
                        canPressBackOn = false;
                    }
                }
                else
                {
                    // A menu with overrideESCHandler consumes Esc when HandleESCPress returns
                    // true; if it returns false, the default back navigation still runs.
                    BaseMenu menu = topMenu.GetComponent<BaseMenu>();
                    if (menu && menu.overrideESCHandler)
                    {
                        if (menu.HandleESCPress())
                        {
                            return true;
                        }
                    }
                }
            }
            if (canPressBackOn)
            {
                BackToPreviousMenu();
            }
        }

        return true;
    }
    /// <summary>
    /// Push into bottom of menu stack.
    /// </summary>
    /// <param name="menu">Menu.</param>
    private void PushMenu(GameObject menu)
    {
        // Appends to the end of the list, which GetTopmostMenu reads as the top.
        activeMenuStack.Add(menu);
        lastMenuAddedOnFrame = Time.frameCount;
    }

    /// <summary>
    /// Pop topmost menu from menu stack, disabling it.
    /// </summary>
    /// <returns>The popped menu.</returns>
    private GameObject PopMenu()
    {
        GameObject currMenu = GetTopmostMenu();
        if (currMenu)
        {
        activeMenuStack.RemoveAt(activeMenuStack.Count - 1);
        }
        return currMenu;
    }

    /// <summary>
    /// NOTE: remember to use topmost
    /// Hide / disable a menu, calling the OnHideMenu event of BaseMenu.
    /// </summary>
    /// <param name='menu'>
    /// Menu.
    /// </param>
    private void HideMenu(GameObject menu)
    {
        if (!menu)
        {
            return;
        }
        BaseMenu bm = menu.GetComponent<BaseMenu>();
        if (bm)
        {
            bm.OnHideMenu();
        }
        menu.SetActive(false);
    }

    /// <summary>
    /// NOTE: remember to use topmost
    /// Show / enable a menu, calling the OnShowMenu event of BaseMenu.
    /// </summary>
    /// <param name='menu'>
    /// Menu.
    /// </param>
    private void ShowMenu(GameObject menu)
    {
        if (menu == null)
        {
            return;
        }
        menu.SetActive(true);
        BaseMenu bm = menu.GetComponent<BaseMenu>();
        if (bm != null)
        {
            bm.OnShowMenu();
        }

        GInput.OnEscapePressedEvent += OnEscPressed;
        GInput.SendEscapeHandlerToTop(OnEscPressed);
    }

    /// <summary>
    /// Get a menu object by prefab path in resources folder. Creates an instance of the prefab if one doesn't exist. Loads the prefab if
    /// it's not in the cache.
    /// </summary>
    /// <returns>The menu.</returns>
    /// <param name="menu">Path to the prefab in resources, omitting prefix of resources path</param>
    private GameObject GetMenu(string menu)
    {
        // The same resource name always returns the same instance until the next single scene
        // load.
        if (!menuCache.ContainsKey(menu))
        {
            GameObject menuPrefab = GetMenuPrefab(menu);
            if (menuPrefab == null)
            {
                throw new IOException("Could not find menu prefab " + menu);
            }
            else
            {
                GameObject menuInstance = Object.Instantiate(menuPrefab);
                if (menuPrefab == null)
                {
                    throw new System.InvalidOperationException("Could not instantiate menu prefab " + menu);
                }
                menuCache[menu] = menuInstance;
                return menuInstance;
            }
        }
        return menuCache[menu];
    }

    /// <summary>
    /// Get a menu prefab by prefab path in resources folder. Loads the prefab if it's not in the prefab cache.
    /// </summary>
    /// <returns>The menu prefab.</returns>
    /// <param name="menu">Path to the prefab in resources, omitting prefix of resources path</param>
    private GameObject GetMenuPrefab(string menu)
    {
        if (!menuPrefabCache.ContainsKey(menu))
        {
            // The name is appended to GUI/MenuPrefabs/ and resolved inside a Resources folder.
            string path = "GUI/MenuPrefabs/" + menu;
            GameObject loadedMenu = Resources.Load<GameObject>(path);
            if (!loadedMenu)
            {
                Debug.LogError("Unable to load menu prefab: " + path);
                return null;
            }

            // cache all menus except player house since it contains the 6 random numbers to be generated each time it is shown
            if (menu != PLAYER_HOUSE_PASSCODE)
            {
                menuPrefabCache[menu] = loadedMenu;
            }
            return loadedMenu;
        }

        return menuPrefabCache[menu];
    }

    /// <summary>
    /// Gets triggered to attempt loading the feedback menu.
    /// </summary>
    internal IEnumerator OpenFeedbackFormCoroutine()
    {
        GameObject topMenu = GetTopmostMenu();
        // The pause state is saved so it can be restored after the capture.
        bool wasPaused = Game.Paused;
        if (topMenu)
        {
            // The top menu is hidden, and the game unpaused, so the screenshot shows the game
            // without the menu; listeners get true to adjust for the capture and false afterwards.
            topMenu.SetActive(false);
        }
        Game.SetPaused(false, PauseCause.MENU);
        GUIHandler.DisabledUIObjects = false;
        if (OnTakeFeedbackScreenshot != null)
        {
            OnTakeFeedbackScreenshot(true);
        }
        // Waiting for the end of the frame means the capture runs after that frame has been
        // rendered without the menu.
        yield return new WaitForEndOfFrame();
        ScreenShotTaker.TakeScreenShot();
        if(OnTakeFeedbackScreenshot != null)
        {
            OnTakeFeedbackScreenshot(false);
        }
        Game.SetPaused(wasPaused, PauseCause.MENU);
        // Set to true whatever it was before; the SwitchMenu below sets it to true as well.
        GUIHandler.DisabledUIObjects = true;
        if (topMenu)
        {
            topMenu.SetActive(true);

        }
        // The feedback form is pushed on top of the restored menu, so going back returns to that
        // menu.
        SwitchMenu(MenuManager.FEEDBACK_FORM);
    }

    /// <summary>
    /// Shows a tooltip in the coordinates of given rect transform
    /// </summary>
    /// <param name="tooltipText">Text to be displayed</param>
    /// <param name="target">Target rect transform to show the tooltip on</param>
    /// <param name="anchor">Anchor position of the tooltip arrow</param>
    /// <param name="offset">Tooltip position offset in local units of the TooltipContainer's transform</param>
    public void ShowTooltip(string tooltipText, RectTransform target, Tooltip.TooltipAnchor anchor, Vector3 offset, bool blockInputOnMobiles)
    {
        // One tooltip is built from the cached prefab and kept outside the stack. After a single
        // scene load destroys it, the Unity null check is true, so it is rebuilt.
        if (tooltip == null)
        {
            GameObject menuPrefab = GetMenuPrefab(TOOLTIP_PREFAB);
            if (menuPrefab == null)
            {
                return;
            }
            GameObject go = Instantiate(menuPrefab);
            tooltip = go.GetComponentInChildren<Tooltip>();
            tooltip.gameObject.SetActive(false);
        }        
        // Tooltip.ShowTooltip takes the offset before the anchor, which is the reverse of this
        // method's parameter order.
        tooltip.ShowTooltip(tooltipText, target, offset, anchor, blockInputOnMobiles);
    }

    /// <summary>
    /// Hides a tooltip
    /// </summary>
    public void HideTooltip()
    {
        if (tooltip != null)
        {
            tooltip.HideTooltip();
        }
    }

    /// <summary>
    /// Opens a dialog that asks the user for text input
    /// </summary>
    /// <param name="title">Title text</param>
    /// <param name="textPlaceholder">Input placeholder text</param>
    /// <param name="listener">The event to trigger once the dialog is closed</param>
    /// <param name="initialInput">The default input</param>
    /// <returns>The spawned dialog component</returns>
    internal TextFieldDialog ShowTextFieldDialog(string title, string textPlaceholder, TextFieldDialog.TextFieldDialogResult listener,
        string initialInput = "")
    {
        // The fields are set after SwitchMenu returns, so OnShowMenu has already run when the
        // title, placeholder and input are filled.
        TextFieldDialog dialog = SwitchMenu(TEXT_FIELD_DIALOG).GetComponent<TextFieldDialog>();
        dialog.title.text = title;
        dialog.placeholder.text = textPlaceholder;
        dialog.inputField.text = initialInput;
        dialog.resultEvent = listener;
        return dialog;
    }


    /// <summary>
    /// Show a message dialog.
    /// </summary>
    /// <param name="title">Title of the dialog.</param>
    /// <param name="message">Message of the dialog.</param>
    /// <param name="listener">Listener called when dialog closes.</param>
    public void ShowMessageDialog(string title, string message, DefaultDelegate listener = null)
    {
        // The text and listener are set through preShowAction, before OnShowMenu; because the
        // instance is reused, a null listener replaces any earlier one.
        SwitchMenu(MESSAGE_DIALOG, delegate (GameObject go)
        {
            MessageDialogUI md = go.GetComponent<MessageDialogUI>();
            md.title.text = title;
            md.message.text = message;
            md.closeEvent = listener;
        });
    }

    /// <summary>
    /// Show a error dialog.
    /// </summary>
    /// <param name="title">Title of the dialog.</param>
    /// <param name="message">Message of the dialog.</param>
    /// <param name="listener">Listener called when dialog closes.</param>
    public void ShowErrorDialog(string title, string message, DefaultDelegate listener = null)
    {
        // Same as ShowMessageDialog but with the ERROR_DIALOG prefab, which also carries a
        // MessageDialogUI.
        SwitchMenu(ERROR_DIALOG, delegate (GameObject go)
        {
            MessageDialogUI md = go.GetComponent<MessageDialogUI>();
            md.title.text = title;
            md.message.text = message;
            md.closeEvent = listener;
        });
    }

    /// <summary>
    /// Show a confirm dialog.
    /// </summary>
    /// <param name="title">Title of the dialog.</param>
    /// <param name="question">Question of the dialog.</param>
    /// <param name="listener">Listener called when a choice is made.</param>
    public void ShowConfirmDialog(string title, string question, BoolDelegate listener = null)
    {
        SwitchMenu(CONFIRM_DIALOG, delegate (GameObject go)
        {
            ConfirmDialog md = go.GetComponent<ConfirmDialog>();
            md.title.text = title;
            md.question.text = question;
            // Overwritten on each call, so only the latest caller gets the answer, and a null
            // listener leaves none.
            md.resultListener = listener;
        });
    }
}
