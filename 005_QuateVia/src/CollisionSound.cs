/*
 * Plays the assigned clip, if there is one, on every collision this object enters.
 */
using UnityEngine;

public class CollisionSound : MonoBehaviour
{
    public AudioClip sound;

    void OnCollisionEnter(Collision c)
    {
        if (sound != null)
        {
            QuateVia.sound.SoundEngine.Instance.Play(sound);
        }
    }
}
