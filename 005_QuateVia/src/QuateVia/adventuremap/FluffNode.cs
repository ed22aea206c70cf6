/*
 * Spawns a one-off delivery effect where the node stands and then removes the node. On Start it
 * first asks the path manager whether the node is next to a closed path, and if so it queues level
 * creation for it. It then picks one random entry from fluffPrefabs and instantiates it with its
 * offset and sound, optionally scheduling its removal. It pays out converted reward gems through a
 * GemSpawner on the same object and destroys its own object as a dynamic map object. Nothing is
 * saved, and the node never blocks a path.
 */
using UnityEngine;

using Prime31.GoKitLite;

using QuateVia.sound;
using QuateVia.player;
using QuateVia.ingame;
using QuateVia.pets;
using QuateVia.adventuremap.serialization;

namespace QuateVia.adventuremap
{
	/// <summary>
	/// FluffNode is a component which is to be added to a prefab that represents
	/// a non-interactive delivery of fluff/petfood/playfood/collectibles to the map.
	/// </summary>
	[DisallowMultipleComponent]
	public class FluffNode : MapNodeState, IPathBlockingObject
	{
		[System.Serializable]
		public struct FluffPrefab
		{
			public GameObject prefab;
			public AudioClip sound;
			public float autoDestroyAfterSeconds;
			public Vector3 posOffset;
		}

		[SerializeField]
		private FluffPrefab[] fluffPrefabs;
		[Header("Fluff effects")]
		[SerializeField]
		private int rewardGems = 10;

		private void Start() {
			if (AdventureMap.Instance.PathManager.IsNextToAClosedPath(GetComponent<IdentifiableMapObject>())) {
				AdventureState.Instance.QueueLevelCreation(GetComponent<IdentifiableMapObject>());
			}

			if (fluffPrefabs != null && fluffPrefabs.Length != 0) {
				// Random.Range with ints excludes the upper bound, so the index runs from 0 to
				// Length-1. With a null or empty array nothing is spawned, no gems are paid and
				// the node is not destroyed.
				FluffPrefab prefabInfo = fluffPrefabs[UnityEngine.Random.Range(0, fluffPrefabs.Length)];
				GameObject goInst = GameObject.Instantiate(prefabInfo.prefab, transform.position + prefabInfo.posOffset, prefabInfo.prefab.transform.rotation);

				if (goInst != null && prefabInfo.autoDestroyAfterSeconds > 0) {
					Destroy(goInst, prefabInfo.autoDestroyAfterSeconds);
				}
				if (prefabInfo.sound != null) {
					SoundEngine.Instance.Play3D(prefabInfo.sound, goInst);
				}

				if (Game.IsDebugBuild) {
					Debug.Log("Spawned FLUFF:\n" + goInst, goInst);
				}

				if (rewardGems > 0) {
					GemSpawner spawner = GetComponent<GemSpawner>();

					if (spawner != null) {
						int rewardGemsConverted = 0;

						// Only the Fixed and Adaptive price systems convert the reward. Under any
						// other setting the converted amount stays 0, and SpawnRewardGems is still
						// called with 0.
						bool setting = game.GameSettings.shopSettings.priceSystem == game.ShopSettings.ShopPriceType.Fixed;

						if (setting) {
							rewardGemsConverted = BaseTrialGame.ConvertRewardCoins(rewardGems);
						} else if (game.GameSettings.shopSettings.priceSystem == game.ShopSettings.ShopPriceType.Adaptive) {
							rewardGemsConverted = ShopContents.ConvertCardPrice(rewardGems);
						}
						Debug.Log("Giving money from fluff: " + rewardGemsConverted);
						spawner.SpawnRewardGems(rewardGemsConverted);
					} else {
						Debug.LogWarning("Missing GemSpawner-component to give reward gems!");
					}
				}

				DynamicMapObject.DestroyDynamic(gameObject);
			}
		}

		public override NodeType Type {
			get { return NodeType.FluffNode; }
		}

		/// <summary>
		/// Serializes the map object into a byte buffer.
		/// </summary>
		public override byte[] SerializeBytes() {
			return null; // we don't currently need it.
		}

		/// <summary>
		/// Deserializes the data from the given byte array.
		/// </summary>
		public override void DeserializeBytes(byte[] bytes) {
			// we don't currently need it.
		}

		public void UnblockPath() {
		}
		/// <summary>
		/// Together with the empty UnblockPath, this makes the node report no blocking.
		/// MapLevelNode, by contrast, returns true and disables its NavMeshObstacle.
		/// </summary>
		public bool BlocksPathUntilActivated() {
			return false;
		}
	}
}
