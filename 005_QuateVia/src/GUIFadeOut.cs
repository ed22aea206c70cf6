/*
 * Fades a UI Graphic's colour alpha to zero. Fade records the current alpha and enables the
 * component, Update counts down the wait and then interpolates, and any disable forces alpha to
 * zero and optionally destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class GUIFadeOut : ItemFadeOut
{
	private Graphic _graphic;
	private float originalAlpha;

	private float timer;
	private float fadeTime;
	private float waitTime;
	private bool destroy;

	public float Alpha
	{ 
		get { return GetGraphic().color.a; }  
		set { SetAlpha(value); }  
	}

	private Graphic GetGraphic()
	{
		if (_graphic == null)
		{
			_graphic = GetComponent<Graphic>();
		}
		return _graphic;
	}
	
	internal override void Fade(float time, bool destroy = false, float wait = 0, bool includeChildren = true)
	{
		// Being enabled doubles as the busy flag, so the component must start disabled for the
		// first Fade to run.
		if (enabled)
			return;

		this.destroy = destroy;
		originalAlpha = Alpha;
		waitTime = wait;
		fadeTime = time;
		timer = 0f;
		enabled = true;
	}

	internal override void SetAlpha(float alpha)
	{
		Graphic graphic = GetGraphic();
		graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, alpha);
	}

	private void Update()
	{
		if (waitTime > 0)
		{
			waitTime -= Time.deltaTime;
			return;
		}

		timer += Time.deltaTime;
		if (timer >= fadeTime)
		{
			enabled = false;			
			return;
		}

		// With originalAlpha 0.8 and fadeTime 2, timer 1 gives alpha 0.4.
		float a = Mathf.Lerp(originalAlpha, 0, timer / fadeTime);
		SetAlpha(a);
	}

	private void OnDisable()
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
		timer = 0f;
	}
}
