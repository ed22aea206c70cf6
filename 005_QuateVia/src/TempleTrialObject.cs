/*
 * Shows one answer option of a temple trial: either a sprite symbol on a camera-facing billboard
 * or the inherited text, with feedback for a correct or wrong pick. SetSymbol fits the sprite to a
 * fixed size and rescales the click collider to match. After that, the caller must call
 * UpdateBillboard each frame to keep the billboard facing the target, and this stops once
 * CorrectAnim or WrongAnim runs. Activate, Deactivate and Disable switch clickability, hover
 * pulsing and tint. ResetTrialObject returns the object to an inactive, empty state, with tweens
 * and click listeners removed.
 */
using QuateVia;
using System;
using Prime31.GoKitLite;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.UI;

public class TempleTrialObject : TrialObject
{
	[SerializeField]
	private SpriteRenderer symbolRenderer;

	[SerializeField]
	private float symbolSizeUnits = 1f;

	[SerializeField]
	private Transform symbolBillboard;

	[SerializeField]
	private SpriteRenderer symbolBillboardRenderer;

	[SerializeField]
	private float billboardSize = 1f;

	[SerializeField]
	private Color activatedColor = Color.white;

	[SerializeField]
	private Color deactivatedColor = Color.white;

	/// <summary>
	/// Collider radius read from the prefab in Awake, kept so each SetSymbol scales from the
	/// original value instead of compounding earlier rescales.
	/// </summary>
	private float colliderSize;

	private Animator animator;

	private static readonly int ANIM_CORRECT = Animator.StringToHash("Correct");

	private static readonly int ANIM_WRONG = Animator.StringToHash("Wrong");

	private static readonly int ANIM_RESET = Animator.StringToHash("Reset");

	public static readonly int ANIM_FADE = Animator.StringToHash("Fade");

	private bool isVisible = true;

	/// <summary>
	/// Cleared by the answer animations so UpdateBillboard stops overriding the rotation they play;
	/// SetSymbol and reset set it again.
	/// </summary>
	private bool needToFaceCamera;

	/// <summary>
	/// Id of the wrong-answer rotation tween; 0 means none is held.
	/// </summary>
	private int rotationTweenID;

	private TempleGame game;

	private TempleTile tile;

	public Color BillboardColor
	{
		get
		{
			return symbolBillboardRenderer.color;
		}
		set
		{
			symbolBillboardRenderer.color = value;
		}
	}

	public TempleTile Tile
	{
		get
		{
			return tile;
		}
		set
		{
			tile = value;
			if (tile != null)
			{
				base.transform.position = tile.OriginalPos;
			}
		}
	}

	/// <summary>
	/// The getter reads symbolRenderer.enabled, which the setter uses to remember the requested
	/// state, while the GameObjects are only activated when IsVisible is also true.
	/// </summary>
	public bool ShowSymbol
	{
		get
		{
			return symbolRenderer.enabled;
		}
		set
		{
			symbolRenderer.gameObject.SetActive(value && IsVisible);
			symbolBillboard.gameObject.SetActive(value && IsVisible);
			symbolRenderer.enabled = value;
		}
	}

	public bool IsVisible
	{
		get
		{
			return isVisible;
		}
		// Reads ShowSymbol back, so making the object visible again shows the symbol only if it
		// was requested.
		set
		{
			isVisible = value;
			symbolRenderer.gameObject.SetActive(value && ShowSymbol);
			symbolBillboardRenderer.gameObject.SetActive(value && ShowSymbol);
			text.enabled = value;
		}
	}

	public void AddClickHandler(GameEventListener<MouseClickedEvent> listener)
	{
		symbolBillboard.gameObject.AddEventListener(listener);
		text.gameObject.AddEventListener(listener);
	}

	public void RemoveClickHandlers()
	{
		symbolBillboard.gameObject.RemoveEventListeners<MouseClickedEvent>();
		text.gameObject.RemoveEventListeners<MouseClickedEvent>();
	}

	protected override void Awake()
	{
		base.Awake();
		colliderSize = symbolBillboard.GetComponent<SphereCollider>().radius;
		animator = GetComponent<Animator>();
		TextEnabled = false;
	}

	private void OnDestroy()
	{
		StopRotationAnim();
	}

	public void SetSymbol(Sprite symbol, TempleGame game)
	{
		this.game = game;
		symbolRenderer.sprite = symbol;
		symbolBillboardRenderer.sprite = symbol;
		// Scales so the sprite's longer side becomes symbolSizeUnits, e.g. bounds 2 by 1 with
		// symbolSizeUnits 1 gives 0.5; a null sprite keeps scale 1.
		float symbolScale = symbol == null ? 1f : symbolSizeUnits / Mathf.Max(symbol.bounds.size.x, symbol.bounds.size.y);
		symbolRenderer.transform.localScale = new Vector3(symbolScale, symbolScale, symbolScale);
		symbolBillboard.localScale = new Vector3(symbolScale * billboardSize, symbolScale * billboardSize, symbolScale * billboardSize);
		// Divides the cached radius by the scale and multiplies by billboardSize: for symbolScale 0.5 and
		// billboardSize 1 the local radius doubles, which the 0.5 transform scale cancels in world
		// space.
		symbolBillboard.GetComponent<SphereCollider>().radius = colliderSize * (1f / symbolScale * billboardSize);
		isVisible = true;
		ShowSymbol = true;
		needToFaceCamera = true;
	}

	public void UpdateBillboard(Transform target)
	{
		if (needToFaceCamera)
		{
			symbolBillboard.forward = target.forward;
		}
	}

	public void CorrectAnim(Color correctColor)
	{
		animator.SetTrigger(ANIM_CORRECT);
		needToFaceCamera = false;
		if (TextEnabled)
		{
			// Tints the text to correctColor, then a chained tween fades its alpha to 0.
			GoKitLite.instance.propertyTween(text.transform, new ColorTweenProperty(text, "color", correctColor)).next(1f, new FloatTweenProperty(text, "alpha", 0f));
		}
	}

	public void WrongAnim(Color wrongColor)
	{
		animator.SetTrigger(ANIM_WRONG);
		needToFaceCamera = false;
		if (TextEnabled)
		{
			GoKitLite.instance.propertyTween(text.transform, new ColorTweenProperty(text, "color", wrongColor));
		}
		else
		{
			// Symbol mode only: turns the billboard to 270 degrees about its local Z over 1.25 s
			// after a 0.25 s delay, keeping the id for StopRotationAnim.
			rotationTweenID = GoKitLite.instance.localRotationTo(symbolBillboard, 1.25f, new Vector3(0f, 0f, 270f), localSpace: true).setEaseFunction(GoKitLiteEasing.Back.EaseInOut).setDelay(0.25f).getId();
		}
	}

	private void SpawnWrongParticles()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(game.smokePuffPrefab, symbolBillboard.position, game.smokePuffPrefab.transform.rotation);
		ParticleSystem.MainModule main = gameObject.GetComponent<ParticleSystem>().main;
		main.loop = false;
		UnityEngine.Object.Destroy(gameObject, 1.5f);
		SoundEngine.Instance.Play(game.smokePuffSound, 1f, UnityEngine.Random.Range(0.9f, 1.1f));
	}

	private void StopRotationAnim()
	{
		// Also requires a GoKitLite instance, so a call from OnDestroy during teardown does not
		// reach into an absent tweener.
		if (rotationTweenID > 0 && GoKitLite.HasInstance)
		{
			GoKitLite.instance.stopTween(rotationTweenID);
			rotationTweenID = 0;
		}
	}

	protected override void Activate()
	{
		base.gameObject.SetActive(value: true);
		symbolBillboard.gameObject.SetClickable(true);
		symbolBillboard.GetComponent<HoverPulse>().enabled = true;
		text.gameObject.SetClickable(true);
		text.GetComponent<HoverPulse>().enabled = true;
		BillboardColor = activatedColor;
		// Shows the sprite only when the object is not in text mode.
		ShowSymbol = !TextEnabled;
	}

	protected override void Deactivate()
	{
		symbolBillboard.gameObject.SetClickable(value: false);
		text.gameObject.SetClickable(value: false);
		ShowSymbol = false;
	}

	protected override void Disable()
	{
		symbolBillboard.gameObject.SetClickable(value: false);
		symbolBillboard.GetComponent<HoverPulse>().enabled = false;
		text.gameObject.SetClickable(value: false);
		text.GetComponent<HoverPulse>().enabled = false;
		BillboardColor = deactivatedColor;
	}

	public override void ResetTrialObject()
	{
		// The animator is re-enabled before the Reset trigger, and the trigger is only set on an
		// initialized animator.
		animator.enabled = true;
		if (animator.isInitialized)
		{
			animator.SetTrigger(ANIM_RESET);
		}
		base.ResetTrialObject();
		base.gameObject.SetActive(value: false);
		symbolRenderer.sprite = null;
		symbolBillboardRenderer.sprite = null;
		ShowSymbol = false;
		Tile = null;
		needToFaceCamera = true;
		// Stops any pending wrong-answer rotation so it cannot keep turning the billboard of the
		// reused object.
		StopRotationAnim();
		TextEnabled = false;
		text.text = null;
		text.color = Color.white;
		RemoveClickHandlers();
		symbolBillboard.GetComponent<HoverPulse>().enabled = false;
	}
}
