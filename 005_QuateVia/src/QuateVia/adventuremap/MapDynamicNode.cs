/*
 * Forwards clicks on the first MapObjectClickable found on this object or its children to
 * MapNodeManager.NodeActivated with this node; without one, the node never reports activation.
 */
using UnityEngine;
using UnityEngine.Events;

using QuateVia.adventuremap.serialization;


namespace QuateVia.adventuremap
{
	/// <summary>
	/// A dynamic map node component which calls MapNodeManager.NodeActivated on click.
	/// Dynamic map objects are for example used in the adventure map editor to add/save
	/// dynamic nodes to the map.
	/// </summary>
	[SelectionBase]
	[DisallowMultipleComponent]
	public class MapDynamicNode : DynamicMapObject
	{
		private void Start() {
			MapObjectClickable mc = null;

			mc = GetComponentInChildren<MapObjectClickable>();

			if (mc != null) {
				mc.onClick.AddListener(() => {
					MapNodeManager.NodeActivated(this);
				});
			}
		}
	}
}
