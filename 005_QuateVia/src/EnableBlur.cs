/*
 * Sends the camera's output into an offscreen texture and turns on the two blur pass objects, but
 * only on non-mobile platforms with a quality level above 0. Disabling always turns the passes off
 * and clears the target texture, so the camera draws to the screen again.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class EnableBlur : MonoBehaviour
{
	public GameObject firstPass; // Renders into an offscreen texture
	public GameObject finalPass; // Renders from the offscreen texture to the screen
	public RenderTexture backgroundRT; // An offscreen texture

	void OnEnable()
	{
		if(!Application.isMobilePlatform && QualitySettings.GetQualityLevel () > 0)
		{
			SetupBlur(true);
		}
	}

	void OnDisable()
	{
		SetupBlur(false);
	}

	void SetupBlur(bool enabled)
	{
		if(firstPass != null && finalPass != null)
		{
			// The passes are switched only when both are assigned; the camera's target texture
			// changes either way.
			firstPass.SetActive(enabled);
			finalPass.SetActive(enabled);
		}

		GetComponent<Camera>().targetTexture = enabled ? backgroundRT : null;
	}
}
