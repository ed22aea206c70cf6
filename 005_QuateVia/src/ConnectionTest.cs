/*
 * Developer screen whose public methods are meant to be wired to buttons. Each one reads the input
 * fields, usually looks up the user by the email field, and queues one call on the auth, game or
 * log server with the argument 10, logging the outcome in a callback. Login fills the
 * refresh-token field, and player registration writes the returned ID into the player ID field,
 * which GetMiniLogLinks reads later. Some methods make the canvas group non-interactable while a
 * call is pending, and their callbacks make it interactable again.
 */
using QuateVia.connection;
using QuateVia.player;
using QuateVia.user;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using QuateVia.game.Logging;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.ingame;
using System.Text;
using QuateVia;
using System.Threading;
using QuateVia.UnitTest;

public class ConnectionTest : MonoBehaviour
{
	public CanvasGroup canvasGroup;

	public InputField emailField;
	public InputField passwordField;
	public InputField deviceNameField;
	public InputField refreshTokenField;
	public InputField authTokenField;
	public InputField newPlayerNameField;
	public InputField newPlayerIDField;
	public Toggle newPlayerGenderGirl;
	public InputField newPlayerCodeField;

	/// <summary>
	/// A stored user for the email field supplies its refresh token and device name; otherwise the
	/// device name falls back to the game-wide default.
	/// </summary>
	private void Start()
	{
		// Load data from current email.
		User user = UserHandler.Instance.FindUser(emailField.text);
		if (user != null && user.RefreshToken != null)
		{
			refreshTokenField.text = user.RefreshToken;
			deviceNameField.text = user.deviceName;
		}
		else
		{
			deviceNameField.text = Ekapeli.deviceName;
		}
	}

	public void RegisterUser()
	{
		Debug.Log("Registering " + emailField.text);
		// Made interactable again only in RegisterUserCallback, so the screen stays locked until
		// that callback runs.
		canvasGroup.interactable = false;
		// The lambda runs when the queue reaches it and reads the field texts at that moment, not
		// when the button was pressed.
		AuthServer.Instance.QueueNetworkCall(() =>
			AuthServer.Instance.RegisterUser(emailField.text, passwordField.text, RegisterUserCallback), 10);
	}

	private void RegisterUserCallback(QuateVia.connection.AuthServer.RegisterUserResult result)
	{
		canvasGroup.interactable = true;
		Debug.Log("register user result: " + result);
		User user = UserHandler.Instance.FindUser(emailField.text);
		if (user != null)
			Debug.Log("Username " + user.UserName + ", ID " + user.UserID);
	}

	public void LoginUser()
	{
		Debug.Log("Logging in " + emailField.text);
		AuthServer.Instance.QueueNetworkCall(() =>
			AuthServer.Instance.LoginWithPassword(emailField.text, passwordField.text, deviceNameField.text, true, LoginWithPasswordCallback), 10);
	}

	private void LoginWithPasswordCallback(GraphoStatusCode result, long loginAgainTimer)
	{
		// On success the current user's refresh token is shown; on failure the field is cleared,
		// so no earlier token stays visible.
		if (result == GraphoStatusCode.SUCCESS) {
			User user = UserHandler.Instance.CurrentUser;
			Debug.Log("Login successful, refresh token: " + user.RefreshToken);
			string refreshToken = user.RefreshToken;
			refreshTokenField.text = refreshToken;
			UserHandler.Instance.CurrentUser = user;
		} else {
			Debug.Log("Login failed: " + result);
			refreshTokenField.text = String.Empty;
		}
	}


	void getAuthTokenCallback (GraphoStatusCode result, User user) {
		// The UI fields and the canvas group are only touched inside a block queued through Loom
		// onto the main thread.
		Loom.QueueOnMainThread( ()=>{
			canvasGroup.interactable = true;
			if (result == GraphoStatusCode.SUCCESS) {
				string newToken = user.AuthToken;
				Debug.Log("Auth token: " + newToken);
				authTokenField.text = newToken;

			} else{
				Debug.LogError("Get auth token result: " + result);
			}
		});
	}

	void ChangePasswordCallback (AuthServer.ChangePasswordResult result) {
		Debug.Log("change password result: " + result);
	}

	void RequestPasswordCallback (AuthServer.RequestPasswordResult result) {
		Debug.Log("request password result: " + result);
	}

	public void RegisterPlayer()
	{
		// long.Parse throws FormatException on an empty or non-numeric ID field, so that field
		// must hold a number before registering.
		Player player = new Player (long.Parse( newPlayerIDField.text ) );
		player.playerName = newPlayerNameField.text;
		// Toggle on means girl, off means boy.
		player.gender = newPlayerGenderGirl.isOn ? Gender.girl : Gender.boy;
		player.excludedFromAnalysis = false;
		player.ResearchCode = newPlayerCodeField.text;
		Debug.Log("Registering player " + player.playerName + " for user " + UserHandler.Instance.CurrentUser.UserName);
		GameServer.Instance.QueueNetworkCall(() =>
			GameServer.Instance.RegisterPlayer(player, new List<long>(), RegisterPlayerCallback), 10);
	}
	void RegisterPlayerCallback(GraphoStatusCode result, Player player, long oldPlayerID, long playerid) {
		Debug.Log("register player result: " + result + " player id " + playerid);
		// The server's player ID replaces the typed one, so later calls on this screen use the
		// registered ID.
		newPlayerIDField.text = playerid.ToString();
	}

	public void GetPlayers()
	{
		User user = UserHandler.Instance.FindUser(emailField.text);
		Debug.Log("Getting players of user " + user.UserName);
		// The user found above only feeds the log line; the call itself passes null and true as
		// they stand.
		GameServer.Instance.QueueNetworkCall(() =>
			GameServer.Instance.GetPlayersOfGroup(null, true, GetPlayersCallback), 10);
	}

	private void GetPlayersCallback(QuateVia.connection.GraphoStatusCode result, List<long> playerIDs, List<DateTime> serverTimeStamps)
	{
		if (result == GraphoStatusCode.SUCCESS) {
			Debug.Log("Players fetched:");
			foreach (long playerID in playerIDs) {
				Debug.Log("Player " + playerID);
			}
		} else {
			Debug.LogError("Could not fetch players - " + result);
		}
	}

	public void GetPlayerProfiles()
	{
		// Makes the email field's user current, because the callback logs CurrentUser's name.
		UserHandler.Instance.CurrentUser = UserHandler.Instance.FindUser(emailField.text);
		List<Player> players = new List<Player>();
		Debug.Log("Getting player profiles of user " + UserHandler.Instance.CurrentUser.UserName);
		GameServer.Instance.QueueNetworkCall(() =>
			GameServer.Instance.UpdatePlayerProfiles(players, GetPlayerProfilesCallback), 10);
	}

	private void GetPlayerProfilesCallback(QuateVia.connection.GraphoStatusCode result, List<Player> updatedPlayers)
	{
		if (result == GraphoStatusCode.SUCCESS) {
			Debug.Log("Updated player profiles fetched for user: " + UserHandler.Instance.CurrentUser.UserName);
			foreach (Player p in updatedPlayers)
				Debug.Log(p.playerID + " - " + p.playerName);
		} else {
			Debug.LogError("Could not fetch player profiles - " + result);
		}
	}

	public void SendGameData()
	{
		User user = UserHandler.Instance.FindUser(emailField.text);
		// Takes the first player of the user's current group by advancing the enumerator once.
		var playerEnumerator = user.CurrentGroup.iterablePlayers.GetEnumerator();
		playerEnumerator.MoveNext();
		Player player = playerEnumerator.Current;
		// Adds test progress before sending: 100 coins, a play of "Stream 1:Level 1" recorded with
		// arguments 1 and 1, and 5 Grapho points.
		player.progress.ChangeCoinCount (100);
		player.progress.playedLevels.AddTimes ("Stream 1:Level 1", 1, 1);
		player.ChangeGraphoPointsCount (5);
		Debug.Log("Updating game data for player " + player.playerName);
		GameServer.Instance.QueueNetworkCall(() =>
			GameServer.Instance.SetGameState(player, SetGameDataCallback, false), 10);
	}
	private void SetGameDataCallback(GraphoStatusCode result, Player player, int localDataVersion, DateTime localDataTimeStamp, long localGraphoPoints, int serverDataVersion, DateTime serverDataTimeStamp, long serverGraphopoints) {
		if (result == GraphoStatusCode.SUCCESS) {
			Debug.Log("Game data sent, new time stamp:" + serverDataTimeStamp);
		} else {
			Debug.LogError("Failed! " + result);
		}
	}

	public void SendLogs()
	{
		User user = UserHandler.Instance.FindUser(emailField.text);
		// Builds one fake level log per player in the current group; EndLog ends each one.
		foreach (Player p in user.CurrentGroup.iterablePlayers) {
			GameLog log = CreateTestLog (user, p);
			log.EndLog ();
		}

		Debug.Log ("Created fake logs, sending now");
	}

	private GameLog CreateTestLog(User user, Player player) {
		// The log is keyed by the launch config's game ID, the user and player IDs and the
		// research code, then records a scene start and a level start.
		GameLog log = GameLog.StartLog (GameLogType.Level, LaunchConfig.Instance.gameID, user.UserID, player.playerID, player.ResearchCode);
		log.LogEvent (GameLogEventType.SceneStart);
		GameLevel level = new GameLevel( "Generic-PseudoRandom" );
		level.FullName = "TestStream: Fake Test Level 1";
		log.StartLevel( level );
		// Each Sleep blocks this thread for about 5 ms, spacing events apart. A trial has five
		// sleeps, or six when wrong, so ten trials take at least 250 ms on the calling thread.
		Thread.Sleep( 5 );

		// The fixed seed gives the same sequence of correct and wrong trials on every run.
		System.Random rnd = new System.Random (123456);

		FakeLevelHelper fakeLevelHelper = new FakeLevelHelper ( 0 );

		for (int i = 0; i < 10; i++) {
			Trial trial = fakeLevelHelper.CreateFakeTrial ();
			log.StartTrial ();
			log.LogTrialValues (trial, trial.Items);
			Thread.Sleep( 5 );
			log.LogTrialEvent( GameLogEventType.TrialSoundStart );
			Thread.Sleep( 5 );
			log.LogTrialEvent( GameLogEventType.TrialSoundEnd );
			Thread.Sleep( 5 );
			log.LogTrialEvent( GameLogEventType.TrialItemsSelectable );
			Thread.Sleep( 5 );

			TrialResult result = TrialResult.Undetermined;
			// Next(0, 2) returns 0 or 1, so this branch has a 50% chance and logs a correct first
			// choice.
			if (rnd.Next (0, 2) <= 0) {
				log.ItemSelected (trial.firstTarget.loggingName, true);
				result = TrialResult.CorrectOnFirst;
			} else {
				// In the wrong case the first distractor is picked, then all distractors are
				// logged as unselectable in a comma-separated list, such as "a,b" for two, and
				// then the target is picked.
				log.ItemSelected (trial.GetDistractors() [0].loggingName, false);
				result = TrialResult.Wrong;
				StringBuilder items = new StringBuilder ();
				foreach (TrialItem item in trial.GetDistractors()) {
					// The comma goes before every name except the first.
					if (items.Length > 0) {
						items.Append (',');
					}
					items.Append (item.name);
				}
				log.LogTrialEvent ( GameLogEventType.TrialItemsUnselectable, new LogEventParameter("items", items.ToString ()) );
				Thread.Sleep( 5 );
				log.ItemSelected (trial.firstTarget.loggingName, true);
			}

			log.EndTrial (result, 0);
			log.TrialFinished ();
			Thread.Sleep( 5 );
		}

		// Every fake level ends with the result Quit, followed by a scene end.
		log.EndLevel (new List<LogEventParameter>{ new LogEventParameter("result", LevelResult.Quit.ToString()) });
		log.LogEvent (GameLogEventType.SceneEnd);
		return log;
	}

	private void SendLogsCallback(GraphoStatusCode result, User user, Player player) {
		if (result == GraphoStatusCode.SUCCESS) {
			Debug.Log ("Logs sent for player " + player.playerID);
		} else {
			Debug.LogError ("Log sending failed for player " + player.playerID + " - " + result);
		}
	}

	public void GetLogs()
	{
		Debug.Log ("Using download links now");
	}

	public void GetMiniLogLinks()
	{
		User user = UserHandler.Instance.FindUser(emailField.text);
		Player chosen = null;
		Debug.Log("Checking " + user.CurrentGroup.count + " players");

		// A typed player ID takes precedence: that player is loaded and its local data read.
		if (!String.IsNullOrEmpty (newPlayerIDField.text)) {
			chosen = PlayerHandler.LoadPlayer (long.Parse(newPlayerIDField.text), 0);
			chosen.LoadLocalData ();
		}

		if (chosen == null) {
			// Otherwise the first registered player with at least one tried level and more than
			// one minilog is chosen; local-only players are skipped.
			foreach (Player p in user.CurrentGroup.iterablePlayers) {
				if (!p.IsRegistered) {
					Debug.Log ("Player " + p.playerID + " is local");
					continue;
				}
				p.LoadLocalData ();
				if (p.progress == null || p.playedLevels == null || p.playedLevels.GetTimesTriedAllLevels (null) <= 0)
					continue;
				// A single minilog is not enough, so a Count of 1 is skipped.
				if (p.MiniLogs.miniLogs.Count <= 1) 
					continue;
				// This player has logs
				chosen = p;
				break;
			}
		}

		if (chosen == null) {
			Debug.LogError ("no suitable player");
			return;
		}

		canvasGroup.interactable = false;
		// The UI stays locked until GetMiniLogLinksCallback makes it interactable again.
		GameServer.Instance.QueueNetworkCall (() =>
			GameServer.Instance.GetLogs (chosen, null, GetMiniLogLinksCallback, null), 10);
	}

	private void GetMiniLogLinksCallback(GraphoStatusCode result, Player player, string cursor) {
		canvasGroup.interactable = true;

		if (result == GraphoStatusCode.SUCCESS) {
			Debug.Log ("Got minilogs!");
		} else {
			Debug.LogError ("Failed to get minilog links: " + result);
		}
	}

	public void SendMiniLogs()
	{
		User user = UserHandler.Instance.FindUser(emailField.text);
		Debug.Log("Checking " + user.CurrentGroup.count + " players for minilogs");

		// Unlike GetMiniLogLinks, every registered player with a tried level is queued here, with
		// no minilog count check and one network call each.
		foreach (Player p in user.CurrentGroup.iterablePlayers) {
			if (!p.IsRegistered) {
				continue;
			}
			p.LoadLocalData ();
			if (p.progress == null || p.playedLevels == null || p.playedLevels.GetTimesTriedAllLevels (null) <= 0) {
				continue;
			}

			SendPlayerMiniLogs (user, p);
		}
	}

	private void SendPlayerMiniLogs(User user, Player player)
	{
		Debug.Log ("Player " + player.playerID + " has logs, queuing");

		GameServer.Instance.QueueNetworkCall (() =>
			GameServer.Instance.SendMinilogs (player, SendMiniLogsCallbackMethod), 10);
	}

	private void SendMiniLogsCallbackMethod(GraphoStatusCode result, User user, Player player)
	{
		if (result == GraphoStatusCode.SUCCESS) {
			Debug.Log ("Sent minilogs for player " + player.playerID);
		} else {
			Debug.LogError ("Minilog sending failed: " + result);
		}
	}

	public void ValidateResearchCode()
	{
		GameServer.Instance.QueueNetworkCall (() =>
		GameServer.Instance.ValidatePlayerCode (QuateVia.user.UserHandler.Instance.CurrentUser, newPlayerCodeField.text, (result) => {
			Debug.Log ("Validation result: " + result);
		}), 10);
	}

	public void PingAuth()
	{
		Debug.Log ("Pinging auth server...");

		// The three ping methods differ only in which server receives the time request; on success
		// that server's time is logged.
		QuateVia.connection.AuthServer.Instance.QueueNetworkCall (() =>
		QuateVia.connection.AuthServer.Instance.GetServerTime ((result, serverTime) => {
			if (result == GraphoStatusCode.SUCCESS) {
				Debug.Log ("Auth server time is " + serverTime.ToString ());
			} else {
				Debug.LogError ("Failed to get auth server time: " + result);
			}
		}), 10);
	}

	public void PingLog()
	{
		Debug.Log ("Pinging log server...");

		QuateVia.connection.LogServer.Instance.QueueNetworkCall (() =>
			QuateVia.connection.LogServer.Instance.GetServerTime ((result, serverTime) => {
			if (result == GraphoStatusCode.SUCCESS) {
				Debug.Log ("Log server time is " + serverTime.ToString ());
			} else {
				Debug.LogError ("Failed to get log server time: " + result);
			}
		}), 10);
	}

	public void PingGame()
	{
		Debug.Log ("Pinging game server...");

		QuateVia.connection.GameServer.Instance.QueueNetworkCall (() =>
			QuateVia.connection.GameServer.Instance.GetServerTime ((result, serverTime) => {
			if (result == GraphoStatusCode.SUCCESS) {
				Debug.Log ("Game server time is " + serverTime.ToString ());
			} else {
				Debug.LogError ("Failed to get game server time: " + result);
			}
		}), 10);
	}
}
