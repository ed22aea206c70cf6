/*
 * Holds a theme's tile and wall materials and its ambient color as an asset. ApplyWallTheme puts
 * the wall material on every given renderer, and ApplyTheme puts the tile material on a tile's
 * first child renderer, if the tile has one.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "TempleGame/Theme")]
public class TempleGameTheme : ScriptableObject
{
    public Material tileAtlasMaterial;
    public Material roomWallMaterial;
    public Color ambientLightColor = Color.black;

    public void ApplyWallTheme(MeshRenderer[] wallRenderers)
    {
        foreach (MeshRenderer wallRenderer in wallRenderers)
        {
            wallRenderer.sharedMaterial = roomWallMaterial;
        }
    }

    public void ApplyTheme(TempleTile tile)
    {
        MeshRenderer meshRenderer = tile.GetComponentInChildren<MeshRenderer>();
        if (meshRenderer != null)
        {
            meshRenderer.sharedMaterial = tileAtlasMaterial;
        }
    }
}
