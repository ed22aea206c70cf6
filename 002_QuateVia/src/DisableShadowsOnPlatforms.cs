/*
 * Removes shadows from the Light on this object, but only on platforms in the disableOnPlatforms
 * list. It does this either right away in Awake, or only after a later FPS check finds the average
 * FPS below 25. The component disables itself once it has acted or found nothing to do, so Update
 * only runs while it is waiting to check the FPS.
 */
using QuateVia;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Optimization component for disabling shadows.
/// </summary>
public class DisableShadowsOnPlatforms : MonoBehaviour
{
    #region Public
    [SerializeField, Tooltip("If true, disable shadows only when it's detected that the current scene runs low in FPS.")]
    private bool onlyWhenAvgFPSIsLow = false;
    #endregion
    #region Non-public
    #region Constants
    private const float CHECK_FPS_INTERVAL = 5;
    #endregion
    #region Private variables
    private float timer = 0;
    #endregion
    #region Public variables
    public List<RuntimePlatform> disableOnPlatforms = new List<RuntimePlatform>();
    #endregion
    #region MonoBehaviour functions
    void Awake()
    {
        // On platforms not in the list the component disables itself, so Update never runs and the
        // shadows stay.
        if (!disableOnPlatforms.Contains(Application.platform))
        {
            enabled = false;
            return;
        }


        // Without FPS gating, the shadows are cut right away and the component is turned off.
        if (!onlyWhenAvgFPSIsLow) {
			GetComponent<Light>().shadows = LightShadows.None;
			enabled = false;
			return;
        }

        enabled = true; //wait for FPS monitoring before disabling shadows
    }

    void Update()
    {
        // Unscaled time keeps the five-second check running even when the time scale is zero.
        timer += Time.unscaledDeltaTime;
        if (timer >= CHECK_FPS_INTERVAL) {
            // Subtracting instead of resetting keeps the overshoot: a timer at 5.02 continues from
            // 0.02.
            timer -= CHECK_FPS_INTERVAL;
            
			// If there is no QualityMonitor instance, the check is skipped and tried again after
			// another interval.
			if(QualityMonitor.HasInstance && QualityMonitor.Instance.ComputeAverageFPS() < 25) {
				GetComponent<Light>().shadows = LightShadows.None;
				enabled = false;
			}
        }
    }
    #endregion
    #endregion
}
