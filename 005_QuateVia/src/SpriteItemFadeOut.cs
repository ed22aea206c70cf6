/*
 * Fades every SpriteRenderer on the object, or on its children too, plus a TextMesh or TMP_Text on
 * a child named Text, from the first renderer's alpha to zero after an optional wait. When the
 * fade ends, the component disables itself, leaving everything transparent and destroying the
 * object if requested.
 */
using System;
using UnityEngine;
using TMPro;

/// <summary>
/// Script for fading a Sprite on MainScene level selector prefabs
/// </summary>
public class SpriteItemFadeOut : ItemFadeOut
{
	
	float origAlpha;
	private SpriteRenderer[] _spriteRenderers;
	
	private float timer;
	private float fadeTime;
	
	private TextMesh _textMesh;
	private TMP_Text _textMeshPro;
	
	private float waitTime;
	
	private bool destroy;
	
	internal override void Fade(float time, bool destroy = false, float wait = 0, bool includeChildren = true) {
		// Being enabled acts as the busy flag, so a Fade during a running fade is ignored and the
		// component must be disabled beforehand.
		if (enabled)
			return;
		
		this.destroy = destroy;
		
		if (includeChildren) {
			_spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
		} else {
			_spriteRenderers = GetComponents<SpriteRenderer>();
		}
		
		if (_spriteRenderers == null || _spriteRenderers.Length == 0)
			throw new Exception("No sprite renderer in " + name);
		
		// All renderers and the text fade from this first renderer's alpha; if it is 0.5, a fully
		// opaque sibling drops to about 0.5 on the first frame.
		origAlpha = _spriteRenderers[0].color.a;
		
		var textTrans = transform.Find("Text");
		if (textTrans != null)
		{
			_textMesh = textTrans.GetComponent<TextMesh>();
			_textMeshPro = textTrans.GetComponent<TMP_Text>();
		}
		
		waitTime = wait;
		fadeTime = time;
		timer = 0f;
		enabled = true;
	}
	
	void Update() {
		if (waitTime > 0) {
			waitTime -= Time.deltaTime;
			return;
		}

		timer += Time.deltaTime;
		if (timer >= fadeTime) {
			enabled = false;
			return;
		}
		var alpha = Mathf.Lerp(origAlpha, 0, timer / fadeTime);
		SetAlpha(alpha);
	}
	
	internal override void SetAlpha(float alpha) {
		// Before any Fade no renderers have been collected, so this call does nothing, text
		// included.
		if (_spriteRenderers != null)
		{
			for (var i = 0; i < _spriteRenderers.Length; ++i)
			{
				SetSpriteAlpha(_spriteRenderers[i], alpha);
			}

			if (_textMesh != null)
			{
				var c = _textMesh.color;
				c.a = alpha;
				_textMesh.color = c;
			}

			if (_textMeshPro != null)
			{
				_textMeshPro.alpha = alpha;
			}
		}
	}
	
	void SetSpriteAlpha(SpriteRenderer spriteRenderer, float alpha)
	{
		var color = spriteRenderer.color;
		color.a = alpha;
		spriteRenderer.color = color;
	}
	
	void OnDisable() {
		const float alpha = 0f;
		SetAlpha(alpha);
		
		if (destroy) {
			Destroy(gameObject);
		} else {
			enabled = false;
		}
		timer = 0f;
	}
}
