/*
 * Turns an NPCAvatar into a display stand for items. Its animator is off, the body, pants and
 * shirt are removed, blinking is stripped, and the heads get a fixed position, fixed bounds and
 * optionally a plain material. The face can copy the active player avatar's head, ears and brows.
 * Those indices are remembered so RestoreFace can bring them back after callers change the face
 * through GetCustomization. WearDefaultItems is overridden to do nothing.
 */
using System;
using QuateVia.avatar.items;
using UnityEngine;

namespace QuateVia.avatar
{
    /// <summary>
    /// An avatar variant for showing items like an item mannequin.
    /// </summary>
    public class MannequinAvatar : NPCAvatar
    {
        [Header("MannequinAvatar")]
        [SerializeField]
        private bool mirrorPlayerAvatarFace = true;
        [SerializeField]
        private Material mannequinMaterial;
        [SerializeField]
        private Material mannequinEarMaterial;

        /// <summary>
        /// Indices of the face parts to restore. They start from the NPC settings and are replaced
        /// by the player's when mirroring gets that far.
        /// </summary>
        private int avatarHeadModel;
        private int earsModel;
        private int browsModel;

        /// <summary>
        /// Gets the avatar's customization object.
        /// Use the <see cref="NewAvatarCustomization.ActivateBrows(int)"/> and <see cref="NewAvatarCustomization.ActivateHead(int)"/>
        /// functions to change the mannequin's current face.
        /// </summary>
        /// <returns></returns>
        public NewAvatarCustomization GetCustomization() {
            return newAvatarCustomization;
        }

        protected override void Awake() {
            base.Awake();
            
            Animator anim = GetAnimator();
            if(anim != null) {
                // Turned off after the base Awake, so no animation moves the mannequin.
                anim.enabled = false;
            }
        }

        protected override void Start() {

            avatarHeadModel = (int)npcAvatarSettings.HeadModel;
            earsModel = (int)npcAvatarSettings.EarsModel;
            browsModel = (int)npcAvatarSettings.EyeBrowsModel;

            if(mirrorPlayerAvatarFace) {
                try
                {
                    PlayerAvatarSettings playerSettings = PlayerAvatar.FindActivePlayerAvatar().GetComponentInChildren<PlayerAvatar>().playerAvatarSettings;
                    avatarHeadModel = (int)playerSettings.HeadModel;
                    earsModel = (int)playerSettings.EarsModel;
                    browsModel = (int)playerSettings.EyeBrowsModel;
                    newAvatarCustomization.ActivateHead(avatarHeadModel);
                    newAvatarCustomization.ActivateEars(earsModel);
                    newAvatarCustomization.ActivateBrows(browsModel);
                }
                catch(Exception)
                {
                    // this can handle the case where player avatar prefab isn't available
                }
            }

            newAvatarCustomization.body.SetActive(false); //make body invisible

            UnWearItem(AvatarSlot.pants, false);
            UnWearItem(AvatarSlot.shirt, false);
            
            Destroy(ModelInstance.GetComponent<BlendShapeEyeBlinker>());
            ModelInstance.transform.localPosition = new Vector3(0.0f, -7.0f, 0.0f);
            foreach(GameObject head in newAvatarCustomization.heads) {
                SkinnedMeshRenderer skin = head.GetComponent<SkinnedMeshRenderer>();
                // A fixed local box replaces the head's computed bounds for culling.
                skin.localBounds = new Bounds(new Vector3(0.0f, 0.09f, -0.02f), new Vector3(0.08f, 0.08f, 0.001f));
                if(mannequinMaterial != null) {
                    // Each head needs at least two material slots. The first two are replaced in
                    // the copied array, which is then assigned back.
                    Material[] mats = skin.sharedMaterials;
                    mats[0] = mannequinMaterial;
                    mats[1] = mannequinMaterial;
                    skin.sharedMaterials = mats;
                }
            }

            if(mannequinEarMaterial != null) {
                foreach(GameObject ear in newAvatarCustomization.ears) {
                    Renderer render = ear.GetComponent<Renderer>();
                    render.sharedMaterial =mannequinEarMaterial;                    
                }
            }
        }

        /// <summary>
        /// Re-applies the remembered indices, undoing face changes made through GetCustomization.
        /// </summary>
        public void RestoreFace() {
            newAvatarCustomization.ActivateHead(avatarHeadModel);
            newAvatarCustomization.ActivateEars(earsModel);
            newAvatarCustomization.ActivateBrows(browsModel);
        }

        public void UnwearEverything() {
            // Empties every slot in avatarSlotValues, not only the pants and shirt removed in
            // Start.
            foreach(AvatarSlot slot in avatarSlotValues) {
                UnWearItem(slot, false, true);
            }
        }

        /// <summary>
        /// Left empty so the mannequin is never dressed in default items.
        /// </summary>
        public override void WearDefaultItems(bool updateColors = true) {
        }
    }
}
