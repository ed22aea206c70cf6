/*
 * Moves the player between maps. A Start portal leads back to the previous map and any other type
 * to the next one, both through AdventureMapLevelSelector. The portal type is saved as a single
 * byte and also selects which of the two visual objects is shown. A Start portal is deactivated on
 * load when the map history has no earlier map. An End portal's visuals turn to face the avatar
 * every frame.
 */
using UnityEngine;

using QuateVia.adventuremap.serialization;

namespace QuateVia.adventuremap
{
	/// <summary>
	/// MapPortalNode is used to move between different maps.
	/// When the player steps within its navmesh trigger, the MapNodeManager calls
	/// OnActivate, which brings up the portal opening UI asking if the player wants
	/// to proceed or stay.
	/// 
	/// GotoNextMap and GotoPreviousMap are used in animations to actually perform the
	/// jump to next/previous map, through AdventureMapLevelSelector.
	/// </summary>
	[DisallowMultipleComponent]
	public class MapPortalNode : MapNodeState
	{
		/// <summary>
		/// Stored as one byte by SerializeBytes, so the values are 0, 1 and 2. Random shows neither
		/// visual and acts as an End portal when activated.
		/// </summary>
		public enum PortalType
		{
			Random = 0,
			Start,
			End,
		}

		[Header("Portal node")]
		public PortalType portalType;

		[SerializeField]
		private GameObject startPortalVisuals;
		[SerializeField]
		private GameObject endPortalVisuals;


		public override NodeType Type
		{
			get { return NodeType.PortalNode; }
		}


		private void Start() {
			SetPortalType(portalType);
		}

		public override void OnActivate()
		{
			// Only a Start portal is checked against the free-roaming restriction; when
			// HandleRestriction returns true, the trip back is cancelled.
			if (portalType == PortalType.Start) {
				if (game.GameSettings.adventureMapSettings.RestrictPlayerFreeRoaming) {
					if (LimitExtraActivitiesHandler.HandleRestriction()) {
						return;
					}
				}
			}
			if (!AdventureMapLevelSelector.HasInstance) {
				Debug.LogError("Couldn't find adventure map level selector!?");
				return;
			} else {
				if (portalType == PortalType.Start) {
					AdventureMapLevelSelector.Instance.GotoPreviousMap(transform.position);
				} else {
					AdventureMapLevelSelector.Instance.GotoNextMap(transform.position);
				}
			}
		}

		public override bool PostponeLevelCreation() {
			return true;
		}

		/// <summary>
		/// Sets the type of the portal.
		/// Sets the visibility of the models used for portalling on rotation.
		/// </summary>
		/// <param name="type">Type.</param>
		public void SetPortalType(PortalType type) {
			portalType = type;

			if (startPortalVisuals != null) {
				startPortalVisuals.SetActive(type == PortalType.Start);
			}
			if (endPortalVisuals != null) {
				endPortalVisuals.SetActive(type == PortalType.End);
			}
		}


		/// <summary>
		/// Serializes the portal type to byte array
		/// </summary>
		/// <returns>The bytes.</returns>
		public override byte[] SerializeBytes() {
			return new byte[] {
				(byte)portalType
			};
		}

		/// <summary>
		/// Deserialize the portal type from the given byte array.
		/// Do some additional checks fro starting portals, because
		/// maps might not have the rest of the index correctly loaded
		/// yet.
		/// </summary>
		/// <param name="bytes">Bytes.</param>
		public override void DeserializeBytes(byte[] bytes) {
			// Only the first byte is read. A portal deactivated below gets no Start or Update
			// calls while inactive.
			SetPortalType((PortalType)bytes[0]);

			if (gameObject.activeSelf
				&& portalType == PortalType.Start
				&& !AdventureState.Instance.HasEarlierMapHistory
			) {
				// No earlier maps in the map history, so there is
				// nowhere to go back to
				if (Game.IsDebugBuild) {
					Debug.Log("Deactivating portal " + gameObject + ", no earlier maps in map history..");
				}
                
                gameObject.SetActive(false);
			}

		}


		public void Update() {
			if (portalType == PortalType.End && endPortalVisuals != null) {
				// An AvatarNavigator instance is needed while an End portal with visuals is
				// active.
				endPortalVisuals.transform.LookAt(AvatarNavigator.Instance.transform);
			}
		}
	}
}
