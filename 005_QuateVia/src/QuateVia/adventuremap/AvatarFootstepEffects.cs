/*
 * Spawns one footstep particle effect per avatar foot and keeps both at the foot bones while they
 * emit. InitializeFootstepEffects must run first: it groups the two effects under one parent that
 * starts inactive with emission off. UpdateEffect, called each walking frame, turns emission on
 * and copies the foot positions. EnableEffect(false) only stops emission and never deactivates the
 * parent.
 */
using QuateVia.avatar;
using UnityEngine;

namespace QuateVia.adventuremap {
public class AvatarFootstepEffects : MonoBehaviour {
    [SerializeField] private GameObject footstepParticlePrefab;

    private Transform leftFoot;
    private Transform rightFoot;
    private GameObject leftFootEffect;
    private ParticleSystem leftFootParticles;
    private GameObject rightFootEffect;
    private ParticleSystem rightFootParticles;
    private bool emitting;
    private GameObject footstepsParent;


    internal void InitializeFootstepEffects(BaseAvatar player) {
        var foot = player.GetLeftFootBone().transform;
        if (foot != null) {
            // Spawned at the foot but not parented to it, so positions are copied in UpdateEffect
            // instead of following the bone.
            leftFootEffect = Instantiate(footstepParticlePrefab, foot.position, Quaternion.identity);
            leftFootEffect.name = "Left Foot Particles";
            leftFoot = foot;
            leftFootParticles = leftFootEffect.GetComponentInChildren<ParticleSystem>();
        }

        foot = player.GetRightFootBone().transform;
        if (foot != null) {
            rightFootEffect = Instantiate(footstepParticlePrefab, foot.position, Quaternion.identity);
            rightFootEffect.name = "Right Foot Particles";
            rightFoot = foot;
            rightFootParticles = rightFootEffect.GetComponentInChildren<ParticleSystem>();
        }

        // The shared parent exists only when both feet were found, and EnableEffect does nothing
        // without it.
        if (leftFootEffect != null && rightFootEffect != null) {
            footstepsParent = new GameObject("Footstep Particles");

            leftFootEffect.transform.SetParent(footstepsParent.transform, worldPositionStays: true);
            rightFootEffect.transform.SetParent(footstepsParent.transform, worldPositionStays: true);
        }
        
        EnableEffect(false);
        footstepsParent.SetActive(false);
    }

    public void UpdateEffect() {
        if (!emitting) {
            EnableEffect(true);
        }

        // if emitting we need to follow the feet
        if (emitting) {

            // update particle heights
            leftFootEffect.transform.position = leftFoot.position;
            rightFootEffect.transform.position = rightFoot.position;
        }
    }

    public void EnableEffect(bool enable) {
        if (footstepsParent == null)
            return;

        // if changing from disabled to enabled, enable game object
        if (!footstepsParent.activeSelf & enable) {
            footstepsParent.SetActive(true);
        }

        // enable/disable emitters
        var emission = leftFootParticles.emission;
        emission.enabled = enable;
        var rEmission = rightFootParticles.emission;
        rEmission.enabled = enable;

        // Lets UpdateEffect switch emission on once and then only move the effects each frame.
        emitting = enable;
    }

}
}
