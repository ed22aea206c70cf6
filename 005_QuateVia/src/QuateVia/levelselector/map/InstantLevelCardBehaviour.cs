/*
 * Card that adds the levels named in levelIds to the end of the adventure map. It checks which of
 * those ids already exist as pawns, reading the last level batch on screen or, when no map screen
 * is loaded, the last saved map progress entry. Only the missing ids are created. The new pawns
 * then fade in from transparent while an appearing effect plays at each one. When the adventure
 * map level selector is active, the card instead goes through its shop path, and only one prefabID
 * is accepted there.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adventuremap;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.levelselector.map {
	public class InstantLevelCardBehaviour : BaseMapCardBehaviour {
		public ParticleSystem appearingEffectPrefab;
		public override float AfterUseDelay => 2;

		public string[] levelIds;

		/// <summary>
		/// Returns null when there is no map screen module, so callers fall back to saved progress
		/// or must handle a missing batch.
		/// </summary>
		private MapLevelBatch GetLastLevel() {
			if (MapScreenModule != null) {
				return MapScreenModule.levelCreator.LastLevel;
			}

			return null;
		}

		/// <summary>
		/// On the adventure map selector only the card with this exact prefabID is usable.
		/// Elsewhere the card is usable only while at least one of its levelIds is still missing
		/// from the map.
		/// </summary>
		public override bool CanUse() {
			if (AdventureMapLevelSelector.HasInstance) {
				if (Card.prefabID == 371354957) return true;
				else return false;
			}
			else {
				if (DoLevelsAlreadyExist()) {
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// The shop path ends the card's use itself and reports success. The map path gets both of
		/// these from PlayCard.
		/// </summary>
		public override bool Use() {
			if (AdventureMapLevelSelector.HasInstance) {
				if (Card.prefabID == 371354957) {
					AdventureMapLevelSelector.Instance.UseShopCard(Card);
					Card.NotifyUsingEnded();
					return true;
				}
				else return false;
			}
			else {
				Debug.Log("Using Instant Level Card!");
				return PlayCard();
			}
		}

		/// <summary>
		/// Gathers pawn ids from the live last batch, or from the last saved progress entry, and
		/// counts how many of them appear in levelIds. When foundLevel is given, it marks the first
		/// index whose id matches. For example, levelIds {a, b} with pawns {b, c} gives a count of
		/// 1, foundLevel {false, true}, and returns false. An empty levelIds returns true, because
		/// 0 &gt;= 0.
		/// </summary>
		bool DoLevelsAlreadyExist(bool[] foundLevel = null) {
			MapLevelBatch level = GetLastLevel();
			List<string> pawnIds = new List<string>();
			if (level != null) {
				foreach (MapPawn pawn in level.levels.Pawns) {
					pawnIds.Add(pawn.name);
				}
			}
			else {
				List<MapLevelProgress> progressList =
					PlayerHandler.CurrentPlayer.progress.GetSetting<List<MapLevelProgress>>(ProgressID
						.mapScreenProgress, new List<MapLevelProgress>());
				if (progressList.Count > 0) {
					foreach (MapLevelProgress.Pawn pawn in progressList.Last().levelPawns) {
						pawnIds.Add(pawn.id);
					}
				}
			}

			int foundCount = 0;
			for (int i = 0; i < pawnIds.Count; i++) {
				string id = pawnIds[i];
				if (levelIds.Contains(id)) {
					foundCount++;
					if (foundLevel != null) {
						for (int k = 0; k < levelIds.Length; k++) {
							if (levelIds[k].Equals(id)) {
								foundLevel[k] = true;
								break;
							}
						}
					}

					// Stops early once every id has been matched.
					if (foundCount >= levelIds.Length) {
						break;
					}
				}
			}

			return foundCount >= levelIds.Length;
		}

		public bool PlayCard() {
			// foundLevel lines up with levelIds index by index, so the loop below creates pawns
			// only for the ids that were not found.
			bool[] foundLevel = new bool[levelIds.Length];
			if (DoLevelsAlreadyExist(foundLevel)) {
				return false;
			}

			MapLevelBatch level = GetLastLevel();
			if (level == null) {
				Debug.LogError("Couldn't find the levels from the MapScreen module!");
				Card.NotifyUsingEnded();
				return false;
			}

			List<MapPawn> newPawns = new List<MapPawn>(levelIds.Length);
			for (int i = 0; i < levelIds.Length; i++) {
				if (!foundLevel[i]) {
					string id = levelIds[i];
					MapPawn newPawn = CreateLevelPawn(level, id);
					if (newPawn != null) {
						newPawns.Add(newPawn);
					}
					else {
						Debug.LogWarning("Unable to create pawn \"" + id + "\"!");
					}
				}
			}

			if (newPawns.Count > 0) {
				StartCoroutine(PositionLevelPawn(level, newPawns));
			}

			Card.NotifyUsingEnded();
			// NotifyUsingEnded runs on every path that gets past the existence check. The result
			// is true only if at least one pawn was created.
			return newPawns.Count > 0;
		}

		MapPawn CreateLevelPawn(MapLevelBatch levelBatch, string levelId) {
			// Adds a single id and returns its pawn, or null if AddLevels returns none.
			return levelBatch.AddLevels(new List<string> {levelId}).FirstOrDefault();
		}

		IEnumerator PositionLevelPawn(MapLevelBatch levelBatch, IList<MapPawn> newPawns) {
			foreach (MapPawn newPawn in newPawns) {
				// Starts the new pawns fully transparent so that FadeInOnly brings them in from
				// invisible over one second.
				newPawn.Alpha = 0f;
			}

			StartCoroutine(levelBatch.levels.FadeInOnly(newPawns, 1));
			foreach (MapPawn pawn in newPawns) {
				ParticleSystem ps = Instantiate(appearingEffectPrefab);
				ps.gameObject.SetActive(false);
				// Puts the effect at the centre of the pawn's world bounds and destroys it 2.5 s
				// after it is spawned.
				ps.transform.position = pawn.PawnBounds.WorldBounds.center;
				ps.gameObject.SetActive(true);
				ps.Play();
				Destroy(ps.gameObject, 2.5f);
			}

			// Waits 2 s, the same value as AfterUseDelay.
			yield return new WaitForSeconds(2);
		}
	}
}
