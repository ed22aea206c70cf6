/*
 * Configures a CanvasGroupFade on a UI element, adding the CanvasGroup and fade component if
 * absent, and restarts it with the given timing and target.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Useful extension methods for custom suff.
/// 
/// This MUST be put in a global scope.
/// </summary>
public static class RectTransformExtensions
{
	/// <summary>
	/// Fades UI element.
	/// </summary>
	/// <param name="rectTransform">Rect transform.</param>
	/// <param name="fadeTime">Fade time.</param>
	/// <param name="initialAlpha">Initial alpha.</param>
	/// <param name="targetAlpha">Target alpha.</param>
	/// <param name="delay">Delay.</param>
	/// <param name="onCompleteCall">On complete call.</param>
	/// <param name="timeScaleIndependent">If set to <c>true</c> time scale independent.</param>
	public static void UIFade(this RectTransform rectTransform, float fadeTime, float initialAlpha, float targetAlpha, float delay = 0, UnityAction onCompleteCall = null, bool timeScaleIndependent = true)
	{
		CanvasGroup item = rectTransform.gameObject.AddOrGetComponent<CanvasGroup>();
		CanvasGroupFade smoothUIFade = rectTransform.gameObject.AddOrGetComponent<CanvasGroupFade>();
		item.alpha = initialAlpha;
		// Disabling and then re-enabling runs CanvasGroupFade's OnDisable and OnEnable, which stop
		// any running tween and start a new one with the settings assigned in between.
		smoothUIFade.enabled = false;
		smoothUIFade.delay = delay;
		smoothUIFade.targetAlpha = targetAlpha;
		smoothUIFade.fadeTime = fadeTime;
		smoothUIFade.timeScaleIndependent = timeScaleIndependent;
		// Listeners of an earlier fade are removed, so only this fade's callback, if any, runs.
		smoothUIFade.onCompleteListener.RemoveAllListeners();
		if (onCompleteCall != null) {
			smoothUIFade.onCompleteListener.AddListener(onCompleteCall);
		}
		smoothUIFade.enabled = true;
	}
}
