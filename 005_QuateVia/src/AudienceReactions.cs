/*
 * Plays crowd sounds on whichever of the object's AudioSources is free, cycling oohs for correct
 * answers and gasps for wrong ones. It also switches the mixer between its Intro and Default
 * snapshots.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudienceReactions : MonoBehaviour {
    public AudioClip[] gasps;
    public AudioClip[] oohs;
    private int gaspCounter, oohCounter;
    public AudioMixer mixer;
    private AudioSource[] audioSources;

    void Awake(){
        audioSources = GetComponents<AudioSource>();
    }

    /// <summary>
    /// Intro applies immediately; returning to Default blends over one second.
    /// </summary>
    public void SwitchMixerSnapshot(bool introSnapshot){
        if(introSnapshot)
            mixer.FindSnapshot("Intro").TransitionTo(0);
        else
            mixer.FindSnapshot("Default").TransitionTo(1);
    }

    public void React(bool correct){
        AudioSource source = GetAudioSource();

        if(source.isPlaying){
            source.Stop();
        }

        source.clip = GetClip(correct);
        source.Play();
    }

    AudioClip GetClip(bool correct){
        if(correct){
            // Each counter wraps to zero before indexing, so clips repeat in order: with three
            // oohs the sequence is 0, 1, 2, 0.
            if(oohCounter >= oohs.Length)
                oohCounter = 0;
            return oohs[oohCounter++];
        }
        else{
            if(gaspCounter >= gasps.Length)
                gaspCounter = 0;
            return gasps[gaspCounter++];
        }
    }

    internal AudioSource GetAudioSource()
    {
        AudioSource current = null;

        // Returns the first idle source. If all are playing, the one furthest into its clip is
        // taken and restarted. With no sources, null is returned.
        foreach(AudioSource source in audioSources)
        {
            if (!source.isPlaying)
            {
                current = source;
                break;
            }

            if (current == null)
            {
                current = source;
            }
            else if (source.time > current.time)
            {
                current = source;
            }
        }

        return current;
    }
}
