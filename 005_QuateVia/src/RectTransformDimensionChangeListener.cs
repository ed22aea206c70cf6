/*
 * Raises DimensionsChangeEvent whenever the engine reports that this object's RectTransform has
 * changed size, so a scroll view can follow its content growing or shrinking.
 */
using System;
using UnityEngine;

public class RectTransformDimensionChangeListener : MonoBehaviour
{
	public event Action DimensionsChangeEvent;

	private void OnRectTransformDimensionsChange()
	{
		if (DimensionsChangeEvent != null)
		{
			DimensionsChangeEvent();
		}
	}
}
