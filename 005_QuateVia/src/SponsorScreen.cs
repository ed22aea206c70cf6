/*
 * Startup splash. On Android, when an OBB downloader is assigned, it first waits for that download
 * coroutine and quits the app if it fails. It then initializes the game, plays one random welcome
 * sound and, after showTime seconds or on the first click or key press, hands off to login or
 * player selection. The ready flag keeps input handling off until setup ends. nextModuleStarting
 * makes the hand-off run at most once, whether the timer or the input comes first. Escape quits
 * the app for as long as this object lives.
 */
using UnityEngine;
using System.Collections;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.levels;
using System.Collections.Generic;
using QuateVia.playerselector;
using QuateVia.debug;
using QuateVia.user;
using QuateVia.sound;
using QuateVia.ui.menus;
using QuateVia.connection;
using System.Timers;
using System;
using QuateVia.game;

public class SponsorScreen : MonoBehaviour
{
	public AudioClip[] welcomeSounds;
	public float showTime = 1f;
	public OBBDownloader obbDowloader;

	private bool ready;
	private bool nextModuleStarting;

	public void Awake()
	{
		// Subscribed in Awake and removed in OnDestroy, so the static event stops calling this
		// splash once it is destroyed.
		GInput.OnEscapePressedEvent += OnEscPressed;
	}

	protected void Start() 
	{
		if (obbDowloader != null && Application.platform == RuntimePlatform.Android)
			StartCoroutine (obbDowloader.DownloadOBBRoutine (delegate(bool value) 
			{
				if(value)
					StartCoroutine(Ready());
				else
				{
					Debug.LogError("Failed to load OBB");
					Application.Quit();
				}
			}));
		else
			StartCoroutine(Ready());
	}

	private void OnDestroy()
	{
		GInput.OnEscapePressedEvent -= OnEscPressed;
	}

	private IEnumerator Ready()
	{
		QuateVia.EkapeliInitializer.Initialize();

		// Wait for one frame so that other stuff may be initializer also
		yield return null;

		// Find user info
		InfoLookup.FindInfo();

		if (welcomeSounds != null && welcomeSounds.Length > 0) {
			// Random.Range with int bounds excludes the upper bound, so with three clips the index
			// is 0, 1 or 2.
			SoundEngine.Instance.Play (welcomeSounds [UnityEngine.Random.Range (0, welcomeSounds.Length)], 1, 1);
		}

		ready = true;

		StartCoroutine(StartGame());
	}

	private IEnumerator StartGame()
	{
		yield return new WaitForSeconds(showTime);

		// Input in Update sets enabled to false before starting the next module, so a timer that
		// ends afterwards skips this call.
		if (enabled)
		{
			StartNextModule();
		}
	}

	private bool OnEscPressed()
	{
		Application.Quit();
		return true;
	}

	private void Update() 
	{
		if (!ready)
			return;
		
		// Clicks and key presses are ignored while a menu is open, so they don't skip the splash.
		if (!MenuManager.Instance.InMenus ()) {
			if (Input.GetMouseButtonDown (0) || Input.anyKey) 
			{
				enabled = false;
				StartNextModule ();
			}
		}
	}

	private void StartNextModule()
	{
		if (nextModuleStarting) 
			return;

		nextModuleStarting = true;

		// Nothing starts if the game has exited or an error log view exists, but the flag is
		// already set, so no later attempt runs either.
		if (!Game.Exited) 
		{
			if (!ErrorLogView.HasInstance) {
				AutoLoginManager autoLoginManager = new AutoLoginManager ();

				QuateVia.Protobuf.User.ProtoUserAutoLogin autologin = autoLoginManager.GetAutoLogin ();

				// With servers in use and no stored auto-login, the user must log in first;
				// otherwise player selection opens.
				if (QuateVia.game.GameSettings.onlineSettings.useServers && autologin == null) {
					// Forced to login to use the app
					Game.Instance.ActivateModule (SceneName.new_user_solitaire, false);
				} else {
					PlayerSelector.StartPlayerSelector();
				}
			}
		}
	}
}
