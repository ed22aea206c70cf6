/*
 * In Awake, switches off shadows on the first Light found on this object or its active children,
 * and does nothing if there is none.
 */
using UnityEngine;

/// <summary>
/// Simple optimization component to disable shadows on runtime.
/// </summary>
public class DisableRuntimeShadows : MonoBehaviour
{
	#region MonoBehaviour functions
	void Awake() {
		Light light = GetComponentInChildren<Light>();
		if (light != null) {
			light.shadows = LightShadows.None;
		}
	}
	#endregion
}
