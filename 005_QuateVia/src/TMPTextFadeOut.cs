/*
 * Fades a TMP_Text's alpha to zero using a negative-timer wait and an isFading guard. After the
 * fade completes, the component disables itself, zeroing alpha and destroying the object when
 * requested.
 */
using TMPro;
using UnityEngine;

public class TMPTextFadeOut : ItemFadeOut
{
	[SerializeField] private TMP_Text text;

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
		origAlpha = text.alpha;
		timer = -wait;
	}

	private void OnDisable()
	{
		// A disable while a fade is still running skips this block, leaving the text at its
		// current alpha.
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
		text.alpha = alpha;
	}

	private void Reset()
	{
		if (text == null)
		{
			text = GetComponent<TMP_Text>();
		}
	}
}
