/*
 * Abstract base for saved node components: each subclass must supply a NodeType and its own byte
 * serialization. OnActivate raises the inspector-set onActivate event unless a subclass overrides
 * it, and PostponeLevelCreation defaults to false.
 */
using UnityEngine.Events;
using QuateVia.adventuremap.serialization;


namespace QuateVia.adventuremap
{
	/// <summary>
	/// MapNodeState is the abstract superclass of components which need
	/// to be serialized and deserialized via IdentifiableMapObject and MapGenerator.
	/// 
	/// This is a bit ugly, but it allows for MapNodeState components (saveable but abstract)
	/// to be completely configured on the Unity editor before being saved by serialization.
	/// It also helps to separate all things related to MapNode and its specific states.
	/// </summary>
	public abstract class MapNodeState : SaveableScript
	{
		public UnityEvent onActivate;


		public virtual void OnActivate()
		{
			if (onActivate != null)
			{
				onActivate.Invoke();
			}
		}

		/// <summary>
		/// Level and portal nodes override this to return true, and pet nodes return true once
		/// opened.
		/// </summary>
		public virtual bool PostponeLevelCreation() {
			return false;
		}

		/// <summary>
		/// The NodeType which is serialized along with the MapState.
		/// This is used to check what kind of node should be created
		/// by the MapGenerator.
		/// </summary>
		/// <value>The type.</value>
		public abstract NodeType Type { get; }

		public abstract override byte[] SerializeBytes();

		public abstract override void DeserializeBytes(byte[] bytes);
	}
}
