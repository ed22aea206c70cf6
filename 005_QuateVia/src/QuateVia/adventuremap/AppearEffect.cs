/*
 * Plays a one-time appearance for a map object: a particle burst, sounds and a scale-up tween from
 * near zero, each only when its own condition holds. One flag records that any part has played and
 * blocks repeats. It is saved as a single byte, so a loaded map doesn't replay the effect, and
 * ResetAppear clears it. The running tween's id is kept so the tween can be stopped when the
 * object is destroyed.
 */
using System;
using QuateVia.adventuremap.serialization;
using QuateVia.sound;
using Prime31.GoKitLite;
using UnityEngine;

namespace QuateVia.adventuremap {
[DisallowMultipleComponent]
public class AppearEffect : SaveableScript {
    [SpaceAttribute]
    [SerializeField] private bool playOnStart = true;
    [Header("Appear effect")][SerializeField] private ParticleSystem appearParticlesPrefab;
    [SerializeField] private float destroyAfterSeconds = 2f;
    [SerializeField] private Vector3 effectOffset = Vector3.zero;
    [SerializeField] private AudioClip appearSound;
    [SerializeField] private AudioClip[] additionalSounds;
    bool appearAnimPlayed;

    [Header("Scale tween")]
    [SerializeField] public Transform scaleTweenTransform = null;
    [SerializeField, Tooltip("If scaleTweenTransform is not set, we can search the children for this transform to scale.")]
    private string scaleChildName = null;
    [SerializeField] private float scaleTweenDuration = 1f;

    int scaleTweenID;


    void Start()
    {
        if (playOnStart) {
            PlayEffect(false);
        }
    }

    void OnDestroy()
    {
        // Skipped while no tween id has been recorded, since the field starts at 0.
        if (GoKitLite.HasInstance && scaleTweenID != 0) {
            GoKitLite.instance.stopTween(scaleTweenID, false);
        }
    }

    public void ResetAppear() {
        this.appearAnimPlayed = false;
    }

    public void PlayEffect(bool reverse=false) {
        try {
            if (!this.appearAnimPlayed) {
                // Stays 0 when there is no avatar. Particles then always pass the distance check,
                // while sound still requires the avatar.
                float distToAvatarSqr = 0;
                if (AvatarNavigator.HasInstance)
                    distToAvatarSqr = (transform.position - AvatarNavigator.Instance.transform.position).sqrMagnitude;

                // instantiate particles
                if (appearParticlesPrefab != null && distToAvatarSqr <= 30*30) {
                    // Particles spawn only within 30 units of the avatar (900 squared). The
                    // instance destroys itself after destroyAfterSeconds.
                    var particles = Instantiate(appearParticlesPrefab);

                    particles.transform.position = transform.position + effectOffset;
                    Destroy(particles.gameObject, destroyAfterSeconds);

                    appearAnimPlayed = true;
                }

                // sound
                if (appearSound != null && AvatarNavigator.HasInstance && distToAvatarSqr <= 20*20) {
                    // The sound range is tighter, 20 units. Additional clips play together with
                    // the main clip, not one after another.
                    SoundEngine.Instance.Play3D(appearSound, gameObject);
                    appearAnimPlayed = true;

                    if (additionalSounds != null && additionalSounds.Length>0) {
                        foreach (var clip in additionalSounds) {
                            SoundEngine.Instance.Play3D(clip, gameObject);
                        }
                    }
                }
                
                // do tweening
                if (scaleTweenTransform != null || !string.IsNullOrEmpty(scaleChildName)) {

                    // The child found by scaleChildName is cached in the serialized field, so
                    // later calls skip the lookup. A missing child is logged and marked as played,
                    // so it is not searched for again.
                    if (scaleTweenTransform == null) {
                        scaleTweenTransform = transform.Find(scaleChildName);

                        if (scaleTweenTransform == null) {
                            Debug.LogError("Didn't find child transform "+scaleChildName+" in "+gameObject.name, gameObject);
                            appearAnimPlayed = true;
                            return;
                        }

                    }

                    // Captured so the forward tween restores exactly this scale when it completes.
                    // With reverse, the object shrinks to 0.01 and stays there.
                    var originalScale = scaleTweenTransform.localScale;

                    var tween =
                        reverse
                            ? GoKitLite.instance.scaleTo(scaleTweenTransform, scaleTweenDuration, new Vector3(0.01f, 0.01f, 0.01f))
                                .setEaseFunction(GoKitLiteEasing.Back.EaseOut)
                            : GoKitLite.instance.scaleFrom(scaleTweenTransform, scaleTweenDuration, new Vector3(0.01f, 0.01f, 0.01f))
                                .setEaseFunction(GoKitLiteEasing.Back.EaseOut)
                                .setCompletionHandler(tr => tr.localScale = originalScale);

                    scaleTweenID = tween.getId();

                    appearAnimPlayed = true;
                }
            }
        }
        catch (Exception ex) {
            // Any failure is logged with the object's name instead of propagating out of Start or
            // the caller.
            Debug.LogException(ex);
            Debug.LogError("Error in "+gameObject.name);
        }
    }

    public override byte[] SerializeBytes() {
        return new byte[] {(this.appearAnimPlayed ? (byte) 1 : (byte) 0)};
    }

    public override void DeserializeBytes(byte[] bytes) {
        // Expects at least one byte. A value of 1 means the effect already played; anything else
        // re-arms it.
        this.appearAnimPlayed = bytes[0] == 1;
    }
}
}
