/*
 * Holds a colour and a list of bounds, creating an empty list in Awake when none was serialized.
 */
using System.Collections.Generic;
using UnityEngine;

public class DrawDebugBounds : MonoBehaviour {

	public Color color = Color.cyan;
	public List<Bounds> bounds;

	void Awake()
	{
		if(bounds == null) {
			bounds = new List<Bounds>();
		}
	}

	void Update()
	{
		Renderer rendComponent = this.GetComponent<Renderer>();

		if(rendComponent != null) {
		}

		for(int i = (bounds.Count-1); i >= 0; --i) {
		}
	}
}
