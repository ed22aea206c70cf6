/*
 * Runs the profile-selection screen. At Start it moves groupless local players into the local user
 * and builds a horizontally scrolling row of avatars for the current group, with the most recently
 * played players first. For online users it then fetches groups and player profiles from the
 * servers, retrying with a squared backoff, and rebuilds the row when they arrive. Every frame it
 * updates the server status animation and works through two queues of players whose game data or
 * logs still need sending. Choosing a profile, after any PIN check, loads the player on a worker
 * thread while a coroutine plays the chosen animation and waits for the shared load state to reach
 * loaded before opening level selection.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31.GoKitLite;
using System;
using System.Text;
using System.Threading;
using QuateVia.avatar;
using QuateVia.connection;
using QuateVia.files;
using QuateVia.ZalnenorTools.serialization;
using QuateVia.levelselector;
using QuateVia.playerregistration;
using QuateVia.sound;
using QuateVia.ui.menus;
using QuateVia.user;
using UnityEngine.UI;
using TMPro;
using QuateVia.player;
using QuateVia.RobotRunner;
using QuateVia.game;
using QuateVia.avatar.items;

namespace QuateVia.playerselector {
	/// <summary>
	/// A game module whose Unity lifecycle methods (Awake, Start, Update, LateUpdate, OnDestroy)
	/// drive everything below; coroutines, server callbacks and one worker thread all read and
	/// write the same fields.
	/// </summary>
	public class PlayerSelector : GameModule {

		/// <summary>
		/// Width and height in pixels of the square render texture and readback texture used for
		/// avatar thumbnails.
		/// </summary>
		const int AVATAR_THUMBNAIL_SIZE = 256;

		// Loading status
		// -------------------------------------------------------
		enum PlayerShowingStatusType { none, loading, loaded };

		/// <summary>
		/// Set to loading while a list build is under way and to loaded when CreatePlayers
		/// finishes; Update shows the loading icon while it is loading.
		/// </summary>
		PlayerShowingStatusType playerShowingStatus = PlayerShowingStatusType.none;
		enum PlayerDataLoadedState { unknown, loading, loaded, failed, canceled }; // These are statuses related to updating the selected player's profile (log)
		/// <summary>
		/// PlayerAlreadySelected treats loading and loaded as a selection in progress, and most
		/// list-refresh methods return early then; canceled makes the worker thread and its server
		/// callback stop.
		/// </summary>
		PlayerDataLoadedState selectedPlayerDataLoaded = PlayerDataLoadedState.unknown;
		/// <summary>
		/// Name of the per-user file that stores recently played player IDs, most recent first.
		/// </summary>
		const string latestPlayersFileName = "LatestPlayers";
		/// <summary>
		/// Reloaded from file on every list build; SetLatestPlayer moves an ID to index 0 and keeps
		/// at most 100 entries.
		/// </summary>
		List<long> storedLatestPlayers;
		/// <summary>
		/// Players in the order they were added to the row, parallel to playerAvatars; DeletePlayer
		/// and RegisterCheatPlayerCallback index both lists with the same position.
		/// </summary>
		List<Player> playersList;
		/// <summary>
		/// Players whose names contain the current search term; refilled by each UpdateSearchTerm
		/// call.
		/// </summary>
		List<Player> searchedPlayers;
		/// <summary>
		/// The new-player element of the row; each build gives it a placeholder Player with ID -1
		/// and keeps it in allSelectablePlayers.
		/// </summary>
		public SelectablePlayer newPlayerButtonInScroll;
		/// <summary>
		/// Every row element including the new-player button; AddPlayer keeps its order matched to
		/// the sibling order under playersHolder, and DeletePlayer assumes player i of playersList
		/// sits at index i + 1.
		/// </summary>
		List<SelectablePlayer> allSelectablePlayers;
		/// <summary>
		/// The subset currently shown; its indices are the ones passed to and returned by
		/// autoScroll (GetCenterIndex, ScrollToTarget).
		/// </summary>
		internal List<SelectablePlayer> visibleSelectablePlayers { get; set; }
		List<PlayerAvatar> playerAvatars;
		/// <summary>
		/// Display order of IDs: -1 at index 0 for the new-player button, then recently played IDs,
		/// then the rest in creation order.
		/// </summary>
		List<long> playerIDs;

		/// <summary>
		/// When set, PlayersAdded consumes it once: it animates visible index 1 and spawns the
		/// new-player particles.
		/// </summary>
		internal static bool highlightNewPlayer;

		public static void ForcePlayersReload() {
			// A default DateTime makes the elapsed time in LoadPlayers very large, so the next
			// load goes to the server even inside the one-minute window.
			lastServerLoad = new DateTime();
		}

		/// <summary>
		/// Static, so it survives module reloads; ShouldSearchFieldBeActive and
		/// MustWaitForPlayerLoad both read it.
		/// </summary>
		public static LoadingStatus loadingStatus { get; set; }
		// -------------------------------------------------------

		[Header( "PlayerSelector" )]
		public Canvas playersCanvas;
		public Canvas buttonsCanvas;
		public Canvas searchFieldCanvas;

		/// <summary>
		/// x is the scale at the viewport edge and y at its center; UpdateAvatarScale interpolates
		/// between them.
		/// </summary>
		[SerializeField] Vector2 minMaxSize = new Vector2( 0.7f, 1.1f );

		[Header( "Player selection" )]
		[SerializeField] RectTransform playersHolder;
		[SerializeField] ScrollRect playersScroll;
		/// <summary>
		/// Taken from the scroll rect in ShowCurrentPlayerGroupPlayers, so it is null until the
		/// first list build.
		/// </summary>
		ScrollRectAutoScroll _autoScroll;
		public ScrollRectAutoScroll autoScroll {
			get { return _autoScroll; }
			private set { _autoScroll = value; }
		}
		[SerializeField] GameObject playerGroupPanel;
		[SerializeField] AudioClip chosenSound;

		[Header( "UI" )]
		[SerializeField] RectTransform newPlayerButton;
		[SerializeField] GameObject newPlayerTooltipPrefab;
		[SerializeField] RectTransform playerManagerButton;
		[SerializeField] RectTransform cancelPlayerSelectionButton;
		[SerializeField] Camera playersCamera;
		[SerializeField] Camera thumbNailCamera;
		[SerializeField] Renderer background;
		[SerializeField] GameObject expirationInfo;
		[SerializeField] GameObject exitInfoText;
		[SerializeField] GameObject loggedUserPanel;

		[Header( "Prefabs" )]
		public SelectablePlayer playerPrefab;
		public GameObject avatarPrefab;
		[SerializeField] GameObject avatarReplacementPrefab;
		[SerializeField] GameObject newPlayerParticles;
		[SerializeField] GameObject playerSelectedParticles;
		[SerializeField] GameObject spotlightSprite;

		[Header("Search")]
		[SerializeField] GameObject searchField;
		/// <summary>
		/// True while a non-empty search term is applied; UpdateVisibility then shows only elements
		/// whose player is in searchedPlayers.
		/// </summary>
		bool searchUpdated = false;

		[Header ("Server connectivity")]
		public GameObject IncomingPlayerShareNotification;
		/// <summary>
		/// Last server error as text; failed profile loads and log sends overwrite it, and failed
		/// game-data or log sends set it only while it is still null.
		/// </summary>
		internal string serverErrorText;
		[SerializeField] ServerAnimation serverAnimation;
		[SerializeField] GameObject loadingIcon;

		[Header("EULA (for non-server games)")]
		[SerializeField] GameObject eulaScreen;

		/// <summary>
		/// True while group or profile fetches are being retried or have failed;
		/// MustWaitForPlayerLoad stops waiting once it is set.
		/// </summary>
		public bool UnableToLoadPlayerProfilesFromServer {
			get;
			private set;
		}

		/// <summary>
		/// Kept so a new list build, or PlayerSelected, can stop a CreatePlayers run that is still
		/// adding elements.
		/// </summary>
		private Coroutine playerCreationCoroutine;

		/// <summary>
		/// Only one game-data send is in flight at a time; PlayerDataSentCallback clears this flag.
		/// </summary>
		bool sendingPlayerDataNow;
		/// <summary>
		/// Only one log send is in flight at a time; LogDataSentCallback clears this flag.
		/// </summary>
		bool sendingLogDataNow;
		/// <summary>
		/// Backoff shared by game-data and log sends, counted down in unscaled seconds; after
		/// failure number n (counting from 0) it is 2 + n², so 2, 3, 6, 11 seconds.
		/// </summary>
		float waitSecondsBeforeSendingMore;
		/// <summary>
		/// Consecutive failed sends, shared by both queues; sending stops while it is 20 or more,
		/// and any success resets it to 0.
		/// </summary>
		int playerDataSendFailedCount;
		/// <summary>
		/// Previous reachability reading, so a change from unreachable to reachable can cut short
		/// the retry waits and the send backoff.
		/// </summary>
		bool internetReachableLastTime;
		/// <summary>
		/// Queue of players with unsynced game data, without duplicates; the head entry is always
		/// the one sent next.
		/// </summary>
		List<Player> playersWithDataToSend = new List<Player>();
		List<Player> playersWithLogsToSend = new List<Player>();
		/// <summary>
		/// Set when queued game data can't be sent; ServerProcessing then ignores the pending
		/// queue, so an exit is not held back by it.
		/// </summary>
		public bool UnableToSendPlayerDataToServer
		{
			get;
			private set;
		}

		public bool UnableToSendLogDataToServer
		{
			get;
			private set;
		}

		/// <summary>
		/// Stamped when the app loses focus; OnPaused compares against it when focus returns.
		/// </summary>
		DateTime pausedTimestamp = DateTime.Now;

		/// <summary>
		/// Names longer than this go through SplitName, which also uses it as the longest allowed
		/// line.
		/// </summary>
		const int MAX_TEXTLINE_CHARS = 20;


		// Creation

		public static void StartPlayerSelector() {
			// Sets the test robot from the batch runner state and then activates this module's
			// scene; cancel, failure dialogs and the long-pause reload all come back through here.
			if (RobotBatchRunner.isRunning) {
				((Ekapeli)Ekapeli.Instance).SetTestRobotActive(true);
			}
			else {
				((Ekapeli)Ekapeli.Instance).SetTestRobotActive(false);
			}

			Game.Instance.ActivateModule(SceneName.PlayerSelector);
		}

		// DataLoading

		void LoadPlayers() {
			// Loading stays set until a server result or the local-only branch below marks the
			// data Loaded.
			loadingStatus = LoadingStatus.Loading;

			User currentUser = UserHandler.Instance.CurrentUser;

			IncomingPlayerShareNotification.SetActive(false);

			playerManagerButton.gameObject.SetActive(false);
			cancelPlayerSelectionButton.gameObject.SetActive(false);

			// Convert any local players = without groups to the local (0) user
			ConvertGrouplessPlayers();

			// First, try to load all player groups from server
			// If player can't load, it will load the player locally, if it exists

			ShowCurrentPlayerGroupPlayers(true);

			// At the very first load lastServerLoad is its minimum value, so the elapsed time is
			// always over one minute.
			TimeSpan serverTimeElapsed = DateTime.Now - lastServerLoad;

			if (GameSettings.onlineSettings.useServers && !currentUser.isLocal) {
				// For example, coming back from level selection 30 seconds after the last fetch
				// skips the server and only queues unsynced data for sending.
				if (serverTimeElapsed.TotalMinutes > 1) {
					EnablePlayerGroupSelector();
					StartUpdatePlayerGroupsFromServer(currentUser, 0);
				}
				else {
					// When returning from the level selector and not enough time has passed, don't pester server
					loadingStatus = LoadingStatus.Loaded;
					EnablePlayerGroupSelector();
					foreach (var player in UserHandler.Instance.CurrentUser.CurrentGroup.iterablePlayers) {
						QueuePlayerDataSendIfNeeded(player);
					}
				}
			}
			else {
				// Local login only
				loadingStatus = LoadingStatus.Loaded;
				// Local users never contact the servers, so the row is final and the new-player
				// hint can be shown now.
				ShowNewPlayerHint();
			}
		}

		/// <summary>
		/// Shows the player manager button and, unless a selection is in progress or settings hide
		/// it, the group dropdown.
		/// </summary>
		private void EnablePlayerGroupSelector()
		{
			ShowPlayerManagerButton();

			if (!PlayerAlreadySelected()) {

				if (playerGroupPanel != null) {
					if (!GameSettings.uiSettings.hidePlayerGroupDropdownInPlayerSelector)
						playerGroupPanel.SetActive(true);
				}
			}
		}

		/// <summary>
		/// Starts the update player groups from server.
		/// </summary>
		/// <param name="user">Defaults to current user</param>
		/// <param name="tryCount">Try count.</param>
		public void StartUpdatePlayerGroupsFromServer(User user = null, int tryCount = 0)
		{
			// A null user means the current user.
			if (user == null)
				user = UserHandler.Instance.CurrentUser;

			StartCoroutine(UpdatePlayerGroupsFromServerRoutine(user, tryCount));
		}

		private IEnumerator UpdatePlayerGroupsFromServerRoutine(User user, int tryCount)
		{
			// The wait before an attempt is tryCount² seconds, taken in one-second steps: tries 0,
			// 1, 2, 3 wait 0, 1, 4 and 9 seconds.
			float waitSeconds = tryCount * tryCount;

			while (waitSeconds > 0) {
				yield return new WaitForSeconds(1);
				waitSeconds--;
				// If the connection comes back during the wait, the wait ends and the try count
				// resets to 0.
				if (CheckConnection.InternetReachable && !internetReachableLastTime) {
					tryCount = 0;
					waitSeconds = 0;
				}

				internetReachableLastTime = CheckConnection.InternetReachable;
			}

			// Set by ExitModule; no new fetch starts once the game is exiting.
			if (isExitingGame)
				yield break;

			// Get list of user's online player groups
			// Then fetch the players in each user's group
			if (AuthServer.ConnectionAvailable && GameServer.ConnectionAvailable) {
				Debug.Log("Fetching player groups for user " + user.UserName);

				// The call goes through the game server's queue, so its callback can run after
				// this object has been destroyed.
				GameServer.Instance.QueueNetworkCall(delegate ()
				{
					GameServer.Instance.GetGroupsAndPlayers((groupsResult, statusByte, players, groupNames) => {
						try {
							// Unity's overloaded equality makes a destroyed component compare
							// equal to null, which stops a late callback here.
							if (this == null || isExitingGame)
								return;

							UnableToLoadPlayerProfilesFromServer = false;

							if (groupsResult == GraphoStatusCode.OK) {
								// Bit 0 of the status byte turns on the incoming-share
								// notification.
								if ((statusByte & 1) != 0)
									ShowIncomingShareNotification();

								GroupsLoaded(user, players);
							}
							else {
								// NoServerConnection retries, InvalidRefreshToken sends the user
								// to login, and any other code shows an error and stops.
								HandleGroupFetchError(user, groupsResult, tryCount);
							}
						}
						catch (Exception e) {
							Debug.LogException(e);
						}
					});
				}, 5);
			}
			else {
				// Without both connections no request is made; the next attempt waits longer.
				RetryUpdatePlayerGroupsFromServer(user, tryCount);
			}
		}

		private void ShowIncomingShareNotification()
		{
			Debug.Log("Incoming pending shares!");
			IncomingPlayerShareNotification.SetActive(true);
		}

		void GroupsLoaded(User user, List<Player> players)
		{

			// Refreshes the group list UI before the row is rebuilt from the fetched players.
			PlayerGroupList.PopulateListStatic();

			EnablePlayerGroupSelector();

			Debug.Log(string.Format("Loading players from server, user {0}, group {1}", user.UserName, user.CurrentGroup.groupName));
			// The local player's profile is now synchronized with the server,
			// so we can jump into the level selector.
			OnlinePlayerIDsLoaded(players);
		}

		/// <summary>
		/// Only NoServerConnection keeps retrying; other failures end the fetch and leave
		/// loadingStatus at FailedFromServer.
		/// </summary>
		private void HandleGroupFetchError(User user, GraphoStatusCode groupsResult, int tryCount)
		{
			if (groupsResult == GraphoStatusCode.NoServerConnection) {
				Debug.Log("No server connection");

				RetryUpdatePlayerGroupsFromServer(user, tryCount);
			}
			else if (groupsResult == GraphoStatusCode.InvalidRefreshToken) {
				Debug.Log("Invalid refresh token, logging out");

				Ekapeli.EkapeliInstance.ActivateModule(SceneName.LogInModule, false);
			}
			else {

				Debug.LogWarning("Failed to get player groups " + groupsResult);

				MenuManager.Instance.ShowErrorDialog(null, Language.Get("playerGroupLoadingFailed", "Servers") + "\n" + groupsResult);

				loadingStatus = LoadingStatus.FailedFromServer;
				EnablePlayerGroupSelector();
			}
		}

		private void RetryUpdatePlayerGroupsFromServer(User user, int tryCount)
		{
			// Each retry adds one to tryCount, so the next wait grows quadratically unless the
			// connection returns.
			StartUpdatePlayerGroupsFromServer(user, tryCount+1);
			UnableToLoadPlayerProfilesFromServer = true;
		}

		
		private void OnlinePlayerIDsLoaded(List<Player> onlinePlayers) {

			try {

				// Stamping the time here gives LoadPlayers its one-minute window for skipping the
				// server.
				lastServerLoad = DateTime.Now;

				for (int i = 0; i < onlinePlayers.Count; i++) {
					// Queues unsynced game data and logs of every fetched player before their
					// profiles are refreshed.
					QueuePlayerDataSendIfNeeded(onlinePlayers[i]);
				}

				if (onlinePlayers.Count > 0) {
					Debug.Log("Updating " + onlinePlayers.Count + " player profiles");
					// The profile update runs separately; when it succeeds it marks loading as
					// done and rebuilds the row.
					StartCoroutine(UpdatePlayerProfilesFromServerRoutine(onlinePlayers, 0));
				}
				else {
					Debug.Log("All profiles up to date");
				}

				// Runs only for online users; every unregistered player in the current group has
				// its local data loaded and is registered on the server.
				if (!UserHandler.Instance.CurrentUser.isLocal) {
					// Automatically register any local players, now that they will be properly saved with all their data
					foreach (var player in UserHandler.Instance.CurrentUser.CurrentGroup.iterablePlayers) {

						if (!player.IsRegistered) {
							player.LoadLocalData();
							PlayerHandler.RegisterLocalPlayer(player, player.playerID, player.ResearchCode, AutoRegisterLocalPlayerCallback);
						}
					}
					// Receives the number of players the server returned.
					PlayerAdopter.OpenPlayerAdopterIfRequired( onlinePlayers.Count );
				}

			}
			catch (Exception e) {
				Debug.LogException(e);
			}
		}


		private IEnumerator UpdatePlayerProfilesFromServerRoutine(List<Player> playersToUpdate, int tryCount) {

			// Same quadratic wait as the group fetch, and it is also cut short when reachability
			// returns.
			float waitSeconds = tryCount * tryCount;

			while (waitSeconds > 0) {
				yield return new WaitForSeconds(1);
				waitSeconds--;
				if (CheckConnection.InternetReachable && !internetReachableLastTime) {
					tryCount = 0;
					waitSeconds = 0;
				}

				internetReachableLastTime = CheckConnection.InternetReachable;
			}

			if (AuthServer.ConnectionAvailable && GameServer.ConnectionAvailable) {

				GameServer.Instance.QueueNetworkCall(delegate () {
					GameServer.Instance.UpdatePlayerProfiles(playersToUpdate, delegate (GraphoStatusCode result, List<Player> updatedPlayers) {
						// Unity's overloaded equality makes a destroyed component compare equal to
						// null, which stops a late callback here.
						if (this == null) {
							// This object has already been destroyed since the operation has succeeded on a previous attempt
							return;
						}
						if (result == GraphoStatusCode.OK) {
							loadingStatus = LoadingStatus.Loaded;
							// The rebuild keeps existing elements in their places because
							// positions are not forced.
							ShowCurrentPlayerGroupPlayers(false);
							ShowNewPlayerHint();

						}
						else if (result == GraphoStatusCode.InvalidRefreshToken) {
							Debug.Log("Invalid refresh token, logging out");

							Ekapeli.EkapeliInstance.ActivateModule(SceneName.LogInModule, false);
						}
						else {
							// Only a missing connection starts another attempt; other errors store
							// their text and end the update.
							if (result == GraphoStatusCode.NoServerConnection) {
								loadingStatus = LoadingStatus.FailedFromServer;
								StartCoroutine(UpdatePlayerProfilesFromServerRoutine(playersToUpdate, tryCount + 1));
								UnableToLoadPlayerProfilesFromServer = true;
							}
							else {
								Debug.LogError("Failed to load player profiles! " + result);

								loadingStatus = LoadingStatus.FailedFromServer;
								serverErrorText = result.ToString();
								UnableToLoadPlayerProfilesFromServer = true;
							}
						}
					});
				}, 10);
			}
			else {
				// Without both connections the routine schedules itself again with a longer wait
				// and makes no request.
				StartCoroutine(UpdatePlayerProfilesFromServerRoutine(playersToUpdate, tryCount + 1));
			}
		}

		void QueuePlayerDataSendIfNeeded(Player localPlayer) {
			// Read-only players are never queued for sending.
			if (localPlayer.readOnly)
				return;

			// The Contains checks keep each player in each queue at most once, however often this
			// is called.
			if (localPlayer.HasUnsynchedGameData() && !playersWithDataToSend.Contains(localPlayer))
				playersWithDataToSend.Add(localPlayer);

			if (localPlayer.HasUnSynchedLogs(true) && !playersWithLogsToSend.Contains(localPlayer))
				playersWithLogsToSend.Add(localPlayer);
		}

		/// <summary>
		/// Every stored local player ID that belongs to no group is loaded and added to user 0's
		/// current group, which is saved only if it then holds any players; errors are only logged.
		/// </summary>
		static void ConvertGrouplessPlayers()
		{
			try
			{
				User local = UserHandler.Instance.GetUser(0);
				
				var localPlayers = PlayerHandler.GetAllLocalPlayerIDs();
				if (localPlayers != null && localPlayers.Count > 0) {
					// IDs that already appear in some group are left where they are.
					var distributedPlayers = PlayerGroup.GetAllPlayerIDsInGroups();

					for (int i = 0; i < localPlayers.Count; i++) {
						var playerID = localPlayers[i];
						if (!distributedPlayers.Contains(playerID)) {

							var player = PlayerHandler.LoadPlayer(playerID, 0);
							if (player != null) {
								local.CurrentGroup.AddPlayer(player);
								Debug.Log("Added player " + playerID + " to local user");
							}
							else {
								Debug.LogWarning("Player ID " + playerID + " was listed by PlayerGroup.GetAllPlayersInGroups but couldn't be loaded");
							}
						}
					}

					// The group is saved to file only when it holds at least one player.
					if (local.CurrentGroup.count > 0) {

						// Save the updated player lists
						local.CurrentGroup.SaveToFile();
					}
				}
			}
			catch (Exception e) {
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// On OK the registered player's local data is reloaded and sent to the server; any other
		/// result is ignored.
		/// </summary>
		void AutoRegisterLocalPlayerCallback(GraphoStatusCode result, Player player, long oldID, long newPlayerID)
		{
			if (result == GraphoStatusCode.OK) {
				
				player.LoadLocalData();

				PlayerHandler.SendPlayerData(player, false);
			}
		}

		// Player creation
		// ----------------------------------------------------------------

		void Awake() {
			PlayerHandler.ExitPlayer();
			PlayerAvatar.restoreScalerEffect = false;

			// Safety to ensure that the effect was cancelled (in case play was ended on a happiness_test)
			var scaler = FindObjectOfType<TimedAvatarScaler>();
			if (scaler != null)
				Destroy(scaler);

			// Start decides whether the EULA is needed.
			eulaScreen.SetActive(false);

			// Assigned here and cleared in OnDestroy, so the firewall warning only appears while
			// this screen exists.
			GraphoServerConnection.onSuspectedFirewallBlock = ShowSuspectedFirewallWarning;

			Game.Instance.PauseEvent += OnPaused;
		}

		/// <summary>
		/// Set by ExitModule; the group fetch routine and its callback check it to stop early.
		/// </summary>
		bool isExitingGame;

		/// <summary>
		/// Start saves the physics step here before changing it; OnDestroy restores it and sets
		/// maximumDeltaTime to 20 times it.
		/// </summary>
		private float physicsDeltaTimeWas;
		/// <summary>
		/// Tutorial hint attached to the first player's element; PlayerSelected hides it.
		/// </summary>
		GameObject firstPlayerHint;

		void OnDestroy() {

			// Handlers are only detached while the game instance still exists.
			if (!Game.Exited) {
				Game.Instance.PauseEvent -= OnPaused;

				PlayerHandler.PlayerDeletedEvent -= DeletePlayer;

				ResolutionChange.DetachListener(ResolutionChanged);
			}

			// Restores the physics step that Start changed to 10 seconds.
			Time.fixedDeltaTime = physicsDeltaTimeWas;

			Time.maximumDeltaTime = physicsDeltaTimeWas * 20;

			MenuManager.Instance.OnEnteringMenusListener -= OnEnterOrLeaveMenus;

			MenuManager.Instance.OnLeavingMenusListener -= OnEnterOrLeaveMenus;

			MenuManager.Instance.OnTakeFeedbackScreenshot -= OnTakeFeedbackScreenshot;

			GraphoServerConnection.onSuspectedFirewallBlock = null;
		}

		/// <summary>
		/// Only focus loss in server mode matters; local users are never reloaded.
		/// </summary>
		private void OnPaused( bool paused, PauseCause pauseReason ) {
			if (pauseReason == PauseCause.OutOfFocus && GameSettings.onlineSettings.useServers ) {

				// Local users won't be logging out
				if (UserHandler.Instance.CurrentUser != null && UserHandler.Instance.CurrentUser.isLocal)
					return;

				if (paused) {
					pausedTimestamp = DateTime.Now;
				}
				else {

					// If enough time has passed from pause, attempt to logout and login again to ensure system still connects as expected
					var pausedSecs = DateTime.Now - pausedTimestamp;

					// For example, returning after 3 minutes reloads the screen on the next frame,
					// while returning after 2 minutes changes nothing.
					if (pausedSecs.TotalMinutes > 2.5) {

						EventScheduler.Instance.ScheduleNextFrame(() =>
						{
							Debug.Log("Reloading player selector after pause..");
							// Forces the reload to fetch from the server instead of reusing the
							// last result from within the minute.
							ForcePlayersReload();
							PlayerSelector.StartPlayerSelector();
						});
					}
				}
			}
		}

		private void ShowSuspectedFirewallWarning()
		{
			MenuManager.Instance.ShowErrorDialog(null, Language.Get("firewallBlockSuspected", "Servers"));
		}

		void Start() {

			// The test robot keeps its own time scale.
			if (!Ekapeli.EkapeliInstance.testRobotActive)
				Time.timeScale = 1;

			// Returns before LoadPlayers and before any menu listeners are attached.
			if (!GameSettings.onlineSettings.AllowLocalMode && UserHandler.Instance.CurrentUser.isLocal) {
				Debug.LogWarning("Local play is disabled, need to login..");
				Game.Instance.ActivateModule(SceneName.LogInModule, false);
				return;
			}

			physicsDeltaTimeWas = Time.fixedDeltaTime;
			// Physics is stepped once every 10 seconds while this screen is open; OnDestroy
			// restores the old value.
			Time.fixedDeltaTime = 10;

			// Expiration notice
			var expirationFromSettings = GameSettings.generalSettings.expirationDays;
			if (expirationFromSettings > 0) {
				expirationInfo.SetActive(true);
				// A true result ends setup here, so no players are loaded.
				if (Ekapeli.CheckExpiration(new TimeSpan(expirationFromSettings, 0, 0, 0)))
					return;
			}

			if (eulaScreen != null) {
				// The EULA screen is shown only in non-server mode when it hasn't been accepted
				// and text exists; the buttons are hidden meanwhile.
				if (!GameSettings.onlineSettings.useServers && !EULAForm.IsEULAAccepted && EULAForm.HasEULAText) {
					eulaScreen.SetActive(true);
					buttonsCanvas.gameObject.SetActive(false);
				}
				else {
					// Destroying it and clearing the field lets StartTestPlayer's null check treat
					// the EULA as gone.
					Destroy(eulaScreen);
					eulaScreen = null;
				}
			}

			// Menu listeners are attached after the first build has started and are removed in
			// OnDestroy.
			LoadPlayers();

			MenuManager.Instance.OnEnteringMenusListener += OnEnterOrLeaveMenus;

			MenuManager.Instance.OnLeavingMenusListener += OnEnterOrLeaveMenus;

			MenuManager.Instance.OnTakeFeedbackScreenshot += OnTakeFeedbackScreenshot;

			// Only when settings allow it is the test player button taken out of cheat-only
			// control.
			if (GameSettings.playerCreation.allowTestPlayer)
				EnableTestPlayerButton();
		}

		/// <summary>
		/// Static, so the one-minute server window survives module reloads; new DateTime(0) is the
		/// minimum DateTime.
		/// </summary>
		static DateTime lastServerLoad = new DateTime( 0 );

		/// <summary>
		/// Rebuilds playerIDs and reuses or removes row elements, then starts CreatePlayers; when
		/// forcePlayerPositionInList is set, new elements are inserted at their playerIDs index
		/// instead of appended.
		/// </summary>
		void ShowCurrentPlayerGroupPlayers(bool forcePlayerPositionInList) {

			if (PlayerAlreadySelected())
				return;

			// Stops a previous build so two coroutines never add to the same lists at once.
			if (playerCreationCoroutine != null) {
				StopCoroutine(playerCreationCoroutine);
				playerCreationCoroutine = null;
			}

			playerShowingStatus = PlayerShowingStatusType.loading;

			var players = new List<Player>(UserHandler.Instance.CurrentUser.CurrentGroup.iterablePlayers);

			playerIDs = new List<long>(players.Count);
			playerIDs.Add(-1); // For new player button

			ShowPlayerManagerButton();

			PlayerManager.ResetArchivedList();

			// Creation time, oldest first, sets the base order before archived players are skipped
			// and recent players are moved forward.
			players.Sort((a, b) => a.createdTimeStamp.CompareTo(b.createdTimeStamp));

			for (int i = 0; i < players.Count; i++) {
				var playerID = players[i].playerID;

				if (PlayerManager.IsArchived(playerID))
					continue;

				playerIDs.Add(playerID);
			}


			searchField.SetActive(ShouldSearchFieldBeActive());

			if (allSelectablePlayers == null)
				allSelectablePlayers = new List<SelectablePlayer>();

			// Note that the new player button can't be deleted from the list
			newPlayerButtonInScroll.PlayerData = new Player(-1);
			// Keeps the button in the list once; it is never destroyed by the stale-element pass
			// because -1 is always in playerIDs.
			if (!allSelectablePlayers.Contains(newPlayerButtonInScroll))
				allSelectablePlayers.Add(newPlayerButtonInScroll);


			// These lists are recreated on every build, but allSelectablePlayers persists, so
			// AddPlayer can reuse existing elements.
			playersList = new List<Player>();
			searchedPlayers = new List<Player>();
			visibleSelectablePlayers = new List<SelectablePlayer>();
			playerAvatars = new List<PlayerAvatar>();

			// We show the latest played players on the front
			// so read latest played players order from our dedicated file
			storedLatestPlayers = LoadLatestPlayersFile();
			// Walks the stored list from oldest to newest, inserting each known ID at index 1:
			// with stored [7, 3] and playerIDs [-1, 3, 5, 7], 3 gives [-1, 3, 5, 7], then 7 gives
			// [-1, 7, 3, 5].
			for (int i = storedLatestPlayers.Count-1; i >=0; i--) {
				var p = storedLatestPlayers[i];
				if (playerIDs.Contains(p)) {
					playerIDs.Remove(p);
					playerIDs.Insert(1, p);
				}
			}

			// Remove selectables that we no longer have player for
			for (int i = 0; i < allSelectablePlayers.Count; i++) {
				// Elements whose player is no longer listed are destroyed; i-- keeps the next
				// element from being skipped after RemoveAt.
				var pId = allSelectablePlayers[i].PlayerData.playerID;
				if (!playerIDs.Contains(pId)) {
					Destroy(allSelectablePlayers[i].gameObject);
					allSelectablePlayers.RemoveAt(i);
					i--;
				}
			}

			autoScroll = playersScroll.GetComponent<ScrollRectAutoScroll>();

			// Removing before adding keeps the handler attached only once across repeated builds.
			PlayerHandler.PlayerDeletedEvent -= DeletePlayer;
			PlayerHandler.PlayerDeletedEvent += DeletePlayer;

			ResolutionChange.Instance.AttachListener(ResolutionChanged);

			// Enable player creation
			playerCreationCoroutine = StartCoroutine(CreatePlayers(forcePlayerPositionInList));
		}


		public void CancelPlayerSelection() {
			Debug.Log("Canceled player selection");
			cancelPlayerSelectionButton.gameObject.SetActive(false);
			// Canceled makes the worker thread and its server callback stop, and it ends
			// PlayerAlreadySelected, so the restarted screen can rebuild.
			selectedPlayerDataLoaded = PlayerDataLoadedState.canceled;
			StartPlayerSelector();
		}

		/// <summary>
		/// The manager button stays hidden during a selection or while the current user has no
		/// players.
		/// </summary>
		void ShowPlayerManagerButton() {

			if (PlayerAlreadySelected())
				return;

			if (UserHandler.Instance.CurrentUser.HasPlayer())
				playerManagerButton.gameObject.SetActive(true);
		}

		IEnumerator CreatePlayers(bool forcePlayerPositionInList) {
			searchField.SetActive(false);
			// The layout components run for two frames to size the holder, then are turned off so
			// AddPlayer can place elements by hand.
			playersHolder.GetComponent<ContentSizeFitter>().enabled = true;
			playersHolder.GetComponent<LayoutGroup>().enabled = true;

			// There needs to be two frames of delay for some reason as otherwise element size becomes huge
			yield return null;
			yield return null;

			playersHolder.GetComponent<ContentSizeFitter>().enabled = false;
			playersHolder.GetComponent<LayoutGroup>().enabled = false;

			// The holder stays hidden until PlayersAdded turns it on again.
			playersHolder.gameObject.SetActive(false);

			int initialPlayers = 1;
			int visiblePlayers = 3;
			// With more than one ID, elements are added one per frame instead of all in one frame.
			bool wait = playerIDs.Count > initialPlayers;

			int playersCount = 0;
			for (int i = 0; i < playerIDs.Count; i++) {
				var playerID = playerIDs[i];

				var playerData = UserHandler.Instance.CurrentUser.GetPlayer(playerID);

				if (playerData != null) {
					AddToPlayersPanel(playerData, forcePlayerPositionInList);

					playersCount++;
					// For example, with three players PlayersAdded runs after each one, passing
					// true for the first two (counts 1 and 2) and false for the third.
					if (wait && playersCount >= initialPlayers) {
						PlayersAdded(playersCount < visiblePlayers);
						yield return null;
					}
				}
			}

			// When no frame-by-frame wait was used, PlayersAdded runs once at the end.
			if (!wait)
				PlayersAdded(playersCount < visiblePlayers);

			playerShowingStatus = PlayerShowingStatusType.loaded;

			// The search field was hidden during the build and comes back only when
			// ShouldSearchFieldBeActive allows it.
			searchField.SetActive(ShouldSearchFieldBeActive());
		}

		void PlayersAdded(bool forcePositionUpdate) {

			if (PlayerAlreadySelected())
				return;

			// A null term clears any search and rebuilds visibleSelectablePlayers from
			// allSelectablePlayers.
			UpdateSearchTerm(null, false);

			if (highlightNewPlayer) {
				// Index 1 is the first element after the new-player button.
				var avatarTrans = visibleSelectablePlayers[1].avatarHolder;
				GoKitLite.instance.scaleFrom(avatarTrans, 0.2f, new Vector3(0.001f, 0.001f, 0.001f), false).setDelay(0.2f).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
				var particles = Instantiate(newPlayerParticles);
				Destroy(particles, 5);
				highlightNewPlayer = false;

				// The hint appears only when playerIDs holds the button plus at most one player.
				if (playerIDs.Count <= 2) {
					firstPlayerHint = AddTutorialHint((RectTransform)visibleSelectablePlayers[1].transform);
				}
			}

			playersHolder.gameObject.SetActive(true);

			UpdateScrollBarElementWidth();
			// Avatar scales and visibility are refreshed only when the caller asks; LateUpdate
			// refreshes them every frame anyway.
			if (forcePositionUpdate)
				UpdateAvatarGraphics();

			// With fewer than two players the scroll jumps straight to index 1, the first element
			// after the button.
			if (playersList.Count < 2)
				autoScroll.SkipToTarget(1);
		}

		bool PlayerAlreadySelected()
		{
			return selectedPlayerDataLoaded == PlayerDataLoadedState.loading || selectedPlayerDataLoaded == PlayerDataLoadedState.loaded;
		}

		void AddToPlayersPanel(Player playerData, bool forcePlayerPositionInList) {

			if (playerData == null)
				return;

			try {
				// Avatar settings are loaded before AddPlayer builds the avatar from them; an
				// exception here is only logged.
				playerData.LoadLocalAvatarSettings();

				playersList.Add(playerData);

				AddPlayer(playerData, playersHolder, forcePlayerPositionInList);
			}
			catch (Exception e) {
				Debug.LogError(e);
			}
		}

		void AddPlayer(Player playerData, RectTransform parent, bool forcePlayerPositionInList) {

			SelectablePlayer selectablePlayer = null;
			// A new element starts its idle animation at a random point between 0 and 5 so the
			// avatars don't move in step.
			float animationNormalizedTime = UnityEngine.Random.Range(0, 5f);

			var players = new List<SelectablePlayer>(allSelectablePlayers);

			int count = 0;
			// Every existing element with the same name is relabelled with its ID suffix, and
			// count records how many there were, so both namesakes end up showing it.
			for (int i = 0; i < players.Count; i++) {
				if (players[i].PlayerData.playerName == playerData.playerName && players[i].PlayerData.playerID != playerData.playerID) {
					count++;
					UpdatePlayerName(players[i], true);
				}

				// A reused element keeps its current animation time and is moved to its playerIDs
				// index, both in the hierarchy and in allSelectablePlayers.
				if (players[i].PlayerData.playerID == playerData.playerID) {
					selectablePlayer = allSelectablePlayers[i];

					var index = playerIDs.IndexOf( selectablePlayer.PlayerData.playerID );
					var anim = players[i].gameObject.GetComponentInChildrenRecursive<Animator>();
					anim.logWarnings = false;
					var animState = anim.GetCurrentAnimatorStateInfo(0);
					animationNormalizedTime = animState.normalizedTime;

					allSelectablePlayers.Remove(selectablePlayer);
					// An index past the current child count means the element belongs at the end.
					if (index < parent.childCount) {
						selectablePlayer.transform.SetSiblingIndex( index );
						allSelectablePlayers.Insert( index, selectablePlayer );
					}
					else {
						// We're at the end of the list, Unity would naturally take care of this
						// so we can simply set the elements order to match the order it's parent object places it
						selectablePlayer.transform.SetAsLastSibling();
						allSelectablePlayers.Add( selectablePlayer );
					}

					break;
				}
			}
			
			// No existing element matched, so a new one is created from the prefabs.
			if (selectablePlayer == null) {

				selectablePlayer = Instantiate(playerPrefab);

				// The callback receives the new avatar instance and links its PlayerAvatar to the
				// player's settings and to the selectable.
				var avatar = avatarPrefab.InstantiateCustom(delegate (GameObject instance)
				{
					var avatarComponent = instance.GetComponent<PlayerAvatar>();
					avatarComponent.playerAvatarSettings = playerData.avatarSettings;
					selectablePlayer.playerAvatar = avatarComponent;
				});

				// With avatars hidden by settings, the avatar still exists but is inactive, and a
				// replacement icon sits in the same holder.
				if (!GameSettings.uiSettings.showAvatarInPlayerSelector) {
					avatar.SetActive(false);
					var replacementIcon = Instantiate(avatarReplacementPrefab);
					replacementIcon.name = "AvatarReplacement";
					replacementIcon.transform.SetParent(selectablePlayer.avatarHolder, false);
					replacementIcon.transform.localPosition = Vector3.zero;
				}

				avatar.name = "Avatar";
				avatar.transform.SetParent(selectablePlayer.avatarHolder, false);
				avatar.transform.localPosition = Vector3.zero;
				selectablePlayer.transform.SetParent(parent, false);
				
				selectablePlayer.avatarExpressions = avatar.GetComponent<BaseAvatarExpressions>();

				// Null when the expression component is not an AvatarExpressions;
				// UpdateAvatarScale checks this before setting happiness.
				selectablePlayer.legacyAvatarExpressions = selectablePlayer.avatarExpressions as AvatarExpressions;
				
				selectablePlayer.playerSelector = this;

				// Forced positions put the element at its playerIDs index; otherwise it is
				// appended after the existing ones.
				if (forcePlayerPositionInList) {
					
					var index = playerIDs.IndexOf(playerData.playerID);

					if (index < parent.childCount) {
						selectablePlayer.transform.SetSiblingIndex( index );
						allSelectablePlayers.Insert(index, selectablePlayer);
					}
					else {
						// We're at the end of the list, Unity would naturally take care of this
						// so we can simply set the elements order to match the order it's parent object places it
						selectablePlayer.transform.SetAsLastSibling();
						allSelectablePlayers.Add(selectablePlayer);
					}
				}
				else {
					allSelectablePlayers.Add(selectablePlayer);
				}
				
			}

			// Resize objects to match horizontal layout group that otherwise seems to freak out

			var horizontalLayout = playersHolder.GetComponent<HorizontalLayoutGroup>();

			// Elements are placed by hand: each gets the first child's preferred size and is put
			// at its x plus i × (width + spacing), so width 300 and spacing 20 give x = 0, 320,
			// 640.
			float spacing = horizontalLayout.spacing;
			var template = playersHolder.GetChild(0);
			var offsetVec = template.localPosition;
			var element = template.GetComponent<LayoutElement>();

			float offsetX = offsetVec.x;
			for (int i = 0; i < allSelectablePlayers.Count; i++) {
				var rectTrans = allSelectablePlayers[i].rectTrans;
				rectTrans.sizeDelta = new Vector2(element.preferredWidth, element.preferredHeight);
				rectTrans.localPosition = offsetVec.WithX( offsetX );
				offsetX += playerElementWidth + spacing;
			}

			// Holder width is n widths plus n − 1 spacings plus padding: 4 children of 300 with
			// spacing 20 and padding 100 on each side give 1200 + 60 + 200 = 1460.
			playersHolder.sizeDelta = new Vector2( playersHolder.childCount * playerElementWidth + (playersHolder.childCount - 1) * spacing
				+ horizontalLayout.padding.left + horizontalLayout.padding.right, 0 );

			var playerObject = selectablePlayer.gameObject;

			// playerAvatars is rebuilt on every build, so adding reused elements too keeps it
			// parallel to playersList.
			playerAvatars.Add(selectablePlayer.playerAvatar);
			playerObject.ChangeLayerRecursively(parent.gameObject.layer);

			string playerName = playerData.playerName;
			selectablePlayer.gameObject.name = playerName;
			selectablePlayer.PlayerData = playerData;

			// True when another element already shows this name, so this one gets the ID suffix as
			// well.
			bool showDuplicateName = count > 0;

			UpdatePlayerName(selectablePlayer, showDuplicateName);

			Animator playerNameAnim = playerObject.GetComponentInChildrenRecursive<Animator>();
			playerNameAnim.logWarnings = false;

			// Restarts Idle at the preserved or random time so a reused element does not jump
			// visibly.
			playerNameAnim.Play("Idle", 0, animationNormalizedTime);

			UpdateAvatarScale(selectablePlayer);

			selectablePlayer.EnableAnimation(true);

			// Progress overview is loaded from local data only when it hasn't been loaded yet.
			if (playerData.progressOverview == null)
				playerData.LoadLocalProgressOverview(true);

			// The thumbnail is rendered two frames later, once the avatar has been set up.
			StartCoroutine(UpdateThumbnailRoutine(playerData, selectablePlayer.playerAvatar));
		}

		private void UpdatePlayerName( SelectablePlayer player, bool duplicate ) {

            Player playerData = player.PlayerData;
			// The new-player button and any ID -1 placeholder keep their own label.
			if (player == newPlayerButtonInScroll || playerData.playerID == -1)
				return;

			// For example, duplicate "Anna" with no research code and ID 42 becomes "Anna (42)"
			// when the setting is on.
			var researchCode = string.IsNullOrEmpty(player.PlayerData.ResearchCode) ? player.PlayerData.playerID.ToString() : player.PlayerData.ResearchCode;
			string playerName = duplicate && GameSettings.uiSettings.showIdInPlayerSelectorIfSameNames ? playerData.playerName + " (" + researchCode + ")" : playerData.playerName;
			player.gameObject.name = playerName;
			// An empty name shows as <UNKNOWN> and logs an error.
			if (String.IsNullOrEmpty( playerName )) {
				Debug.LogError("No player name for " + playerData.playerID + " - this is likely because player IDs have been fetched from the server but profiles haven't.");
				playerName = "<UNKNOWN>";
			}
			else if (playerName.Length > MAX_TEXTLINE_CHARS) {
				// Only names over MAX_TEXTLINE_CHARS are split into lines.
				playerName = SplitName( playerName );
			}
			player.playerName.text = playerName;
		}

		/// <summary>
		/// Called from the worker thread in PlayerSelected; for example [5, 9, 2] with 9 selected
		/// becomes [9, 5, 2], and anything after index 99 is dropped.
		/// </summary>
		public void SetLatestPlayer( long playerID ) {

			// Put player first in list
			if (storedLatestPlayers.Contains( playerID )) {
				storedLatestPlayers.Remove( playerID );
			}
			storedLatestPlayers.Insert( 0, playerID );

			if (storedLatestPlayers.Count > 100) {

				// Remove least recent players if set is too big
				storedLatestPlayers.RemoveRange( 100, storedLatestPlayers.Count - 100 );
			}

			// The whole list is written back after each selection.
			SaveLatestPlayersFile( storedLatestPlayers );
		}

		internal static List<long> LoadLatestPlayersFile()
		{
			var storedLatestPlayersFile = DataStorage.Instance.GetUserGameFile(UserHandler.Instance.CurrentUser.UserID,latestPlayersFileName);
			List<long> storedLatestPlayers;
			// A missing file gives an empty list; a file that fails to deserialize is deleted and
			// also gives an empty list.
			if ( storedLatestPlayersFile.Exists ) {

				try {
					storedLatestPlayers = ZalnenorSerializer.DeserializeBinaryFileAuto<List<long>>(storedLatestPlayersFile);
				}
				catch {
					storedLatestPlayersFile.Delete();
					storedLatestPlayers = new List<long>();
				}
			}
			else {
				return new List<long>();
			}
		    return storedLatestPlayers;
		}

		internal static void SaveLatestPlayersFile( List<long> latestPlayers ) {
			var storedLatestPlayersFile = DataStorage.Instance.GetUserGameFile(UserHandler.Instance.CurrentUser.UserID, latestPlayersFileName);
		    // An empty list deletes the file instead of writing an empty one.
		    if ( latestPlayers.Count <= 0 )
		        storedLatestPlayersFile.Delete();
		    else
		        ZalnenorSerializer.SerializeToBinaryFileAuto( latestPlayers, storedLatestPlayersFile, FileFlags.None );
        }

		bool ShouldSearchFieldBeActive() {
			// playerIDs includes the -1 entry, so the field shows only with at least five players,
			// and only after loading has finished.
			return playerIDs.Count > 5 && loadingStatus == LoadingStatus.Loaded;
		}

		public int UpdateSearchTerm( string searchTerm, bool resetView ) {
			// A null or empty term turns searching off, so every element becomes visible again.
			searchUpdated = searchTerm != null && searchTerm.Length > 0;
			searchedPlayers.Clear();

			if (searchUpdated)
				SearchPlayers(playersList, searchTerm);

			// Returns how many elements are left visible.
			return UpdateVisibility(resetView);
		}

		void SearchPlayers(List<Player> list, string searchTerm) {
			// Case-insensitive substring match on names in playersList; the new-player button is
			// not in that list, so it is hidden while a search is active.
			searchTerm = searchTerm.ToUpperInvariant();
			for (int i = 0; i < list.Count; i++) {
				Player player = list[i];
				if (player.playerName.ToUpperInvariant().Contains(searchTerm))
					searchedPlayers.Add(player);
			}
		}

		int UpdateVisibility( bool resetView ) {
			visibleSelectablePlayers.Clear();
			if (resetView) {
				// Resetting scrolls back to the start before visibility changes.
				playersScroll.horizontalNormalizedPosition = 0;
			}
			if (searchUpdated) {
				for (int i = 0; i < allSelectablePlayers.Count; i++) {
					var player = allSelectablePlayers[i];
					var go = player.gameObject;
					var playerData = player.PlayerData;
					go.SetActive(searchedPlayers.Contains(playerData));
					if (go.activeSelf) {
						visibleSelectablePlayers.Add( allSelectablePlayers[i] );
					}
				}
			}
			else {
				for (int i = 0; i < allSelectablePlayers.Count; i++) {
					allSelectablePlayers[i].gameObject.SetActive(true);
					visibleSelectablePlayers.Add(allSelectablePlayers[i]);
				}
			}

			// Scrolling and auto-scroll are off when one element or none is visible, and the
			// position is pinned to the start.
			playersScroll.enabled = visibleSelectablePlayers.Count > 1;
			autoScroll.enabled = visibleSelectablePlayers.Count > 1;

			if (!autoScroll.enabled)
				playersScroll.horizontalNormalizedPosition = 0;

			// A reset also forces an immediate layout rebuild so the visible elements close up.
			if (resetView)
				ForceRelayoutPlayers();

			return visibleSelectablePlayers.Count;
		}


        internal void PlayerClicked(SelectablePlayer selectablePlayer)
        {
			// The first click on an element scrolls it to the center; a click on the centered
			// element after scrolling has stopped selects it.
			if (autoScroll.Stopped && visibleSelectablePlayers.IndexOf( selectablePlayer ) == autoScroll.GetCenterIndex()) {
				PlayerSelected(selectablePlayer);
			}
			else {
				autoScroll.ScrollToTarget(visibleSelectablePlayers.IndexOf(selectablePlayer));
			}
		}

		/// <summary>
		/// Called when player chooses an avatar from the available list
		/// </summary>
		/// <param name="selectedPlayer">selected player's data</param>
		internal void PlayerSelected(SelectablePlayer selectedPlayer, bool codeOK = false)
        {
			// Stops the row build so no more elements are added while the screen switches to the
			// selected player.
			StopCoroutine(playerCreationCoroutine);

			// Choosing the new-player button opens player creation instead of selecting a profile.
			if (selectedPlayer == newPlayerButtonInScroll) {
				SoundEngine.Instance.PlayClickEffect();
				NewPlayerButton.OpenNewPlayerCreation();
				return;
			}

			// Profiles whose known server data version is above 4 are refused before anything is
			// loaded.
			if (selectedPlayer.PlayerData.CurrentKnownServerDataVersion > 4) {
				MenuManager.Instance.ShowErrorDialog(null, Language.Get("playerProfileIsTooNew", "ZalnenorUnity"));
				return;
			}

			// A profile with a pass code opens the PIN menu for its PIN type, and this method is
			// called again with codeOK true only when the entered code equals the pass code.
			if (!codeOK && !String.IsNullOrEmpty(selectedPlayer.PlayerData.passCode)) {

				var passCode = selectedPlayer.PlayerData.passCode;
				var menu = PINBaseMenu.GetMenuPrefabForPINType(PINBaseMenu.GetPINTypeForPassCode( passCode ));
				MenuManager.Instance.SwitchMenu(menu, delegate (GameObject go) {
					var pinMenu = go.GetComponent<PINBaseMenu>();
					// The PIN menu receives the player's creation time in ticks.
					pinMenu.Init(selectedPlayer.PlayerData.createdTimeStamp.Ticks, Language.Get("supplyPIN"));
					pinMenu.dialogPurpose = PINBaseMenu.DialogPurpose.VerifyPassCode;
                    pinMenu.PassCodeToVerify = passCode;
					pinMenu.codeAppliedListener = delegate (string code) {
						// An empty code does nothing; a wrong code shows an error and leaves the
						// selection open.
						if (!String.IsNullOrEmpty(code)) {
							if (passCode.Equals(code)) {
								PlayerSelected( selectedPlayer, true );
							}
							else {
								MenuManager.Instance.ShowErrorDialog(Language.Get("wrongPINTitle"), Language.Get("wrongPIN"));
							}
						}
					};
				});

				return;
			}

			selectedPlayer.enabled = false;
			// Disables the component and its button so the element can't be clicked twice.
			selectedPlayer.GetComponent<Button>().enabled = false;

			searchField.SetActive(false);

			if (playerGroupPanel != null) {
				playerGroupPanel.SetActive(false);
			}

			loggedUserPanel.SetActive(false);

			// Every child of the object named ButtonsPanel is hidden, leaving only the cancel
			// button as a way back.
			var buttons = GameObject.Find("ButtonsPanel");
			for (int i = 0; i < buttons.transform.childCount; i++) {
				buttons.transform.GetChild(i).gameObject.SetActive(false);
			}

			cancelPlayerSelectionButton.gameObject.SetActive(true);

			// Disabling this component stops Update and LateUpdate, so queued sending and avatar
			// scaling pause while the player loads; coroutines keep running.
			enabled = false;
			PlayerAvatar.restoreScalerEffect = true;

			SoundEngine.Instance.PlayClickEffect();

			

			long selectedPlayerID = selectedPlayer.PlayerData.playerID;

			// Some things need to be loaded locally before showing the level selector,
			// such as avatar and available levels and stickers
			PlayerHandler.CurrentPlayer = PlayerHandler.LoadPlayer(selectedPlayerID);

			// From here PlayerAlreadySelected is true, so list refreshes and group changes do
			// nothing.
			selectedPlayerDataLoaded = PlayerDataLoadedState.loading;

			loadingIcon.SetActive(true);

			serverAnimation.Status = UserHandler.Instance.CurrentUser.isLocal ?
				ServerAnimation.AnimStatus.Local : ServerAnimation.AnimStatus.Synchronizing;

			// Runs on a thread-pool thread: local users only load local data, while online users
			// poll MustWaitForPlayerLoad every 100 ms, reload the player and fetch its game state;
			// ModuleEndRoutine acts on the resulting state.
			ThreadPool.QueueUserWorkItem(a => {
				try {

					SetLatestPlayer(selectedPlayerID);

					if (UserHandler.Instance.CurrentUser.isLocal) {
						PlayerHandler.CurrentPlayer.LoadLocalData();
						selectedPlayerDataLoaded = PlayerDataLoadedState.loaded;
					}
					else {

						// Wait for selected player to be loaded
						while (MustWaitForPlayerLoad()) {
							Thread.Sleep(100);
						}

						// A cancel during the wait stops the thread here without changing the
						// state.
						if (selectedPlayerDataLoaded == PlayerDataLoadedState.canceled)
							return;

						// The instance loaded on the main thread is replaced by a fresh load after
						// the wait.
						PlayerHandler.CurrentPlayer = PlayerHandler.LoadPlayer(selectedPlayerID);

						PlayerHandler.LoadGameStateFromServer(PlayerHandler.CurrentPlayer, null, delegate (bool succeeded)
						{
							if (selectedPlayerDataLoaded == PlayerDataLoadedState.canceled)
								return;

							// Scene objects are changed only on the main thread, through Loom.
							Loom.QueueOnMainThread(()=> {
								if (loadingIcon != null)
									loadingIcon.SetActive(false);
							});

							// The server may report a newer data version than the profile had; the
							// load then fails and closing the dialog restarts the selector.
							if (PlayerHandler.CurrentPlayer.CurrentKnownServerDataVersion > 4) {

								Debug.Log("Player data is newer than we can handle");
								selectedPlayerDataLoaded = PlayerDataLoadedState.failed;
								MenuManager.Instance.ShowErrorDialog(null, Language.Get("playerProfileIsTooNew", "ZalnenorUnity"), () => StartPlayerSelector());

								return;
							}

							if (succeeded) {

								// The load counts as failed when the server is known to have data
								// (timestamp after the Unix epoch) with more points than local
								// data and a known timestamp later than the loaded one, which
								// means the loaded copy is older than the server's.
								if (!PlayerHandler.CurrentPlayer.CurrentKnownServerDataTimeStamp.IsUnixZeroOrLess() &&
								    PlayerHandler.CurrentPlayer.ServerGraphoPoints > PlayerHandler.CurrentPlayer.LocalGraphoPoints &&
								    PlayerHandler.CurrentPlayer.CurrentKnownServerDataTimeStamp > PlayerHandler.CurrentPlayer.LoadedServerDataTimeStamp) {
									Debug.LogWarning(
										"Loaded timestamp is " + PlayerHandler.CurrentPlayer.LoadedServerDataTimeStamp +
										" but we know the server already has " +
										PlayerHandler.CurrentPlayer.CurrentKnownServerDataTimeStamp);
									PlayerLoadFailed();
								}
								else {
									selectedPlayerDataLoaded = PlayerDataLoadedState.loaded;
								}
							}
							else {
								Debug.LogWarning("Player load failed from server");
								PlayerLoadFailed();
							}
						});
					}

				}
				catch (Exception e) {
					Debug.LogError(e);
					PlayerLoadFailed();
				}
			});


			// Logs the main-thread load; the worker thread may replace CurrentPlayer afterwards.
			ErrorLog.LogWithoutConsole("Selected player " + PlayerHandler.CurrentPlayer.playerName + " " + PlayerHandler.CurrentPlayer.playerID);

			try {
				var avatar = selectedPlayer.GetComponentInChildren<PlayerAvatar>();

				// Over 0.5 seconds the element grows to 1.8 times its size and moves to the
				// camera's x position.
				GoKitLite.instance.scaleTo(selectedPlayer.transform, 0.5f, new Vector3(1.8f, 1.8f, 1.8f), false).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
				GoKitLite.instance.positionTo(selectedPlayer.transform, 0.5f, new Vector3(playersCamera.transform.position.x, selectedPlayer.transform.position.y, selectedPlayer.transform.position.z), false);

				if (avatar != null) {
					BaseAvatarExpressions expr = avatar.gameObject.GetComponent<BaseAvatarExpressions>();
					if (expr != null) {
						expr.SetRandomHappyExpression(1.5f);
						expr.holdExpression = true;
					}

					avatar.GetComponent<EyeFollower>().enabled = false;

					var anim = avatar.ModelInstance.GetComponent<Animator>();
					// Resetting first clears any pending trigger before Chosen is set again.
					anim.ResetTrigger("Chosen");
					anim.SetTrigger("Chosen");
				}

				SoundEngine.Instance.Play(chosenSound, 1f, 1f);

				HideAllButSelectedPlayer(selectedPlayer);

				if (background != null) {
					GoKitLite.instance.colorTo(background.transform, 0.4f, new Color(0.1f, 0.1f, 0.1f), "_Color", false, false).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
				}

				spotlightSprite.SetActive(false);
				var playerNameTrans = selectedPlayer.playerName.rectTransform;
				// The name label moves to the canvas, keeping its world position, and is then
				// anchored at the top center.
				playerNameTrans.SetParent(playersCanvas.transform, true);
				playerNameTrans.pivot = new Vector2(0.5f, 1);
				playerNameTrans.anchorMin = new Vector2(0.5f, 1);
				playerNameTrans.anchorMax = new Vector2(0.5f, 1);

				playerNameTrans.anchoredPosition = new Vector2(0, 0);
				playerSelectedParticles.SetActive(true);

				if (firstPlayerHint != null)
					firstPlayerHint.SetActive(false);
			}
			catch (Exception e) {
				Debug.LogException( e );
			}

			// The coroutine waits for the load to finish and opens level selection only if it
			// succeeded.
			StartCoroutine( ModuleEndRoutine() );
		}

		/// <summary>
		/// Online loading waits only while the internet is reachable and profile loading isn't
		/// flagged as failing, and either the current player's data is being sent now or
		/// loadingStatus is Loading.
		/// </summary>
		public bool MustWaitForPlayerLoad()
		{
			if ((PlayerHandler.CurrentPlayer != null && (sendingPlayerDataNow && playersWithDataToSend.Contains(PlayerHandler.CurrentPlayer)) || loadingStatus == LoadingStatus.Loading)) {
				if (CheckConnection.InternetReachable) {
					return !UnableToLoadPlayerProfilesFromServer;
				}
			}

			return false;
		}

		private void PlayerLoadFailed()
		{
			// May run on the worker thread, so the dialog is queued to the main thread; closing it
			// restarts the selector.
			selectedPlayerDataLoaded = PlayerDataLoadedState.failed;

			Loom.QueueOnMainThread(()=> {
				MenuManager.Instance.ShowErrorDialog(
					null,
					Language.Get("playerLoadFailed", "Servers"),
					() => StartPlayerSelector());
			});
		}

		public void HideAllButSelectedPlayer(SelectablePlayer selectedPlayer) {
			// Reparents the chosen element to the canvas, keeping its world position, so it stays
			// visible when the holder is hidden.
			selectedPlayer.transform.SetParent( playersCanvas.transform, true );
			playersHolder.gameObject.SetActive( false );
		}

		IEnumerator ModuleEndRoutine() {

			// Wait a little to entice user to see the animation
			yield return new WaitForSeconds(1);

			// This will be cancelled if user presses back for example

			// If player is still loading, wait for it to load properly before proceeding
			if (selectedPlayerDataLoaded == PlayerDataLoadedState.loading) {
				// Polls every 0.1 seconds until the worker thread leaves the loading state.
				var wait = new WaitForSeconds(0.1f);
				while (selectedPlayerDataLoaded == PlayerDataLoadedState.loading) {
					yield return wait;
				}
			}

			yield return null;

			// Waits while the game is paused so level selection doesn't open behind a pause.
			while (Game.Paused) {
				yield return null;
			}

			// Failed or canceled loads just end the routine; their dialogs or the restart take
			// over.
			if (selectedPlayerDataLoaded == PlayerDataLoadedState.loaded) {
				// Go to level selector
				BaseLevelSelector.StartLevelSelector();
			}
		}

		/// <summary>
		/// Exits the module. Called by the base game class 
		/// Do your cleanup in here.
		/// </summary>
		public override bool ExitModule() {

			// Called when user exits the game (or when it goes quiet)
			// Mostly this is used by survey and analysis modes
			// to make sure all data is saved before exiting the game

			isExitingGame = true;

			// If research setting is on, automatically export all players' profiles on exit
			if (GameSettings.researchSettings.automaticProfileExport || ServerProcessing()) {
				// Research profile export or pending server work delays the exit until DelayedExit
				// has finished.
				Debug.Log("Delayed exit due to server still processing");
				StartCoroutine(DelayedExit());
			}
			else {
				DisableGUIButtons();
				Ekapeli.ExitGame();
			}

			// Returns true on both paths.
			return true;
		}

		private bool ServerProcessing()
		{
			// Local users and server-less mode never count as processing.
			if (GameSettings.onlineSettings.useServers && !UserHandler.Instance.CurrentUser.isLocal) {
				// Any server instance busy counts as processing; otherwise only queued data
				// counts, and only for a queue not flagged as unable to send.
				if (!AuthServer.InstanceProcessing && !GameServer.InstanceProcessing && !LogServer.InstanceProcessing) {
					if (playersWithDataToSend.Count > 0 && !UnableToSendPlayerDataToServer ||
					    playersWithLogsToSend.Count > 0 && !UnableToSendLogDataToServer) {
						return true;
					}
				}
				else {
					return true;
				}
			}

			return false;
		}

		IEnumerator DelayedExit() {
			// Ensure the UI is in a stable state
			MenuManager.Instance.BackToPreviousMenu();
			// Buttons and input are disabled before waiting so nothing can start a new action
			// during the exit.
			DisableGUIButtons();

			// Disallow all input to module
			GInput.inputEnabled = false;
			enabled = false;

			// Hides the scroll panel by its child name under the players canvas.
			playersCanvas.transform.Find("ScrollPanel").gameObject.SetActive( false );
		
			if (spotlightSprite != null) {
				spotlightSprite.SetActive( false );
			}
			
			if (exitInfoText != null) {
				exitInfoText.SetActive( true );
			}

			// The two frame yields let the progress dialog appear before the export runs.
			if (GameSettings.researchSettings.automaticProfileExport) {
				ProgressDialogUI.ShowProgressDialog( "Exporting profiles...", true );
				yield return null;
				yield return null;
				ProfileExporter.ExportProfiles(true);
				yield return null;
				ProgressDialogUI.CloseProgressDialog();
			}

			if (ServerProcessing()) {
				ProgressDialogUI.ShowProgressDialog(Language.Get("synchronizing_data", "Servers"), true);
				yield return null;
				yield return null;
			}
			
			// The exit waits until ServerProcessing reports no more work.
			while (ServerProcessing()) {
				yield return null;
			}
			ProgressDialogUI.CloseProgressDialog();
			Ekapeli.ExitGame();
		}

		IEnumerator UpdateThumbnailRoutine( Player playerData, PlayerAvatar playerAvatar ) {
			yield return null;
			yield return null;
			UpdateThumbnail(playerData, playerAvatar);
		}

		/// <summary>
		/// Reused readback texture; the local variable of the same name in UpdateThumbnail is the
		/// temporary render texture, and this.thumbnailTexture is the field.
		/// </summary>
		Texture2D thumbnailTexture;
		void UpdateThumbnail(Player playerData, PlayerAvatar avatar) {

			// Null player or avatar skips rendering and logs.
			if ( playerData == null || avatar == null) {
				Debug.Log("Trying to update thumbnail for an empty player");
				return;
			}

			try {
				// Save player transform state
				var avatarPosWas = avatar.transform.position;
				var parentWas = avatar.transform.parent;
				// Layer, parent and position are saved here and restored below even if rendering
				// throws.
				var layerWas = avatar.gameObject.layer;

				// Put him in a camera position
				avatar.gameObject.SetLayerRecursively( LayerMask.NameToLayer( "TransparentFX" ) );

				try {
					// Only players whose thumbnail needs updating are rendered.
					if (playerData.ThumbnailNeedsUpdating && avatar != null) {

						thumbNailCamera.gameObject.SetActive(true);
						// The avatar is detached to the world origin so the thumbnail camera can
						// frame it alone.
						avatar.transform.SetParent(null, true);

						avatar.transform.position = new Vector3(0, 0, 0);

						if (GameSettings.uiSettings.showAvatarInPlayerSelector)
							avatar.gameObject.SetActive(true);

						var renderTextureFormat = RenderTextureFormat.ARGB32;
						// An unsupported format is logged but rendering still goes ahead.
						if (!SystemInfo.SupportsRenderTextureFormat(renderTextureFormat)) {
							Debug.LogError("Device does not support render texture format " + renderTextureFormat + "!");
						}

						var thumbnailTexture = RenderTexture.GetTemporary(AVATAR_THUMBNAIL_SIZE, AVATAR_THUMBNAIL_SIZE, 24, renderTextureFormat);
						RenderTexture.active = thumbnailTexture;

						// Make the camera capture the avatar
						thumbNailCamera.targetTexture = thumbnailTexture;

						if (this.thumbnailTexture == null) {
							this.thumbnailTexture = new Texture2D(AVATAR_THUMBNAIL_SIZE, AVATAR_THUMBNAIL_SIZE, TextureFormat.ARGB32, false);
							this.thumbnailTexture.name = "ThumbnailTex";
						}

						Bounds bounds = avatar.GetBounds();

						// The camera sits 5 units toward −z from the center of the avatar's
						// bounds.
						thumbNailCamera.transform.position = bounds.center - Vector3.forward * 5;

						float xSize = bounds.extents.x;
						float ySize = bounds.extents.y;
						// Orthographic size is half the view height: extents x 0.6 and y 1.0 give
						// 1.0, while x 1.2 and y 0.8 with aspect 1 give 1.2.
						if (ySize >= xSize) {
							thumbNailCamera.orthographicSize = ySize;
						}
						else {
							// x-axis size comes as a constraint, account for aspect ratio but using x-unit
							thumbNailCamera.orthographicSize = xSize / thumbNailCamera.aspect;
						}

						thumbNailCamera.Render();

						// ReadPixels copies from the active render texture, so it is set again
						// after Render.
						RenderTexture.active = thumbnailTexture;
						this.thumbnailTexture.ReadPixels(new Rect(0, 0, thumbnailTexture.width, thumbnailTexture.height), 0, 0, false);

						thumbNailCamera.targetTexture = null;
						RenderTexture.active = null;
						// The temporary texture is released after its pixels are copied into the
						// field texture, which is what gets saved.
						RenderTexture.ReleaseTemporary(thumbnailTexture);
						thumbnailTexture = null;
						thumbNailCamera.gameObject.SetActive(false);

						playerData.SaveThumbnail(this.thumbnailTexture);

					}
				}
				catch (Exception e) {
					Debug.Log("thumbNailCamera.orthographicSize: " + thumbNailCamera.orthographicSize);
					Debug.Log("thumbNailCamera.transform.position: " + thumbNailCamera.transform.position);
					Debug.Log("player " + playerData.playerID);
					Debug.LogException(e);
				}

				// Fix transform state
				avatar.gameObject.SetLayerRecursively( layerWas );
				// Parent is restored with world position kept, then the saved position is applied.
				avatar.transform.SetParent( parentWas, true );
				avatar.transform.position = avatarPosWas;
			}
			catch (Exception e) {
				Debug.LogException(e);
			}
		}

		public void OpenMenu() {
			MenuManager.Instance.SwitchMenu("Exit Menu");
		}

		#region Player group selection

		/// <summary>
		/// Hides the row and rebuilds it from the user's current group with forced positions.
		/// </summary>
		public void PlayerGroupChanged( long groupID ) {
			playersHolder.gameObject.SetActive(false);
			ShowCurrentPlayerGroupPlayers(true);
		}

		#endregion // Player group selection

		// Update

		void Update() {
			// The loading icon shows while the row builds or while server work is in progress.
			var loading = playerShowingStatus == PlayerShowingStatusType.loading;

			var animStatus = ServerAnimation.AnimStatus.Local;

			if (GameSettings.onlineSettings.useServers && !UserHandler.Instance.CurrentUser.isLocal) {
				var isServerProcessing = ServerProcessing();
				loading |= isServerProcessing;
				if (isServerProcessing)
					animStatus = ServerAnimation.AnimStatus.Downloading;

				// Queued game data makes the animation show Uploading, even when Downloading was
				// chosen just above.
				if (playersWithDataToSend.Count > 0)
					animStatus = ServerAnimation.AnimStatus.Uploading;
			}

			serverAnimation.Status = animStatus;

			loadingIcon.SetActive(loading);

			// Runs every frame while this component is enabled; each queue sends at most one
			// player at a time.
			SendPendingPlayerData();
		}

		void LateUpdate() {
			// Avatar scale and visibility follow the scroll position every frame.
			UpdateAvatarGraphics();
		}

		private void UpdateScrollBarElementWidth() {
			if (playersHolder.childCount > 0) {
				// Element width comes from the first child's LayoutElement and feeds the layout
				// padding against the viewport width.
				playerElementWidth = playersHolder.GetChild(0).GetComponent<LayoutElement>().preferredWidth;
				playersHolder.GetComponent<HorizontalLayoutGroup>().SetAutoPadding(playerElementWidth, playersScroll.viewport.rect.width);
			}
		}

		void UpdateSpotlight() {
			if (visibleSelectablePlayers != null && autoScroll != null) {

				// The spotlight shows only when something is visible and scrolling has stopped.
				spotlightSprite.SetActive(visibleSelectablePlayers.Count > 0 && autoScroll.Stopped);
			}
		}

		/// <summary>
		/// Set by UpdateScrollBarElementWidth and used by AddPlayer to place elements.
		/// </summary>
		float playerElementWidth;

		void UpdateAvatarGraphics() {
			bool spotlightAssigned = false;
			if (visibleSelectablePlayers != null) {
				// Above five visible elements, only those on screen are shown and animated.
				if (visibleSelectablePlayers.Count > 5) {
					// Converts x to a 0–1 screen fraction using orthographicSize × aspect as the
					// half-width in world units; elementSize is the fraction between the first two
					// elements.
					float start = (visibleSelectablePlayers[0].rectTrans.position.x / (playersCamera.orthographicSize * playersCamera.aspect) + 1) * 0.5f;
					float elementSize = (visibleSelectablePlayers[1].rectTrans.position.x / (playersCamera.orthographicSize * playersCamera.aspect) + 1) * 0.5f - start;

					// For example, start −0.5 and elementSize 0.25 give firstVisible 2 and
					// lastVisible ceil(1.5 / 0.25) = 6.
					int firstVisible = Mathf.Max( 0, Mathf.FloorToInt( -start / elementSize ) );
					int lastVisible = Mathf.Min( visibleSelectablePlayers.Count, Mathf.CeilToInt( (1 - start) / elementSize ) );

					for (int i = 0; i < visibleSelectablePlayers.Count; i++) {
						SelectablePlayer player = visibleSelectablePlayers[i];
						if (i >= firstVisible && i <= lastVisible) {
							player.SetVisible( true );
							if (UpdateAvatarScale( player ))
								spotlightAssigned = true;
						}
						else {
							player.EnableAnimation(false);
							player.SetVisible( false );
						}
					}
				}
				else {
					for (int i = 0; i < visibleSelectablePlayers.Count; i++) {
						SelectablePlayer player = visibleSelectablePlayers[i];
						player.SetVisible( true );
						if (UpdateAvatarScale( player ))
							spotlightAssigned = true;
					}
				}
			}

			// The spotlight stays on only while some element is close enough to the center to
			// animate.
			if (spotlightAssigned)
				UpdateSpotlight();
			else
				spotlightSprite.SetActive(false);
		}

		bool UpdateAvatarScale(SelectablePlayer player) {
			// Happiness is 1 at the center, 0 at the viewport edge and negative beyond it; above
			// 0.9 the avatar animates.
			float happiness = 1 - (Mathf.Abs(player.rectTrans.position.x) / (playersCamera.orthographicSize * playersCamera.aspect));

			bool animate = false;
			if (happiness > 0.9f) {
				player.EnableAnimation(true);
				animate = true;
			}
			else {
				player.EnableAnimation(false);
			}

			// SmoothStep clamps, so with the default 0.7 to 1.1 range a happiness of 0.5 gives a
			// scale of 0.9 and any negative value gives 0.7.
			float sizeMultiplier = Mathf.SmoothStep( minMaxSize.x, minMaxSize.y, happiness );
			player.rectTrans.localScale = new Vector3( sizeMultiplier, sizeMultiplier, sizeMultiplier );

			if (player.legacyAvatarExpressions != null)
				player.legacyAvatarExpressions.Happiness = happiness;
			// The return value tells UpdateAvatarGraphics whether this element counts for the
			// spotlight.
			return animate;
		}

		void SendPendingPlayerData()
		{
			SendPendingGameData();

			SendPendingLogData();
		}

		void SendPendingGameData()
		{
			// Nothing is sent once the failure count reaches 20; in that case, and when the queue
			// is empty, the unable flag is cleared.
			if (playersWithDataToSend.Count > 0 && playerDataSendFailedCount < 20) {
				// Connection coming back clears the backoff so sending resumes at once.
				if (CheckConnection.InternetReachable && !internetReachableLastTime) {
					waitSecondsBeforeSendingMore = 0;
				}

				internetReachableLastTime = CheckConnection.InternetReachable;

				// A wait of zero or below allows a send; otherwise the wait is counted down.
				if (!(waitSecondsBeforeSendingMore > 0)) {
					if (!sendingPlayerDataNow) {
						// Send player's pending data to server

						if (AuthServer.ConnectionAvailable && GameServer.ConnectionAvailable && !UserHandler.Instance.CurrentUser.isLocal) {
							try {
								// The head entry is sent; PlayerDataSentCallback removes it only
								// when its data is synced.
								var player = playersWithDataToSend[0];
								player.LoadLocalData();
								Debug.Log( "Sending player data for " + player.playerName );
								PlayerHandler.SendPlayerData(player, false, PlayerDataSentCallback);
								sendingPlayerDataNow = true;
							}
							catch (Exception e) {
								Debug.LogError( e );
								// A send that throws drops the player from the queue instead of
								// retrying it.
								playersWithDataToSend.RemoveAt( 0 );
								sendingPlayerDataNow = false;
							}
						}
						else {
							// Without a connection the flag is set and the player stays queued.
							UnableToSendPlayerDataToServer = true;
						}
					}
				}
				else {
					waitSecondsBeforeSendingMore -= Time.unscaledDeltaTime;
				}
			}
			else {
				UnableToSendPlayerDataToServer = false;
			}
		}

		void SendPendingLogData()
		{
			// Same limits, backoff timer and head-first order as the game-data queue.
			if (playersWithLogsToSend.Count > 0 && playerDataSendFailedCount < 20) {
				if (CheckConnection.InternetReachable && !internetReachableLastTime) {
					waitSecondsBeforeSendingMore = 0;
				}

				internetReachableLastTime = CheckConnection.InternetReachable;

				if (!(waitSecondsBeforeSendingMore > 0)) {
					if (!sendingLogDataNow) {
						// Send player's pending data to server

						if (LogServer.ConnectionAvailable && !UserHandler.Instance.CurrentUser.isLocal) {
							try {
								var player = playersWithLogsToSend[0];
								Debug.Log( "Sending log data for " + player.playerName );
								// The send runs later from the log server's queue;
								// LogDataSentCallback is called after SendLogs returns or throws,
								// and the result callback only records error text.
								LogServer.Instance.QueueNetworkCall(() => {
									try {
										LogServer.Instance.SendLogs(UserHandler.Instance.CurrentUser, player, (result, sentUser, sentPlayer) => {
											if (result != GraphoStatusCode.OK) {
												serverErrorText = result.ToString();
											}
										}, true);
										LogDataSentCallback(player);
									}
									catch (Exception e) {
										Debug.LogException(e);
										LogDataSentCallback(player);
									}
								}, 10);
								sendingLogDataNow = true;
							}
							catch (Exception e) {
								Debug.LogError( e );
								// A send that throws drops the player from the log queue.
								playersWithLogsToSend.RemoveAt( 0 );
								sendingLogDataNow = false;
							}
						}
						else {
							UnableToSendLogDataToServer = true;
						}
					}
				}
				else {
					waitSecondsBeforeSendingMore -= Time.unscaledDeltaTime;
				}
			}
			else {
				UnableToSendLogDataToServer = false;
			}
		}

		/// <summary>
		/// Called after the game data for a player has been updated
		/// </summary>
		/// <param name="player">Player.</param>
		public void PlayerDataSentCallback(Player player) {
			// Sent counts as done when no unsynced data remains or the player is read-only; the
			// success resets the shared failure count.
			if (!player.HasUnsynchedGameData() || player.readOnly) {
				Debug.Log(player.playerName + " data successfully sent to server");

				playersWithDataToSend.Remove(player);

				UnableToSendPlayerDataToServer = false;
				playerDataSendFailedCount = 0;
			}
			else {
				UnableToSendPlayerDataToServer = true;
				// For example, after a third failure in a row (count 2) the next try waits 2 + 4 =
				// 6 seconds.
				waitSecondsBeforeSendingMore = 2 + playerDataSendFailedCount * playerDataSendFailedCount;
                playerDataSendFailedCount++;
				if (serverErrorText == null) {
					serverErrorText = Language.Get("notAllPlayerDataSent", "Servers");
				}
			}

			// Cleared in both cases so SendPendingGameData can try again.
			sendingPlayerDataNow = false;
		}

		/// <summary>
		/// Called after the log data for a player has been sent
		/// </summary>
		/// <param name="player">Player.</param>
		public void LogDataSentCallback(Player player)
		{
			// Same rule as game data: the player is removed only when no unsynced logs remain or
			// it is read-only.
			if (!player.HasUnSynchedLogs(true) || player.readOnly) {
				Debug.Log(player.playerName + " logs successfully sent to server");

				playersWithLogsToSend.Remove(player);

				UnableToSendLogDataToServer = false;
				playerDataSendFailedCount = 0;
			}
			else {
				UnableToSendLogDataToServer = true;
				// Shares the backoff timer and failure count with game-data sending.
				waitSecondsBeforeSendingMore = 2 + playerDataSendFailedCount * playerDataSendFailedCount;
				playerDataSendFailedCount++;
				if (serverErrorText == null) {
					serverErrorText = Language.Get("notAllLogDataSent", "Servers");
				}
			}

			// Cleared in both cases so SendPendingLogData can try again.
			sendingLogDataNow = false;
		}


		#region TestPlayer

		private void EnableTestPlayerButton() {

			// The button is taken out of the cheat toggler's list and its DebugOnly component is
			// turned off so it stays visible.
			var debugToggler = buttonsCanvas.transform.Find( "ButtonsPanel" ).GetComponent<ToggleWithCheats>();
			var testPlayerButton = buttonsCanvas.transform.Find( "ButtonsPanel/TestPlayerButton" ).gameObject;
			var toggleObjects = new List<GameObject>(debugToggler.toggleObjects);
			toggleObjects.Remove( testPlayerButton );
			testPlayerButton.GetComponent<DebugOnly>().enabled = false;
			debugToggler.toggleObjects = toggleObjects.ToArray();
			testPlayerButton.SetActive( true );
		}


		public override void ProcessModuleCheat() {
			// The module cheat opens the test-player confirmation.
			StartTestPlayer();
		}

		public void StartTestPlayer() {

			// Nothing happens while the EULA screen is showing.
			if (eulaScreen != null && eulaScreen.activeInHierarchy) {
				return;
			}

			MenuManager.Instance.ShowConfirmDialog(Language.Get("game_testPlayerButton"), Language.Get("game_confirmTestPlayerUse"), ConfirmTestPlayer);

		}

		private void ConfirmTestPlayer(bool result) {

			if (result) {

				// Confirming sets the test player and goes straight to level selection.
				PlayerAvatar.restoreScalerEffect = true;
				PlayerHandler.SetTestPlayer();
				BaseLevelSelector.StartLevelSelector();
			}
		}

		public void CreateCheatPlayer() {

			// The cheat player gets a temporary unique ID and a name of "N " followed by that ID,
			// and it is excluded from analysis.
			var playerData = new Player( PlayerHandler.GetUniqueTempPlayerID() );

			playerData.playerName = "N " + playerData.playerID;
			playerData.excludedFromAnalysis = true;

			PlayerHandler.RegisterNewPlayer(playerData, new List<long>(), RegisterCheatPlayerCallback);
		}

		public void RegisterCheatPlayerCallback( GraphoStatusCode result, Player player, long oldPlayerID, long newPlayerID ) {
			// Gender is picked with even odds and copied into the avatar settings.
			player.gender = Gender.boy;
			if (UnityEngine.Random.Range(0, 2) == 0)
				player.gender = Gender.girl;

			player.avatarSettings.Gender = player.gender;

			var playerInventory = new PlayerInventory();
			var foundCards = new List<CardInfo>();

			// Get a list of all the cards in the game
			// but filter out those that are not appropriate for current settings
			CardsMap.Instance.GetFilteredCardInfoList(ref foundCards);

			// The inventory receives every card that passes the current filters.
			for (int i = 0; i < foundCards.Count; i++) {
				playerInventory.AddCard(foundCards[i]);
			}

			player.progress.SetSetting(
				ProgressID.playerInventory,
				playerInventory,
				DataChangeImportance.Normal );

			PlayerDataSaver.Instance.SaveToDisk();

			// The player is added to the row and PlayersAdded runs without forcing a position
			// update.
			AddToPlayersPanel(player, false);
			PlayersAdded(false);
            // playersList and playerAvatars are parallel, so this index finds the new player's
            // avatar.
            int indexOf = playersList.IndexOf(player);
            if (indexOf >= 0) {
                var playerAvatar = playerAvatars[indexOf];


				// Take the list of cards and decide on ones where we want to wear something..
				CollectionExtensions.Shuffle(foundCards);
                // Wearable cards are worn in shuffled order, so later items can take the place of
                // earlier ones.
                for (int i = 0; i < foundCards.Count; i++) {
                    
                    if (foundCards[i].cardCategory == CardCategory.WEARABLE) {
                        foreach (var wearable in CardsMap.Instance.GetCard(foundCards[i]).GetComponent<WearableItemCard>().itemDefinitions) {
                            playerAvatar.WearItem(wearable.gameObject, true, true);
                        }
                    }
				}
            }
            // Saved a second time so the items just worn are stored too.
            PlayerDataSaver.Instance.SaveToDisk();
		}
#endregion // TestPlayer
		

		void OnEnterOrLeaveMenus(GameObject menu) {
			// While any menu is open, all three canvases are hidden and the background is dimmed
			// to 0.8 grey.
			bool inMenus = MenuManager.Instance.InMenus();
			playersCanvas.gameObject.SetActive(!inMenus);
			buttonsCanvas.gameObject.SetActive(!inMenus);
			searchFieldCanvas.gameObject.SetActive(!inMenus);
			if (!inMenus) {
				ResolutionChanged();
				// On leaving menus the row is laid out again in case the resolution changed while
				// it was hidden.
				background.material.color = new Color(1f, 1f, 1f);
			}
			else {
				background.material.color = new Color(0.8f, 0.8f, 0.8f);
			}
		}

		void OnTakeFeedbackScreenshot(bool takingShot) {
			if (takingShot) {
				playersCanvas.gameObject.SetActive(true);
				buttonsCanvas.gameObject.SetActive(true);
				searchFieldCanvas.gameObject.SetActive(true);
				ResolutionChanged();
			}
			else {
				// When the screenshot ends, visibility goes back to what the menu state requires.
				OnEnterOrLeaveMenus( null );
			}
		}

		void ShowNewPlayerHint() {
			ShowPlayerManagerButton();
			// Show a hint to show user how to create new players

			if (playerIDs.Count > 1)
				return;

			// The hint is attached to the new-player button only when playerIDs holds just the new-player entry.
			AddTutorialHint( newPlayerButton );
		}

		GameObject AddTutorialHint( RectTransform targetTrans ) {

			// Without a tooltip prefab no hint is made and null is returned.
			if (newPlayerTooltipPrefab != null) {
				var hint = Instantiate(newPlayerTooltipPrefab);
				((RectTransform)hint.transform).SetParent( targetTrans, false );
				return hint;
			}

			return null;
		}

		void DeletePlayer(Player player) {
			int indexOf = playersList.IndexOf(player);
			if (indexOf >= 0) {
				// The +1 skips the new-player button at index 0 of allSelectablePlayers.
				Destroy(allSelectablePlayers[indexOf + 1].gameObject);
				allSelectablePlayers.RemoveAt(indexOf + 1);
				playersList.RemoveAt(indexOf);
				playerAvatars.RemoveAt(indexOf);
				// Clears any search and forces a relayout so the remaining elements close up.
				UpdateSearchTerm(null, true);
			}
		}

		public void ResolutionChanged() {
			UpdateScrollBarElementWidth();
			ForceRelayoutPlayers();
		}

		void ForceRelayoutPlayers() {
			playersHolder.GetComponent<ContentSizeFitter>().enabled = true;
			playersHolder.GetComponent<LayoutGroup>().enabled = true;
			// Layout components are switched on just for an immediate rebuild, then off again so
			// hand-set positions stay.
			LayoutRebuilder.ForceRebuildLayoutImmediate(playersHolder);
			playersHolder.GetComponent<ContentSizeFitter>().enabled = false;
			playersHolder.GetComponent<LayoutGroup>().enabled = false;
		}

		/// <summary>
		/// A single builder is reused by every call; it is emptied before and after use.
		/// </summary>
		static readonly StringBuilder splitBuf = new StringBuilder();
		/// <summary>
		/// Turns underscores into spaces, inserts a space where letters meet non-letters, and
		/// splits any overlong line evenly: "Super_Long_Player_Name" becomes "Super Long Player
		/// Name", and a 25-letter name gets a line break after 12 characters.
		/// </summary>
		private static string SplitName(string name) {
			var builder = splitBuf;
			builder.Length = 0;
			builder.Append(name);

			int lineChars = 0;
			// Go through the word, inserting breaks in appropriate places
			for (int i = 0; i < builder.Length; i++) {
				lineChars++;
				var c = builder[i];
				if (c == '\n' || i >= builder.Length - 1) {
					// Check if we have too many chars before linebreak, then split line evenly to same sizes
					if (lineChars > MAX_TEXTLINE_CHARS) {
						// Number of extra lines: (25 − 1) / 20 = 1 for a 25-character line, so
						// length 25 / 2 = 12 and one break goes after the first 12 characters.
						int lines = (lineChars-1) / MAX_TEXTLINE_CHARS;
						int start = i - lineChars;

						int length = lineChars / (lines + 1);
						for (int l = 0; l < lines; l++) {
							builder.Insert(start + (l + 1) * length + (l + 1), '\n');
						}
					}

					// The count restarts after every newline.
					lineChars = 0;
				}
				else if (lineChars >= 5 && c != ' ' && c != '\n') {

					// An underscore after at least five characters becomes a space and restarts
					// the count; earlier underscores stay.
					if (c == '_') {
						builder[i] = ' ';
						lineChars = 0;
					}
					else {
						if (i < builder.Length - 1) {
							var nextChar = builder[i + 1];
							if (nextChar == '\n' || nextChar == ' ' || nextChar == '_')
								continue;

							bool currentCharCase = Char.IsLetter(c);
							bool nextCharCase = Char.IsLetter(nextChar);
							// A space goes between a letter and a non-letter, for example between
							// a name and a trailing number, and i += 2 steps past the inserted
							// space.
							if (currentCharCase != nextCharCase) {
								builder.Insert(i + 1, ' ');
								i += 2;
								lineChars = 0;
							}
						}
					}
				}
			}

			var returnString = builder.ToString();
			// The shared builder is emptied so the next call starts clean.
			builder.Length = 0; // Clear builder for next usage
			return returnString;
		}
	}
}
