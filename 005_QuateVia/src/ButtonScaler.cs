/*
 * Keeps a sprite button between 0.5 and 0.8 inch tall on screen. Start measures the unscaled
 * sprite and subscribes to resolution changes, and each change converts that height to inches
 * through the camera and ScreenDPI, rescaling only when it falls out of range.
 */
using UnityEngine;
using QuateVia;

public class ButtonScaler : MonoBehaviour {

	// Values are in inches
	const float MIN_SIZE_INCH = 0.5f;
	const float MAX_SIZE_INCH = 0.8f;

	private SpriteRenderer spriteRenderer;
	// assign a camera that renders this object.
	// if not set, will attempt to detect a camera with tag of GUICamera, otherwise Camera.main
	public Camera buttonCam;

	private float spriteHeight;

	void Awake() {
		if (buttonCam == null) {
			Camera cam = Game.GetGUICamera();
			if (cam != null) {
				buttonCam = cam;
			}
			if (buttonCam == null)
            {
				if (Game.IsDebugBuild)
					Debug.LogWarning("No camera tagged as GUICamera, using main cam");

				buttonCam = Camera.main;
			}
		}
		spriteRenderer = GetComponent<SpriteRenderer>();
	}

	// Use this for initialization
	void Start () {
		// Starting from unit scale means a size already in range stays unscaled.
		transform.localScale = Vector3.one;

		spriteHeight = spriteRenderer.sprite.bounds.extents.y * 2;

		ResolutionChange.Instance.AttachListener(ResolutionChanged);
	}

	void OnDestroy()
	{
		if (!Game.Exited)
		{
			ResolutionChange.DetachListener(ResolutionChanged);
		}
	}

	void ResolutionChanged()
	{
		if (!enabled || buttonCam == null)
			return;
			
		float screenDPI = ScreenDPI.DPI;
		float screenPixelHeight = buttonCam.pixelHeight;

		// World height divided by the visible world height, times pixels per inch, gives inches:
		// height 1, orthographicSize 5, 800 pixels and DPI 320 give 0.25.
		float spriteHeightInInches = spriteHeight / (buttonCam.orthographicSize * 2) * screenPixelHeight / screenDPI;

		if (spriteHeightInInches < MIN_SIZE_INCH || spriteHeightInInches > MAX_SIZE_INCH) {
			float targetHeightInInch = Mathf.Clamp(spriteHeightInInches, MIN_SIZE_INCH, MAX_SIZE_INCH);

			// Caps the size at a fifth of the screen height; in the example 800 * 0.2 / 320 = 0.5,
			// so the target stays 0.5 and the scale becomes 0.5 / 0.25 = 2.
			float screenLimit = screenPixelHeight * 0.2f / screenDPI;
			targetHeightInInch = Mathf.Min(targetHeightInInch, screenLimit);

			float scale = targetHeightInInch / spriteHeightInInches;
			transform.localScale = new Vector3(scale, scale, 1);
		} else {
			transform.localScale = Vector3.one;
		}
	}
}
