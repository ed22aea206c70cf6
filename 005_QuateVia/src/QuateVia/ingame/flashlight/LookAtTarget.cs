/*
 * Turns this object to face the target transform every frame.
 */
using UnityEngine;

namespace QuateVia.ingame.flashlight
{
	public class LookAtTarget : MonoBehaviour
	{
		public Transform target;

		void Update()
		{
			transform.LookAt(target);
		}
	}

}
