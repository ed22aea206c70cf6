/*
 * Slides this object from start at a fixed velocity, counting moveTime down each frame. At zero it
 * disables itself and fires finishedListener.
 */
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.ingame.flashlight
{
	public class MoveLightTarget : MonoBehaviour
	{
		public Vector3 start;
		public Vector3 end;
		public float moveTime = 3;

		public UnityEvent finishedListener = new UnityEvent();

		Vector3 velocity;

		public float constantVelocity = 0;

		/// <summary>
		/// Reads start, end, moveTime and constantVelocity, so set them before enabling.
		/// </summary>
		void OnEnable()
		{
			transform.position = start;

			if (constantVelocity > 0)
				velocity = new Vector3(constantVelocity, 0, 0);
			else
				velocity = (end - start) / moveTime;
		}

		void LateUpdate()
		{
			transform.position = transform.position + velocity * Time.deltaTime;

			moveTime -= Time.deltaTime;

			if (moveTime <= 0)
			{
				enabled = false;
				finishedListener.Invoke();
			}
		}

	}
}
