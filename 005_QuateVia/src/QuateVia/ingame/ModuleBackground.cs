/*
 * Fits the background sprite of its object to the main camera: centred on the camera and scaled,
 * keeping the sprite's aspect, so that it covers the whole view. It refits on every resolution
 * change, unless LockBackground holds it where a cinematic has moved it.
 */
using UnityEngine;

namespace QuateVia.ingame
{
	public class ModuleBackground : MonoBehaviour
	{
		public bool LockBackground;

		private void Start()
		{
			ResolutionChange.Instance.AttachListener(OnResolutionChange);
		}

		private void OnDestroy()
		{
			ResolutionChange.DetachListener(OnResolutionChange);
		}

		private void OnResolutionChange()
		{
			if (!LockBackground)
			{
				AdjustBackground();
			}
		}

		public void AdjustBackground()
		{
			SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
			Camera cam = Camera.main;
			if (spriteRenderer == null || spriteRenderer.sprite == null || cam == null)
			{
				return;
			}
			Vector3 spriteSize = spriteRenderer.sprite.bounds.size;
			float viewHeight = cam.orthographicSize * 2f;
			float viewWidth = viewHeight * cam.aspect;
			float scale = Mathf.Max(viewWidth / spriteSize.x, viewHeight / spriteSize.y);
			transform.localScale = new Vector3(scale, scale, 1f);
			Vector3 camPos = cam.transform.position;
			transform.position = new Vector3(camPos.x, camPos.y, transform.position.z);
		}
	}
}
