/*
 * Turns off light probe and reflection probe use on every Renderer under this object, inactive
 * ones included, once at Start.
 */
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Simple optimization component to disable light probes usage on all renderers under this gameObject.
/// </summary>
public class DisableLightProbes : MonoBehaviour
{
	#region MonoBehaviour functions
	void Start() {
		// The true argument also collects renderers on inactive children, so objects enabled later
		// are covered too.
		Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
		if (renderers != null && renderers.Length > 0) {
			for (int i = renderers.Length - 1; i >= 0; i--) {
				Renderer renderer = renderers[i];
				if (renderer != null) {
					renderer.lightProbeUsage = LightProbeUsage.Off;
					renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
				}
			}
		}
	}
	#endregion
}
