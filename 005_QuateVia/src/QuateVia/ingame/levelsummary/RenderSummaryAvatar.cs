/*
 * Gives the avatar its own flat ambient colour. It swaps the global ambient settings just before
 * the camera holding this script renders and restores the saved values afterward, so other cameras
 * keep the scene's ambient.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace QuateVia.ingame.levelsummary
{

  public class RenderSummaryAvatar : MonoBehaviour
  {
    [SerializeField]
    private Color avatarAmbient = Color.gray;

    /// <summary>
    /// These fields hold the scene's ambient values between OnPreRender and OnPostRender.
    /// </summary>
    Color ambientLight;
    AmbientMode ambientMode;
    private void OnPreRender()
    {
      ambientLight = RenderSettings.ambientLight;
      ambientMode = RenderSettings.ambientMode;

      RenderSettings.ambientLight = avatarAmbient;
      RenderSettings.ambientMode = AmbientMode.Flat;
    }

    private void OnPostRender()
    {
      RenderSettings.ambientLight = ambientLight;
      RenderSettings.ambientMode = ambientMode;
    }
  }
}
