/*
 * Gives an object a disc-shaped walkable area that is included when the adventure map's nav mesh
 * is built. The disc is found under the object or loaded from Resources, placed at the object's
 * position minus any PlaceOnTerrain offset, and kept hidden except when the path manager's
 * collect-surfaces event switches it on. Whether the area exists is saved with the map, and
 * enabling it rebakes the nav mesh if one is already baked.
 */
using System.IO;
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
	/// <summary>
	/// Adds a walkable area for the object.
	/// Used, for example, on speakeasy cabinets to make them reachable from everywhere.
	/// </summary>
	[DisallowMultipleComponent]
	public class NavMeshSpace : SaveableScript
	{
		[Tooltip("If true, nav mesh disc will be instantiated around the object, resulting in walkable area that allows the avatar to go around.")]
		public bool makeNavMeshSpace = true;
		[Tooltip("Used to scale the nav mesh walkable area around the object.")]
		public float navMeshDiscScale = 1f;

		GameObject navMeshDisc;

		/// <summary>
		/// Does nothing when the value is unchanged. Turning the area off unsubscribes the disc
		/// from the collect event; bakeNavMesh decides whether the nav mesh is rebuilt now.
		/// </summary>
		public void SetMakeNavMeshSpace(bool value, bool bakeNavMesh)
		{
			if (makeNavMeshSpace != value)
			{
				makeNavMeshSpace = value;
				// don't listen to events if we don't make the space
				if (!value)
					MapPathManager.OnNavMeshCollectSurfaces -= ToggleNavMeshDisc;
				else
					EnableSpace();
				if (bakeNavMesh)
					AdventureMap.Instance.PathManager.BakeNavMesh(0.5f);
			}
		}
		
		void Awake()
		{
			EnableSpace();
		}

		public void OnEnable()
		{
			EnableSpace();
		}

		void EnableSpace()
		{
			if (makeNavMeshSpace)
			{
				if (navMeshDisc == null)
					navMeshDisc = GameObjectExtensions.FindApproximate(transform, "NavMeshDisc");
				if (navMeshDisc == null)
					navMeshDisc = Instantiate(Resources.Load<GameObject>("NavMeshDisc"));
				if (navMeshDisc != null)
				{
					var t = navMeshDisc.transform;
					// Uniform scale of 1.25 × navMeshDiscScale, e.g. 2 gives 2.5.
					var scale = Vector3.one * 1.25f * navMeshDiscScale;
					var position = transform.position;
					var place = GetComponent<PlaceOnTerrain>();
					if (place != null)
						position -= place.offset;
					t.position = position;
					t.localScale = scale;
					// Parented keeping its world position, so the placement computed above stays.
					t.SetParent(transform, true);
					ToggleNavMeshDisc(false);
					// EnableSpace runs from Awake, OnEnable and loading, so the handler is removed
					// before being added to keep a single subscription.
					MapPathManager.OnNavMeshCollectSurfaces -= ToggleNavMeshDisc;
					MapPathManager.OnNavMeshCollectSurfaces += ToggleNavMeshDisc;
				}
				if (AdventureMap.Instance.PathManager.NavMeshBaked())
					AdventureMap.Instance.PathManager.BakeNavMesh(0.5f);
			}
		}

		void OnDestroy()
		{
			MapPathManager.OnNavMeshCollectSurfaces -= ToggleNavMeshDisc;
		}

		void ToggleNavMeshDisc(bool visible)
		{
			// Showing the disc needs makeNavMeshSpace; hiding is always allowed.
			if (makeNavMeshSpace || !visible)
			{
				if (navMeshDisc != null)
					navMeshDisc.SetActive(visible);
			}
		}
		
		public override byte[] SerializeBytes()
		{
			using (var mStream = new MemoryStream())
			{
				using (var writer = new BinaryWriter(mStream))
				{
					// Layout: a zero byte, then the makeNavMeshSpace flag; DeserializeBytes reads
					// them in the same order.
					writer.Write((byte) 0);
					writer.Write(makeNavMeshSpace);
				}
				return mStream.ToArray();
			}
		}
		
		public override void DeserializeBytes(byte[] bytes)
		{
			using (var mStream = new MemoryStream(bytes))
			{
				using (var reader = new BinaryReader(mStream))
				{
					reader.ReadByte();
					makeNavMeshSpace = reader.ReadBoolean();
					if (makeNavMeshSpace)
						EnableSpace();
				}
			}
		}
	}
}
