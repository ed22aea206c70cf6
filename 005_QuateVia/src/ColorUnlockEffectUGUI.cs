/*
 * Runs a one-shot unlock popup. On Start it plays a sound and pops the first child panel up from
 * near-zero scale. It then moves the panel toward the object named AvatarButton while shrinking
 * it, and finally destroys the parent object. Tween IDs are kept so that OnDestroy can stop tweens
 * still running.
 */
using UnityEngine;
using UnityEngine.UI;
using Prime31.GoKitLite;
using QuateVia.sound;

[SelectionBase]
public class ColorUnlockEffectUGUI : MonoBehaviour
{
	public UnityEngine.UI.Image[] coloredImages;
	public AudioClip unlockSound;

	private Color color = Color.white;
	public Color Color {
		get { return color; }
		set {
			color = value;
			for (int i = 0; i < coloredImages.Length; i++)
			{
				coloredImages[i].color = color;
			}
		}
	}

	private int tweenId1, tweenId2;
	private Vector3 zeroScale;
	private Camera guiCamera;
	private Canvas canvas;
	private RectTransform panel;


	void Start () 
	{
		canvas = GetComponent<Canvas>();
		panel = (RectTransform)transform.GetChild(0);

		guiCamera = QuateVia.Game.GetGUICamera();
		if( guiCamera != null )
		{
			canvas.worldCamera = guiCamera;
		}
		else
		{
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		}

		// A tiny but nonzero scale, one thousandth of the panel's own, is both the start and the
		// end size of the pop.
		zeroScale = panel.transform.localScale * 0.001f;
		StartEffect();
	}

	void OnDestroy()
	{
		if( GoKitLite.HasInstance )
		{
			GoKitLite.instance.stopTween(tweenId1, false);
			GoKitLite.instance.stopTween(tweenId2, false);
		}
	}

	private void StartEffect()
	{
		if( unlockSound != null )
		{
			SoundEngine.Instance.Play(unlockSound);
		}

		var tweenController1 = GoKitLite.instance.scaleFrom(panel, .75f, zeroScale, false);
		tweenController1.setEaseFunction(GoKitLiteEasing.Elastic.EaseOut);
		tweenId1 = tweenController1.getId();
		tweenController1.setCompletionHandler(trans => { Completed(); } );
	}

	private void Completed()
	{
		GameObject avatarButton = GameObject.Find("AvatarButton");
		if (avatarButton)
		{
			Vector3 pos = avatarButton.transform.position;
			pos.z = panel.position.z;
			var tweenController2 = GoKitLite.instance.positionTo(panel, .5f, pos, false);
			// Overwrites the finished pop tween's ID, so OnDestroy stops this move tween instead.
			tweenId1 = tweenController2.getId();
			tweenController2.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
		}

		var tweenController3 = GoKitLite.instance.scaleTo(panel, .46f, zeroScale, false);
		tweenId2 = tweenController3.getId();
		tweenController3.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
		// Destroys the parent, so the whole container holding this effect goes with it.
		tweenController3.setCompletionHandler(trans => { Destroy(transform.parent.gameObject); } );
	}
}
