/*
 * Compares three ways of playing a list of audio parts one after another: clips joined in advance
 * by AssembleAudioClip, a queue in SoundEngine, and one AudioSource per part started with
 * PlayDelayed. Start builds the joined clips with gap arguments 0, 0.1 and 0.5 and logs each
 * clip's samples, channels, frequency and length. It also adds one source per part to
 * audioSourcesHolder. Every Play method calls StopSounds first, so the three ways never overlap.
 */
using System.Collections.Generic;
using QuateVia.sound;
using UnityEngine;

public class SoundAssemblyTest : MonoBehaviour
{
    public AudioClip[] audioParts;
    public GameObject audioSourcesHolder;

    private AudioClip[] joinedClips = null;
	private List<AudioSource> sources = new List<AudioSource>();
	
	// Use this for initialization
	void Start ()
	{
	    joinedClips = new AudioClip[3];

	    joinedClips[0] = AssembleAudioClip.AssembleAudioClipFromParts(audioParts, 0);
	    print(joinedClips[0] + ", samples: " + joinedClips[0].samples + ", channels: " + joinedClips[0].channels +
	          ", freq: " + joinedClips[0].frequency + ", length: " + joinedClips[0].length);

	    joinedClips[1] = AssembleAudioClip.AssembleAudioClipFromParts(audioParts, 0.1f);
	    print(joinedClips[1] + ", samples: " + joinedClips[1].samples + ", channels: " + joinedClips[1].channels +
	          ", freq: " + joinedClips[1].frequency + ", length: " + joinedClips[1].length);

	    joinedClips[2] = AssembleAudioClip.AssembleAudioClipFromParts(audioParts, 0.5f);
	    print(joinedClips[2] + ", samples: " + joinedClips[2].samples + ", channels: " + joinedClips[2].channels +
	          ", freq: " + joinedClips[2].frequency + ", length: " + joinedClips[2].length);

	    for (int i = 0; i < audioParts.Length; i++)
	    {
	        AudioSource s = audioSourcesHolder.AddComponent<AudioSource>();
	        s.clip = audioParts[i];
	        sources.Add(s);
	    }
	}

    /// <summary>
    /// i picks one of the three joined clips, so only 0 to 2 are valid; this GameObject needs its
    /// own AudioSource.
    /// </summary>
    public void PlayJoinedClip(int i)
    {
        StopSounds();

        AudioSource source = GetComponent<AudioSource>();
        source.clip = joinedClips[i];
        source.Play();
        print("Playing premade clip " + source.clip + " ..");
    }

	public void PlaySequentially(int delayInMs = 0)
    {
        StopSounds();
        print("Queuing with delay " + delayInMs + " ms..");
        SoundEngine.Instance.QueueSounds(new List<AudioClip>(audioParts), null, null, 0f, delayInMs / 1000f);
	}

    public void PlayDelayed(int delayInMs = 0)
    {
        StopSounds();
        print("Delaying " + sources.Count + " audio sources, delay " + delayInMs + " ms..");

        float delay = 0.0f;
        float delayInSeconds = delayInMs/1000.0f;
        
        // Each part starts after all earlier parts plus one gap for each of them; with parts of
        // 0.4 s and 0.6 s and a 100 ms gap, the starts fall at 0, 0.5 and 1.2 s.
        for (int i = 0; i < sources.Count; i++)
        {
            sources[i].PlayDelayed(delay);
            delay += delayInSeconds;

            delay += sources[i].clip.length;
        }
    }

    private void StopSounds()
    {
        GetComponent<AudioSource>().Stop();
        SoundEngine.Instance.StopAllSounds(true);

	    foreach (AudioSource source in sources)
	    {
	        source.Stop();
	    }
    }

    private void OnDestroy()
    {
        // The joined clips are made at run time, so they are destroyed here; audioParts are left
        // alone.
        foreach (AudioClip clip in joinedClips)
        {
            if (clip != null)
            {
                Destroy(clip);
            }
        }
        joinedClips = null;
    }
}
