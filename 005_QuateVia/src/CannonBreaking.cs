/*
 * Breaks the cannon apart: it frees the rope from the cannon first, then plays the falling-apart
 * animation, the breaking sound and the particle effect.
 */
using UnityEngine;

public class CannonBreaking : MonoBehaviour
{
    const string cannonFallingApartAnimationName = "Cannon Falling Apart";
    public CannonFiringRope rope;
    public AudioClip breakingSound;
    public ParticleSystem particleEffect;

    
    public void FallApart()
    {
        rope.DetachFromCannon();
        GetComponent<Animation>().Play(cannonFallingApartAnimationName);
        QuateVia.sound.SoundEngine.Instance.Play(breakingSound);
        particleEffect.Play();
    }
}
