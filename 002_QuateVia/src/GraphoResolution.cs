/*
 * Sits on a Canvas and tells listeners the canvas scale factor, the screen size and the dpi:
 * once when they ask (CallListener, or AddCanvasScaleListerer with callNow) and to all of them on
 * ForceScaleUpdate or when the screen size changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GraphoResolution : MonoBehaviour
{
	private readonly List<OnCanvasScale> listeners = new List<OnCanvasScale>();
	private Canvas canvas;
	private Vector2 lastScreenSize;

	private Canvas Canvas
	{
		get
		{
			if (canvas == null)
			{
				canvas = GetComponent<Canvas>();
			}
			return canvas;
		}
	}

	private static Vector2 ScreenSize
	{
		get { return new Vector2(Screen.width, Screen.height); }
	}

	public void AddCanvasScaleListerer(OnCanvasScale listener, bool callNow = false)
	{
		if (!listeners.Contains(listener))
		{
			listeners.Add(listener);
		}
		if (callNow)
		{
			CallListener(listener);
		}
	}

	public void RemoveCanvasScaleListener(OnCanvasScale listener)
	{
		listeners.Remove(listener);
	}

	public void CallListener(OnCanvasScale listener)
	{
		listener(Canvas, Canvas != null ? Canvas.scaleFactor : 1f, ScreenSize, ScreenDPI.DPI);
	}

	public void ForceScaleUpdate()
	{
		lastScreenSize = ScreenSize;
		// A copy, so a listener may remove itself while being called.
		foreach (var listener in listeners.ToArray())
		{
			CallListener(listener);
		}
	}

	private void Update()
	{
		if (ScreenSize != lastScreenSize)
		{
			ForceScaleUpdate();
		}
	}
}
