/*
 * When a map decoration's joint breaks, lets it fall under gravity. It is pushed away from the
 * player when close, a timed particle effect is spawned at its shadow, and it is moved to the "3D"
 * layer.
 */
using UnityEngine;

namespace QuateVia.levelselector.map {
	public class BreakableMapPawn : MonoBehaviour {

		/// <summary>
		/// This is the square of 2.75, so it is compared with squared distance in the ground plane.
		/// </summary>
		public const float BREAKABLE_EFFECT_DISTANCE_SQR = 7.5625f;

		public GameObject particleEffect;

		private void OnJointBreak(float breakForce){

			Rigidbody rigidbody = GetComponent<Rigidbody> ();

			if (rigidbody) {
				rigidbody.useGravity = true;
				rigidbody.constraints &= ~(RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ);

				Vector3 v = transform.position - GameObject.FindGameObjectWithTag ("Player").transform.position;
				v.y = 0f;
				float sqrDist = v.sqrMagnitude;
				if (sqrDist < BREAKABLE_EFFECT_DISTANCE_SQR) {
					v.y = Random.Range (0.25f, 3f);
					v.Normalize ();
					// The push falls off with squared distance. For example, at a distance of
					// 1.375, sqrDist is 1.890625, so strength is 0.75 and the impulse is 15.
					float strength = 1f - sqrDist / BREAKABLE_EFFECT_DISTANCE_SQR;
					rigidbody.AddForce (v * strength * 20f, ForceMode.Impulse);
				}

				DecoratorShadow shadow = GetComponentInChildren<DecoratorShadow> ();
				if (shadow) {
					shadow.ApplyOffset = false;
				}

				// Needs the shadow as well, because the effect is placed just above it. The effect
				// is destroyed after five seconds.
				if (particleEffect && shadow) {
					GameObject go = Instantiate(particleEffect, shadow.transform.position + new Vector3(0f, 0.25f, 0f), Quaternion.identity);
					go.transform.parent = transform;
					Destroy (go, 5f);
				}

				rigidbody.gameObject.layer = LayerMask.NameToLayer ("3D");
			}
		}
	}
}
