/*
 * Drives one card in the player manager list. One of two Init overloads fills it from a player or
 * from a group, and that call must happen before the card is sorted or clicked. Init copies the
 * sort values (name, times, percentage, alert data) into properties that PlayerManagerComparison
 * reads, and it writes the matching text, colours and icons onto the UI widgets. Clicks and
 * selection-toggle changes go to the PlayerManager, which either switches between Normal and
 * Selection mode or expands the card. UpdateDynamicField shows the value of the current sort
 * field, and OpenPlayerSettingsMenu opens the settings menu behind a parental gate when no manager
 * is set.
 */
using System;
using QuateVia;
using QuateVia.player;
using QuateVia.player.alerts;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerManagerElement : MonoBehaviour {
    /// <summary>
    /// The Init overload that runs sets this type, and CardClicked uses it to allow expanding for
    /// player cards only.
    /// </summary>
    public enum ElementType { PlayerCard, GroupCard };

    public RawImage icon;
    /// <summary>
    /// This icon is optional; the isShared setter shows or hides it only when it is assigned.
    /// </summary>
    [SerializeField] protected Image sharedIcon;

    public TMP_Text nameText;
    public TMP_Text idText;
    public TMP_Text levelPlayTime;
    public TMP_Text lastPlayedTime;
    public TMP_Text contentLanguageText;
    public Toggle selectionToggle;

    [SerializeField] protected Slider progressBar;
    [SerializeField] protected TMP_Text progressText;
    [SerializeField] protected Button statsButton;
    [SerializeField] protected GameObject playerSettingsButton;

    [Header("Dynamic field")]
    public GameObject dynamicFieldArea;
    public TMP_Text dynamicFieldName;
    public TMP_Text dynamicFieldValue;

    [Header("Alert level colors")]
    [SerializeField] private Color normalBGColor = Color.black;
    [SerializeField] private Color mediumAlertBGColor = Color.black;
    [SerializeField] private Color highAlertBGColor = Color.black;

    [SerializeField] private Image alertIcon;

    [SerializeField] protected AlertIconsCollection alertIcons;

    protected PlayerManager manager;
    /// <summary>
    /// Dates are shown as two-digit day, two-digit month and four-digit year, separated by dots.
    /// </summary>
    private const string dateFormat = "dd.MM.yyyy";
    /// <summary>
    /// This is a backing field so that setting playerName also writes nameText; the getter never
    /// reads the text back.
    /// </summary>
    private string _playerName = null;

    private bool _isShared;

    // Stored for sorting
    private PlayerAlertLevel alertLevel;
    /// <summary>
    /// This is a plain field, not an auto-property, so Init can pass it as the out argument of
    /// GetPlayerAlertLevel.
    /// </summary>
    private int alertLevelDetailed;

    private CanvasGroup canvasGroup;

    /// <summary>
    /// Only the player Init sets this. The group Init passes the group ID to SetID but leaves
    /// playerID unchanged.
    /// </summary>
    public long playerID { get; protected set; }

    public Player playerRef { get; protected set; }

    public PlayerGroup groupRef { get; protected set; }

    public string playerName {
        get {
            return this._playerName;
        }
        protected set {
            this._playerName = value;
            // The setter requires nameText to be assigned.
            this.nameText.text = value;
        }
    }

    /// <summary>
    /// Both values are in milliseconds as read from progressOverview; levelTimeValue is the one
    /// that is displayed and sorted on.
    /// </summary>
    public long playTimeValue { get; protected set; }
    public long levelTimeValue { get; protected set; }

    public DateTime lastPlayedTimeValue { get; protected set; }
    public DateTime createdTimeValue { get; protected set; }
    public string createdTimeStr { get; protected set; }
    public string lastPlayedTimeStr { get; protected set; }

    public float totalCorrectPercentage { get; protected set; }

    public string progressTextStr { get; protected set; }

    public bool isShared {
        protected set {
            this._isShared = value;
            if (this.sharedIcon != null) {
                this.sharedIcon.gameObject.SetActive(value);
            }
        }
        get {
            return this._isShared;
        }
    }

    public ElementType elementType { get; private set; }

    /// <summary>
    /// Values other than medium and high fall into the default branch and look like NoAlert. The
    /// medium and high cases read their icon colour from alertIcons, so that collection must be
    /// assigned.
    /// </summary>
    public PlayerAlertLevel AlertLevel {
        get {
            return alertLevel;
        }
        set {
            alertLevel = value;

            Color color;
            var iconColor = Color.white;
            var showIcon = false;
            switch (alertLevel) {
            default:
            case PlayerAlertLevel.NoAlert:
                color = normalBGColor;
                showIcon = false;
                break;
            case PlayerAlertLevel.MediumAlert:
                color = mediumAlertBGColor;
                showIcon = true;
                iconColor = alertIcons.mediumAlert.color;
                break;
            case PlayerAlertLevel.HighAlert:
                color = highAlertBGColor;
                showIcon = true;
                iconColor = alertIcons.highAlert.color;
                break;
            }

            // The background Image is optional; without it, only the alert icon changes.
            var bgImage = this.GetComponent<Image>();
            if (bgImage != null) {
                bgImage.color = color;
            }

            if (this.alertIcon != null) {
                this.alertIcon.gameObject.SetActive(showIcon);
                this.alertIcon.color = iconColor;
            }
        }
    }
    public int AlertLevelDetailed {
        get {
            return alertLevelDetailed;
        }
        private set {
            alertLevelDetailed = value;
        }
    }
    public int AlertCount { get; private set; }

    /// <summary>
    /// The component is looked up once and then cached. If the object has none, each access returns
    /// null and tries the lookup again.
    /// </summary>
    public CanvasGroup CanvasGroup {
        get {
            if (canvasGroup == null) {
                canvasGroup = this.GetComponent<CanvasGroup>();
            }
            return canvasGroup;
        }
    }

    /// <summary>
    /// Both progress properties require progressBar to be assigned.
    /// </summary>
    public float ProgressValue {
        get {
            return this.progressBar.value;
        }
        set {
            this.progressBar.value = value;
        }
    }

    public bool ProgressBarVisible {
        get {
            return this.progressBar.gameObject.activeSelf;
        }
        set {
            this.progressBar.gameObject.SetActive(value);
        }
    }

    protected virtual void Awake() {
        // Set toggle on false on awake as by default it might be selected by
        // the editor which calls callback and mixes state.
        if (this.selectionToggle != null) this.selectionToggle.isOn = false;

        // Hides the dynamic field until a sort field that it displays is chosen.
        UpdateDynamicField(PlayerManagerSort.SortField.None, null);
    }

    protected virtual void OnDestroy() {
    }

    /// <summary>
    /// archivedGroup must be non-null. The card counts the group members that also belong to it.
    /// For example, a group of 10 with 3 archived members shows a bold 7 and then a dimmed, smaller
    /// note that holds 3.
    /// </summary>
    public void Init(PlayerGroup group, PlayerManager manager, PlayerGroup archivedGroup) {
        this.elementType = ElementType.GroupCard;
        this.manager = manager;
        this.groupRef = group;
        this.isShared = group.isShared;
        SetID(group.groupID);

        AlertLevel = PlayerAlertLevel.NoAlert;
        AlertLevelDetailed = 0;
        AlertCount = 0;

        playerName = group.groupName;

        int archivedCount = 0;
        // Skips iterating the group when the archive is empty.
        if (archivedGroup.count > 0) {
            foreach (var playerInGroup in group.iterablePlayers) {
                if (archivedGroup.ContainsPlayerID(playerInGroup.playerID)) {
                    archivedCount++;
                }
            }
        }

        if (archivedCount > 0) {
            dynamicFieldValue.text = $"<b>{group.count - archivedCount}</b> " +
                                     $"<alpha=#66><size=75%>" +
                                     $"({string.Format(Language.Get("playerGroups_archivedPlayersInGroup"), archivedCount)})";
        }
        else {
            dynamicFieldValue.SetText("<b>{0}</b>", group.count);
        }

        if (this.selectionToggle != null) {
            // Removing the handler before adding it keeps a reused card from registering
            // SelectionToggled twice.
            this.selectionToggle.onValueChanged.RemoveListener(SelectionToggled);
            this.selectionToggle.onValueChanged.AddListener(SelectionToggled);
        }

        Button cardButton = this.GetComponent<Button>();
        // This replaces any earlier click handler. The card object must carry a Button.
        cardButton.onClick.RemoveAllListeners();
        cardButton.onClick.AddListener(() => CardClicked(false));

        // Groups have no stats view, so the stats button is hidden.
        statsButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// manager may be null, for example when the card is used outside the manager. In that case no
    /// click or toggle handlers are wired, and the thumbnail is loaded from the player directly.
    /// </summary>
    public void Init(Player player, PlayerManager manager) {
        this.elementType = ElementType.PlayerCard;
        this.playerRef = player;
        this.playerID = player.playerID;
        this.isShared = player.isShared;
        this.manager = manager;

        createdTimeValue = player.createdTimeStamp;
        lastPlayedTimeValue = player.progressOverview.lastPlayedTimeStamp;

        totalCorrectPercentage = player.progressOverview.totalCorrectPercentage;

        // Without a stats provider, the alert data resets to none and the progress bar is hidden
        // with value 0.
        if (QuateVia.game.GameSettings.PlayerStatsProvider != null) {
            AlertLevel =
                QuateVia.game.GameSettings.PlayerStatsProvider.GetPlayerAlertLevel(player, out alertLevelDetailed);
            AlertCount = QuateVia.game.GameSettings.PlayerStatsProvider.GetPlayerAlertsCount(player);

            // The provider decides whether main progress exists at all; the value and text are
            // fetched only when it does.
            ProgressBarVisible = QuateVia.game.GameSettings.PlayerStatsProvider.SupportsPlayerMainProgress();
            if (ProgressBarVisible) {
                ProgressValue = QuateVia.game.GameSettings.PlayerStatsProvider.GetPlayerMainProgress(player);
                progressTextStr = QuateVia.game.GameSettings.PlayerStatsProvider.GetPlayerMainProgressText(player);
            }
        }
        else {
            AlertLevel = PlayerAlertLevel.NoAlert;
            AlertLevelDetailed = 0;
            AlertCount = 0;

            ProgressValue = 0;
            ProgressBarVisible = false;
            progressTextStr = null;
        }

        // The language label is always cleared and hidden for player cards.
        contentLanguageText.text = string.Empty;
        contentLanguageText.gameObject.SetActive(false);

        SetID(playerID);
        playerName = player.playerName;
        // The date strings are built here, after the DateTime values above are set, and the
        // dynamic field reuses createdTimeStr.
        createdTimeStr = GetDateString(createdTimeValue);
        lastPlayedTimeStr = GetDateString(lastPlayedTimeValue);
        playTimeValue = player.progressOverview.totalPlayTime;
        levelTimeValue = player.progressOverview.totalLevelTime;
        levelPlayTime.text = GetPlayTimeString(levelTimeValue);
        lastPlayedTime.text = lastPlayedTimeStr;

        if (this.manager != null) {
            if (this.selectionToggle != null) {
                this.selectionToggle.onValueChanged.RemoveListener(SelectionToggled);
                this.selectionToggle.onValueChanged.AddListener(SelectionToggled);
            }

            Button cardButton = this.GetComponent<Button>();
            cardButton.onClick.RemoveAllListeners();
            cardButton.onClick.AddListener(() => CardClicked(false));

            statsButton.onClick.RemoveAllListeners();
            statsButton.onClick.AddListener(() => CardClicked(true));

            // With a manager, the thumbnail comes from the manager's cache instead of being loaded
            // again.
            this.icon.texture = this.manager.GetCachedThumbnail(player);
        }
        else {
            this.icon.texture = player.LoadThumbnail();
        }

        // A missing thumbnail disables the RawImage rather than showing an empty texture.
        icon.enabled = icon.texture != null;

        if (playerSettingsButton != null) {
            // The settings button appears only when PlayerSettingsMenu has settings for this
            // player.
            playerSettingsButton.SetActive(PlayerSettingsMenu.HaveSettingsForPlayer(player));
        }
    }

    protected void SetID(long playerID) {
        // The ID label is visible only when cheats are enabled or in a debug build, and its text
        // is updated only then.
        idText.gameObject.SetActive(Ekapeli.CheatsEnabled || Game.IsDebugBuild);
        if (idText.gameObject.activeSelf) {
            idText.text = playerID.ToString();
        }
    }

    /// <summary>
    /// For 3,900,000 ms the result is "1h 5m". Minutes is already an integer, so rounding it
    /// changes nothing. Under an hour the minutes round up, so 90,000 ms shows "2m", 1 ms shows
    /// "1m" and 0 shows "0m".
    /// </summary>
    public static string GetPlayTimeString(long milliseconds) {
        TimeSpan elapsedTime = TimeSpan.FromMilliseconds(milliseconds);
        if (elapsedTime.TotalHours >= 1) {
            return $"{(int) elapsedTime.TotalHours}h {Mathf.RoundToInt(elapsedTime.Minutes)}m";
        }
        else {
            return $"{Mathf.CeilToInt((float) elapsedTime.TotalMinutes)}m";
        }
    }

    private static string GetDateString(DateTime dateTime) {
        // No value (like last played time if saved before this key existed)
        // or some bad time from the past
        if (dateTime.Ticks == 0 || dateTime.Year < 2010) {
            return "-";
        }

        // The time is shifted by the local offset from UTC. At UTC+2 the offset is minus two
        // hours, so two hours are added before formatting.
        TimeSpan localTimeOffset = DateTime.UtcNow - DateTime.Now;
        dateTime -= localTimeOffset;

        return dateTime.ToString(dateFormat);
    }

    /// <summary>
    /// forceExpand comes from the stats button and expands the card in any mode. In Selection mode,
    /// a click on the card body flips the toggle, which in turn raises SelectionToggled. In any
    /// other mode, a body click does nothing.
    /// </summary>
    protected virtual void CardClicked(bool forceExpand) {
        if (this.elementType == ElementType.PlayerCard) {
            if (forceExpand || this.manager.CurrentMode == PlayerManager.PlayerManagerMode.Normal) {
                this.manager.ExpandCard(this);
            }
            else if (!forceExpand && this.manager.CurrentMode == PlayerManager.PlayerManagerMode.Selection) {
                // Forced expand is only used in the playerCard stats button at the moment.
                // Toggle only for non-forced presses.
                this.selectionToggle.isOn = !this.selectionToggle.isOn;
            }
        }
        else {
            // Can't expand groups.
            if (this.manager.CurrentMode == PlayerManager.PlayerManagerMode.Selection) {
                // Forced expand is only used in the playerCard stats button at the moment.
                this.selectionToggle.isOn = !this.selectionToggle.isOn;
            }
        }
    }

    /// <summary>
    /// Selecting a card puts the manager into Selection mode. Deselecting returns it to Normal only
    /// when no selection remains. Each deselect also enables the rename buttons only when exactly
    /// one item is still selected, so a count of 2 disables them.
    /// </summary>
    private void SelectionToggled(bool selected) {
        // Only change mode; the managers will take care of adding/removing selected players.
        if (selected) {
            this.manager.CurrentMode = PlayerManager.PlayerManagerMode.Selection;
        }
        else {
            int count = this.manager.CountSelectedPlayers();
            if (count <= 0) {
                // Might have changed to "all deselected"
                this.manager.CurrentMode = PlayerManager.PlayerManagerMode.Normal;
            }

            // This is group management only.
            // Update interactibility for group rename button.
            if (this.manager.renameGroupButton != null) {
                var renameButton = this.manager.renameGroupButton.GetComponent<Button>();
                renameButton.interactable = (count == 1);
            }

            // Update interactibility for player rename button.
            if (this.manager.renamePlayerButton != null) {
                var renameButton = this.manager.renamePlayerButton.GetComponent<Button>();
                renameButton.interactable = (count == 1);
            }
        }
    }

    /// <summary>
    /// Does nothing when the card has no dynamic area. For creation date and correct percentage, it
    /// puts the caller's label text in the name field.
    /// </summary>
    internal void UpdateDynamicField(PlayerManagerSort.SortField fieldType, string sortFieldText) {
        if (this.dynamicFieldArea == null) return;

        var areaVisible = true;
        switch (fieldType) {
        case PlayerManagerSort.SortField.None:
        case PlayerManagerSort.SortField.PlayerName:
        case PlayerManagerSort.SortField.PlayTime:
        case PlayerManagerSort.SortField.LastPlayedDate:
        case PlayerManagerSort.SortField.AlertLevel:
            // At least these will never show up in dynamic field.
            areaVisible = false;
            break;
        case PlayerManagerSort.SortField.CreationDate:
            this.dynamicFieldName.text = sortFieldText;
            this.dynamicFieldValue.text = this.createdTimeStr;
            break;
        case PlayerManagerSort.SortField.TotalCorrectPercentage:
            this.dynamicFieldName.text = sortFieldText;
            // The percentage is stored as a fraction, so 0.876 shows "88%".
            this.dynamicFieldValue.text = $"{Mathf.RoundToInt(this.totalCorrectPercentage * 100f)}%";
            break;
        default:
            areaVisible = false;
            // A sort field this switch does not handle hides the area and logs an error.
            Debug.LogError("Unhandled field type: " + fieldType);
            break;
        }

        this.dynamicFieldArea.SetActive(areaVisible);
    }

    public void OpenPlayerSettingsMenu()
    {
        // Settings exist only for player cards; group cards have no playerRef and stop here.
        if (this.playerRef == null) {
            Debug.LogError("No player ref??");
            return;
        }

        if (this.manager == null) {
            // Evil case: Teacher is not here, which case calling player settings from player
            // select. We'll have to use ParentalGate to enter here as player picker can be
            // accessed by player.
            QuateVia.ui.menus.ParentalGate.ShowParentalGate(result => {
                // When the gate fails, nothing opens.
                if (result) {
                    // User passed the gate, let's show the settings for the player
                    this.OpenPlayerSettingsMenuInternal();
                }
            });
            return;
        }

        this.OpenPlayerSettingsMenuInternal();
    }

    private void OpenPlayerSettingsMenuInternal()
    {
        // Runs once MenuManager has created the menu object, and hands it the player and the
        // manager, which may be null.
        void OnPlayerSettingsMenuCreated(GameObject menu)
        {
            var manager = menu.GetComponent<QuateVia.ui.menus.PlayerSettingsMenu>();
            manager.CurrentPlayer = this.playerRef;
            manager.ManagerRef = this.manager;
        }

        MenuManager.Instance.SwitchMenu("PlayerSettingsMenu", OnPlayerSettingsMenuCreated);
    }
}
