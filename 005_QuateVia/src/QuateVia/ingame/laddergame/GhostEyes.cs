/*
 * Moves the eye sprite within a small radius of its start position, either toward a target set by
 * StareAt or the pointer, or round in a circle for the duration given to Spin.
 */
using UnityEngine;

namespace QuateVia.ingame.laddergame
{
	public class GhostEyes : MonoBehaviour
	{
		private Vector3 initPos;
		private GameObject target;

		private float spinningSpeed;
		private float spinningEndTime = -1f;

		public float eyeTravelDistance = 0.1f;
		Sprite sprite;
		Camera mainCam;
		Vector3 viewportSize;

		void Start()
		{
			initPos = transform.localPosition;
			sprite = GetComponent<SpriteRenderer>().sprite;
			mainCam = Camera.main;
			// World-space size of the camera view on the z = 0 plane, taken from the viewport
			// corners.
			viewportSize = mainCam.ViewportToWorldPoint(new Vector3(1, 1, -mainCam.transform.position.z)) -
						   mainCam.ViewportToWorldPoint(new Vector3(0, 0, -mainCam.transform.position.z));
		}

		public void StareAt (GameObject obj)
		{
			target = obj;
		}

		public void Spin(float duration) {
			// Two full turns over the duration: Spin(1.5) turns at 480 degrees per second.
			spinningSpeed = 720 / duration;
			spinningEndTime = Time.time + duration;
		}

		void Update()
		{
			Bounds bounds = sprite.bounds;
			var size = bounds.size;
			size.x *= transform.localScale.x;
			size.y *= transform.localScale.y;
			size.z *= transform.localScale.z;

			// Largest offset from the start position, a fraction of the scaled sprite width.
			float maxTravel = size.x * eyeTravelDistance;

			if (Time.time > spinningEndTime)
			{

				Vector3 targetPos;
				if (target != null) {
					targetPos = target.transform.position;
				}
				else {
					targetPos = mainCam.MouseToWorldPoint(-mainCam.transform.position.z);
				}
				targetPos.z = transform.position.z;
				Debug.DrawLine(targetPos, transform.position, Color.white);
				Vector3 diff = targetPos - transform.position;
				// The offset is divided by half the view width and clamped to length 1, so the eyes
				// shift by at most maxTravel.
				diff /= viewportSize.x * 0.5f;
				diff.z = 0f;
				diff = Vector3.ClampMagnitude(diff, 1f);
				transform.localPosition = initPos + diff * maxTravel;
			}
			else
			{
				float rotation = Time.deltaTime * spinningSpeed;
				Vector3 pos = transform.localPosition - initPos;
				// A zero offset has no direction to rotate, so straight up is used instead.
				if (pos.sqrMagnitude < Mathf.Epsilon) {
					pos = Vector3.up;
				}
				pos.z = 0f;
				pos = Quaternion.AngleAxis(rotation, Vector3.forward) * pos.normalized;
				transform.localPosition = initPos + pos.normalized * maxTravel;
			}
		}
	}
}
