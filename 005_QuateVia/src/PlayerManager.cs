/*
 * Drives the learner-management screen: it fills one scrolling list with a card per player (active
 * or archived) or per shared group, and routes the action buttons to archiving, group assignment,
 * sharing, renaming and level-queue editing. Every tab switch goes through ShowTabContents, which
 * rebuilds the list and then re-applies the sort saved in PlayerPrefs for the current user.
 * Archive state is held in two static fields shared by all instances, read before the first
 * listing and written back through the archived group on each change. Group deletion counts server
 * callbacks until all selected groups are answered. The detailed card lives in an additively
 * loaded scene that must finish loading before any card can open.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.IsolatedStorage;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using QuateVia;
using QuateVia.user;
using QuateVia.player;
using QuateVia.files;
using QuateVia.connection;
using QuateVia.ui.menus;
using QuateVia.playerselector;

using Prime31.GoKitLite;
using System.Collections;

/// <summary>
/// Single MonoBehaviour for the whole screen; the scene wires buttons to its public methods, and it
/// keeps the rebuilt card list, the sort choice and the batch of elements under work.
/// </summary>
public class PlayerManager : GameModule 
{
	/// <summary>
	/// Normal leaves the action buttons disabled; only Selection enables them, through
	/// UpdateButtonsState.
	/// </summary>
	public enum PlayerManagerMode { Normal, Selection };
	public enum PlayerManagerTab { PlayersTab, GroupsTab, ArchiveTab };
	private enum PlayerType { ALL, ACTIVE, ARCHIVED };

	public const string EXPANDED_CARD_SCENE = "PlayerManagerExpandedCard";
	private const string SETTING_KEY_SORTING_ORDER = "playerManagerSorting";
	private const string SETTING_KEY_SORTING_DIR = "playerManagerSortingDir";
	
	[Header("Player Manager")]
	public GameObject 					playerCardPrefab;
	public GameObject 					groupCardPrefab;
	[SerializeField]
	private GameObject					infoCardPrefab;
	public RectTransform 				PlayersList;
	private GameObject 					infoCard;
	public PlayerGroupList				playerGroupList;

	/// <summary>
	/// One entry per card currently shown, player or group; selection counting, sorting and
	/// select-all all walk this list, so it must be cleared whenever the list's children are
	/// destroyed.
	/// </summary>
	private List<PlayerManagerElement>	playerElements				= new List<PlayerManagerElement>();
	
	[Header("Optional Sorting Buttons")]
	[SerializeField]
	private GameObject					correctPercentageSortButton;
	[SerializeField]
	private GameObject					alertLevelSortButton;

	[Header("Sidebar Tabs")]
	public GameObject[]					playersTabObjects;
	public GameObject					playersTabHighlight;
	public GameObject[]					groupsTabObjects;
	public GameObject					groupsTabHighlight;
	public GameObject[]					archiveTabObjects;
	public GameObject					archiveTabHighlight;
	public GameObject					newPlayerGroupButton;
	public GameObject					removePlayerGroupButton;
	public GameObject					sharePlayerGroupButton;		

	
	/// <summary>
	/// File name of the older plain-text archive store, read only when the archived group holds no
	/// IDs.
	/// </summary>
	private const string 				archivedPlayersFileName		= "ArchivedPlayers";
	/// <summary>
	/// Static, so the archive set is shared across screen instances and survives reloads; null
	/// means not loaded yet, which IsArchived treats as a cue to read it.
	/// </summary>
	private static List<long>			archivedPlayerIDs;
	/// <summary>
	/// Player group that persists the archive; the ID list above is the working copy, and
	/// SaveArchivedPlayers reconciles the group with it.
	/// </summary>
	private static PlayerGroup			archivedPlayersGroup;

	/// <summary>
	/// Decides whether the archive button archives or restores the selection; set by ListPlayers
	/// from the listed type.
	/// </summary>
	private bool 						showingArchivedPlayers;
	private PlayerManagerMode 			currentMode					= PlayerManagerMode.Selection;
	private PlayerManagerTab 			currentTab					= PlayerManagerTab.PlayersTab;
	
	/// <summary>
	/// Every sort header found in the scene; at most one holds a non-zero sort value once Sort has
	/// run, which SaveSortingOrder relies on.
	/// </summary>
	private PlayerManagerSort[] 		sortFields;
	/// <summary>
	/// Fallback sorter when no saved field matches and when no sorter is active at save time.
	/// </summary>
	public PlayerManagerSort 			firstSort;

	public ScrollRect					scrollRect;
	
	
	[Header("Upper Panels")]
	public GameObject 					sortingPanel;
	public GameObject 					actionPanel;
	public GameObject					archiveViewActionPanel;
	public Transform 					archiveViewActionButtons;
	public GameObject 					groupActionPanel;
	
	public GameObject 					sortingButton;
	public GameObject 					selectAllButton;
	public GameObject 					archiveButton;
	public GameObject 					unarchiveButton;
	public GameObject 					sharePlayersButton;
	public GameObject 					groupSelectorButton;
	public GameObject 					renameGroupButton;
	public GameObject					renamePlayerButton;

	public GameObject					levelQueueButton;
	
	[Header("Background")]
	public Camera 						mainCamera;
	public Color 						playersBackColor;
	public Color 						archivedPlayersBackColor;
	public Color 						groupsBackColor;
	[SerializeField]
	private float						mainCanvasFade				= 0.7f;
	[SerializeField]
	private CanvasGroup					mainCanvasGroup;

	/// <summary>
	/// Setting the mode also closes the sorting panel and recomputes which action buttons are
	/// usable.
	/// </summary>
	public PlayerManagerMode CurrentMode 
	{
		get{ return currentMode; }
		set
		{
			currentMode = value;
			sortingPanel.SetActive(false);
			UpdateButtonsState();
		}
	}
	
	/// <summary>
	/// Only flips the tab highlights; the list itself is rebuilt by ShowTabContents.
	/// </summary>
	public PlayerManagerTab CurrentTab
	{
		get{ return currentTab; }
		set
		{
			currentTab = value;
			playersTabHighlight.SetActive(	value == PlayerManagerTab.PlayersTab);
			groupsTabHighlight.SetActive(	value == PlayerManagerTab.GroupsTab);
			archiveTabHighlight.SetActive(	value == PlayerManagerTab.ArchiveTab);
		}
	}

	[SpaceAttribute]
	[SerializeField]
	private GameObject		progressIndicator;

	/// <summary>
	/// Scratch batch reused by archiving, group deletion, sharing, renaming and queue editing; each
	/// operation refills it from the current selection, so a later operation overwrites what an
	/// earlier one put here.
	/// </summary>
	private List<PlayerManagerElement> elementsBeingProcessed			= new List<PlayerManagerElement>();
	private GameObject 		expandedCardScreen;
	private PlayerManagerExpandedElement expandedCard;
	/// <summary>
	/// Blocks a second archive or restore request until the fade animation has removed the previous
	/// batch.
	/// </summary>
	private bool 				currentlyArchiving;
	/// <summary>
	/// Completion counters for group deletion; the batch is done when the processed count reaches
	/// the batch size, whatever the error count.
	/// </summary>
	private int 				elementsProcessed;
	private int					elementsProcessedWithErrors;
	/// <summary>
	/// Id of the running dim/restore tween, or 0 when none; the tween's completion handler resets
	/// it to 0.
	/// </summary>
	private int 				backgroundDimTweenID;

	/// <summary>
	/// Thumbnails keyed by player ID, so rebuilding the list does not reload images for players
	/// already seen.
	/// </summary>
	private Dictionary<long, Texture> thumbnailCache = new Dictionary<long, Texture>();
	
	/// <summary>
	/// Lazily loads the shared archive set on first use, so it can be called before any screen
	/// instance has started.
	/// </summary>
	public static bool IsArchived(long playerID)
	{
		if(archivedPlayerIDs == null)
		{
			ReadArchivedPlayers();
		}

		return archivedPlayerIDs.Contains(playerID);
	}
	
	/// <summary>
	/// Loads the expanded-card scene on top of the current one, takes the first root object that
	/// has a Canvas, and points that canvas at the GUI camera so it renders with the rest of the
	/// interface.
	/// </summary>
	IEnumerator LoadExpandedCardScene()
	{
		yield return SceneManager.LoadSceneAsync(EXPANDED_CARD_SCENE, LoadSceneMode.Additive);

		Scene aScene = SceneManager.GetSceneByName(EXPANDED_CARD_SCENE);

		foreach(GameObject rootObj in aScene.GetRootGameObjects())
		{
			Canvas rootCanvas = rootObj.GetComponent<Canvas>();
			if(rootCanvas != null)
			{
				rootCanvas.worldCamera = Game.GetGUICamera();
				expandedCardScreen = rootObj;
				break;
			}
		}

		// Without a canvas root the card references stay null, and ExpandCard then ignores every
		// request.
		if(expandedCardScreen == null)
		{
			Debug.LogError("Didn't find our expanded card canvas!");
			yield break;
		}

		expandedCard = expandedCardScreen.GetComponentInChildren<PlayerManagerExpandedElement>(true);
		if(expandedCard == null)
		{
			Debug.LogError("Didn't find the expanded card instance!");
			yield break;
		}
		// Both the screen and the card start hidden; ExpandCard shows them when a card is opened.
		expandedCardScreen.SetActive(false);
		expandedCard.gameObject.SetActive(false);
		// The expanded scene carries a placeholder player card; it is destroyed so only the card
		// passed to SetupExpandedCard is shown.
		if(expandedCard.dummyPlayerCard != null)
		{
			Destroy(expandedCard.dummyPlayerCard.gameObject);
			expandedCard.dummyPlayerCard = null;
		}
	}
	

	/// <summary>
	/// Scene loading starts in Awake so it has the longest head start before a user can tap a card;
	/// the deletion event is unsubscribed again in OnDestroy.
	/// </summary>
	private void Awake()
	{
		StartCoroutine(LoadExpandedCardScene());
		PlayerHandler.PlayerDeletedEvent += OnPlayerDeleted;		
	}
	
	private void Start()
	{ 
		if(!QuateVia.Ekapeli.EkapeliInstance.testRobotActive)
		{
			Time.timeScale = 1f;
		}
		
		// The optional sort headers appear only when a stats provider exists and supports that
		// kind of data.
		correctPercentageSortButton.SetActive(QuateVia.game.GameSettings.PlayerStatsProvider != null && QuateVia.game.GameSettings.PlayerStatsProvider.showCorrectPercentageSorting);

		alertLevelSortButton.SetActive(QuateVia.game.GameSettings.PlayerStatsProvider != null && QuateVia.game.GameSettings.PlayerStatsProvider.SupportsAlerts());

		// Collected before the first tab is shown, because ShowTabContents ends in
		// ChooseSortingField, which searches these sorters.
		sortFields = Object.FindObjectsOfType<PlayerManagerSort>();
		
		CurrentMode = PlayerManagerMode.Normal;
		// Must run before SwitchToPlayersTab, since ListPlayers reads both the archive ID set and
		// the archived group.
		ReadArchivedPlayers();
		progressIndicator.SetActive(false);
		// Hides the expanded card; if its scene has not finished loading, this call returns early
		// and the load routine hides it itself.
		ExpandCard(null);
	        
		// Passes false because the saved sort has not been applied yet, so saving now would write
		// the sorters' current state over the stored preference.
		SwitchToPlayersTab(false);
		// Local users have no server-side groups, so every group control and the groups tab are
		// hidden.
		if(UserHandler.Instance.CurrentUser.isLocal)
		{
			SetGroupButtonsVisibility(false);

			foreach(GameObject tabObj in groupsTabObjects)
			{
				tabObj.SetActive(false);
			}
		}

		if(renamePlayerButton != null)
		{
			renamePlayerButton.SetActive(QuateVia.game.GameSettings.playerCreation.allowRenamingPlayers);
		}

		if(levelQueueButton != null)
		{
			levelQueueButton.SetActive(QuateVia.game.GameSettings.uiSettings.userEditableLevelQueue);
		}


		// Copies of the select-all and sort buttons are added to the archive view's own action
		// bar; each goes in at index 0, so the sort copy ends up first and select-all second.
		GameObject selectAll = Instantiate(selectAllButton);
		selectAll.transform.SetParent(archiveViewActionButtons, false);
		selectAll.transform.SetSiblingIndex(0);

		GameObject sorting = Instantiate(sortingButton);
		sorting.transform.SetParent(archiveViewActionButtons, false);
		sorting.transform.SetSiblingIndex(0);
	}

	/// <summary>
	/// Persists the sort choice on leaving and stops any running dim tween before the screen goes
	/// away.
	/// </summary>
	private void OnDestroy()
	{
		SaveSortingOrder();
		if(backgroundDimTweenID > 0 && GoKitLite.HasInstance)
		{
			GoKitLite.instance.stopTween(backgroundDimTweenID, false);
			backgroundDimTweenID = 0;
		}

		PlayerHandler.PlayerDeletedEvent -= OnPlayerDeleted;

	}
    
	/// <summary>
	/// Runs on every mode change; rename actions also need exactly one selected card, counted at
	/// the moment of the mode change.
	/// </summary>
	private void UpdateButtonsState()
	{
		bool interactable = (currentMode == PlayerManagerMode.Selection);
		archiveButton.GetComponent<Button>().interactable = interactable;
		unarchiveButton.GetComponent<Button>().interactable = interactable;
		groupSelectorButton.GetComponent<Button>().interactable = interactable;
		if(sharePlayersButton != null)
		{
			sharePlayersButton.GetComponent<Button>().interactable = interactable;
		}
		if(removePlayerGroupButton != null)
		{
			removePlayerGroupButton.GetComponent<Button>().interactable = interactable;
		}
		if(sharePlayerGroupButton != null)
		{
			sharePlayerGroupButton.GetComponent<Button>().interactable = interactable;
		}
		if(renameGroupButton != null)
		{
			renameGroupButton.GetComponent<Button>().interactable = interactable && CountSelectedPlayers() == 1;
		}
		if(renamePlayerButton != null)
		{
			renamePlayerButton.GetComponent<Button>().interactable = interactable && CountSelectedPlayers() == 1;
		}
		if(levelQueueButton != null)
		{
			levelQueueButton.GetComponent<Button>().interactable = interactable;
		}

	}

	private void SetGroupButtonsVisibility(bool active)
	{
		if(groupSelectorButton != null)
		{
			groupSelectorButton.SetActive(active);
		}
		if(newPlayerGroupButton != null)
		{
			newPlayerGroupButton.SetActive(active);
		}
		if(removePlayerGroupButton != null)
		{	
			removePlayerGroupButton.SetActive(active);
		}
		if(sharePlayerGroupButton != null)
		{
			sharePlayerGroupButton.SetActive(active);
		}
		if(sharePlayersButton != null)
		{
			sharePlayersButton.SetActive(active);
		}
		if(renameGroupButton != null)
		{
			renameGroupButton.SetActive(active);
		}
	}

	/// <summary>
	/// On the initial call from Start nothing is saved, because the stored sort has not yet been
	/// applied to the sorters.
	/// </summary>
	public void SwitchToPlayersTab(bool userInitiated)
	{
		if(userInitiated)
		{
			SaveSortingOrder();		// if switching tabs due to user action, save old sorting order, otherwise ignore
		}

		actionPanel.SetActive(true);
		groupActionPanel.SetActive(false);
		ShowTabContents(PlayerManagerTab.PlayersTab);
	}
	
	public void SwitchToGroupsTab()
	{
		SaveSortingOrder();

		actionPanel.SetActive(false);
		archiveViewActionPanel.SetActive(false);
		groupActionPanel.SetActive(true);
		ShowTabContents(PlayerManagerTab.GroupsTab);
	}
	
	public void SwitchToArchiveTab()
	{
		SaveSortingOrder();

		actionPanel.SetActive(true);
		groupActionPanel.SetActive(false);
		ShowTabContents(PlayerManagerTab.ArchiveTab);
	}

	/// <summary>
	/// Common path for all tab changes and refreshes: it rebuilds the list, sets the camera
	/// background for the tab, sets group controls and re-applies the stored sort.
	/// </summary>
	private void ShowTabContents(PlayerManagerTab tab)
	{
		CurrentTab = tab;
		switch(CurrentTab)
		{
		case PlayerManagerTab.PlayersTab:
			ListPlayers(PlayerType.ACTIVE);
			mainCamera.backgroundColor = playersBackColor;
			SetGroupButtonsVisibility(!UserHandler.Instance.CurrentUser.isLocal);
			break;
		case PlayerManagerTab.ArchiveTab:
			ListPlayers(PlayerType.ARCHIVED);
			mainCamera.backgroundColor = archivedPlayersBackColor;
			SetGroupButtonsVisibility(false);
			break;
		case PlayerManagerTab.GroupsTab:
			ListGroups();
			mainCamera.backgroundColor = groupsBackColor;
			SetGroupButtonsVisibility(!UserHandler.Instance.CurrentUser.isLocal);

			break;
		}

		ChooseSortingField();
	}

	/// <summary>
	/// Subscribed to the escape event only while a card is open; returning true reports that this
	/// press was handled by closing the card.
	/// </summary>
	private bool OnEscPressed()
	{
		if(expandedCard != null && expandedCardScreen != null && expandedCardScreen.activeInHierarchy && expandedCard.gameObject.activeInHierarchy)
		{
			expandedCard.CloseExpandedCard();
			return true;
		}

		return false;
	}

	/// <summary>
	/// The progress indicator doubles as a busy flag: while it shows, further open or close
	/// requests are ignored. Passing null closes the card and drops the escape handler.
	/// </summary>
	public void ExpandCard(PlayerManagerElement card)
	{
		if(progressIndicator.activeSelf)
		{
			return;
		}

		if(expandedCard == null || expandedCardScreen == null)
		{
			Debug.Log("The expanded card is not yet loaded, ignoring..");
			return;
		}

		if(card == null)
		{
			GInput.OnEscapePressedEvent -= OnEscPressed;
			expandedCardScreen.SetActive(false);
			expandedCard.gameObject.SetActive(false);
			return;
		}
		progressIndicator.SetActive(true);
		expandedCardScreen.SetActive(true);
		// The screen appears at once, but the card itself stays hidden until the stats routine has
		// the data and animates it in from the tapped card's position.
		expandedCard.gameObject.SetActive(false);

		
		StartCoroutine(UpdatePlayerStatsRoutine(card, card.playerRef));
	}

	/// <summary>
	/// With a stats provider, waits one frame, then asks the provider to refresh the player's
	/// stats; the card is rebuilt and animated only in the callback, and only if this screen is
	/// still active.
	/// </summary>
	IEnumerator UpdatePlayerStatsRoutine(PlayerManagerElement card, Player player)
	{
		if(player == null || QuateVia.game.GameSettings.PlayerStatsProvider != null)
		{
			yield return null;
			bool wasSuccess = false;
			QuateVia.game.GameSettings.PlayerStatsProvider.UpdatePlayerStatsIfRequired(player, (bool success) =>
			{
				if(!success)
				{
					Debug.LogError("Failed to update stats for player " + player.playerName + " / " + player.playerID + "!");
				}

				if(expandedCard != null && gameObject.activeSelf)
				{
					// Re-initialises the list card so it shows the refreshed stats before the
					// expanded card copies from it.
					card.Init(player, this);

					GInput.OnEscapePressedEvent += OnEscPressed;
					expandedCard.gameObject.SetActive(true);
					expandedCard.SetupExpandedCard(this, card);
					expandedCard.AnimateIn(card.transform.position);

					progressIndicator.SetActive(false);
				}
			}, wasSuccess);
		}
		else	// nothing to wait for
		{
			GInput.OnEscapePressedEvent += OnEscPressed;
			expandedCard.gameObject.SetActive(true);
			expandedCard.SetupExpandedCard(this, card);
			expandedCard.AnimateIn(card.transform.position);
			
			progressIndicator.SetActive(false);
		}
	}

	/// <summary>
	/// Clamps alpha into [mainCanvasFade, 1] first, so a restore interrupted halfway continues from
	/// where it stopped; then tweens it down to mainCanvasFade with cubic ease-out over a duration
	/// of 1. Example: fade 0.7 and current alpha 0.85 gives a tween from 0.85 to 0.7.
	/// </summary>
	public void DimBackground()
	{
		if(backgroundDimTweenID > 0 && GoKitLite.HasInstance)
		{
			GoKitLite.instance.stopTween(backgroundDimTweenID, false);
		}
		mainCanvasGroup.alpha = Mathf.Clamp(mainCanvasGroup.alpha, mainCanvasFade, 1f);

		FloatTweenProperty alpha = new FloatTweenProperty(mainCanvasGroup, "alpha", mainCanvasFade);
		GoKitLite.Tween tween = GoKitLite.instance.propertyTween(alpha, 1f).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);
		// Resets the stored id when the tween ends, so later checks do not try to stop a finished
		// tween.
		tween.setCompletionHandler(t => backgroundDimTweenID = 0);
		backgroundDimTweenID = tween.getId();

	}

	/// <summary>
	/// Mirror of DimBackground: stops any running tween, clamps the same way and tweens alpha back
	/// up to 1.
	/// </summary>
	public void RestoreBackground()
	{
		if(backgroundDimTweenID > 0 && GoKitLite.HasInstance)
		{
			GoKitLite.instance.stopTween(backgroundDimTweenID, false);
		}
		mainCanvasGroup.alpha = Mathf.Clamp(mainCanvasGroup.alpha, mainCanvasFade, 1f);

		FloatTweenProperty alpha = new FloatTweenProperty(mainCanvasGroup, "alpha", 1f);
		GoKitLite.Tween tween = GoKitLite.instance.propertyTween(alpha, 1f).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);
		tween.setCompletionHandler(t => backgroundDimTweenID = 0);
		backgroundDimTweenID = tween.getId();
	}
	
	/// <summary>
	/// Rebuilds the card list for one player type. ALL and ARCHIVED both set the archived flag, so
	/// the archive button would restore rather than archive for either.
	/// </summary>
	private void ListPlayers(PlayerType playerType)
	{
		showingArchivedPlayers 			= playerType == PlayerType.ALL 			 	|| playerType == PlayerType.ARCHIVED;
		archiveButton.SetActive(playerType == PlayerType.ACTIVE);
		unarchiveButton.SetActive(playerType == PlayerType.ARCHIVED);
		CurrentMode 					= PlayerManagerMode.Normal;
		infoCard 						= null;

		// The info card is among the children destroyed below, so its reference and the element
		// list are both cleared first.
		playerElements.Clear();

		archiveViewActionPanel.SetActive(playerType == PlayerType.ARCHIVED);
		actionPanel.SetActive(playerType != PlayerType.ARCHIVED);

		// DestroyImmediate is used so that childCount is already zero when Sort, run right after
		// this listing, collects the list's children; a deferred Destroy would leave the old cards
		// in place until the end of the frame.
		for(int i = PlayersList.childCount - 1; i >= 0; i--)
		{
			DestroyImmediate(PlayersList.GetChild(i).gameObject);
		}
		IEnumerable<Player> playerSource;
		// Archived players come from the archived group's ID list; IDs that no longer resolve to a
		// player are skipped.
		if(playerType == PlayerType.ARCHIVED)
		{
			List<Player> archivedPlayers = new List<Player>();
			for(int i = 0; i < archivedPlayersGroup.playerIDs.Count; i++)
			{
				Player player = archivedPlayersGroup.GetPlayer(archivedPlayersGroup.playerIDs[i]);
				if(player != null)
				{
					archivedPlayers.Add(player);
				}
			}
			playerSource = archivedPlayers;
		}
		else
		{
			// Active players come from the current group; archived ones are filtered out in the
			// loop below.
			playerSource = UserHandler.Instance.CurrentUser.CurrentGroup.iterablePlayers;
		}

		foreach(Player player in playerSource)				// loop through all players
		{
			if(player == null)
			{
				continue;
			}
			bool isArchived = archivedPlayerIDs.Contains(player.playerID);
			// if(active) { show unarchived }, if(archived) { show archived }
			if (playerType == PlayerType.ACTIVE && isArchived)		
			{
				continue;
			}
			if(playerType == PlayerType.ARCHIVED && !isArchived)
			{
				continue;
			}
			if(player == null)
			{
				continue;
			}

			// Loads locally stored progress for players that have none, before the card reads it
			// in Init.
			if(player.progressOverview == null)
			{
				player.LoadLocalProgressOverview(true);
			}
			
			GameObject thePlayerCard = Instantiate(playerCardPrefab);
			PlayerManagerElement pme = thePlayerCard.GetComponent<PlayerManagerElement>();
			pme.Init(player, this);
			
			thePlayerCard.transform.SetParent(PlayersList, false);


			playerElements.Add(pme);
		}

		// Only the active view shows a note counting the current group's players who are hidden in
		// the archive.
		if(playerType == PlayerType.ACTIVE)
		{
			UpdateArchivedPlayersInfoCard();
		}
	}
	
	/// <summary>
	/// Lists the user's groups sorted by name, leaving out the default and archived groups, which
	/// are not shown here.
	/// </summary>
	private void ListGroups()
	{
		CurrentMode 					= PlayerManagerMode.Normal;
		sortingPanel.SetActive(false);		
		infoCard = null;
		playerElements.Clear();

		for(int i = PlayersList.childCount - 1; i >= 0; i--)
		{
			DestroyImmediate(PlayersList.GetChild(i).gameObject);
		}
		
		List<PlayerGroup> groups = UserHandler.Instance.CurrentUser.GetAllPlayerGroups();
		groups.Sort((a, b) => a.groupName.CompareTo(b.groupName));

		foreach(PlayerGroup group in groups)
		{
			if(group.isDefaultOrArchived)
			{
				continue;
			}

			GameObject thePlayerCard = Instantiate(groupCardPrefab);
			PlayerManagerElement pme = thePlayerCard.GetComponent<PlayerManagerElement>();
			// Group cards also receive the archived group.
			pme.Init(group, this, archivedPlayersGroup);

			thePlayerCard.transform.SetParent(PlayersList, false);
			playerElements.Add(pme);			
		}
	}

	/// <summary>
	/// Counts toggled cards of either kind, so on the groups tab this is the number of selected
	/// groups.
	/// </summary>
	public int CountSelectedPlayers()
	{
		int selectionCount = 0;
		for(int i = 0; i < playerElements.Count; i++)
		{
			if(playerElements[i].selectionToggle.isOn)
			{
				selectionCount++;
			}
		}
		
		return selectionCount;
	}

	private void GetSelectedElements(ref List<PlayerManagerElement> selection)
	{
		selection.Clear();
		for(int i = 0; i < playerElements.Count; i++)
		{
			if(playerElements[i].selectionToggle.isOn)
			{
				selection.Add(playerElements[i]);
			}
		}
	}

	/// <summary>
	/// Acts as a toggle: if any card is unselected, every card is selected; if all are already
	/// selected, every card is cleared. Example: 5 cards with 2 selected gives select = true; 5 of
	/// 5 gives false.
	/// </summary>
	public void SelectAllPlayers()
	{
		int count = CountSelectedPlayers();
		bool select = (count >= 0) && (count < playerElements.Count);

		for(int i = 0; i < playerElements.Count; i++)
		{

			playerElements[i].selectionToggle.isOn = select;
		}		
	}
	
	public void ToggleSortingPanel()
	{
		sortingPanel.SetActive(!sortingPanel.activeSelf);
	}
	
	public void ExitSelectionMode()
	{
		for(int i = 0; i < playerElements.Count; i++)
		{
			playerElements[i].selectionToggle.isOn = false;
		}
		CurrentMode = PlayerManagerMode.Normal;
	}
	
	/// <summary>
	/// Player IDs are collected inside the callback, so they reflect the selection when the dialog
	/// opens; the earlier count is only used as list capacity.
	/// </summary>
	public void OpenPlayerGroupAssignmentDialog()
	{
		int selectedCount = CountSelectedPlayers();
		if(selectedCount <= 0)
		{
			return;
		}
		MenuManager.Instance.SwitchMenu("PlayerGroupAssignDialog", delegate(GameObject dialog)
		{
			List<long> selectedPlayers = new List<long>(selectedCount);
			for(int i = 0; i < playerElements.Count; i++)
			{
				if(playerElements[i].selectionToggle.isOn)
				{
					selectedPlayers.Add(playerElements[i].playerID);
				}
			}
			PlayerGroupAssignDialog assignDialog = dialog.GetComponent<PlayerGroupAssignDialog>();
			assignDialog.SelectedPlayers = selectedPlayers;
			assignDialog.ShowDefaultGroup = false;
			assignDialog.Manager = this;
			assignDialog.DialogPurpose = PlayerGroupAssignDialog.GroupDialogType.PlayerGroupAssignment;
		});	
	}
	
	public void OpenPlayerSharingDialog()
	{
		int selectedCount = CountSelectedPlayers();
		if(selectedCount <= 0)
		{
			return;
		}
		MenuManager.Instance.SwitchMenu("ShareDialog", delegate(GameObject dialog)
		{
			List<long> selectedPlayers = new List<long>(selectedCount);
			for(int i = 0; i < playerElements.Count; i++)
			{
				if(playerElements[i].selectionToggle.isOn)
				{
					selectedPlayers.Add(playerElements[i].playerID);
				}
			}
			SharePlayersDialog shareDialog = dialog.GetComponent<SharePlayersDialog>();
			shareDialog.SelectedIDs = selectedPlayers;
			shareDialog.DialogPurpose = SharePlayersDialog.ShareDialogType.SharePlayers;			
		});	

	}

	/// <summary>
	/// Group IDs are collected before the menu switch and captured by the callback, so the dialog
	/// gets the selection as it was when the button was pressed.
	/// </summary>
	public void OpenGroupSharingDialog()
	{
		int selectedCount = CountSelectedPlayers();
		if(selectedCount <= 0)
		{
			return;
		}

		GetSelectedElements(ref elementsBeingProcessed);
		List<long> selection = new List<long>(elementsBeingProcessed.Count);
		foreach(PlayerManagerElement elem in elementsBeingProcessed)
		{
			selection.Add(elem.groupRef.groupID);
		}

		MenuManager.Instance.SwitchMenu("ShareDialog", delegate(GameObject dialog)
		{
			SharePlayersDialog shareDialog = dialog.GetComponent<SharePlayersDialog>();
			shareDialog.SelectedIDs = selection;
			shareDialog.DialogPurpose = SharePlayersDialog.ShareDialogType.SharePlayerGroups;			
		});	
	}

	public void ConfirmDeleteGroups()
	{
		if(CountSelectedPlayers() <= 0)
		{
			return;
		}

		MenuManager.Instance.ShowConfirmDialog(Language.Get("playerGroups_removeGroup"), Language.Get("playerGroups_confirmRemoveGroup"), (bool result) =>
		{
			if(result)
			{
				PerformDeleteGroups();
			}
		});
	}

	/// <summary>
	/// Queues one server removal per selected group card; the shared callback counts the replies
	/// and finishes the batch when the last one arrives.
	/// </summary>
	private void PerformDeleteGroups()
	{		
		ProgressDialogUI.ShowProgressDialog(Language.Get("playerGroups_progressUpdatingGroups"), true);

		elementsProcessed = 0;
		elementsProcessedWithErrors = 0;
		GetSelectedElements(ref elementsBeingProcessed);
		for(int i = 0; i < elementsBeingProcessed.Count; i++)
		{
			// Declared inside the loop so each queued lambda captures its own element rather than
			// the last one.
			PlayerManagerElement element = elementsBeingProcessed[i];

			if(element.groupRef != null)
			{
				GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.RemovePlayerGroup(element.groupRef, RemoveGroupsCallback), 10);
			}
		}
	}

	/// <summary>
	/// Counts each reply; a failure is logged and tallied, but the batch still completes once every
	/// group has answered.
	/// </summary>
	private void RemoveGroupsCallback(GraphoStatusCode result, PlayerGroup group)
	{
		elementsProcessed++;
		if(result != GraphoStatusCode.OK)
		{
			Debug.LogError("Failed to remove player group " + group.groupName + "," + group.groupID + " on the server: " + result);
			elementsProcessedWithErrors++;
		}
		else
		{
			Debug.Log(" - Removed group " + group.groupName + ", " + elementsProcessed + "/" + elementsBeingProcessed.Count);
		}
		
		if(elementsProcessed >= elementsBeingProcessed.Count)
		{
			ProgressDialogUI.CloseProgressDialog();
			Debug.Log("All selected groups removed, errors: " + elementsProcessedWithErrors);
			// Reloads the current group by ID, because it may have been one of those removed; if
			// it is gone, the default group is loaded and made current.
			PlayerGroup defaultGroup = UserHandler.Instance.CurrentUser.LoadPlayerGroup(UserHandler.Instance.CurrentUser.CurrentGroup.groupID);
			if(defaultGroup == null)
			{
				defaultGroup = UserHandler.Instance.CurrentUser.LoadDefaultGroup();
			}
			UserHandler.Instance.CurrentUser.CurrentGroup = defaultGroup;			
			OnPlayerGroupChanged(defaultGroup.groupID);

			playerGroupList.PopulateList();

			if(elementsProcessedWithErrors > 0)
			{
				MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("playerGroups_errorUpdatingGroups"));
			}
			elementsBeingProcessed.Clear();
		}
	}

	/// <summary>
	/// Also the callback the group list uses after a group switch; it saves the sort and rebuilds
	/// the current tab for the new group.
	/// </summary>
	public void OnPlayerGroupChanged(long groupID)
	{		
		if(Game.IsDebugBuild)
		{
			Debug.Log("PlayerManager: Switching to player group " + groupID);
		}
		SaveSortingOrder();
		ShowTabContents(CurrentTab);
	}

	/// <summary>
	/// Rebuilds the open tab so a card for the deleted player does not linger.
	/// </summary>
	private void OnPlayerDeleted(Player player)
	{
		if(Game.IsDebugBuild && player != null)
		{
			Debug.Log("PlayerManager: Player was deleted, refreshing: " + player.playerName);
		}
		SaveSortingOrder();
		ShowTabContents(CurrentTab);
	}
	
	/// <summary>
	/// Rebuilds the shared ID set from the archived group, dropping duplicate IDs. If the group
	/// exists but is empty, the older text file is read instead, and any IDs found there are
	/// written into the group so the file is no longer needed next time.
	/// </summary>
	private static void ReadArchivedPlayers()
	{
		archivedPlayerIDs = new List<long>();
		archivedPlayersGroup = UserHandler.Instance.CurrentUser.LoadArchivedGroup();
		if(archivedPlayersGroup != null)
		{
			foreach(long arcPlayerId in archivedPlayersGroup.playerIDs)
			{
				if(!archivedPlayerIDs.Contains((arcPlayerId)))
				{
					archivedPlayerIDs.Add(arcPlayerId);
				}
			}
			if(archivedPlayerIDs.Count <= 0)
			{
				ReadArchivedPlayersOld();
				
				if(archivedPlayerIDs.Count > 0)
				{
					SaveArchivedPlayers();
				}
			}
		}
                
	}
	
	/// <summary>
	/// Reads one player ID per line of the older archive file; lines that do not parse as a number
	/// are skipped, and every failure is only logged, leaving the IDs read so far.
	/// </summary>
	private static void ReadArchivedPlayersOld()
	{
		try
		{
			FileInfo archiveFile = DataStorage.Instance.GetUserGameFile(UserHandler.Instance.CurrentUser.UserID, archivedPlayersFileName);
			if(archiveFile.Exists)
			{
				foreach(string playerIdLine in FileOperations.ReadTextLines(archiveFile, true))
				{
					long playerOldID;
					if(long.TryParse(playerIdLine, out playerOldID))
					{
						if(!archivedPlayerIDs.Contains(playerOldID))
						{
							archivedPlayerIDs.Add(playerOldID);
						}
					}
				}
			}
		}
		catch (IsolatedStorageException e)
		{
			Debug.Log(e.Message);
		}
		catch (FileNotFoundException e)
		{
			Debug.Log(e.Message);
		}
		catch (IOException e)
		{
			Debug.Log(e.Message);
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
	}
	
	/// <summary>
	/// Reloads the archived group, then makes it match the working ID set: it removes IDs no longer
	/// in the set, walking backwards so removals do not shift unvisited entries, and appends
	/// missing ones. It writes only if something changed.
	/// </summary>
	private static void SaveArchivedPlayers()
	{
		archivedPlayersGroup = UserHandler.Instance.CurrentUser.LoadArchivedGroup();
		bool changed = false;
		if(archivedPlayersGroup.playerIDs.Count > 0)
		{
			for(int i = archivedPlayersGroup.playerIDs.Count - 1; i >= 0; i--)
			{
				long archId = archivedPlayersGroup.playerIDs[i];
				if(!archivedPlayerIDs.Contains(archId))
				{
					archivedPlayersGroup.RemovePlayer(archId);
					changed = true;
				}
			}
		}
		
		foreach(long id in archivedPlayerIDs)
		{
			if(!archivedPlayersGroup.ContainsPlayerID(id))
			{
				archivedPlayersGroup.playerIDs.Add(id);
				changed = true;
			}
		}
		if(changed)
		{
			if(UserHandler.Instance.CurrentUser.isLocal)
			{
				archivedPlayersGroup.SaveToFile();
			}
			else
			{
				// update on the server side too (in the background, really not important to wait for the callback- it will correct itself before loading the player count)
				archivedPlayersGroup.SaveToFile();		// REALLY IMPORTANT, save locally first in case of room switch in between- this would still reset our data otherwise!
				GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.UpdatePlayerGroup(archivedPlayersGroup, (result, group) =>
				{
					if(result != GraphoStatusCode.OK)
					{
						Debug.LogError("Failed to update archived players group on the server: " + result);
					}
				}), 10);
			}
			
		}
	}

	/// <summary>
	/// Shared entry point for the archive and restore buttons. Archiving asks for confirmation
	/// first; restoring from the archive view goes ahead at once.
	/// </summary>
	public void ArchiveSelectedPlayers()
	{
		if(currentlyArchiving)
		{
			return;
		}

		GetSelectedElements(ref elementsBeingProcessed);
		if(elementsBeingProcessed.Count <= 0)
		{
			return;
		}
		if(!showingArchivedPlayers)
		{
			MenuManager.Instance.ShowConfirmDialog(Language.Get("playerManager_confirmPlayerDeleteTitle"), Language.Get("playerManager_confirmPlayerDeleteQuestion"), result =>
			{
				if(result)
                {
					ArchivePlayers();
                    CurrentMode = PlayerManagerMode.Normal;
                }
			});
			return;
		}
		UnArchivePlayers();
		CurrentMode = PlayerManagerMode.Normal;
	}

	/// <summary>
	/// Removes the IDs from the shared set, persists it and fades the cards out of the archive
	/// view; the archived count note is not refreshed, since the archive view has no such note.
	/// </summary>
	private void UnArchivePlayers()
	{
		currentlyArchiving = true;
		for(int i = 0; i < elementsBeingProcessed.Count; i++)
		{
			archivedPlayerIDs.Remove(elementsBeingProcessed[i].playerID);
		}
		SaveArchivedPlayers();
		StartCoroutine(ArchiveAnimationRoutine(false));
	}

	/// <summary>
	/// Adds the IDs without duplicates, persists the set, then fades the cards out and refreshes
	/// the archived-players note.
	/// </summary>
	private void ArchivePlayers()
	{
		currentlyArchiving = true;
		for(int i = 0; i < elementsBeingProcessed.Count; i++)
		{
			PlayerManagerElement elem = elementsBeingProcessed[i];
			if(!archivedPlayerIDs.Contains(elem.playerID))
			{
				archivedPlayerIDs.Add(elem.playerID);
			}
		}
		SaveArchivedPlayers();
		StartCoroutine(ArchiveAnimationRoutine(true));
	}

	/// <summary>
	/// Locks the cards, lowers their alpha by 4 per second for a quarter second (from 1 to 0; at 60
	/// frames per second about 0.067 per frame over about 15 frames), then destroys them, drops
	/// them from the element list and releases the archiving lock.
	/// </summary>
	public System.Collections.IEnumerator ArchiveAnimationRoutine(bool refreshArchivedCount)
	{
		for(int i = 0; i < elementsBeingProcessed.Count; i++)
		{
			elementsBeingProcessed[i].GetComponent<Button>().enabled = false;
			elementsBeingProcessed[i].GetComponent<Button>().interactable = false;
			elementsBeingProcessed[i].selectionToggle.interactable = false;
		}

		float time = 0f;
		while(time < 0.25f)
		{
			for(int i = 0; i < elementsBeingProcessed.Count; i++)
			{
				CanvasGroup group = elementsBeingProcessed[i].CanvasGroup;
				if(group.alpha > 0f)
				{
					group.alpha -= 4f * Time.deltaTime;
				}
			}
			time += Time.deltaTime;
			yield return null;
		}

		
		for(int i = 0; i < elementsBeingProcessed.Count; i++)
		{
			PlayerManagerElement elem = elementsBeingProcessed[i];
			if(elem != null)
			{
				Destroy(elem.gameObject);
			}
			playerElements.Remove(elem);
		}
		elementsBeingProcessed.Clear();

		currentlyArchiving = false;

		if(refreshArchivedCount)
		{
			UpdateArchivedPlayersInfoCard();
		}
	}

	/// <summary>
	/// Forces the next IsArchived call to reload the set from storage.
	/// </summary>
	internal static void ResetArchivedList()
	{
		archivedPlayerIDs = null;
	}

	/// <summary>
	/// Called by a sort header: clears every other header to 0 so only this one stays active,
	/// applies the direction, sorts, and scrolls back to the top.
	/// </summary>
	internal void Sort(PlayerManagerSort sorter, int sortDirection, string sortFieldText)
	{
		for(int i = 0; i < sortFields.Length; i++)
		{
			if(sortFields[i] != sorter)
			{
				sortFields[i].SetSortValue(0);
			}
		}
		sorter.SetSortValue(sortDirection);
		Sort(sorter.sortField, sorter.sortValue, sortFieldText);
		scrollRect.verticalNormalizedPosition = 1f;
		scrollRect.StopMovement();
	}
		
	/// <summary>
	/// Makes settings per user by appending the user ID, e.g. setting playerManagerSorting for user
	/// ID 42 gives playerManagerSorting_42.
	/// </summary>
	public static string GetUserSettingsKey(string setting)
	{
		return string.Format("{0}_{1}", setting, UserHandler.Instance.CurrentUser.UserID);
	}

	/// <summary>
	/// Lets each card update its dynamic field for the chosen sort before ordering. Cards are then
	/// detached, sorted with PlayerManagerComparison and re-parented in sorted order, since sibling
	/// order is what the layout shows.
	/// </summary>
	private void Sort(PlayerManagerSort.SortField fieldType, int direction, string sortFieldText)
	{
		for(int i = playerElements.Count - 1; i >= 0; i--)
		{
			playerElements[i].UpdateDynamicField(fieldType, sortFieldText);
		}
		// With zero or one card there is nothing to reorder, but the dynamic field above is still
		// refreshed.
		if(playerElements.Count < 2)
		{
			return;
		}
		List<Transform> tempList = new List<Transform>();
		for(int i = PlayersList.childCount - 1; i >= 0; i--)
		{
			tempList.Add(PlayersList.GetChild(i));
			PlayersList.GetChild(i).SetParent(null, false);
		}
		tempList.Sort(new PlayerManagerComparison(fieldType, direction));
		for(int i = 0; i < tempList.Count; i++)
		{
			tempList[i].SetParent(PlayersList, false);
		}
		// The archived-players note is among the sorted children, so it is moved back to the end
		// of the list.
		if(infoCard != null)
		{
			infoCard.transform.SetAsLastSibling();
		}
	}

	/// <summary>
	/// Restores the stored sort field and direction for this user, falling back to firstSort and
	/// that sorter's default direction. The groups tab keeps its name order from ListGroups.
	/// </summary>
	private void ChooseSortingField()
	{
		if(CurrentTab == PlayerManagerTab.GroupsTab)
		{
			return;
		}
		PlayerManagerSort defaultSort = firstSort;
		PlayerManagerSort.SortField savedSortType = (PlayerManagerSort.SortField)PlayerPrefs.GetInt(GetUserSettingsKey(SETTING_KEY_SORTING_ORDER), (int)firstSort.sortField);
		foreach(PlayerManagerSort ps in sortFields)
		{
			if(ps.sortField == savedSortType)
			{
				defaultSort = ps;
				break;
			}
		}
        int sortDirection = PlayerPrefs.GetInt(GetUserSettingsKey(SETTING_KEY_SORTING_DIR), defaultSort.defaultSortDirection);
		defaultSort.sortValue = sortDirection;
                
		Sort(defaultSort, sortDirection, defaultSort.buttonText.text);
	}
	
	/// <summary>
	/// Stores the first sorter with a non-zero value, or firstSort with its current value if none
	/// is active.
	/// </summary>
	private void SaveSortingOrder()
	{
		PlayerManagerSort sorter = firstSort;
		foreach(PlayerManagerSort ps in sortFields)
		{
			if(ps.sortValue != 0)
			{
				sorter = ps;
				break;
			}
		}
		
		PlayerPrefs.SetInt(GetUserSettingsKey(SETTING_KEY_SORTING_ORDER), (int)sorter.sortField);
		PlayerPrefs.SetInt(GetUserSettingsKey(SETTING_KEY_SORTING_DIR), sorter.sortValue);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// After a group is created, the group list is refilled, and the card list is rebuilt if the
	/// groups tab is showing.
	/// </summary>
	public void CreateNewPlayerGroup()
	{
		MenuManager.Instance.SwitchMenu("NewPlayerGroupDialog", delegate(GameObject menu)
		{
			CreatePlayerGroup createGroup = menu.GetComponent<CreatePlayerGroup>();
			createGroup.dialogPurpose = CreatePlayerGroup.DialogPurpose.CreateNewGroup;
			createGroup.OnGroupUpdated = () =>
			{
				playerGroupList.PopulateList();
				if(CurrentTab == PlayerManagerTab.GroupsTab)
				{
					ShowTabContents(CurrentTab);
				}
			};
		});
	}

	/// <summary>
	/// Works only with exactly one selected group card, whose group is passed to the dialog as the
	/// one to rename.
	/// </summary>
	public void RenamePlayerGroup()
	{
		if(CountSelectedPlayers() != 1)
		{
			return;
		}
		GetSelectedElements(ref elementsBeingProcessed);

		MenuManager.Instance.SwitchMenu("NewPlayerGroupDialog", delegate(GameObject menu)
		{
			CreatePlayerGroup createGroup = menu.GetComponent<CreatePlayerGroup>();
			createGroup.dialogPurpose = CreatePlayerGroup.DialogPurpose.RenameGroup;
			createGroup.GroupToRename = elementsBeingProcessed[0].groupRef;
			createGroup.OnGroupUpdated = () =>
			{
				playerGroupList.PopulateList();
				if(CurrentTab == PlayerManagerTab.GroupsTab)
				{
					ShowTabContents(CurrentTab);
				}
			};
		});
	}

	/// <summary>
	/// Renames exactly one selected player through a text prompt prefilled with the current name.
	/// </summary>
	public void RenamePlayer()
	{
		if(!QuateVia.game.GameSettings.playerCreation.allowRenamingPlayers || CountSelectedPlayers() != 1)
		{
			return;
		}
		GetSelectedElements(ref elementsBeingProcessed);
		
		Player player = elementsBeingProcessed[0].playerRef;
		
		MenuManager.Instance.ShowTextFieldDialog(Language.Get("playerManager_renamePlayer"), Language.Get("playerManager_renamePlayerPlaceholder"), delegate(bool canceled, string newName) 
		{			
			// A cancel, or a name that differs only in letter case, is treated as no change; the
			// comparison happens before the name is cleaned.
			if(canceled || newName.EqualsIgnoreCase(player.playerName))
			{
				return;
			}

			newName = Player.CleanPlayerName(newName);

			if(!Player.IsPlayerNameOK(newName))
			{				
				MenuManager.Instance.ShowErrorDialog(Language.Get("playerManager_renamePlayerError"), Language.Get("playerManager_renamePlayerInvalidName"));
				Debug.Log("Player name already in use or invalid: " + newName);
				return;
			}

			ProgressDialogUI.ShowProgressDialog(Language.Get("contactingServer", "Servers"), true);
			// On success, the tab is rebuilt so the card shows the new name; failures show the
			// status code, with a dedicated message for ServerIsNotHosting.
			PlayerHandler.RenamePlayer(player, newName, delegate(GraphoStatusCode result, Player renamedPlayer) 
			{				
				ProgressDialogUI.CloseProgressDialog();
				string errorMessage = null;
				if(result == GraphoStatusCode.OK)
				{
					ShowTabContents(CurrentTab);
				}
				else if(result == GraphoStatusCode.ServerIsNotHosting)
				{
					errorMessage = "Server doesn't support renaming";
				}
				else
				{
					errorMessage = result.ToString();
				}

				if(!string.IsNullOrEmpty(errorMessage))
				{
					MenuManager.Instance.ShowErrorDialog(Language.Get("playerManager_renamePlayerError"), Language.Get("playerManager_renamePlayerFailed") + errorMessage);
				}
			});
		}, player.playerName);
	}

	/// <summary>
	/// Opens the queue editor for the selection only when all selected players' queues hash the
	/// same after their data is loaded; the first player's queue is copied and handed to the editor
	/// as the shared starting queue.
	/// </summary>
	public void EditPlayerLevelQueue()
	{
		if(!QuateVia.game.GameSettings.uiSettings.userEditableLevelQueue)
		{
			return;
		}
		GetSelectedElements(ref elementsBeingProcessed);

		// check that selected players have either have empty+set, or identical queues

		int queueHash = 0;
		List<string> levelQueue = null;
		List<Player> players = new List<Player>(elementsBeingProcessed.Count);
		for(int i = 0; i < elementsBeingProcessed.Count; i++)
		{
			Player player = elementsBeingProcessed[i].playerRef;
			players.Add(player);
		}
		EditLevelQueueMenu.EnsurePlayerDataIsLoaded(players, delegate(bool success) {
			if(!success)
			{
				Debug.LogError("Could not load player data, cannot edit level queues!");
				return;
			}

			for(int i = 0; i < players.Count; i++)
			{
				List<string> levelQueueTemp = players[i].progress.GetSetting<List<string>>(ProgressID.levelQueue, null);
				if(i == 0)
				{
					// The first player's hash is the reference; any later player whose queue hash
					// differs aborts with an error dialog before the editor opens.
					queueHash = levelQueueTemp.GetHashForContents();
					levelQueue = levelQueueTemp != null ? new List<string>(levelQueueTemp) : null;
				}
				else if(queueHash != levelQueueTemp.GetHashForContents())
				{
					Debug.Log("Level queues are not identical within selection, cannot edit level queue!");
					MenuManager.Instance.ShowErrorDialog(Language.Get("playerManager_editLevelQueueErrorTitle"), Language.Get("playerManager_editLevelQueueError"));
					return;
				}
			}

			MenuManager.Instance.SwitchMenu("EditLevelQueueMenu", delegate(GameObject menu)
			{
				EditLevelQueueMenu queueMenu = menu.GetComponent<EditLevelQueueMenu>();
				List<Player> selectedPlayers = new List<Player>(elementsBeingProcessed.Count);
				foreach(PlayerManagerElement elem in elementsBeingProcessed)
				{
					selectedPlayers.Add(elem.playerRef);
				}
				queueMenu.SelectedPlayers = selectedPlayers;
				queueMenu.LevelQueue = levelQueue;
				queueMenu.IsDirty = false;
			});	
		});
	}
	
	/// <summary>
	/// Always allows leaving this module.
	/// </summary>
	public override bool ExitModule()
	{
		return true;
	}

	/// <summary>
	/// Loads each player's thumbnail once, stores whatever LoadThumbnail returns under the player
	/// ID, and answers later requests from the cache.
	/// </summary>
	internal Texture GetCachedThumbnail(Player player)
	{
		Texture cachedTexture = null;
		if(thumbnailCache.TryGetValue(player.playerID, out cachedTexture))
		{
			return cachedTexture;
		}

		cachedTexture = player.LoadThumbnail();
		thumbnailCache.Add(player.playerID, cachedTexture);
		return cachedTexture;
	}

	/// <summary>
	/// Counts players of the current group who are in the archived group and shows that count on a
	/// note card, created once and then reused; with a count of zero an existing note is hidden.
	/// Example: 3 archived players gives " + " followed by the localized text formatted with 3.
	/// </summary>
	private void UpdateArchivedPlayersInfoCard()
	{
		if(archivedPlayersGroup == null)
		{
			archivedPlayersGroup = UserHandler.Instance.CurrentUser.LoadArchivedGroup();
		}

		IEnumerable<Player> players = UserHandler.Instance.CurrentUser.CurrentGroup.iterablePlayers;
		int archNumber = 0;
		foreach(Player player in players)
		{
			if(archivedPlayersGroup.ContainsPlayerID(player.playerID))
			{
				archNumber++;
			}
		}

		if(archNumber > 0)
		{
			if(infoCard != null)
			{				
				infoCard.GetComponentInChildren<TMPro.TMP_Text>().text = " + " + string.Format(Language.Get("playerGroups_archivedPlayersInGroup"), archNumber);
				infoCard.SetActive(true);
			}
			else
			{
				// A new note is appended as the last child, after the player cards added by
				// ListPlayers.
				infoCard = Instantiate(infoCardPrefab);
				infoCard.GetComponentInChildren<TMPro.TMP_Text>().text = " + " + string.Format(Language.Get("playerGroups_archivedPlayersInGroup"), archNumber);
				infoCard.transform.SetParent(PlayersList, false);
			}
		}
		else
		{
			if(infoCard != null)
			{
				infoCard.SetActive(false);
			}
		}

	}

}
