/*
 * Switches between the player, host and audience close-up cameras, keeping at most one of them on.
 * The audience camera's path is restarted with Stop then Play each time that camera is shown.
 */
using UnityEngine;
namespace QuateVia.ingame.quizgame
{
	public class ExtraCameras : MonoBehaviour
	{
		public GameObject playerCamera;
		public GameObject hostCamera;
		public GameObject audienceCamera;
		public GameObject canvas;
		public CameraPathAnimator audienceCameraPath;

		public void ShowCamera(string cam)
		{
			ExtraCamName camName = ExtraCamName.none;
			if (!string.IsNullOrEmpty(cam))
			{
				// Enum.Parse throws for a name that is not an ExtraCamName member; a null or empty
				// string means none.
				camName = ((ExtraCamName)System.Enum.Parse(typeof(ExtraCamName), cam));
			}
			ShowCamera(camName);
		}

		public void ShowCamera(ExtraCamName camName)
		{
			playerCamera.SetActive(camName == ExtraCamName.player);
			hostCamera.SetActive(camName == ExtraCamName.host);
			if (camName == ExtraCamName.audience)
			{
				audienceCamera.SetActive(true);
				audienceCameraPath.Stop();
				audienceCameraPath.Play();
				audienceCameraPath.gameObject.SetActive(true);
			}
			else
			{
				audienceCamera.SetActive(false);
				audienceCameraPath.Stop();
				audienceCameraPath.gameObject.SetActive(false);
			}



			// CamVisible is true whenever any of the three cameras is shown.
			GetComponent<Animator>().SetBool("CamVisible", (camName != ExtraCamName.none));
		}
	}
}
