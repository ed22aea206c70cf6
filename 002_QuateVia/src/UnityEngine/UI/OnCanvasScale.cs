/*
 * Callback type reporting a canvas together with its scale factor, screen size and dpi.
 */
using UnityEngine;

namespace UnityEngine.UI {
	public delegate void OnCanvasScale( Canvas canvas, float scaleFactor, Vector2 screenSize, float dpi );
}
