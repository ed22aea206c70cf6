/*
 * Triggers a scale refresh on every GraphoResolution in the scene whenever forceTestingDPI differs
 * from the last value handled. Awake stores the component as the static instance
 * reference, which Instance returns.
 */
using UnityEngine;
using QuateVia;
using UnityEngine.UI;

/// <summary>
/// Used to simulate various DPI-based devices.
/// </summary>
public class DPISimulator : MonoBehaviour
{
	#region Public
	/// <summary>
	/// Use this to force a certain DPI, useful for testing. Only affects Editor. (Value of zero has no effect)
	/// </summary>
	[Tooltip("Use this to force a certain DPI, useful for testing. Only affects Editor. (Value of zero has no effect)")]
	public float forceTestingDPI = 0;
	private float prevDPI = 0;

	#region Singleton 
	/// <summary>
	/// Singleton accessor.
	/// </summary>
	private static DPISimulator instance;

	/// <summary>
	/// Gets the singleton instance.
	/// </summary>
	/// <value>The instance.</value>
	public static DPISimulator Instance
	{
		get { return instance; }
	}
	#endregion
	#endregion
	#region MonoBehaviour functions

	void Awake()
	{
		instance = this;
	}

	void LateUpdate()
	{
		// The comparison uses an epsilon, so only a real change in the inspector value triggers a
		// refresh, and it fires once per change.
		if (Mathf.Abs(forceTestingDPI - prevDPI) > Mathf.Epsilon) {
            var gResolutions = FindObjectsOfType<GraphoResolution>();
            for (int i = 0; i < gResolutions.Length; i++)
            {
                GraphoResolution gRes = gResolutions[i];
                gRes.ForceScaleUpdate();
            }
			// Recording the handled value stops the FindObjectsOfType scan from running again
			// every frame.
			prevDPI = forceTestingDPI;
		}
	}
	#endregion
}
