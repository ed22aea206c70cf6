/*
 * Fireworks card that is always usable; using it always reports success and spawns the fireworks
 * prefab one frame later from a coroutine.
 */
using System.Collections;
using UnityEngine;

namespace QuateVia.levelselector.map {
	public class FireworksCardBehaviour : BaseMapCardBehaviour {
		public GameObject fireworksPrefab;

		public override bool Use() {
			StartCoroutine(PlayCard());
			return true;
		}

		private IEnumerator PlayCard() {
			yield return null;
			Instantiate(fireworksPrefab);
		}

		public override bool CanUse() {
			return true;
		}
	}
}
