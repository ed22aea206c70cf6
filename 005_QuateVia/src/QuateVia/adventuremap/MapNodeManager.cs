/*
 * Keeps one map's registries of map nodes and level nodes, and turns node clicks into activations.
 * RegisterMapNode adds a node once, wires its clickable's onClick to NodeActivated, and asks the
 * sibling AdventureMap's path manager to refresh that node's paths. NodeActivated lets every state
 * script on the node stop level queueing before all of them are activated. While free roaming is
 * restricted, Update periodically brings back hidden level nodes when the avatar returns near
 * them. The finder methods scan the node list linearly.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using System.Collections.Generic;
using QuateVia.adventuremap.serialization;
using UnityEngine.Events;
using UnityEngine.AI;

namespace QuateVia.adventuremap {
	/// <summary>
	/// Behaviour that handles manages current states of the map nodes.
	/// </summary>
	[DisallowMultipleComponent]
	public class MapNodeManager : MonoBehaviour {

		private List<MapNode> mapNodes = new List<MapNode>();
		private List<MapLevelNode> levelStarNodes = new List<MapLevelNode>();

		/// <summary>
		/// How many map nodes are registered.
		/// </summary>
		public int NodeCount {
			get {
				return mapNodes.Count;
			}
		}

		/// <summary>
		/// Return a list of level nodes.
		/// </summary>
		/// <value>The level star nodes.</value>
		public List<MapLevelNode> LevelStarNodes {
			// Callers get this same list instance, so changes they make alter the registry itself.
			get {
				return levelStarNodes;
			}
		}

		/// <summary>
		/// The first respawn check runs after 5 seconds. Update then resets the timer to 2, so
		/// later checks run every 2 seconds.
		/// </summary>
		private float levelNodeSpawnTimer = 5f;

		private AdventureMap _map;
		private AdventureMap Map {
			get {
				// Looked up once on first use. It stays null when no AdventureMap sits on the same
				// object, and RegisterMapNode then skips the path refresh.
				if (_map == null) {
					_map = GetComponent<AdventureMap>();
				}
				return _map;
			}
		}

		/// <summary>
		/// Finds the map node by its ID.
		/// </summary>
		/// <returns>The map node with the corresponding ID or NULL if not found.</returns>
		/// <param name="id">Node ID.</param>
		public MapNode FindMapNodeByID(int id) {
			// Linear scan. If two nodes share an ID, the one registered first is returned.
			foreach (var node in mapNodes) {
				if (node.mapObjectID == id)
					return node;
			}
			return null;
		}

		public List<MapPortalNode> FindPortalNodes() {
			var result = new List<MapPortalNode>();
			foreach (var node in mapNodes) {
				// Nodes without a portal component are skipped, and the result is an empty list,
				// never null, when none match.
				var portalNode = node.GetComponent<MapPortalNode>();
				if (portalNode != null) {
					result.Add(portalNode);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the list of random nodes, or NULL if there aren't any.
		/// </summary>
		/// <param name="filterActivated">If set to <c>true</c> the result will not include nodes that are already activated.</param>
		public List<MapRandomNode> FindRandomNodes(bool filterActivated = false) {
			// Unlike FindPortalNodes, this stays null when nothing matches, so callers must check
			// for null rather than for an empty list.
			List<MapRandomNode> result = null;
			foreach (var node in mapNodes) {
				var random = node.GetComponent<MapRandomNode>();
				if (random != null) {
					if (filterActivated && random.Activated) {
						continue;
					}
					if (result == null) {
						result = new List<MapRandomNode>();
					}
					result.Add(random);
				}
			}
			return result;
		}

		/// <summary>
		/// Core activation function, can be called on node clicks or when the avatar navigates to the node. This will
		/// also queue or directly load the level to be played after a click.
		/// </summary>
		/// <param name="node">The node that was activated</param>
		internal static void NodeActivated(SaveableMapObject node) {
			if (AdventureMapLevelSelector.MapSceneIsChanging) {
				Debug.LogWarning("Map scene is currently changing, skipping node activation..");
				return;
			}
			if (MapQuest.IsMapQuestActive) { // No map interaction if a quest is active
				return;
			}
			// A shared static buffer is reused so a click does not allocate. It is cleared before
			// filling and again after use, so no components linger between activations.
			nodeScripts.Clear();
			node.GetComponents(nodeScripts);
			bool enter = true;
			if (enter) {
				// One script that postpones is enough to skip queueing the level for the whole
				// node.
				foreach (var n in nodeScripts) {
					if (n.PostponeLevelCreation()) {
						enter = false;
						break;
					}
				}
			}
			if (enter) {
				AdventureState.Instance.QueueLevelCreation(node);
			}
			// OnActivate runs on every script whether or not the level was queued, and always
			// after the queueing step.
			foreach (var n in nodeScripts) {
				n.OnActivate();
			}
			nodeScripts.Clear();
		}

		public void RegisterMapNode(MapNode node) {
			// Returning on a duplicate keeps a second onClick listener from being added for the
			// same node.
			if (mapNodes.Contains(node)) return;
			mapNodes.Add(node);
			var clickable = node.GetComponentInChildren<MapObjectClickable>();
			if (clickable != null) {
				// The lambda captures this node, so each clickable activates only its own node.
				clickable.onClick.AddListener(() => {
					NodeActivated(node);
				});
			}
			
			if (Map != null) {
				Map.PathManager.RefreshPathsForNode(node);
			}
		}

		public bool UnregisterMapNode(MapNode node) {
			return mapNodes.Remove(node);
		}

		/// <summary>
		/// Occasionally place more level nodes around player based on avatar distance from node.
		/// This enables restricted player movement, where user must engage with map nodes in order to
		/// unlock more nodes around.
		/// </summary>
		void Update() {
			// When roaming is not restricted, the timer never runs down and hidden level nodes
			// never come back here.
			if (game.GameSettings.adventureMapSettings.RestrictPlayerFreeRoaming) {
				levelNodeSpawnTimer -= Time.deltaTime;
				if (levelNodeSpawnTimer <= 0) {
					levelNodeSpawnTimer = 2f;
					if (levelStarNodes.Count > 0 && AvatarNavigator.HasInstance) {
						Vector3 avatarPosition = AvatarNavigator.Instance.transform.position;
						foreach (var lvlNode in levelStarNodes) {
							if (lvlNode == null) continue; // Precaution
							if (lvlNode.gameObject.activeSelf) continue;
							var dif = (avatarPosition - lvlNode.transform.position);
							float magn = dif.sqrMagnitude;
							// Squared distances are compared: 45*45 = 2025 and 20*20 = 400. A
							// hidden node is first armed once the avatar is over 45 units away,
							// and is respawned on a later check when the avatar comes within 20
							// units. Each check does only one of the two steps.
							if (!lvlNode.CanRespawn && magn > 45 * 45) {
								lvlNode.CanRespawn = true;
							} else if (lvlNode.CanRespawn && magn < 20 * 20) {
								lvlNode.RespawnLevelNode();
							}
						}
					}
				}
			}
		}

		public void RegisterLevelStarNode(MapLevelNode level) {
			if (levelStarNodes.Contains(level)) return;
			levelStarNodes.Add(level);
		}

		public bool UnregisterLevelStarNode(MapLevelNode level) {
			return levelStarNodes.Remove(level);
		}

		/// <summary>
		/// Finds the closest map node to given position.
		/// </summary>
		public MapNode FindClosestNode(Vector3 position) {
			// Squared distances avoid square roots. The result is null when no nodes are
			// registered, and on a tie the node registered first wins.
			float closest = float.MaxValue;
			MapNode result = null;
			foreach (var node in mapNodes) {
				float dist = (node.transform.position - position).sqrMagnitude;
				if (dist < closest) {
					closest = dist;
					result = node;
				}
			}
			return result;
		}

		/// <summary>
		/// Static because NodeActivated is static. It is only used synchronously inside that
		/// method.
		/// </summary>
		static List<MapNodeState> nodeScripts = new List<MapNodeState>();

	}
}
