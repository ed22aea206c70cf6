/*
 * Re-points a skinned mesh's bone references, matched by bone name, to the bones of another
 * skinned mesh so that skeleton drives it. The component does this once, on its first enable,
 * using the first SkinnedMeshRenderer found in its children. The static PerformBoneSync can also
 * be called directly for any renderer pair. A static name-to-bone dictionary is shared by all
 * calls and emptied after each one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.avatar
{
    /// <summary>
    /// Utility component that syncs the bone references of a given skinned mesh renderer
    /// up with the another skinned mesh renderer.
    /// 
    /// I.e. in GraphoGame: the player avatar animator references the bones of the 
    /// skeleton on their models. If the skeleton is defined to be NPC avatar skeleton,
    /// then the animator no longer controls the body of the given avatar.
    /// 
    /// By using this, you can point the parent armature back to the correct armature included in the model.
    /// </summary>
    public class BoneSync : MonoBehaviour
    {

        [SerializeField, Tooltip("If true, the child Armature-hierarchy on this game object will be destroyed. It's unneeded after the bone switch.")]
        private bool destroyArmature = true;

        public SkinnedMeshRenderer targetSkinnedMesh;
        /// <summary>
        /// Set in Awake, before OnEnable first uses it.
        /// </summary>
        private SkinnedMeshRenderer ownRenderer;

        private static Dictionary<string, Transform> boneMap;
        /// <summary>
        /// Limits the sync to one run per instance, even across repeated disable and enable.
        /// </summary>
        private bool synced = false;

        
        

        private void Awake() {
            ownRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        }

        private void OnEnable() {
            if(!synced) {
                PerformBoneSync(gameObject, ownRenderer, targetSkinnedMesh, destroyArmature);
                synced = true;
            }
        }

        public static void PerformBoneSync(GameObject sourceObject, SkinnedMeshRenderer sourceRenderer,
            SkinnedMeshRenderer targetSkinnedMesh, bool destroyArmature = true) {

            // If any argument is missing, the call does nothing.
            if(sourceObject == null || targetSkinnedMesh == null || sourceRenderer == null) {
                return; // nothing to do
            }

            if(boneMap == null) {
                boneMap = new Dictionary<string, Transform>();
            }

            // Create a mapping from bone names to the bones in the target skeleton.
            foreach(Transform bone in targetSkinnedMesh.bones)
            {
                // If two target bones share a name, the later one wins.
                boneMap[bone.name] = bone;
            }


            // Go through bones in own skinned mesh and map references to bones in the target skeleton .
            var sourceRendererBones = sourceRenderer.bones;
            for(int i = 0; i < sourceRendererBones.Length; ++i)
            {
                Transform sourceBone = sourceRendererBones[i];

                if(sourceBone == null)
                    continue;

                Transform mappedTargetBone = null;
                // A bone with no match keeps its old reference, and only an error is logged.
                if(boneMap.TryGetValue(sourceBone.name, out mappedTargetBone)) {
                    sourceRendererBones[i] = mappedTargetBone;
                }
                else {
                    Debug.LogError("Unable to map bone '" + sourceRendererBones[i].name + "' of skinned mesh '" + sourceRenderer.name
                        + "' to the armature in skinned mesh '" + targetSkinnedMesh.name + "'!", sourceObject);
                }
            }

            // Also set the root bone, if possible.

            Transform mappedTargetRootBone = null;

            // The root bone is matched by name the same way, and without a match it stays as it
            // was.
            if(boneMap.TryGetValue(sourceRenderer.rootBone.name, out mappedTargetRootBone)) {
                sourceRenderer.rootBone = mappedTargetRootBone;
            }
            else {
                Debug.LogWarning("Unable to map root bone '" + sourceRenderer.rootBone.name + "'!", sourceObject);
            }

            // Cleared so the next call, which may use another target, starts empty.
            boneMap.Clear();


            // The remapped array is assigned back here, and this is the array the renderer uses
            // from now on.
            sourceRenderer.bones = sourceRendererBones;


            // If destroy armature-param is true, destroy the armature.

            if(destroyArmature) {
                Transform armature = sourceObject.transform.FindApproximateInChildren("armature");

                // The armature is destroyed only when it has children, and Destroy takes effect at
                // the end of the frame.
                if(armature != null && armature.childCount > 0) {
                    Destroy(armature.gameObject);
                }
            }
        }
    }
}
