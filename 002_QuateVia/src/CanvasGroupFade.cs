/*
 * Fades the CanvasGroup's alpha from its current value to targetAlpha using a GoKitLite property
 * tween, started on every enable and stopped on every disable. OnEnable always starts the fade;
 * the automatic flag only decides whether the component also subscribes to the game's pause event.
 * A pause stops the tween and snaps back to the starting alpha, and an unpause starts it again
 * from that alpha, including the full delay. The alpha field remembers the starting value so a
 * stop can restore it, and tweenID holds only the most recently started tween.
 */
using QuateVia;
using Prime31.GoKitLite;
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Component to fade in/out CanvasGroup with easy to set variables.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class CanvasGroupFade : MonoBehaviour
{
	#region Public
	/// <summary>
	/// True if tween should be done automatically at component enable, false otherwise.
	/// Keep in mind that if automatic is true and faded out gameObject is enabled, we go to previous state!
	/// </summary>
	public bool automatic = true;
	/// <summary>
	/// Delay in seconds before tween is started.
	/// </summary>
	public float delay = 2.0f;
	/// <summary>
	/// Time in seconds for tween to finish.
	/// </summary>
	public float fadeTime = 1.0f;
	/// <summary>
	/// True if tween should be time scale independent, false otherwise.
	/// </summary>
	public bool timeScaleIndependent = true;
	#endregion
	#region Non-public
	#region Private variables
	/// <summary>
	/// Id of the last tween from StartFadeout, used by StopFadeout to cancel it.
	/// </summary>
	private int tweenID;
	#endregion
	#region Public variables
	public CanvasGroup canvasGroup;
	/// <summary>
	/// Alpha recorded when the last fade started; StopFadeout writes it back.
	/// </summary>
	private float alpha;
	public UnityEvent onCompleteListener;
	
	private Action<Transform> tweenComplete;
	#endregion
	#region MonoBehaviour functions
	void Awake() {
		if (canvasGroup == null) {
			canvasGroup = GetComponent<CanvasGroup>();
		}
		// The handler is built once so each tween reuses it, and it forwards completion to the
		// inspector-assigned UnityEvent.
		tweenComplete = trans => {
			if (onCompleteListener != null) {
				onCompleteListener.Invoke();
			}
		};
	}
	
	private void PauseListener(bool value, PauseCause cause) {
		if (automatic) {
			if (value) {
				StopFadeout();
			} else {
				StartFadeout();
			}
		}
	}
	
	void OnEnable() {
		if (automatic) {
			Game.Instance.PauseEvent += PauseListener;
		}
		
		StartFadeout();
	}
	void OnDisable() {
		// Once Game.Exited is set, this skips unsubscribing and leaves Game.Instance untouched.
		if (automatic && !Game.Exited) {
			Game.Instance.PauseEvent -= PauseListener;
		}
		
		StopFadeout();
	}
	#endregion
	#endregion
	
	public void SetAlpha(float value) {
		canvasGroup.alpha = value;
		// Updates the remembered alpha too, so a later StopFadeout keeps this value instead of
		// reverting.
		alpha = value;
	}
	
	public void StartFadeout() {
		// The fade always begins from whatever alpha the group has now, so a restarted fade
		// resumes from the restored start value.
		alpha = canvasGroup.alpha;
		FloatTweenProperty alphaProperty = new FloatTweenProperty(canvasGroup, "alpha", targetAlpha);

		var tween = GoKitLite.instance.propertyTween(alphaProperty, fadeTime)
			.setDelay(delay).setEaseFunction(GoKitLiteEasing.Linear.EaseNone)
			.setCompletionHandler(tweenComplete);
		
		if (timeScaleIndependent) {
			tween.setTimeScaleIndependent();
		}

		this.tweenID = tween.getId();
	}
	
	public void StopFadeout() {
		// During shutdown this returns early, so the alpha is not restored and the tween is not
		// stopped.
		if (Game.Exited) {
			return;
		}
		
		if (canvasGroup != null) {
			canvasGroup.alpha = alpha;
		}
		
		if (GoKitLite.HasInstance) {
			GoKitLite.instance.stopTween(this.tweenID);
		}
	}
	#region SerializeField variables
	public float targetAlpha;
	#endregion
}
