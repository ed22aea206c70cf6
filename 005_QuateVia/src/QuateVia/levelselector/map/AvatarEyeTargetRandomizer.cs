/*
 * Every 2 to 6 seconds, points the avatar's eyes at a randomly picked pawn of the map level that
 * the creator made last, and repeats this for the object's whole life.
 */
using QuateVia.avatar;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector.map {
	public class AvatarEyeTargetRandomizer : MonoBehaviour {

		private const float MIN_STARE_DURATION = 2f;
		private const float MAX_STARE_DURATION = 6f;

		[SerializeField] private MapLevelCreator levelCreator;
		[SerializeField] private EyeFollower avatarEyeFollower;

		private void Start() {
			StartCoroutine(RandomizeStare());
		}

		private IEnumerator RandomizeStare() {
			yield return new WaitForSeconds(RandRange.RandFloat(MIN_STARE_DURATION, MAX_STARE_DURATION));

			IList<MapPawn> pawns = levelCreator.LastLevel.levels.Pawns;
			Transform lookTarget = pawns[RandRange.RandInt(0, pawns.Count)].transform;

			avatarEyeFollower.lookAt = lookTarget;
			
			// Each round starts a new coroutine instead of looping, so the next wait begins
			// straight after the eyes are retargeted.
			StartCoroutine(RandomizeStare());
		}
	}
}
