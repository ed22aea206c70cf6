/*
 * Reports the node's type from its MapNodeState component, or EmptyNode when there is none. It
 * adds the node to the map's NodeManager and removes it again, doing nothing inside the prefab
 * editor.
 */
using UnityEngine;

using QuateVia.adventuremap.serialization;


namespace QuateVia.adventuremap {
	/// <summary>
	/// The main MapNode serialization component.
	/// It is used in the editor to figure out what kind of node you are trying to save,
	/// it also registers the node to the map through AdventureMap.NodeManager.
	/// </summary>
	[SelectionBase]
	[ExecuteInEditMode]
	[DisallowMultipleComponent]
	public class MapNode : SaveableMapObject {
		public NodeType Type {
			get {
				MapNodeState ns = GetComponent<MapNodeState>();

				if (ns != null) {
					return ns.Type;
				}
				return NodeType.EmptyNode;
			}
		}

		/// <summary>
		/// Registers itself to the map through MapNodeManger.
		/// </summary>
		internal override void RegisterToMap() {
			if (IdentifiableMapObject.IsInPrefabEditor()) {
				return;
			}
			base.RegisterToMap();
			this.ParentMap.NodeManager.RegisterMapNode(this);
		}

		/// <summary>
		/// Unregisters itself from the map.
		/// </summary>
		protected override void UnregisterFromMap() {
			if (IdentifiableMapObject.IsInPrefabEditor()) {
				return;
			}

			// Only in play mode are the node's waypoint paths removed first. Unregistering then
			// runs in the reverse order of RegisterToMap, with the base call last.
			if (Application.isPlaying) {
				ParentMap.PathManager.RemoveAllPathsForNode(this.mapObjectID, waypointsOnly: true);
			}

			ParentMap.NodeManager.UnregisterMapNode(this);
			base.UnregisterFromMap();
		}
	}
}
