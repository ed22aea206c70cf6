/*
 * Plays the digging mini-game's sounds through the shared SoundEngine singleton: one-shot clips
 * for the treasure find, footsteps and the shovel clank, plus two coroutines that start a looping
 * clip and stop it once the given duration has passed. The dirt coroutine moves to the next dig
 * clip on each call and re-rolls the loop's pitch at random intervals while it runs. The
 * coroutines must be run with StartCoroutine, or the loop is never stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.sound;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuateVia.ingame.digging
{
    public class DiggingGameSounds : MonoBehaviour
    {
        [SerializeField] private AudioClip shovelClong;
        [SerializeField] private float digPitchMin = 0.5f;
        [SerializeField] private float digPitchMax = 1.2f;
        [SerializeField] private float digPitchChangeIntervalMin = 0.1f;
        [SerializeField] private float digPitchChangeIntervalMax = 0.3f;

        [SerializeField] private AudioClip diamondFound;

        [SerializeField] private AudioClip[] digSounds;
        private int diggingSoundCounter = 0;

        [SerializeField] private AudioClip[] footStepSounds;

        public void PlayDiamondFoundMusic()
        {
            SoundEngine.Instance.Play(diamondFound, 0.75f);
        }

        public void PlayFootstepSound(int stepId)
        {
            // The modulo wraps step ids so footsteps cycle through the clips; with 3 clips, stepId
            // 5 plays index 2.
            AudioClip footStepSound = footStepSounds[stepId % footStepSounds.Length];
            SoundEngine.Instance.Play(footStepSound, 0.5f);
        }
        
        public IEnumerator PlayDirtDiggingSound(float soundDuration)
        {
            // The post-increment makes successive calls cycle through the dig clips: the first
            // call plays index 0, the next index 1, and so on.
            PlayingSound diggingSound = SoundEngine.Instance.PlayLoop(digSounds[diggingSoundCounter++ % digSounds.Length], 0.3f);
            
            float pitchChangeTimer = Random.Range(digPitchChangeIntervalMin, digPitchChangeIntervalMax);
            
            float startingTime = Time.time;
            // A do-while waits at least one frame even when soundDuration is zero or negative, so
            // the loop always plays briefly before it is stopped.
            do
            {
                yield return null;
                pitchChangeTimer -= Time.deltaTime;
                if (pitchChangeTimer <= 0)
                {
                    // The pitch is set on the playing loop itself, so the change is heard right
                    // away.
                    diggingSound.pitch = Random.Range(digPitchMin, digPitchMax);
                    pitchChangeTimer = Random.Range(digPitchChangeIntervalMin, digPitchChangeIntervalMax);
                }
                
            } while (Time.time - startingTime < soundDuration);
            diggingSound.Stop();
        }

        public void PlayClankSound()
        {
            SoundEngine.Instance.Play(shovelClong, 0.25f, 1.2f);
        }
        
        public IEnumerator PlayRockDiggingSound(float soundDuration)
        {
            PlayingSound rockDiggingSound = SoundEngine.Instance.PlayLoop(shovelClong, 0.25f, 1.2f);
            
            yield return new WaitForSeconds(soundDuration);
            rockDiggingSound.Stop();
        }
    }
}
