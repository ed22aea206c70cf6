/*
 * Fades a CanvasGroup's alpha linearly to zero after an optional wait. Once the fade finishes, the
 * component disables itself, which zeroes the alpha and destroys the object when asked.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class CanvasGroupItemFadeOut : ItemFadeOut
{
	[SerializeField] private CanvasGroup canvasGroup;

	private bool destroy;
	private float timer;
	private float fadeTime;
	private float origAlpha;

	private bool isFading;

	internal override void Fade(float fadeTime, bool destroy = false, float wait = 0, bool includeChildren = true)
	{
		if (isFading)
			return;

		enabled = true;
		isFading = true;
		this.destroy = destroy;
		this.fadeTime = fadeTime;
		origAlpha = canvasGroup.alpha;
		// The wait is counted as negative time: with wait 0.5 and fadeTime 1, timer starts at
		// -0.5, alpha starts falling at 0 and is half the original at 0.5.
		timer = -wait;
	}

	private void OnDisable()
	{
		if (!isFading)
		{
			SetAlpha(0);
			if (destroy)
			{
				Destroy(gameObject);
			}
			else
			{
				enabled = false;
			}
			timer = 0;
		}
	}

	private void Update()
	{
		timer += Time.deltaTime;
		if (timer < 0)
			return;

		if (timer >= fadeTime)
		{
			isFading = false;
			enabled = false;
			return;
		}

		var alpha = Mathf.Lerp(origAlpha, 0, timer / fadeTime);
		SetAlpha(alpha);
	}

	internal override void SetAlpha(float alpha)
	{
		canvasGroup.alpha = alpha;
	}

	private void Reset()
	{
		if (canvasGroup == null)
		{
			canvasGroup = GetComponent<CanvasGroup>();
		}
	}
}
