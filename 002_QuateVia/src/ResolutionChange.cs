/*
 * Detects changes in screen or camera size by polling each tracked camera's pixel size and aspect
 * in Update, and notifies listeners when a change is found. The singleton is found by name or
 * created on first access to Instance. On the first poll after enable, on a forced update, or on
 * any change, it refreshes ScreenRect from the GUI camera and calls every listener. Listeners
 * attached after that first call are called right away, so they never miss the current layout. The
 * camera list is gathered only once, from the cameras that are enabled at that time.
 */
using QuateVia;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Can be used to detect if screen resolution has changed. Useful for handling resizing of UI etc.
/// </summary>
public class ResolutionChange : MonoBehaviour
{
	#region private variables
	/// <summary>
	/// Lazy-instantiated singleton
	/// </summary>
	private static ResolutionChange instance = null;

	/// <summary>
	/// List of current listeners to method calling this event
	/// </summary>
	private List<DefaultDelegate> listeners = new List<DefaultDelegate>();

	/// <summary>
	/// Null until the first Update, which builds it through Init; it holds one entry per camera
	/// that was enabled then.
	/// </summary>
	private List<CameraResolution> lastResolutions = null;
	/// <summary>
	/// False until a poll has called the listeners. It is reset on disable and by ForceUpdate, so
	/// the next poll calls them again.
	/// </summary>
	private bool firstUpdateDone = false;
	private Rect screenRect;
	/// <summary>
	/// Makes sure the missing-GUI-camera warning is logged at most once for the lifetime of this
	/// component.
	/// </summary>
	private bool warnedInScene = false;
	#endregion
	
	#region destructor
	/// <summary>
	/// Clears the singleton reference.
	/// </summary>
	public void OnDestroy()
	{
		instance = null;
	}
	#endregion

	#region public properties
	/// <summary>
	/// Public accessor to lazy-instantiated singleton
	/// </summary>
	public static ResolutionChange Instance
	{
		get {
			if (instance == null)
			{
				// Accessing Instance after exit throws instead of creating a new object.
				if (Game.Exited) {
					throw new System.Exception("Trying to instantiate ResolutionChange after game has exited");
				}
				// A scene object already named ResolutionChange is reused, and the component is
				// added to it only if it is missing.
				var go = GameObject.Find("ResolutionChange");
				if (go == null) {
					go = new GameObject("ResolutionChange");
				}

				instance = go.GetComponent<ResolutionChange>();
				if (instance == null) {
					instance = go.AddComponent<ResolutionChange>();
				}
			}
			return instance;
		}
	}
	
	public Rect ScreenRect {
		get { return screenRect; }
	}
	#endregion
	
	#region MonoBehaviour functions
	void OnDisable()
	{
		firstUpdateDone = false;
	}
	#endregion
	#region public functions
	/// <summary>
	/// Forces a recalculation of resolution changes. Useful for cases where listeners have been attached after first resolution change has already occured.
	/// </summary>
	public void ForceUpdate() {
		// Clearing the flag makes the Update call below fire the listeners even when no camera
		// size has changed.
		firstUpdateDone = false;
		Update();
	}

	/// <summary>
	/// Attach a event listener. Will call listener immediately after listening if listener has been already called previously.
	/// </summary>
	/// <param name="listener">Method to be called after resolution change</param>
	/// <param name="callImmediately">If true, listener will be called after attachment if it has been already called previously.</param>
	public void AttachListener(DefaultDelegate listener, bool callImmediately = true)
	{
		// A listener that is already in the list is not added twice, but with callImmediately it
		// is still called again.
		if(!listeners.Contains(listener))
			listeners.Add(listener);

		//if listener already has been called once, call it again at this point
		if(firstUpdateDone && callImmediately)
			listener();
	}

	/// <summary>
	/// Detach a previously attached event listener.
	/// </summary>
	/// <param name="listener">Listener.</param>
	public static void DetachListener(DefaultDelegate listener)
	{
		// Static, so detaching during teardown doesn't create an instance; it does nothing when
		// none exists or the game has exited.
		if(instance != null && instance.listeners != null && !Game.Exited)
			instance.listeners.Remove(listener);
	}
	#endregion
	#region private/internal functions

	/// <summary>
	/// Initialize variables, called from Update when the camera resolutions have not been collected yet.
	/// </summary>
	private void Init()
	{
		if(lastResolutions == null)
			lastResolutions = new List<CameraResolution>();
		else
			lastResolutions.Clear();

		Camera[] cams = Camera.allCameras;
		for (int i = 0; i < cams.Length; i++) {
			// Width and height of -1 never match a real pixel size, so every active camera counts
			// as changed on its first poll.
			lastResolutions.Add(new CameraResolution(cams[i], -1, -1));
		}

		firstUpdateDone = false;

		if(!Application.isPlaying)
		{
			//add capability to run this event in editor mode for editor gui purposes
			Update();
		}
	}
	#endregion
	private struct CameraResolution
	{
		public Camera camera;
		public float aspect;
		public int width;
		public int height;

		public CameraResolution(Camera camera, int width, int height) {
			this.camera = camera;
			// The aspect is read at construction, so each new entry records the aspect that was
			// current when it was created.
			this.aspect = camera.aspect;
			this.width = width;
			this.height = height;
		}
	}
	
	#region MonoBehaviour functions

	/// <summary>
	/// If resolution changes for the Camera, this will call all listeners.
	/// </summary>
	void Update()
	{
		if(lastResolutions == null)
			Init();

		for (int i = 0; i < lastResolutions.Count; i++) {
			CameraResolution lastRes = lastResolutions[i];
			// Destroyed or inactive cameras are skipped and keep their old entry, so reactivating
			// one compares it against its last recorded size.
			if (lastRes.camera == null || !lastRes.camera.gameObject.activeSelf) continue;

			int currentWidth = lastRes.camera.pixelWidth;
			int currentHeight = lastRes.camera.pixelHeight;

			// Listeners are called once for each camera that changed. At startup with two active
			// cameras, the first fires because of !firstUpdateDone and the second because of its
			// -1 size, so every listener runs twice.
			if (lastRes.width != currentWidth || lastRes.height != currentHeight || !firstUpdateDone || lastRes.camera.aspect != lastRes.aspect)
			{
				firstUpdateDone = true;
				
				//screen resolution changed
				UpdateScreenRect();

				//go through all listeners and activate them
				for (int j = 0; j < listeners.Count; j++)
				{
					DefaultDelegate listener = listeners[j];
					if (listener != null) listener();
				}

				lastResolutions[i] = new CameraResolution(lastRes.camera, currentWidth, currentHeight);
			}
		}
	}

	private void UpdateScreenRect() {
		Camera guiCamera = Game.GetGUICamera();
		
		if (guiCamera == null) {
			if (!warnedInScene && Game.IsDebugBuild) {
				warnedInScene = true;
				UnityEngine.Debug.LogWarning("No camera tagged as GUICamera, using main cam");
			}
			// Camera.main is used when Game.GetGUICamera returns null.
			guiCamera = Camera.main;
		}
		Rect cameraRect = guiCamera.pixelRect;
		
		screenRect = cameraRect;
	}
	#endregion
}
