/*
 * Drives a level marker from its appear animation, through the level menu, to its removal after
 * completion. Start registers the node with the node manager and plays a delayed grow-and-rise
 * tween. A click shows the radial level menu, and the chosen level is started together with this
 * node. OnLevelComplete shrinks the node and plays effects. When free roaming is restricted it
 * then hides the node for a later RespawnLevelNode; otherwise it deletes the node from the map
 * data and destroys it. The tween IDs, appearAnimPlayed and the hide flag are shared between these
 * steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using QuateVia.levels;
using QuateVia.sound;
using Prime31.GoKitLite;
using UnityEngine.Events;
using UnityEngine.AI;
using System.IO;
using QuateVia.game;
using QuateVia.adventuremap.serialization;

namespace QuateVia.adventuremap
{
	/// <summary>
	/// MapLevelNodes are saveable map objects which represent level markers.
	/// They appear with a smooth tween effect when the level spawns in the map.
	/// 
	/// When you click a MapLevelNode on the map, you are presented with new possible
	/// levels using the RadialLevelMenu.
	/// </summary>
	[DisallowMultipleComponent]
	[RequireComponent (typeof(MapObjectClickable))]
	public class MapLevelNode : MapNodeState, IPathBlockingObject
	{
		public const int LEVEL_CHOICES_TO_REQUEST = 3;

		/// <summary>
		/// Set only after the whole appear sequence has run, and saved. When true, the appear
		/// coroutine exits early if the billboard already sits at the target scale.
		/// </summary>
		[Header("Level node")]
		private bool appearAnimPlayed = false;

		/// <summary>
		/// Tween IDs are 0 while no tween has been started. A nonzero scaleTweenID makes
		/// PlayAppearAnimation exit at once, OnLevelComplete reuses it for the shrink tween, and
		/// RespawnLevelNode zeroes all three IDs.
		/// </summary>
		private int scaleTweenID = 0;

		private int moveTweenID = 0;
	
		private int shadowTweenID = 0;

		[Header("Level complete effect")]
		[SerializeField]
		private ParticleSystem levelCompleteEffect;

		[SerializeField]
		private AudioClip levelCompleteSound;


		/// Network path owner node ID-pair:
		private int ownerPathNodeA = 0;
		private int ownerPathNodeB = 0;

		[Space]
		[SerializeField]
		private UnityEvent onLevelComplete = new UnityEvent();

		public override NodeType Type {
			get { return NodeType.LevelNode; }
		}

		public bool CanRespawn {
			get; set;
		}

	    /// <summary>
	    /// Set when a completed node is hidden rather than destroyed. It is saved from version 2
	    /// on, so a reloaded map hides the node again while RestrictPlayerFreeRoaming is on.
	    /// </summary>
	    private bool shouldDeactivateRespawningLevel = false;

		/// <summary>
		/// Looks the path up by the two stored node IDs on every read. It returns null without an
		/// AdventureMap instance or when no path joins them. The setter keeps only the IDs and
		/// needs a non-null path.
		/// </summary>
		public MapPath OwnerPath {
			get {
				MapPath path = null;

				if (AdventureMap.HasInstance) {
					path = AdventureMap.Instance.PathManager.GetPathBetween(ownerPathNodeA, ownerPathNodeB);
				}
				return path;
			}
			set {
				this.ownerPathNodeA = value.fromID;
				this.ownerPathNodeB = value.toID;

			}
		}


		/// <summary>
		/// Start is called on the frame when a script is enabled just before
		/// any of the Update methods is called the first time.
		/// 
		/// Registers this node in the AdventureMap.NodeManager.
		/// </summary>
		private void Start() {
			float moveDelay = 0;

			if (AvatarNavigator.HasInstance) {
				moveDelay = (AvatarNavigator.Instance.transform.position - transform.position).magnitude;
			}

			// The delay grows with distance from the avatar: at 20 units it is 0.5 + 20 * 0.1 =
			// 2.5 seconds, so nearer nodes appear first.
			StartCoroutine(PlayAppearAnimation(0.5f + moveDelay * 0.1f));

			if (AdventureMap.HasInstance) {
				AdventureMap.Instance.NodeManager.RegisterLevelStarNode(this);
			}
		}


		/// <summary>
		/// Play the coroutine for initial appear animation.
		/// Mostly does a nice scale-up tween effect and moves the display model slightly from beneath the ground.
		/// </summary>
		/// <returns>The appear animation.</returns>
		private IEnumerator PlayAppearAnimation(float delay) {
			if (scaleTweenID != 0) {
				yield break;
			}

			shouldDeactivateRespawningLevel = false;

			MapBillboard billboard = GetComponent<MapBillboard>();
			Vector3 targetScale = new Vector3(5.183008f, 5.183008f, 5.183008f);

			if (appearAnimPlayed && (billboard.billboard.localScale - targetScale).sqrMagnitude < 0.001f) {
				yield break;
			}

			// Only the first run shrinks the billboard and shadow and sinks the billboard 2 units,
			// so the tweens below grow it back and raise it to its local origin. A repeat run
			// tweens from the current pose.
			if (!appearAnimPlayed) {
				// reset before animating
				billboard.billboard.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
				billboard.shadow.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
				billboard.billboard.transform.localPosition = billboard.billboard.localPosition + new Vector3(0.0f, -2.0f, 0.0f);
			}

			yield return new WaitForSeconds(delay);

			scaleTweenID = GoKitLite.instance
				.scaleTo(billboard.billboard, 1.0f, targetScale)
				.setEaseFunction(GoKitLiteEasing.Back.EaseOut)
				.getId();
	
			shadowTweenID = GoKitLite.instance
				.scaleTo(billboard.shadow.transform, 1.0f, new Vector3(0.1579476f, 0.1579476f, 0.1579476f))
				.setEaseFunction(GoKitLiteEasing.Back.EaseOut)
				.getId();

			moveTweenID = GoKitLite.instance
				.localPositionTo(billboard.billboard, 0.7f, new Vector3(0.0f, 0.0f, 0.0f))
				.setEaseFunction(GoKitLiteEasing.Back.EaseOut)
				.getId();

			yield return new WaitForSeconds(1.0f);

			appearAnimPlayed = true;
		}


		/// <summary>
		/// Unregisters itself on destroy.
		/// </summary>
		private void OnDestroy() {
			if (AdventureMap.HasInstance) {
				AdventureMap.Instance.NodeManager.UnregisterLevelStarNode(this);
			}
			if (GoKitLite.HasInstance) {
				if (scaleTweenID != 0) {
					GoKitLite.instance.stopTween(scaleTweenID);
				}
				if (shadowTweenID != 0) {
					GoKitLite.instance.stopTween(shadowTweenID);
				}
				if (moveTweenID != 0) {
					GoKitLite.instance.stopTween(moveTweenID);
				}
			}
		}


		/// <summary>
		/// Called from a MapObjectClickable component's click event.
		/// Presents the new levels with a radial menu system.
		/// </summary>
		public void ShowLevelMenu() {
			if (!AdventureMapLevelSelector.HasInstance) {
				Debug.LogError("No AdventureMapLevelSelector!");
				return;
			}

			// A null or empty result shows no menu. The callback passes the chosen level together
			// with this node to StartLevelNode.
			List<GameLevel> nextPossibleLevels = AdventureState.Instance.GetNextPlayLevels(LEVEL_CHOICES_TO_REQUEST);

			if (nextPossibleLevels == null || nextPossibleLevels.Count <= 0) {
				Debug.LogWarning("No available levels to play?");
				return;
			}

			AdventureMapLevelSelector.Instance.radialLevelMenu.PresentLevels(
				nextPossibleLevels,
				delegate(GameLevel nextLevel) {
					AdventureMapLevelSelector.Instance.StartLevelNode(nextLevel, this);
				},
				transform.position,
				AdventureMap.Instance.MapCamera
			);
		}

		internal void OnLevelComplete() {
			MapObjectClickable mc = GetComponent<MapObjectClickable>();

			if (mc != null) {
				mc.enabled = false;
			}

			// The shrink starts after 0.4 seconds and lasts 0.75, ending at 1.15 seconds. The
			// effects routine fires at 1.05 seconds, just before the node vanishes. Clicking is
			// disabled first so the node can't be chosen again meanwhile.
			GoKitLite.Tween tween = GoKitLite.instance
			   .scaleTo(transform, 0.75f, new Vector3(0.001f, 0.001f, 0.001f))
			   .setDelay(0.4f)
			   .setEaseFunction(GoKitLiteEasing.Back.EaseIn);

			scaleTweenID = tween.getId();

			StartCoroutine(LevelCompleteEffectsRoutine(1.05f));
			if (onLevelComplete != null) {
				onLevelComplete.Invoke();
			}
			// With restricted roaming, the node is kept but deactivated when the tween ends, so
			// RespawnLevelNode can bring it back. Otherwise its map record is deleted at once and
			// the object is destroyed when the tween ends.
			if (game.GameSettings.adventureMapSettings.RestrictPlayerFreeRoaming) {
				shouldDeactivateRespawningLevel = true;
				tween.setCompletionHandler((t) => { t.gameObject.SetActive(false); });
			} else {
				AdventureMap.Instance.DeleteMapObject(GetComponent<IdentifiableMapObject>().mapObjectID);
				tween.setCompletionHandler((t) => { Destroy(t.gameObject); });                
			}           
		}

		private IEnumerator LevelCompleteEffectsRoutine(float delay) {
			yield return new WaitForSeconds(delay);

			if (levelCompleteSound != null) {
				SoundEngine.Instance.Play(levelCompleteSound);
			}
			if (levelCompleteEffect != null) {
				ParticleSystem effect = GameObject.Instantiate(levelCompleteEffect);
				effect.transform.position = GetComponent<MapBillboard>().billboard.position;
			}
		}

		/// <summary>
		/// Disabling the NavMeshObstacle lets navmesh agents pass this node, which
		/// BlocksPathUntilActivated reports as blocking until then.
		/// </summary>
		public void UnblockPath() {
			NavMeshObstacle obstacle = GetComponent<NavMeshObstacle>();

			if (obstacle != null) {
				obstacle.enabled = false;
			}
		}

		/// <summary>
		/// Re-enables the level node and resets the state
		/// </summary>
		public void RespawnLevelNode() {

			// Reset the node to full scale
			transform.localScale = Vector3.one;

			// Reset component activation
			NavMeshObstacle obstacle = GetComponent<NavMeshObstacle>();

			if (obstacle != null) {
				obstacle.enabled = true;
			}

			MapObjectClickable mc = GetComponent<MapObjectClickable>();

			if (mc != null) {
				mc.enabled = true;
			}

			CanRespawn = false;

			// Start the animation again
			gameObject.SetActive(true);
			shouldDeactivateRespawningLevel = false;
			appearAnimPlayed = false;
			// Zeroing the IDs and clearing appearAnimPlayed lets PlayAppearAnimation pass both
			// early exits and replay the full sink-and-grow sequence. The object is activated
			// first because Unity can't start a coroutine on an inactive object.
			scaleTweenID = moveTweenID = shadowTweenID = 0;

			StartCoroutine(PlayAppearAnimation(0));

		}

		public bool BlocksPathUntilActivated() {
			return true;
		}


		public override bool PostponeLevelCreation() {
			return true;
		}
		public override byte[] SerializeBytes() {
			using (MemoryStream memStream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(memStream)) {
   				// Version 2 layout, 11 bytes: the version byte, appearAnimPlayed, the two 32-bit
   				// owner node IDs, then shouldDeactivateRespawningLevel.
   				writer.Write((byte)2); // version
				writer.Write(appearAnimPlayed);
				writer.Write(ownerPathNodeA);
				writer.Write(ownerPathNodeB);
                writer.Write(shouldDeactivateRespawningLevel);
                return memStream.ToArray();
			}
		}


		public override void DeserializeBytes(byte[] bytes) {
			// Fields missing from older data keep these defaults. A single byte is the oldest
			// form, holding only appearAnimPlayed with no version, and it returns before
			// registering, scaling or animating. Version 0 holds the flag, version 1 adds the
			// owner IDs and version 2 adds the hide flag.
			this.ownerPathNodeA = 0;
			this.ownerPathNodeB = 0;
            shouldDeactivateRespawningLevel = false;
			if (bytes.Length == 1) {
				this.appearAnimPlayed = (bytes[0] == 1);
				return;
			}
			using (MemoryStream memStream = new MemoryStream(bytes))
			using (BinaryReader reader = new BinaryReader(memStream)) {
				byte ver = reader.ReadByte();
				this.appearAnimPlayed = reader.ReadBoolean();
				if (ver >= 1) {
					this.ownerPathNodeA = reader.ReadInt32();
					this.ownerPathNodeB = reader.ReadInt32();
				}
                if (ver >= 2) {
                    shouldDeactivateRespawningLevel = reader.ReadBoolean();
                }
            }
			if (AdventureMap.HasInstance) {
				AdventureMap.Instance.NodeManager.RegisterLevelStarNode(this);
			}

			// Fix scale
			if (transform.localScale.magnitude < 0.9f) {
				// Vector3.one has a magnitude of about 1.73, so this catches a node saved while
				// shrunk, such as at the 0.001 scale left by OnLevelComplete, and restores full
				// size.
				transform.localScale = new Vector3(1, 1, 1);
			}
            
            
            //Deactive continuous level paths
            if (shouldDeactivateRespawningLevel && game.GameSettings.adventureMapSettings.RestrictPlayerFreeRoaming) {
                gameObject.SetActive(false);
            }
            

            // The appear coroutine is started only on an active object, since a node hidden just
            // above can't run coroutines.
            if (gameObject.activeSelf) {
				StartCoroutine(PlayAppearAnimation(0));
			}
		}
	}

}
