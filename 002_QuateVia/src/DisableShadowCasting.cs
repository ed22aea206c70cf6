/*
 * Switches off shadow casting on every Renderer under this object at Start, including renderers on
 * inactive children; receiving shadows is left as it is.
 */
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Simple optimization component to disable shadow casting on all renderers under this gameObject.
/// </summary>
public class DisableShadowCasting : MonoBehaviour
{
	private Renderer[] renderers;
	#region MonoBehaviour functions
	void Start() {
		// The array is kept in a field, but nothing else in this component reads it after Start.
		renderers = GetComponentsInChildren<Renderer>(true);
		if (renderers != null && renderers.Length > 0) {
			for (int i = renderers.Length - 1; i >= 0; i--) {
				Renderer renderer = renderers[i];
				renderer.shadowCastingMode = ShadowCastingMode.Off;
			}
		}
	}
	#endregion
}
