/*
 * Holds the frog game's cinematics and drives them through FrogGame's internal fields.
 * LevelEndCinematic, awaited by FrogGame at level end, runs a fixed timeline: the frog's EAT frame
 * with a burp, a victory sequence with cheering, then hops that drift right as frogMoveDirection.x
 * and jumpSpeed step up. The skip routines put the character, grounds and frog back to the in-game
 * values stored on FrogGame, stop interpolation and music, and report the end through
 * cinematicEndListener.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace QuateVia.ingame.froggame
{
    [RequireComponent(typeof(FrogGame))]
    public class FrogGameCinematic : Cinematic
    {
        private FrogGame module;

        public ParticleSystem burbBubbles;

        internal bool startCinematicPlaying = false;
        internal bool endCinematicPlaying = false;

        public AudioClip cheering;


        void Awake()
        {
            module = GetComponent<FrogGame>();
        }

        /// <summary>
        /// Takes about 6.3 s: a 1.5 s wait, 1 s of burping, then 3.8 s of hopping. The gravity,
        /// jump speed and sideways velocity set here remain on FrogGame afterwards.
        /// </summary>
        internal IEnumerator LevelEndCinematic()
        {
            endCinematicPlaying = true;

            // wait
            yield return new WaitForSeconds(1.5f);

        
            module.frogFrame = FrogGame.FrogFrames.EAT;

            if (burbBubbles != null)
                burbBubbles.gameObject.SetActive(true);
            SoundEngine.Instance.Play(module.burb, 0.5f);
            
            yield return new WaitForSeconds(1f);
            
            var avatar = module.character.GetComponentInChildren<PlayerAvatar>();

            module.frogFrame = FrogGame.FrogFrames.IDLE;
            
            module.PlayVictorySequence(true, avatar.GetAnimator(), "End");
            SoundEngine.Instance.Play(cheering);
            
            module.frogHopping = true;
            // With jumpSpeed 5 this gravity reverses the hop after about 0.79 s; after the jump
            // speed rises to 6.5 it takes about 1.03 s.
            module.hoppingGravity = 6.325f;
            module.frogMoveDirection.x = 0f;

            yield return new WaitForSeconds(0.6f);
            module.frogMoveDirection.x = 0.5f;
            
            yield return new WaitForSeconds(0.6f);
            module.frogMoveDirection.x = 1f;
            
            yield return new WaitForSeconds(0.6f);
            module.frogMoveDirection.x = 2f;
            module.jumpSpeed = 6.5f;

            yield return new WaitForSeconds(2f);
            
            module.frogHopping = false;
            

            endCinematicPlaying = false;
        }


        /// <summary>
        /// The button is removed either when clicked, which starts SkipCinematic, or once
        /// startCinematicPlaying goes false.
        /// </summary>
        IEnumerator CreateCinematicSkipButton()
        {
            // Create and place in UI canvas
            GameObject skipButton = Instantiate(Resources.Load("graphics/controls2/SkipButton_old")) as GameObject;
            // Add onclick listener to destroy skipbutton after pressing, start SkipCinematic
            skipButton.AddEventListener<MouseClickedEvent>(evt =>
            {
                Destroy(skipButton);
                StartCoroutine(SkipCinematic());
            });

            // wait for cinematic to end
            while (startCinematicPlaying)
            {
                yield return null;
            }


            // Destroy skip button
            Destroy(skipButton);
        }

        IEnumerator SkipCinematic()
        {
            // Cleared first so the skip-button loop exits; the restore waits for the end of the
            // frame.
            startCinematicPlaying = false;

            yield return new WaitForEndOfFrame();

            var frog = module.frog.gameObject;
            var cha = module.character.gameObject;
            
            cha.transform.position = new Vector3(module.characterStartX, module.characterYInGame, cha.transform.position.z);
            cha.transform.rotation = Quaternion.Euler(module.characterRotationInGame);
            cha.transform.localScale = module.characterScaleInGame;
            module.frontGround.transform.position = new Vector3(module.frontGround.transform.position.x, module.frontGroundY, module.frontGround.transform.position.z);
            module.bgGrass.transform.position = new Vector3(module.bgGrass.transform.position.x, module.bgGrassY, module.bgGrass.transform.position.z);

            frog.transform.position = new Vector3(frog.transform.position.x, module.frogYInGame, frog.transform.position.z);
            
            cha.GetComponent<Interpolation>().StopAll();

            GetComponent<AudioSource>().Stop();

            cinematicEndListener.Invoke();
        }


        /// <summary>
        /// Fades linearly over t seconds, then sets the volume to exactly zero; with t at or below
        /// zero the volume drops at once.
        /// </summary>
        internal IEnumerator MusicFadeOut(float t)
        {
            var musicStartVolume = GetComponent<AudioSource>().volume;
            var timeFaded = 0f;
            while (timeFaded < t)
            {
                GetComponent<AudioSource>().volume = Mathf.Lerp(musicStartVolume, 0f, timeFaded / t);
                timeFaded += Time.deltaTime;
                yield return null;
            }

            GetComponent<AudioSource>().volume = 0f;
        }
    }
}
