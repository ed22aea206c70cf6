/*
 * Builds a dressable character at start-up. It picks the legacy or newer body model, instantiates
 * it under this object, finds its bones and head parts, and wires up the animator and eye
 * follower. Clothing comes from the customization's equipped IDs and the itemsToWear list and goes
 * through WearItem, which instantiates each item, parents it to a bone, evicts items that clash
 * with it and refills emptied base slots with defaults. Hats and hair are then reconciled by
 * clipping or blend shapes, and a raycast seats the hat. Colour passes reuse one shared renderer
 * list, and changes requested while the component is disabled are recorded as pending flags and
 * replayed in OnEnable.
 */
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.player;

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;

namespace QuateVia.avatar
{
	/// <summary>
	/// Base for avatars whose avatarCustomization must already be set when this Awake runs, because
	/// Awake reads its head, ears and brows indices and subscribes to its gender and colour events.
	/// </summary>
	[SelectionBase]
	public abstract class BaseAvatar : MonoBehaviour
	{
		/// <summary>
		/// Automatic is resolved in ChooseAvatarModelToUse, so after Awake the field holds
		/// LegacyAvatar or NewAvatar.
		/// </summary>
		public enum AvatarModelType : int
		{
			Automatic = 0,
			LegacyAvatar = 1,
			NewAvatar = 2,
		}

		/// <summary>
		/// Pending work recorded while the component is disabled. Colors has the value 3, which is
		/// Gender and Items combined, so a test for the Gender or the Items bit also succeeds once
		/// Colors has been marked.
		/// </summary>
		[FlagsAttribute]
		protected enum UpdateType : int
		{
			None = 0,
			Gender = 1,
			Items = 2,
			Colors = 3,
		}

		/// <summary>
		/// Matches the signature of UpdateGender and UpdateColors, so both can be subscribed
		/// directly to the customization's events.
		/// </summary>
		public delegate void AvatarChangedListener(bool updateColors);
		/// <summary>
		/// Called with true from WearItem and false from UnWearItem, and only when those calls pass
		/// saveToProfile.
		/// </summary>
		public delegate void ItemEquipListener(WearableItem item, bool equipped);

		/// <summary>
		/// Blend shape indices on the legacy head mesh; UpdateGender drives Girl to 0 for male and
		/// to 100 otherwise.
		/// </summary>
		public enum Morphs : int
		{
			EyesClosed = 0,
			MouthOpen = 1,
			Happy = 2,
			Sad = 3,
			Angry = 4,
			Girl = 5
		}

		[SerializeField]
		[Tooltip("Avatar model to instantiate: old legacy avatar or the new avatar. Automatic uses GameSettings to decide.")]
		protected AvatarModelType avatarModelType = AvatarModelType.Automatic;
		/// <summary>
		/// The instantiated body prefab, a child of this object; every bone and part lookup
		/// searches under it.
		/// </summary>
		private GameObject modelInstance;

		[SerializeField]
		[FormerlySerializedAs("animationController")]
		[Header("Animator controllers")]
		protected RuntimeAnimatorController animatorController;

		[SerializeField]
		[Tooltip("Override animator controller for the new avatar, if needed. Uses the default controller above if not set.")]
		protected RuntimeAnimatorController newAnimControllerOverride;

		[Header("Wearable Items")]
		public List<GameObject> itemsToWear;
		[BitMask]
		public AvatarSlot forbiddenSlots;

		/// <summary>
		/// One worn item per slot, keyed by the item's own slot. An item can still cover further
		/// slots through UsedSlots, which WearItem and SetDefaultSlot check for overlap.
		/// </summary>
		protected Dictionary<AvatarSlot, WearableItem> equippedItemsVisible = new Dictionary<AvatarSlot, WearableItem>(new AvatarSlotComparer());
		/// <summary>
		/// All AvatarSlot values, cached in Awake and used to walk the slot bits in
		/// ClearEquippedItems and WearItem.
		/// </summary>
		protected AvatarSlot[] avatarSlotValues;
		/// <summary>
		/// Scratch list shared by LoadMeshRenderers, GetBounds, SetItemColors and the legacy cloth
		/// path, so each of them overwrites whatever the previous call left in it.
		/// </summary>
		private List<Renderer> renderers = new List<Renderer>();

		/// <summary>
		/// Slots collected during the overlap scan in WearItem and removed only after the scan
		/// finishes, since unwearing changes equippedItemsVisible.
		/// </summary>
		private List<AvatarSlot> removeSlots;
		private GameObject headBone;
		private GameObject hipBone;
		private GameObject leftHandBone;
		private GameObject rightHandBone;
		private GameObject rightFootBone;
		private GameObject leftFootBone;
		private GameObject leftPupil;
		private GameObject rightPupil;

		/// <summary>
		/// feetModel and handsModel exist only on the legacy model, and bodyModel only on the new
		/// one; the unused ones stay null, which GetBounds treats as empty.
		/// </summary>
		private GameObject headModel;
		private GameObject feetModel; //legacy avatar
		private GameObject handsModel;
		private GameObject bodyModel; //new avatar

		/// <summary>
		/// Each update method resets this to None after running, and ORs in a flag when it is
		/// called while the component is disabled.
		/// </summary>
		protected UpdateType updated;

		/// <summary>
		/// Created lazily as a convex mesh collider on the head bone the first time a hat is
		/// seated, and kept disabled outside that raycast.
		/// </summary>
		private Collider headCollider;
		/// <summary>
		/// Collider of the worn hair item, cleared when hair is removed; like headCollider, it is
		/// switched on only for the duration of the hat raycast.
		/// </summary>
		private Collider hairCollider;
		/// <summary>
		/// Added to this object the first time a hat and hair combination needs mesh clipping.
		/// </summary>
		private HairClipper hairClipper;

		protected IAvatarCustomization avatarCustomization;
		protected NewAvatarCustomization newAvatarCustomization;

		/// <summary>
		/// Never invoked when saveToProfile is false, so default and pending items are worn without
		/// notifying it.
		/// </summary>
		protected ItemEquipListener itemEquipListener;

		public bool IsNewAvatarModel { get { return avatarModelType == AvatarModelType.NewAvatar; } }
		public GameObject ModelInstance { get { return modelInstance; } }

		private Animator animator;


		/// <summary>
		/// Loaded in ChooseAvatarModelToUse and cast to the legacy or the new resources type
		/// according to avatarModelType.
		/// </summary>
		protected BaseAvatarResources avatarResources;
		/// <summary>
		/// Produced by ApplyMaterials for the new model. UpdateSkinColor writes the three skin
		/// shades into it, and OnDestroy destroys it.
		/// </summary>
		protected Material newSkinMaterial;
		/// <summary>
		/// Skin colour cards, loaded only for the new model and passed to ChooseNearestSkinColor so
		/// they are not fetched again on every colour update.
		/// </summary>
		private List<ColorCardInfo> skinColors;

		/// <summary>
		/// Builds the model and then runs the first full refresh. Setting updated to Colors before
		/// calling UpdateGender makes its Items test pass, so that first UpdateGender also wears
		/// profile and default items and applies colours. If the component is disabled at this
		/// point, UpdateGender only ORs in Gender, and the work happens in OnEnable.
		/// </summary>
		protected virtual void Awake()
		{
			avatarSlotValues = Enum.GetValues(typeof(AvatarSlot)) as AvatarSlot[];
			removeSlots = new List<AvatarSlot>();

			avatarResources = ChooseAvatarModelToUse();
			modelInstance = GameObject.Instantiate(avatarResources.modelPrefab);
			modelInstance.name = "AvatarModel";
			modelInstance.SetLayerRecursively(gameObject.layer);
			// Assigning the parent keeps the world transform, so local scale, position and
			// rotation are reset afterwards to place the model exactly on this object at the
			// prefab's own scale.
			modelInstance.transform.parent = transform;
			modelInstance.transform.localScale = avatarResources.modelPrefab.transform.localScale;
			modelInstance.transform.localPosition = Vector3.zero;
			modelInstance.transform.localRotation = Quaternion.identity;

			animator = modelInstance.GetComponent<Animator>();
			if (animator == null)
			{
				animator = modelInstance.AddComponent<Animator>();
			}
			animator.runtimeAnimatorController = animatorController;
			animator.avatar = avatarResources.animatorAvatar;
			// With root motion off, animations never move this object; CullUpdateTransforms skips
			// transform updates while the model is off screen.
			animator.applyRootMotion = false;
			animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;

			if (avatarModelType == AvatarModelType.NewAvatar)
			{
				if (newAnimControllerOverride != null)
				{
					animator.runtimeAnimatorController = newAnimControllerOverride;
				}
				skinColors = ColorsMap.Instance.GetColors(ColorType.Skin);

				((NewAvatarResources)avatarResources).ApplyMaterials(modelInstance, out newSkinMaterial);
				// ApplyMaterials has just produced the skin material; the NewAvatarCustomization
				// under the model selects which head, ears and brows variant is active.
				NewAvatarCustomization nac = modelInstance.GetComponentInChildren<NewAvatarCustomization>();
				newAvatarCustomization = nac;

				int head = (int)avatarCustomization.HeadModel;
				int ears = (int)avatarCustomization.EarsModel;
				int brows = (int)avatarCustomization.EyeBrowsModel;
				// A test player whose type is exactly PlayerAvatar and whose three indices are all
				// 0 gets random variants. Integer Random.Range excludes its upper bound, so heads
				// and brows span 0 to 5 and ears span 0 to 4.
				if (PlayerHandler.IsTestPlayerSelected && GetType() == typeof(PlayerAvatar) && head == 0 && ears == 0 && brows == 0)
				{
					head = UnityEngine.Random.Range(0, 6);
					ears = UnityEngine.Random.Range(0, 5);
					brows = UnityEngine.Random.Range(0, 6);
					if (Game.IsDebugBuild) Debug.Log("Randomizing test player head..");
				}

				nac.ActivateHead(head);
				nac.ActivateEars(ears);
				nac.ActivateBrows(brows);

				// The legacy expression component is disabled and removed at once with
				// DestroyImmediate, so nothing else can find it later in this frame.
				AvatarExpressions exp = GetComponent<AvatarExpressions>();
				if (exp != null)
				{
					exp.enabled = false;
					DestroyImmediate(exp);
				}

				// NewAvatarExpressions receives the meshes of the head and brows chosen just
				// above.
				NewAvatarExpressions nae = GetComponent<NewAvatarExpressions>();
				if (nae != null)
				{
					nae.SetupSkins(nac.GetActiveHead().GetComponent<SkinnedMeshRenderer>(), nac.GetActiveBrows().GetComponent<SkinnedMeshRenderer>());
				}

				// These bone names belong to the new rig, and the legacy branch looks up its own
				// names for the same roles. Every later method reaches bones only through these
				// fields.
				headBone = modelInstance.transform.FindTransformInChildren("head").gameObject;
				hipBone = modelInstance.transform.FindTransformInChildren("hip").gameObject;
				headModel = nac.GetActiveHead();
				bodyModel = nac.body;
				feetModel = null;
				handsModel = null;
				leftHandBone = modelInstance.transform.FindTransformInChildren("palm.L").gameObject;
				rightHandBone = modelInstance.transform.FindTransformInChildren("palm.R").gameObject;
				leftFootBone = modelInstance.transform.FindTransformInChildren("foot.L").gameObject;
				rightFootBone = modelInstance.transform.FindTransformInChildren("foot.R").gameObject;
				// The pupils are the first two entries of the eyes array, left then right.
				leftPupil = nac.eyes[0];
				rightPupil = nac.eyes[1];

				//old legacy eye follower
				EyeFollower follower = GetComponent<EyeFollower>();
				// The vertical limit is replaced with the new model's value only when it is
				// positive, so a follower configured with zero or less keeps its setting.
				if (follower != null && follower.eyeVerticalLimit > 0f)
				{
					follower.eyeVerticalLimit = nac.GetEyeVerticalLimit();
				}
			}
			else if (avatarModelType == AvatarModelType.LegacyAvatar)
			{
				// Legacy rig lookups; Root serves as the hip bone and the index finger bones act
				// as hand anchors.
				headBone = modelInstance.transform.FindTransformInChildren("Head").gameObject;
				hipBone = modelInstance.transform.FindTransformInChildren("Root").gameObject;
				headModel = modelInstance.transform.FindTransformInChildren("HeadModel").gameObject;
				feetModel = modelInstance.transform.FindTransformInChildren("Feet").gameObject;
				handsModel = modelInstance.transform.FindTransformInChildren("Hands").gameObject;
				bodyModel = null;
				leftHandBone = modelInstance.transform.FindTransformInChildren("LeftHandIndex2").gameObject;
				rightHandBone = modelInstance.transform.FindTransformInChildren("RightHandIndex2").gameObject;
				leftFootBone = modelInstance.transform.FindTransformInChildren("LeftFoot").gameObject;
				rightFootBone = modelInstance.transform.FindTransformInChildren("RightFoot").gameObject;
				leftPupil = modelInstance.transform.FindTransformInChildren("left_pupil").gameObject;
				rightPupil = modelInstance.transform.FindTransformInChildren("right_pupil").gameObject;

				//old head model
				modelInstance.transform.FindTransformInChildren("MicroMaleOriginal").gameObject.SetActive(false);

				//eyes
				Renderer lr = leftPupil.GetComponent<Renderer>();
				// Both pupils get the legacy pupil material, and neither casts nor receives
				// shadows.
				lr.material = ((LegacyAvatarResources)avatarResources).pupilMaterial;
				lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				lr.receiveShadows = false;
				Renderer rr = rightPupil.GetComponent<Renderer>();
				rr.material = ((LegacyAvatarResources)avatarResources).pupilMaterial;
				rr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				rr.receiveShadows = false;

				//hide everything except body + head
				for (int i = 0; i < modelInstance.transform.childCount; i++)
				{
					// Only direct children are visited. Everything except Root and HeadModel is
					// switched off, and the cloth meshes among them are switched back on by
					// WearItem through GetClothModel.
					GameObject child = modelInstance.transform.GetChild(i).gameObject;
					if (child.name != "Root" && child.name != "HeadModel")
					{
						child.SetActive(false);
					}
				}
				// Destroyed with the deferred Destroy, so it disappears at the end of the frame.
				GameObject.Destroy(modelInstance.transform.FindTransformInChildren("morphtargets").gameObject);

				// NewAvatarExpressions is removed for the legacy model, just as AvatarExpressions
				// is removed in the new-model branch.
				NewAvatarExpressions nae = GetComponent<NewAvatarExpressions>();
				if (nae != null)
				{
					DestroyImmediate(nae);
				}
			}

			// Wiring shared by both models. eyeHeight is the world-space vertical offset of the
			// left pupil above the head bone right now; for example, a pupil at y 1.42 and a head
			// bone at y 1.30 give 0.12.
			EyeFollower eyeFollower = GetComponent<EyeFollower>();
			if (eyeFollower != null)
			{
				eyeFollower.leftEye = leftPupil.transform;
				eyeFollower.rightEye = rightPupil.transform;
				eyeFollower.head = headBone.transform;
				eyeFollower.headModel = headModel;
				eyeFollower.eyeHeight = leftPupil.transform.position.y - headBone.transform.position.y;
			}

			if (animator.runtimeAnimatorController == null)
			{
				Debug.LogError("No animator controller for the avatar!", gameObject);
			}

			updated = UpdateType.Colors;
			UpdateGender();
			// OnDestroy undoes these subscriptions. Delegates built from the same target and
			// method compare equal, so removing a freshly created delegate there detaches these
			// ones.
			avatarCustomization.genderChangedListener += new AvatarChangedListener(UpdateGender);
			avatarCustomization.colorChangedListener += new AvatarChangedListener(UpdateColors);
		}

		/// <summary>
		/// Replays at most one pending update, checking Gender, then Items, then Colors. The chosen
		/// handler calls whatever else it needs; for example, UpdateGender runs
		/// UpdateItemsAndColors when the Items bit is set. Because Colors is 3, a Colors mark also
		/// carries the Gender bit and is handled by the first branch, while the Items mark from
		/// UpdateColors (value 2) reaches UpdateItemsAndColors.
		/// </summary>
		protected virtual void OnEnable()
		{
			//Fixes the avatar if new body parts were added at runtime while the avatar was disabled
			UpdateType flag = UpdateType.Gender;
			if ((updated & flag) == flag)
			{
				UpdateGender();
			}
			else
			{
				flag = UpdateType.Items;
				if ((updated & flag) == flag)
				{
					UpdateItemsAndColors();
				}
				else
				{
					flag = UpdateType.Colors;
					if ((updated & flag) == flag)
					{
						UpdateColors();
					}
				}
			}
		}

		/// <summary>
		/// For each clip on layer 0 whose lower-cased name contains idle and that also exists as a
		/// state, the clip is restarted at an offset of its length times a random value between 0
		/// and 1, so avatars spawned together do not idle in step.
		/// </summary>
		protected virtual void Start()
		{
			//randomize idle starting frame
			AnimatorClipInfo[] ai = animator.GetCurrentAnimatorClipInfo(0);
			if (ai != null)
			{
				foreach (AnimatorClipInfo clip in ai)
				{
					if (clip.clip.name.ToLowerInvariant().IndexOf("idle") >= 0)
					{
						if (animator.HasState(0, Animator.StringToHash(clip.clip.name)))
						{
							animator.Play(clip.clip.name, 0, clip.clip.length * UnityEngine.Random.Range(0f, 1f));
						}
					}
				}
			}
		}

		/// <summary>
		/// Detaches from the customization events so they stop calling into this avatar, and
		/// destroys newSkinMaterial when one was set.
		/// </summary>
		private void OnDestroy()
		{
			if (avatarCustomization != null)
			{
				avatarCustomization.genderChangedListener -= new AvatarChangedListener(UpdateGender);
				avatarCustomization.colorChangedListener -= new AvatarChangedListener(UpdateColors);
			}

			if (newSkinMaterial != null)
			{
				GameObject.Destroy(newSkinMaterial);
			}
		}

		/// <summary>
		/// When disabled, it only marks Colors, which OnEnable handles through its Gender branch.
		/// Otherwise it rebuilds all items without an internal colour pass, applies colours once if
		/// asked, and resets every pending flag, including the Items flag that SetupItems has just
		/// set.
		/// </summary>
		public void UpdateItemsAndColors(bool updateColors = true)
		{
			if (!enabled)
			{
				updated |= UpdateType.Colors;
				return;
			}
			SetupItems(false);
			if (updateColors) UpdateColors();
			updated = UpdateType.None;
		}

		/// <summary>
		/// Empties every slot, then queues profile items at the front of itemsToWear. Each ID is
		/// inserted at index 0, so IDs 10 then 20 with an inspector entry A give 20, 10, A;
		/// WearPendingItems wears them in that order, so A goes on last and wins any slot clash.
		/// IDs that throw are collected and dropped from the profile list after the loop, because
		/// the list cannot change while foreach walks it.
		/// </summary>
		protected virtual void SetupItems(bool updateColorsImmediately = true)
		{
			ClearEquippedItems();

			List<int> wrongItems = null;
			if (avatarCustomization.GetEquippedItems() != null)
			{
				foreach (int itemID in avatarCustomization.GetEquippedItems())
				{
					try
					{
						GameObject itemPrefab = WearableItems.Instance.GetPrefab(itemID);
						if (itemPrefab != null)
						{
							// An item is skipped when it has no WearableItem, or when all of its
							// slot bits fall inside forbiddenSlots; for example, a hat is skipped
							// when the mask contains hat.
							if (forbiddenSlots != 0)
							{
								WearableItem itemScript = itemPrefab.GetComponent<WearableItem>();
								if (itemScript == null || (forbiddenSlots & itemScript.slot) == itemScript.slot)
								{
									continue;
								}
							}
							itemsToWear.Insert(0, itemPrefab);
						}
					}
					catch (System.Exception e)
					{
						Debug.LogWarning("Got exception while equipping item ID " + itemID + ", ignoring..");
						Debug.LogWarning(e);
						if (wrongItems == null)
						{
							wrongItems = new List<int>();
						}
						wrongItems.Add(itemID);
					}
				}

				if (wrongItems != null && wrongItems.Count > 0)
				{
					foreach (int itemID in wrongItems)
					{
						avatarCustomization.GetEquippedItems().Remove(itemID);
						Debug.Log(" - Unequip missing item " + itemID);
					}
				}
			}

			// Pending items go on first, and defaults then fill only the base slots that are still
			// empty and uncovered, so a default never replaces a chosen item.
			WearPendingItems(false);

			WearDefaultItems(false);

			if (updateColorsImmediately) UpdateColors();
			updated |= UpdateType.Items;
		}

		/// <summary>
		/// Every entry is worn with saveToProfile false, so the profile listener is never told
		/// about these items.
		/// </summary>
		protected void WearPendingItems(bool updateColors = true)
		{
			for (int i = 0; i < itemsToWear.Count; i++)
			{
				GameObject itemGameObject = itemsToWear[i];
				if (itemGameObject != null)
				{
					WearItem(itemGameObject, false, updateColors);
				}
				else
				{
					Debug.LogWarning("Null entry in itemsToWear");
				}
			}
			itemsToWear.Clear();
		}

		/// <summary>
		/// The occupied slots are first folded into a bitmask and then removed by walking the enum
		/// values, because UnWearItem removes dictionary entries and doing so while enumerating
		/// Keys would throw. For example, items in hat and shoes set both bits, and exactly those
		/// two slots are unworn.
		/// </summary>
		public void ClearEquippedItems()
		{
			int bitmask = 0;
			foreach (AvatarSlot s in equippedItemsVisible.Keys) bitmask |= (int)s;

			for (int i = 0; i < avatarSlotValues.Length; i++)
			{
				if ((bitmask & (int)avatarSlotValues[i]) != 0)
				{
					UnWearItem(avatarSlotValues[i], false);
				}
			}
		}

		/// <summary>
		/// Fills hands, feet, hair, shirt and pants in that order; each call does nothing for a
		/// slot that is already filled or covered.
		/// </summary>
		public virtual void WearDefaultItems(bool updateColors = true)
		{
			SetDefaultSlot(AvatarSlot.hands);
			SetDefaultSlot(AvatarSlot.feet);
			SetDefaultSlot(AvatarSlot.hair);
			SetDefaultSlot(AvatarSlot.shirt);
			SetDefaultSlot(AvatarSlot.pants);
			if (updateColors) UpdateColors();
		}

		/// <summary>
		/// Subclasses can supply a hair item ID; 0 means none, and the gender default is then used.
		/// </summary>
		protected virtual int GetDefaultHairID()
		{
			return 0;
		}

		/// <summary>
		/// Does nothing if the slot has its own item, or if any worn item lists the slot in its
		/// UsedSlots, such as a one-piece outfit covering pants. Otherwise hair first asks
		/// GetDefaultHairID, and any slot whose ID is still 0 takes the default for the current
		/// gender. Failures are logged rather than thrown, so one bad default does not stop the
		/// others.
		/// </summary>
		public void SetDefaultSlot(AvatarSlot avatarSlot)
		{
			if (!equippedItemsVisible.ContainsKey(avatarSlot))
			{
				int itemID = 0;

				if (avatarSlot == AvatarSlot.hair)
				{
					itemID = GetDefaultHairID();
				}
				if (itemID == 0) itemID = DefaultItems.GetDefaulSlotItemID(avatarSlot, avatarCustomization.Gender);

				try
				{
					foreach (KeyValuePair<AvatarSlot, WearableItem> kv in equippedItemsVisible)
					{
						if ((kv.Value.UsedSlots & avatarSlot) != 0)
						{
							return;
						}
					}
					GameObject itemPrefab = WearableItems.Instance.GetPrefab(itemID);
					if (itemPrefab != null)
					{
						WearItem(itemPrefab, false, false);
					}
				}
				catch (Exception e)
				{
					Debug.LogError("Couldn't set default item for slot " + avatarSlot);
					Debug.LogException(e);
				}
			}
		}

		/// <summary>
		/// Overload by ID. An ID with no prefab is ignored, and the item is not reported to the
		/// profile listener.
		/// </summary>
		public void WearItem(int itemID)
		{
			GameObject itemPrefab = WearableItems.Instance.GetPrefab(itemID);
			if (itemPrefab != null)
			{
				WearItem(itemPrefab, false, false);
			}
		}

		/// <summary>
		/// Puts one instance of the prefab on the avatar and returns it. The clone first loses the
		/// model meant for the other avatar type, then frees its own slot, every slot in hideSlots,
		/// and every slot whose item overlaps its UsedSlots. If any of that removed something,
		/// WearDefaultItems(false) runs near the end so emptied base slots get defaults again.
		/// Throws when the prefab has no WearableItem, or when its cloth model is missing on the
		/// legacy avatar.
		/// </summary>
		public GameObject WearItem(GameObject itemPrefab, bool saveToProfile, bool updateColors = true)
		{
			GameObject itemGameObject = GameObject.Instantiate(itemPrefab);
			WearableItem item = itemGameObject.GetComponent<WearableItem>();
			if (item == null)
			{
				throw new Exception("Item \"" + itemGameObject.name + "\" does not contain WearableItem component!");
			}

			// Works on the clone, so the prefab's own model references stay intact for later
			// instances.
			DestroyUnneededModels(item);
			itemGameObject.SetLayerRecursively(gameObject.layer);

			SyncBones(item, bodyModel);

			bool defaultItemRemoved = UnWearItem(item.slot, saveToProfile);

			int slotValueCount = avatarSlotValues.Length;
			for (int i = 0; i < slotValueCount; i++)
			{
				AvatarSlot nextSlot = avatarSlotValues[i];
				// The item's own slot was already cleared above. Other slots in hideSlots are
				// emptied, and on the new model hiding ears also hides the active ears mesh, which
				// UnWearItem shows again when this item is removed.
				if (nextSlot != item.slot)
				{
					if ((item.hideSlots & nextSlot) != 0)
					{
						UnWearItem(nextSlot, saveToProfile);
						defaultItemRemoved = true;
						if (nextSlot == AvatarSlot.ears && IsNewAvatarModel)
						{
							newAvatarCustomization.GetActiveEars().SetActive(false);
						}
					}
				}
			}

			// Overlapping items are only collected here and removed in the loop below, since
			// UnWearItem edits the dictionary being enumerated.
			foreach (KeyValuePair<AvatarSlot, WearableItem> kv in equippedItemsVisible)
			{
				if ((kv.Value.UsedSlots & item.UsedSlots) != 0)
				{
					if (!removeSlots.Contains(kv.Key))
					{
						removeSlots.Add(kv.Key);
					}
				}
			}
			for (int i = 0; i < removeSlots.Count; i++)
			{
				UnWearItem(removeSlots[i], saveToProfile);
				defaultItemRemoved = true;
			}
			removeSlots.Clear();

			// The item is snapped to its bone with identity local rotation and unit local scale,
			// so any offset has to live inside the item's own children.
			GameObject boneObj = GetBone(item.slot);
			if (boneObj != null)
			{
				itemGameObject.transform.parent = boneObj.transform;
				itemGameObject.transform.localPosition = Vector3.zero;
				itemGameObject.transform.localRotation = Quaternion.identity;
				itemGameObject.transform.localScale = Vector3.one;
			}

			// Gloves and shoes get a mirrored copy on the opposite bone, unless the avatar is the
			// new model and the item is bone-synced.
			if (item.slot == AvatarSlot.gloves || item.slot == AvatarSlot.shoes)
			{
				if (!item.syncWithAvatarBones || !IsNewAvatarModel)
				{
					WearMirrorItem(item.slot, itemPrefab);
				}
			}

			//legacy cloth model
			if (!IsNewAvatarModel)
			{
				// On the legacy model, a DefaultModelItem switches on the matching built-in cloth
				// mesh of the body. When it brings its own material, skin colour is applied again
				// to the renderers under that mesh, since the swapped-in material has not had it
				// set.
				if (item is DefaultModelItem)
				{
					DefaultModelItem defaultItem = (DefaultModelItem)item;
					if (defaultItem.defaultModel != ClothModel.None)
					{
						GameObject clothModel = GetClothModel(defaultItem.defaultModel);
						if (clothModel == null)
						{
							throw new Exception("Item \"" + itemGameObject.name + "\" cloth model not found!");
						}
						if (defaultItem.clothMaterial != null)
						{
							clothModel.GetComponent<Renderer>().material = defaultItem.clothMaterial;
							clothModel.GetComponentsInChildren(renderers);
							UpdateSkinColor(renderers);
						}
						clothModel.SetActive(true);
						clothModel.SetLayerRecursively(gameObject.layer);
					}
				}
			}

			// Registered before CheckHairClipping and SetHeadItemPosition, both of which read
			// equippedItemsVisible.
			equippedItemsVisible[item.slot] = item;

			if (saveToProfile && itemEquipListener != null)
			{
				itemEquipListener(item, true);
			}

			if (item.slot == AvatarSlot.hat || item.slot == AvatarSlot.hair)
			{
				CheckHairClipping();
			}

			if (defaultItemRemoved)
			{
				WearDefaultItems(false);
			}
			if (updateColors) UpdateColors();

			// A head item hides the body's head, ears, brows and pupils through SetHeadActive.
			if (item.slot == AvatarSlot.head)
			{
				SetHeadActive(false);
			}

			// The hair collider is stored before SetHeadItemPosition runs, so a hat that is
			// already worn is reseated on the new hair.
			if (item.slot == AvatarSlot.hair)
			{
				hairCollider = itemGameObject.GetComponentInChildren<Collider>();
			}
			if (item.slot == AvatarSlot.hat || item.slot == AvatarSlot.hair)
			{
				SetHeadItemPosition();
			}

			return itemGameObject;
		}

		/// <summary>
		/// Keeps only the model variant that matches this avatar. On the new model it destroys the
		/// legacy models and activates newModel, but only when the item has both; on the legacy
		/// model it destroys newModel and reactivates every legacy model.
		/// </summary>
		private void DestroyUnneededModels(WearableItem itemDefinition)
		{
			//Only do this at runtime; otherwise leave the item unchanged as the other model will be destroyed
			if (!Application.isPlaying)
			{
				return;
			}

			if (IsNewAvatarModel)
			{
				if (itemDefinition.newModel != null && itemDefinition.legacyModels != null && itemDefinition.legacyModels.Length > 0)
				{
					for (int i = 0; i < itemDefinition.legacyModels.Length; i++)
					{
						GameObject.DestroyImmediate(itemDefinition.legacyModels[i]);
					}
					itemDefinition.legacyModels = null;
					itemDefinition.newModel.SetActive(true);
				}
			}
			else
			{
				if (itemDefinition.newModel != null)
				{
					GameObject.DestroyImmediate(itemDefinition.newModel);
					itemDefinition.newModel = null;
				}

				//Re-enable the model in case it has been disabled during the editor stage
				for (int i = 0, n = itemDefinition.legacyModels.Length; i < n; ++i)
				{
					itemDefinition.legacyModels[i].SetActive(true);
				}
			}
		}

		/// <summary>
		/// Runs only on the new model, for items that have a newModel and syncWithAvatarBones set.
		/// The item's first skinned mesh and the avatar body's skinned mesh are handed to
		/// BoneSync.PerformBoneSync.
		/// </summary>
		private void SyncBones(WearableItem item, GameObject avatarBody)
		{
			//Only sync bones if this is new avatar and the item has a new model
			if (!IsNewAvatarModel || item.newModel == null)
			{
				return;
			}

			if (item.syncWithAvatarBones)
			{
				SkinnedMeshRenderer boneReferenceMesh = item.newModel.GetComponentInChildren<SkinnedMeshRenderer>();
				if (boneReferenceMesh != null)
				{
					BoneSync.PerformBoneSync(item.newModel, boneReferenceMesh, avatarBody.GetComponent<SkinnedMeshRenderer>(), true);
				}
			}
		}

		/// <summary>
		/// Removes the item in the slot, if there is one, and returns whether one was there. The
		/// hat and hair follow-ups run even for an empty slot, so unwearing a hat always refreshes
		/// the hair state and the hat seat.
		/// </summary>
		public bool UnWearItem(AvatarSlot slot, bool saveToProfile, bool destroyImmediately = false)
		{
			WearableItem removedItem = default(WearableItem);
			equippedItemsVisible.TryGetValue(slot, out removedItem);
			if (removedItem != null)
			{
				if (saveToProfile && itemEquipListener != null)
				{
					itemEquipListener(removedItem, false);
				}

				//legacy cloth model
				if (!IsNewAvatarModel)
				{
					if (removedItem is DefaultModelItem)
					{
						DefaultModelItem defaultItem = (DefaultModelItem)removedItem;
						if (defaultItem.defaultModel != ClothModel.None)
						{
							GameObject clothModel = GetClothModel(defaultItem.defaultModel);
							if (clothModel != null)
							{
								clothModel.SetActive(false);
							}
						}
					}
				}

				// The clone's name is read before it is destroyed. The mirrored glove or shoe was
				// instantiated from the same prefab and carries the same name, which is how it is
				// found on the opposite bone.
				string removedItemPrefabName = removedItem.gameObject.name;
				if (destroyImmediately)
				{
					GameObject.DestroyImmediate(removedItem.gameObject);
				}
				else
				{
					GameObject.Destroy(removedItem.gameObject);
				}

				if (removedItem.slot == AvatarSlot.gloves || removedItem.slot == AvatarSlot.shoes)
				{
					//check items on the other side
					GameObject otherHand = GetMirrorBone(removedItem.slot);
					if (otherHand != null)
					{
						Transform otherRemoveItem = otherHand.transform.FindOnlyActive(removedItemPrefabName);
						if (otherRemoveItem != null)
						{
							// The mirror copy is deactivated at once, so it vanishes this frame
							// even when the destroy is deferred.
							otherRemoveItem.gameObject.SetActive(false);
							if (destroyImmediately)
							{
								GameObject.DestroyImmediate(otherRemoveItem.gameObject);
							}
							else
							{
								GameObject.Destroy(otherRemoveItem.gameObject);
							}
						}
					}
				}

				// Keyed by the requested slot, which matches the item's own slot because WearItem
				// registers items that way.
				equippedItemsVisible.Remove(slot);
			}

			if (slot == AvatarSlot.hat || slot == AvatarSlot.hair)
			{
				CheckHairClipping();
			}

			if (slot == AvatarSlot.hair)
			{
				hairCollider = null;
			}

			if (slot == AvatarSlot.head)
			{
				SetHeadActive(true);
			}

			// On the new model, removing an item that hid the ears shows the active ears again.
			if (IsNewAvatarModel && removedItem != null)
			{
				if ((removedItem.hideSlots & AvatarSlot.ears) != 0)
				{
					newAvatarCustomization.GetActiveEars().SetActive(true);
				}
			}

			if (slot == AvatarSlot.hat || slot == AvatarSlot.hair)
			{
				SetHeadItemPosition();
			}
			return removedItem != null;
		}

		/// <summary>
		/// Seats the hat on whichever is nearer along its marker ray, hair or head. The ray starts
		/// 10 units behind the Raycast marker, scaled by the hat's lossy x scale, and reaches 100
		/// scaled units. Colliders are enabled only around each Collider.Raycast, which finds
		/// nothing on a disabled collider, so they take no part in other physics. A hat without a
		/// marker stays where its bone put it.
		/// </summary>
		private void SetHeadItemPosition()
		{
			if (!equippedItemsVisible.ContainsKey(AvatarSlot.hat))
			{
				return;
			}

			WearableItem hat = equippedItemsVisible[AvatarSlot.hat];

			Transform raycastTrans = hat.transform.FindTransformInChildren("Raycast");
			if (raycastTrans != null)
			{
				RaycastHit hairHit = default(RaycastHit);
				RaycastHit headHit = default(RaycastHit);
				bool hairHit_hitDetected = false;

				float scale = hat.transform.lossyScale.x;
				Ray ray = new Ray(raycastTrans.position - raycastTrans.forward * 10f * scale, raycastTrans.forward);
				if (hairCollider != null)
				{
					hairCollider.enabled = true;
					hairHit_hitDetected = hairCollider.Raycast(ray, out hairHit, 100f * scale);
					hairCollider.enabled = false;
				}

				if (headCollider == null)
				{
					MeshCollider newHeadCollider = headBone.AddComponent<MeshCollider>();
					headCollider = newHeadCollider;
					newHeadCollider.convex = true;
					if (IsNewAvatarModel)
					{
						newHeadCollider.sharedMesh = ((NewAvatarResources)avatarResources).headColliderMesh;
					}
					else
					{
						newHeadCollider.sharedMesh = GetHeadModel().GetComponent<SkinnedMeshRenderer>().sharedMesh;
					}
				}
				headCollider.enabled = true;
				bool headHit_hitDetected = headCollider.Raycast(ray, out headHit, 100f * scale);
				headCollider.enabled = false;

				Vector3 finalHit = Vector3.zero;
				// When both are hit, the nearer point wins by squared distance from the ray
				// origin; for example, hair at 0.04 and head at 0.09 keeps the hair point.
				if (hairHit_hitDetected)
				{
					finalHit = hairHit.point;
				}
				if (headHit_hitDetected)
				{
					if (hairHit_hitDetected)
					{
						float hairDist = (finalHit - ray.origin).sqrMagnitude;
						if ((headHit.point - ray.origin).sqrMagnitude < hairDist) finalHit = headHit.point;
					}
					else
					{
						finalHit = headHit.point;
					}
				}

				if (headHit_hitDetected || hairHit_hitDetected)
				{
					// dist is the marker-to-model distance laid along the ray, so the model moves
					// to the hit point minus dist and the marker ends exactly on the hit point.
					// For example, a marker 0.2 from the model, a ray pointing straight down and a
					// hit at y 1.5 put the model at y 1.7 and the marker at 1.5.
					Transform itemModelTrans = FindModelTransform(hat.transform);
					Vector3 dist = raycastTrans.position - itemModelTrans.position;
					dist = ray.direction * dist.magnitude;
					itemModelTrans.position = finalHit - dist;
					raycastTrans.position = itemModelTrans.position + dist;
				}
				else
				{
					if (Game.IsDebugBuild)
					{
						Debug.LogWarning("Raycast didn't hit! " + hat.name, hat.gameObject);
					}
				}
			}
		}

		/// <summary>
		/// Prefers a descendant named Model and falls back to the first direct child.
		/// </summary>
		private Transform FindModelTransform(Transform itemTrans)
		{
			Transform itemModelTrans = itemTrans.FindTransformInChildren("Model");
			if (itemModelTrans == null)
			{
				itemModelTrans = itemTrans.GetChild(0);
			}
			return itemModelTrans;
		}

		/// <summary>
		/// On the new model every head, ears and brows variant is hidden first, and then only the
		/// active ears and brows follow the flag. The active head is toggled through GetHeadModel
		/// below, so the other variants stay hidden either way.
		/// </summary>
		private void SetHeadActive(bool active)
		{
			if (newAvatarCustomization != null)
			{
				newAvatarCustomization.HideHeads();
				newAvatarCustomization.HideEars();
				newAvatarCustomization.HideBrows();
				newAvatarCustomization.GetActiveEars().SetActive(active);
				newAvatarCustomization.GetActiveBrows().SetActive(active);
			}

			GetHeadModel().SetActive(active);
			leftPupil.SetActive(active);
			rightPupil.SetActive(active);
		}

		/// <summary>
		/// Makes a second clone for the left hand or foot, mirrored by a local x scale of -1. It is
		/// not registered in equippedItemsVisible; UnWearItem finds it by name, and
		/// UpdateClothesColor finds it by searching under the left foot bone.
		/// </summary>
		private void WearMirrorItem(AvatarSlot slot, GameObject itemPrefab)
		{
			GameObject itemGameObject = GameObject.Instantiate(itemPrefab);
			WearableItem item = itemGameObject.GetComponent<WearableItem>();

			DestroyUnneededModels(item);
			itemGameObject.SetLayerRecursively(gameObject.layer);

			SyncBones(item, bodyModel);

			Vector3 itemScale = Vector3.one;
			itemScale.x = -1f;

			GameObject boneObj = GetMirrorBone(slot);
			if (boneObj != null)
			{
				itemGameObject.transform.parent = boneObj.transform;
				itemGameObject.transform.localPosition = Vector3.zero;
				itemGameObject.transform.localRotation = Quaternion.identity;
				itemGameObject.transform.localScale = itemScale;
			}
		}

		/// <summary>
		/// Drives blend shape 0 to full weight to flatten the hair under a hat; InflateHair sets it
		/// back to 0.
		/// </summary>
		private void DeflateHair(SkinnedMeshRenderer hairMesh)
		{
			hairMesh.SetBlendShapeWeight(0, 100f);
		}

		/// <summary>
		/// Called only while hair is worn, since the dictionary indexer throws for a missing key.
		/// It tells a hair item that it is worn without a hat, and resets blend shape 0 when the
		/// active mesh has any shapes.
		/// </summary>
		private void InflateHair()
		{
			WearableItem hair = equippedItemsVisible[AvatarSlot.hair];
			if (hair == null)
			{
				return;
			}

			WearableHairItem hairItem = hair as WearableHairItem;
			if (hairItem != null)
			{
				hairItem.WearHairWithHat(false);
			}
			SkinnedMeshRenderer hairMesh = hair.GetComponentInChildren<SkinnedMeshRenderer>(false);
			if (hairMesh != null && hairMesh.sharedMesh.blendShapeCount > 0)
			{
				hairMesh.SetBlendShapeWeight(0, 0f);
			}
		}

		/// <summary>
		/// Reconciles hair with the hat. Without a hat, clipped hair is restored and new-model hair
		/// is reinflated; a hat without hair resets the clipper. With both, the new model tries
		/// blend shapes first; otherwise, or when the hair mesh has no shapes, the hair renderer is
		/// clipped by the hat's ClipMesh child, and a hat that lacks one resets the clipper.
		/// </summary>
		private void CheckHairClipping()
		{
			bool hatEquipped = equippedItemsVisible.ContainsKey(AvatarSlot.hat);
			bool hairEquipped = equippedItemsVisible.ContainsKey(AvatarSlot.hair);

			if (!hatEquipped)
			{
				if (hairEquipped && hairClipper != null && hairClipper.clipped)
				{
					hairClipper.RestoreMesh();
				}
				if (hairEquipped && IsNewAvatarModel)
				{
					InflateHair();
				}
				return;
			}
			else
			{
				if (!hairEquipped)
				{
					if (hairClipper != null && hairClipper.clipped)
					{
						hairClipper.ResetHair();
					}
					return;
				}
			}

			WearableItem hat = equippedItemsVisible[AvatarSlot.hat];
			if (hat.transform.childCount == 0)
			{
				return;
			}
			WearableItem hair = equippedItemsVisible[AvatarSlot.hair];
			if (hair.newModel == null)
			{
				if (hair.legacyModels == null || hair.legacyModels.Length == 0)
				{
					return;
				}
			}

			if (IsNewAvatarModel)
			{
				// The local flag starts true and is cleared when the hat's own dontMessWithHair is
				// set. The hair item receives the local value, and a cleared flag ends the method
				// without deflating or clipping.
				bool dontMessWithHair = true;
				WearableHatItem hatItem = hat as WearableHatItem;
				if (hatItem != null && hatItem.dontMessWithHair)
				{
					dontMessWithHair = false;
				}

				WearableHairItem hairItem = hair as WearableHairItem;
				if (hairItem != null)
				{
					hairItem.WearHairWithHat(dontMessWithHair);
				}
				if (!dontMessWithHair)
				{
					return;
				}

				SkinnedMeshRenderer hairMesh = hair.GetComponentInChildren<SkinnedMeshRenderer>(false);
				if (hairMesh != null && hairMesh.sharedMesh.blendShapeCount > 0)
				{
					DeflateHair(hairMesh);
					return;
				}
			}
			Transform clipMesh = hat.transform.FindTransformInChildren("ClipMesh");
			if (clipMesh == null)
			{
				if (hairClipper != null && hairClipper.clipped)
				{
					hairClipper.ResetHair();
				}
				return;
			}

			if (hair.transform.childCount == 0)
			{
				return;
			}

			if (hairClipper == null)
			{
				hairClipper = gameObject.AddOrGetComponent<HairClipper>();
			}


			Renderer hairRenderer = hair.GetComponentInChildren<Renderer>(false);
			if (hairRenderer == null)
			{
				Debug.LogWarning("Didn't find hair renderer in " + hair.name, hair);
				return;
			}

			hairClipper.ClipMesh(clipMesh, hairRenderer.transform);
		}

		/// <summary>
		/// Maps a cloth enum to the legacy body's built-in mesh by name; ClothModel.None and any
		/// other value give null.
		/// </summary>
		internal GameObject GetClothModel(ClothModel itemModel)
		{
			switch (itemModel)
			{
			case ClothModel.DefaultShirt:
				return modelInstance.transform.FindTransformInChildren("Shirt").gameObject;
			case ClothModel.DefaultDress:
				return modelInstance.transform.FindTransformInChildren("Dress").gameObject;
			case ClothModel.DefaultHands:
				return modelInstance.transform.FindTransformInChildren("Hands").gameObject;
			case ClothModel.DefaultPants:
				return modelInstance.transform.FindTransformInChildren("Pants").gameObject;
			case ClothModel.DefaultFeet:
				return modelInstance.transform.FindTransformInChildren("Feet").gameObject;
			}
			return null;
		}

		/// <summary>
		/// Head slots attach to the head bone, gloves and right-hand items to the right hand, shoes
		/// to the right foot, and belt plus every unlisted slot to the hip; the left-side copies
		/// get their bone from GetMirrorBone.
		/// </summary>
		internal GameObject GetBone(AvatarSlot slot)
		{
			switch (slot)
			{
			case AvatarSlot.hair:
			case AvatarSlot.hat:
			case AvatarSlot.faceItem:
			case AvatarSlot.facialHair:
			case AvatarSlot.head:
				return headBone;
			case AvatarSlot.leftHandItem:
				return leftHandBone;
			case AvatarSlot.rightHandItem:
			case AvatarSlot.gloves:
				return rightHandBone;
			case AvatarSlot.shoes:
				return rightFootBone;
			case AvatarSlot.belt:
			default:
				return hipBone;
			}
		}

		/// <summary>
		/// Only gloves and shoes have a true mirror; every other slot returns the hip bone.
		/// </summary>
		private GameObject GetMirrorBone(AvatarSlot slot)
		{
			switch (slot)
			{
			case AvatarSlot.shoes:
				return leftFootBone;
			case AvatarSlot.gloves:
				return leftHandBone;
			}
			return hipBone;
		}

		/// <summary>
		/// Only the legacy head changes here, through the Girl blend shape and a gender material;
		/// gender also affects the defaults that SetDefaultSlot picks. A pending Items bit triggers
		/// a full item rebuild before colours are applied.
		/// </summary>
		public void UpdateGender(bool updateColors = true)
		{
			if (!enabled)
			{
				updated |= UpdateType.Gender;
				return;
			}
			if (avatarModelType == AvatarModelType.LegacyAvatar)
			{
				SkinnedMeshRenderer headRenderer = headModel.GetComponent<SkinnedMeshRenderer>();
				LegacyAvatarResources legacyResources = (LegacyAvatarResources)avatarResources;
				if (avatarCustomization.Gender == Gender.Male)
				{
					headRenderer.SetBlendShapeWeight((int)BaseAvatar.Morphs.Girl, 0f);
					headRenderer.material = legacyResources.maleHeadMaterial;
				}
				else
				{
					headRenderer.SetBlendShapeWeight((int)BaseAvatar.Morphs.Girl, 100f);
					headRenderer.material = legacyResources.femaleHeadMaterial;
				}
			}

			if ((updated & UpdateType.Items) == UpdateType.Items)
			{
				UpdateItemsAndColors(updateColors);
			}
			if (updateColors) UpdateColors();
			updated = UpdateType.None;
		}

		/// <summary>
		/// Refreshes skin, clothes, hair and eye colours in that order. When disabled, it marks
		/// Items, so OnEnable rebuilds items as well as colours.
		/// </summary>
		public void UpdateColors(bool updateColors = true)
		{
			if (!enabled)
			{
				updated |= UpdateType.Items;
				return;
			}
			// LoadMeshRenderers refills the shared list for the skin and clothes passes.
			// SetItemColors clears and refills that same list for each item, so after those calls
			// it no longer holds every renderer.
			LoadMeshRenderers();
			UpdateSkinColor(renderers);
			UpdateClothesColor(renderers);
			UpdateHairColor();
			UpdateEyeColor();
			updated = UpdateType.None;
		}

		/// <summary>
		/// Only the new model has an iris colour; legacy pupils keep the material set in Awake.
		/// </summary>
		protected void UpdateEyeColor()
		{
			if (IsNewAvatarModel && avatarCustomization != null && leftPupil != null && rightPupil != null)
			{
				leftPupil.GetComponent<Renderer>().material.SetColor("_ColorIris", avatarCustomization.EyeColor);
				rightPupil.GetComponent<Renderer>().material.SetColor("_ColorIris", avatarCustomization.EyeColor);
			}
		}

		/// <summary>
		/// Hair and facial hair take the hair colour through their item shader property, and on the
		/// new model the active brows are tinted through _Color as well.
		/// </summary>
		internal void UpdateHairColor()
		{
			if (equippedItemsVisible.ContainsKey(AvatarSlot.hair))
			{
				SetItemColors(equippedItemsVisible[AvatarSlot.hair], avatarCustomization.HairColor, renderers);
			}
			if (equippedItemsVisible.ContainsKey(AvatarSlot.facialHair))
			{
				SetItemColors(equippedItemsVisible[AvatarSlot.facialHair], avatarCustomization.HairColor, renderers);
			}

			if (IsNewAvatarModel && newAvatarCustomization != null)
			{
				Renderer r = newAvatarCustomization.GetActiveBrows().GetComponentInChildren<Renderer>();
				SetMaterialColors("_Color", avatarCustomization.HairColor, r);
			}
		}

		/// <summary>
		/// Changes the skin color of the avatar.
		/// </summary>
		/// <param name="renderersList">
		/// optionally a list of renderers to operation on. If this is set,
		/// the renderers are assumed to point to the current avatar object.
		/// If list is not given it's queried using LoadMeshRenderers().
		/// This parameter is used for optimization purposes to avoid having
		/// to query all the renderers multiple times.
		/// </param>
		protected void UpdateSkinColor(List<Renderer> renderersList = null)
		{
			// A NewSkinColorPrefabID of 0 means no card is stored, so the card nearest to the
			// stored SkinColor is used. Its three ARGB shades become the base, highlight and
			// shadow colours of newSkinMaterial.
			if (IsNewAvatarModel)
			{
				int selectedColorID = avatarCustomization.NewSkinColorPrefabID;
				if (selectedColorID == 0)
				{
					selectedColorID = ChooseNearestSkinColor(avatarCustomization.SkinColor, skinColors);
				}
				ColorCardInfo skinColor = ColorsMap.Instance.GetColorCardInfo(selectedColorID);

				newSkinMaterial.SetColor("_ColorBase", skinColor.colorARGB.ARGBUIntToColor());
				newSkinMaterial.SetColor("_ColorHilight", skinColor.color2ARGB.ARGBUIntToColor());
				newSkinMaterial.SetColor("_ColorShadow", skinColor.color3ARGB.ARGBUIntToColor());
			}
			else
			{
				// On the legacy model every listed renderer, clothes included, gets _SkinColor;
				// shaders that do not use that property ignore it.
				if (renderersList == null)
				{
					renderersList = LoadMeshRenderers();
				}
				SetMaterialColors("_SkinColor", avatarCustomization.SkinColor, renderersList);
			}
		}

		/// <summary>
		/// Changes the clothes color of the avatar.
		/// </summary>
		/// <param name="renderersList">
		/// optionally a list of renderers to operation on. If this is set,
		/// the renderers are assumed to point to the current avatar object.
		/// If list is not given it's queried using LoadMeshRenderers().
		/// This parameter is used for optimization purposes to avoid having
		/// to query all the renderers multiple times.
		/// </param>
		protected void UpdateClothesColor(List<Renderer> renderersList = null)
		{
			// The new model colours only the shirt, pants, shoes and hat items, each through its
			// own shader property and colour.
			if (IsNewAvatarModel)
			{
				SetItemColors(GetEquippedVisibleItem(AvatarSlot.shirt), avatarCustomization.ClothesColor, renderersList);
				SetItemColors(GetEquippedVisibleItem(AvatarSlot.pants), avatarCustomization.PantsColor, renderersList);
				SetItemColors(GetEquippedVisibleItem(AvatarSlot.shoes), avatarCustomization.ShoeColor, renderersList);
				SetItemColors(GetEquippedVisibleItem(AvatarSlot.hat), avatarCustomization.HatColor, renderersList);
			}
			else
			{
				if (renderersList == null)
				{
					renderersList = LoadMeshRenderers();
				}

				// The legacy Pants renderer gets PantsColor and is taken out of the list, so the
				// ClothesColor pass below does not overwrite it. The list is the shared one, so
				// the removal lasts until the list is next refilled.
				if (equippedItemsVisible.ContainsKey(AvatarSlot.pants))
				{
					for (int i = 0; i < renderersList.Count; i++)
					{
						if ("Pants" == renderersList[i].name)
						{
							UpdatePantsColor(renderersList[i]);
							renderersList.RemoveAt(i);
							break;
						}
					}
				}
				SetMaterialColors("_ClothesColor", avatarCustomization.ClothesColor, renderersList);

				// The hat's first renderer gets HatColor under both _ItemColor and _ClothesColor.
				if (equippedItemsVisible.ContainsKey(AvatarSlot.hat))
				{
					Renderer hatRenderer = equippedItemsVisible[AvatarSlot.hat].gameObject.GetComponentInChildren<Renderer>();
					SetMaterialColors("_ItemColor", avatarCustomization.HatColor, hatRenderer);
					SetMaterialColors("_ClothesColor", avatarCustomization.HatColor, hatRenderer);
				}

				if (equippedItemsVisible.ContainsKey(AvatarSlot.shoes))
				{
					Renderer shoeRenderer = equippedItemsVisible[AvatarSlot.shoes].gameObject.GetComponentInChildren<Renderer>();
					SetMaterialColors("_ClothesColor", avatarCustomization.ShoeColor, shoeRenderer);

					// The mirrored left shoe is not in equippedItemsVisible, so it is found as the
					// first WearableItem under the left foot bone and given the same colour.
					GameObject otherShoeBoneObj = GetMirrorBone(AvatarSlot.shoes);
					if (otherShoeBoneObj != null)
					{
						WearableItem otherShoe = otherShoeBoneObj.transform.GetComponentInChildren<WearableItem>();
						if (otherShoe != null)
						{
							shoeRenderer = otherShoe.GetComponentInChildren<Renderer>();
							SetMaterialColors("_ClothesColor", avatarCustomization.ShoeColor, shoeRenderer);
						}
					}
				}
			}
		}

		/// <summary>
		/// Does nothing unless pants are worn; without a renderer argument, it looks up one named
		/// exactly Pants.
		/// </summary>
		protected void UpdatePantsColor(Renderer pantsRenderer = null)
		{
			if (equippedItemsVisible.ContainsKey(AvatarSlot.pants))
			{
				if (pantsRenderer == null)
				{
					pantsRenderer = GetRenderer("Pants");
				}
				if (pantsRenderer != null)
				{
					SetMaterialColors("_ClothesColor", avatarCustomization.PantsColor, pantsRenderer);
				}
				else
				{
					Debug.LogWarning("No pants renderer");
				}
			}
		}

		public Animator GetAnimator()
		{
			return animator;
		}

		/// <summary>
		/// On the new model this returns the currently active head variant, which can differ from
		/// the head cached in Awake; otherwise it returns the cached legacy head.
		/// </summary>
		public GameObject GetHeadModel()
		{
			if (IsNewAvatarModel && newAvatarCustomization != null)
			{
				return newAvatarCustomization.GetActiveHead();
			}
			else
			{
				return headModel;
			}
		}

		public GameObject GetLeftFootBone()
		{
			return leftFootBone;
		}

		public GameObject GetRightFootBone()
		{
			return rightFootBone;
		}

		/// <summary>
		/// Exact, case-sensitive name match over the shared list; the first match wins, and no
		/// match gives null.
		/// </summary>
		private Renderer GetRenderer(string name, List<Renderer> renderersList = null)
		{
			if (renderersList == null)
			{
				renderersList = LoadMeshRenderers();
			}
			for (int i = 0; i < renderersList.Count; i++)
			{
				if (name == renderersList[i].name)
				{
					return renderersList[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Skips items that have no shader colouring for this model. The given list is cleared and
		/// refilled with the item's active renderers, so the caller loses its previous contents.
		/// Index 0 colours the renderer's main material, another index colours that material slot,
		/// and an index outside the array falls back to slot 0; for example, index 3 on a
		/// two-material renderer colours materials[0].
		/// </summary>
		private void SetItemColors(WearableItem item, Color color, List<Renderer> rendererList)
		{
			if (item == null || !item.IsColorableInShader(IsNewAvatarModel))
			{
				return;
			}

			rendererList.Clear();
			item.GetComponentsInChildren(includeInactive: false, result: rendererList);
			string itemColoringShaderPropertyName = item.GetShaderColorName(IsNewAvatarModel);

			foreach (Renderer itemRenderer in rendererList)
			{
				if (item.coloredMaterialIndex == 0)
				{
					itemRenderer.material.SetColor(itemColoringShaderPropertyName, color);
				}
				else
				{
					Material[] materials = itemRenderer.materials;
					if (item.coloredMaterialIndex >= 0 && item.coloredMaterialIndex < materials.Length)
					{
						materials[item.coloredMaterialIndex].SetColor(itemColoringShaderPropertyName, color);
					}
					else
					{
						materials[0].SetColor(itemColoringShaderPropertyName, color);
					}
				}
			}
		}

		/// <summary>
		/// Accessing Renderer.material gives each renderer its own material instance, so these
		/// colours do not reach other objects that share the asset.
		/// </summary>
		private void SetMaterialColors(string propertyName, Color color, List<Renderer> rendererList)
		{
			if (rendererList != null)
			{
				for (int i = 0; i < rendererList.Count; i++)
				{
					rendererList[i].material.SetColor(propertyName, color);
				}
			}
		}

		/// <summary>
		/// Null renderers and renderers without a material are skipped, with a warning only in
		/// debug builds.
		/// </summary>
		private void SetMaterialColors(string propertyName, Color color, Renderer itemRenderer)
		{
			if (itemRenderer == null)
			{
				if (Game.IsDebugBuild) Debug.LogWarning("No renderer");
				return;
			}
			if (itemRenderer.material == null)
			{
				if (Game.IsDebugBuild) Debug.LogWarning("No material in rendeder " + itemRenderer.name);
				return;
			}
			itemRenderer.material.SetColor(propertyName, color);
		}

		/// <summary>
		/// Collects the active renderers under this avatar and drops any whose name contains eye or
		/// pupil (case-sensitive), so skin and clothes colours never reach the eyes. The list is
		/// walked backwards so that RemoveAt does not skip entries.
		/// </summary>
		private List<Renderer> LoadMeshRenderers()
		{
			GetComponentsInChildren(includeInactive: false, result: renderers);
			for (int i = renderers.Count - 1; i >= 0; i--)
			{
				Renderer r = renderers[i];
				if (r.name.Contains("eye") || r.name.Contains("pupil"))
				{
					renderers.RemoveAt(i);
				}
			}
			return renderers;
		}

		/// <summary>
		/// Union of the world bounds of all active renderers except particle systems, so effects do
		/// not enlarge the box; with no renderers it returns an empty default bounds. The i-- after
		/// RemoveAt keeps the next renderer from being skipped.
		/// </summary>
		internal Bounds GetBounds()
		{
			GetComponentsInChildren(includeInactive: false, result: renderers);
			if (renderers.Count > 0)
			{
				for (int i = 0; i < renderers.Count; i++)
				{
					if (renderers[i].GetType() == typeof(ParticleSystemRenderer))
					{
						renderers.RemoveAt(i);
						i--;
					}
				}

				Bounds b = renderers[0].bounds;
				for (int i = 1; i < renderers.Count; i++) b.Encapsulate(renderers[i].bounds);
				return b;
			}
			else
			{
				return default(Bounds);
			}
		}

		/// <summary>
		/// Union of the first renderer's bounds under the head, hands, feet and body parts. Parts
		/// that do not exist on this model type are null, and they are skipped along with parts
		/// that have no renderer.
		/// </summary>
		internal Bounds GetMinimalBounds()
		{
			Bounds b = default(Bounds);
			bool hasBounds = false;
			EncapsulateBounds(ref b, ref hasBounds, headBone);
			EncapsulateBounds(ref b, ref hasBounds, GetHeadModel());
			EncapsulateBounds(ref b, ref hasBounds, leftFootBone);
			EncapsulateBounds(ref b, ref hasBounds, rightFootBone);
			EncapsulateBounds(ref b, ref hasBounds, leftHandBone);
			EncapsulateBounds(ref b, ref hasBounds, rightHandBone);
			EncapsulateBounds(ref b, ref hasBounds, feetModel); //legacy avatar
			EncapsulateBounds(ref b, ref hasBounds, handsModel); //legacy avatar
			EncapsulateBounds(ref b, ref hasBounds, bodyModel); //new avatar
			return b;
		}

		private static void EncapsulateBounds(ref Bounds b, ref bool hasBounds, GameObject gameObject)
		{
			if (gameObject == null) return;
			Renderer renderer = gameObject.GetComponentInChildren<Renderer>();
			if (renderer == null) return;
			if (hasBounds)
			{
				b.Encapsulate(renderer.bounds);
			}
			else
			{
				b = renderer.bounds;
				hasBounds = true;
			}
		}

		/// <summary>
		/// Returns null for an empty slot instead of throwing like the dictionary indexer.
		/// </summary>
		public WearableItem GetEquippedVisibleItem(AvatarSlot slot)
		{
			WearableItem item = null;
			equippedItemsVisible.TryGetValue(slot, out item);
			return item;
		}

		/// <summary>
		/// Resolves Automatic through GameSettings, and falls back to legacy when that setting is
		/// itself Automatic or when the new-model resources fail to load; the choice is written
		/// back into avatarModelType. The legacy resources are loaded whenever no new resources
		/// were obtained.
		/// </summary>
		private BaseAvatarResources ChooseAvatarModelToUse()
		{
			BaseAvatarResources avatarResources = null;
			if (avatarModelType == AvatarModelType.Automatic)
			{
				avatarModelType = GameSettings.playerCreation.avatarModel;
				if (avatarModelType == AvatarModelType.Automatic)
				{
					Debug.LogError("GameSettings.playerCreation.avatarModel can't be Automatic!", gameObject);
					avatarModelType = AvatarModelType.LegacyAvatar;
				}
			}
			if (avatarModelType == AvatarModelType.NewAvatar)
			{
				avatarResources = Resources.Load<NewAvatarResources>("Avatar/NewAvatarResources");
				if (avatarResources == null)
				{
					Debug.LogWarning("New avatar requested but resources are missing, switching to Legacy..", gameObject);
					avatarModelType = AvatarModelType.LegacyAvatar;
				}
			}
			if (avatarResources == null)
			{
				avatarResources = Resources.Load<LegacyAvatarResources>("Avatar/AvatarResources");
				if (avatarResources == null)
				{
					Debug.LogError("Could not load legacy avatar resources!");
				}
			}

			return avatarResources;
		}

		/// <summary>
		/// Scores each card by the colour difference to its primary shade, plus a tenth of the
		/// difference to its second shade and a hundredth of the difference to its third, and
		/// returns the prefabID of the lowest score; ties keep the earlier card. For example,
		/// differences of 0.2, 0.5 and 1.0 give a score of 0.26.
		/// </summary>
		public static int ChooseNearestSkinColor(Color col, List<ColorCardInfo> skinColors = null)
		{
			if (skinColors == null)
			{
				skinColors = ColorsMap.Instance.GetColors(ColorType.Skin);
			}
			int bestID = 0;
			float hsvDiff = float.MaxValue;
			for (int i = 0; i < skinColors.Count; i++)
			{
				Color candidateColor = skinColors[i].colorARGB.ARGBUIntToColor();
				Color candidateColor2 = skinColors[i].color2ARGB.ARGBUIntToColor();
				Color candidateColor3 = skinColors[i].color3ARGB.ARGBUIntToColor();

				float difference = ColorsMap.ColorDifference(col, candidateColor);
				difference += ColorsMap.ColorDifference(col, candidateColor2) / 10f;
				difference += ColorsMap.ColorDifference(col, candidateColor3) / 100f;

				if (difference < hsvDiff)
				{
					hsvDiff = difference;
					bestID = i;
				}
			}
			return skinColors[bestID].prefabID;
		}

		public Material GetNewAvatarSkinMaterial()
		{
			return newSkinMaterial;
		}
	}
}
