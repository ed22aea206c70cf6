/*
 * Keeps a list of lighting setups and a static event that tells listeners the lighting has
 * changed. At Start it either raises the event straight away when sampleSceneLighting is set, or
 * selects setup 0, and selecting a setup raises the same event. Because the event is static,
 * listeners subscribe without needing an instance, and destroying any manager clears all of them.
 */
using System.Collections.Generic;
using UnityEngine;
using QuateVia.game;
using UnityEngine.Rendering;

public delegate void LightingChangeListener(LightmapManager sender);

public class LightmapManager : MonoBehaviour
{
    public Color globalTint = Color.white;
    public bool sampleSceneLighting = true;
    public GameObject sunLight;

    public GradientMesh backgroundGradient;

    public GameObject cloudSystem;
    public Camera backgroundCamera;
    public bool chooseRandomLighting;

    public string lightmapResourcesPath = "Lightmaps";
    public List<LightingInfo> lightingSetups;

    /// <summary>
    /// Static, so it is shared by every manager and outlives single instances until OnDestroy
    /// clears it.
    /// </summary>
    static public event LightingChangeListener OnLightingChanged;
    int activeLightingIndex = -1;
    public int ActiveLightingIndex { 
        get { return activeLightingIndex;  } 
        set 
        { 
            // This compares the unclamped value. Setting 9 on a list of 5 setups clamps the index
            // to 4, and setting 9 again notifies listeners again.
            if(value == activeLightingIndex) { return; }
            activeLightingIndex = Mathf.Clamp(value, 0, lightingSetups.Count - 1);
            SwitchLightingSetup(activeLightingIndex);
        } 
    }
    /// <summary>
    /// On the sampleSceneLighting path the index stays at -1, so this cannot be read until
    /// ActiveLightingIndex has been set.
    /// </summary>
    public LightingInfo ActiveLightingSetup { get { return lightingSetups[ActiveLightingIndex]; } }

    private void Start()
    {
        if (sampleSceneLighting)
        {
            GrabSceneLighting();
            return;
        }
        if(ActiveLightingIndex < 0)
            ActiveLightingIndex = 0;
    }

    #region MonoBehaviour
    void OnDestroy()
    {
        // This removes every subscriber, including those added for other manager instances.
        OnLightingChanged = null;
    }
    #endregion

    [ContextMenu("Next Lighting Setup")]
    void NextLightingSetup()
    {
    }

    public void GrabSceneLighting(bool notifyListeners = true)
    {
        // notifyListeners set to false makes the call do nothing.
        if(notifyListeners && OnLightingChanged != null)
        {
            OnLightingChanged(this);
        }
    }

    void SwitchLightingSetup(int index)
    {
        if(OnLightingChanged != null)
            OnLightingChanged(this);
    }
}
