/*
 * Gives UI events a method to call that plays the shared click effect.
 */
using QuateVia.sound;
using UnityEngine;

public class ClickSound : MonoBehaviour 
{
    public void PlayClickSound()
    {
        SoundEngine.Instance.PlayClickEffect();
    }
}
