/*
 * Runs the balloon level's start and end cutscenes. The start sequence is a coroutine that steers
 * the camera, the helper bird and the music. It checks startCinematicPlaying after each wait, so
 * the skip button can end it early and the end listener is still called only once. The end
 * sequence sends one flock bird to each balloon. It then hands over to the avatar's drop, cheer
 * and dance. While endCinematicPlaying is set, Update fades the module's music.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.sound;
using UnityEngine;
using Prime31.GoKitLite;
using QuateVia.avatar;

namespace QuateVia.ingame.balloongame {
	public class BalloonGameCinematic : Cinematic {
		/// <summary>
		/// Phase lengths in seconds for the start cinematic: fly-in, hover with text, then camera
		/// pull-back. At least three entries are needed.
		/// </summary>
		public float[] startCinematicTimes;
		public float birdFlockDuration = 3f;

		private GameObject skipButton;
		
		private bool startCinematicPlaying;
		private bool endCinematicPlaying;
		private BalloonGame balloonGame;
		
		public AudioClip scream;
		public AudioClip endCheer;
		public BirdScript birdPrefab;

		/// <summary>
		/// True while either sequence runs; a skip or the end of a sequence clears the matching
		/// flag.
		/// </summary>
		public bool Playing {
			get { return startCinematicPlaying || endCinematicPlaying; }
		}

		// Variables for cinematic transition
		private bool soundFaded;
		private float musicVolume;
		private float endSoundFadingTime = 2f; //In seconds
		/// <summary>
		/// Time.timeSinceLevelLoad when the current end sequence began; the music fade in
		/// EndCinematicUpdate is measured from it.
		/// </summary>
		private float endCinematicStarted;

		private CameraFollow2D _cameraFollower;

		public CameraFollow2D CameraFollower {
			get {
				if (_cameraFollower == null) {
					_cameraFollower = Camera.main.GetComponent<CameraFollow2D>();
				}
				return _cameraFollower;
			}
		}

		public Vector3 CameraOffset {
			get {
				return CameraFollower.offset;
			}
			set {
				CameraFollower.offset = value;
			}
		}

		void Awake () {
			balloonGame = GetComponent<BalloonGame> ();
			// Music volume cached before any fade; EndCinematicUpdate fades from this value, not
			// from whatever volume is current.
			musicVolume = GetComponent<AudioSource> ().volume;
		}
	
		// Update is called once per frame
		void Update () {
			if (endCinematicPlaying) {
				EndCinematicUpdate();
			} 
		}

		private bool cardPanelWasActive;

		/// <summary>
		/// When the start cinematic is shown, the camera is first placed just right of the bird,
		/// keeping its z, and zoomed in to 0.2. The pull-back then zooms it to 1.
		/// </summary>
		internal void ShowStartCinematic(Cinematic.CinematicEnded endListener) {
			if (balloonGame.showStartCinematic) {
				Vector3 birdPos = balloonGame.aidingBird.transform.position;
				Camera.main.transform.position = new Vector3(0.1f + birdPos.x, birdPos.y, Camera.main.transform.position.z);
				Camera.main.orthographicSize = 0.2f;
			}
			StartCinematic(LevelStartCinematic(), endListener);
		}

		private void StartCinematic(IEnumerator cinematic, CinematicEnded endListener) {
			startCinematicPlaying = true;
			cinematicEndListener = endListener;
			// Enabling the component lets Update run; the sequences set enabled false again when
			// they finish.
			enabled = true;
			StartCoroutine(cinematic);
		}

		// ---------- Cinematics ----------

		private void EnableWalls(bool enabled) {
			// Wall positioners are turned off for the whole cinematic and back on in
			// ExitCinematic; this throws if no object named Walls exists.
			RelativePositioner[] rel = GameObject.Find ("Walls").GetComponentsInChildren<RelativePositioner>();
			foreach(RelativePositioner rp in rel) {
				rp.enabled = enabled;
			}
		}
		
		private void ExitCinematic() {
			EnableWalls(true);
			if (balloonGame.levelCards.cardHolderPanel != null) {
				balloonGame.levelCards.cardHolderPanel.gameObject.SetActive(cardPanelWasActive);
			}
			
			GameObject.FindGameObjectWithTag("TAG_BACKGROUNDIMAGE").GetComponent<ModuleBackground>().LockBackground = false;
			ResolutionChange.Instance.ForceUpdate();
		}
		
		/// <summary>
		/// The helper bird flies in and calls out, then the camera pulls back to the whole scene
		/// and the user takes control of the bird.
		/// </summary>
		/// <returns>The start cinematic.</returns>
		private IEnumerator LevelStartCinematic() {
			if (balloonGame.levelCards.cardHolderPanel != null) {
				cardPanelWasActive = balloonGame.levelCards.cardHolderPanel.gameObject.activeSelf;
				balloonGame.levelCards.cardHolderPanel.gameObject.SetActive(false);
			}
			
			EnableWalls(false);
			
			// ---------- Level start cinematic -----------

			CreateCinematicSkipButton();
			
			// find the bird
			BirdScript bird = balloonGame.aidingBird;
			
			// We need to set the camera up
			// we get a reference to the main camera
			Camera camera = Camera.main;
			
			// We cache the camera lense distance from the 2D plane
			float cameraZ = camera.transform.position.z;
			
			// the camera follows the bird
			CameraFollow2D cameraFollow = camera.gameObject.AddOrGetComponent<CameraFollow2D>();
			cameraFollow.Follow(bird.transform, new Vector3(-0.1f, 0f, 0f));

			// the bird makes a sound when it appears on the screen
			GetComponent<AudioSource> ().Play ();
			
			// we move the bird into place
			Interpolation birdInterpolation = bird.GetComponent<Interpolation>();
			// startCinematicTimes[0] is used both as the lerp length and as the wait below, so the
			// bird arrives just as the first phase ends.
			birdInterpolation.Lerp(new Vector3(-0.5f, -0.25f, bird.transform.position.z), startCinematicTimes[0]);
			
			// we wait for the first phase
			yield return new WaitForSeconds(startCinematicTimes[0]);

			// A skip during the wait has already done the teardown and called the listener, so the
			// coroutine must stop here.
			if (!startCinematicPlaying) {
				yield break;
			}
			
			// we stop the movement and make the bird hover a bit
			birdInterpolation.Lerp(bird.transform.position, startCinematicTimes[1]);
			
			// we turn on the text
			bird.transform.Find("Text").gameObject.SetActive(true);
		
			SoundEngine.Instance.Play(scream, 1.0f, 1.0f);

			// we wait for the second phase
			yield return new WaitForSeconds(startCinematicTimes[1]);
			
			// we now set the camera to the middle of the screen
			cameraFollow.enabled = false;
			// Camera follow is switched off first so it does not fight the move back to the scene
			// centre. The move and the zoom to size 1 share the third phase length.
			camera.gameObject.AddOrGetComponent<CameraMove2D>().MoveTo(new Vector3(0f, 0f, cameraZ), startCinematicTimes[2]);
			camera.gameObject.AddOrGetComponent<CameraZoom2D>().ZoomTo(1f, startCinematicTimes[2]);
			
			if (!startCinematicPlaying) {
				yield break;
			}
			// the bird hangs still again
			birdInterpolation.Lerp(bird.transform.position, startCinematicTimes[2]);
			
			// we turn off the text
			bird.transform.Find("Text").gameObject.SetActive(false);
			
			// the bird turns around
			bird.SetFlipped(true);
			
			yield return new WaitForSeconds(startCinematicTimes[2]);
			// Started only after the third wait, so this fade runs alongside the rest of the
			// handover.
			StartCoroutine(MusicFadeOut(startCinematicTimes[2]));
			
			if (!startCinematicPlaying) {
				yield break;
			}
			GetComponent<AudioSource>().Stop();
			
			// we let the user take control on the bird
			
			bird.CinematicStateChange();
			bird.Flying = true;

			// The flag is cleared before teardown so a late skip click finds it false and returns
			// without calling the listener a second time.
			startCinematicPlaying = false;
			
			Destroy (skipButton);
			enabled = false;
			ExitCinematic();
			
			cinematicEndListener ();
		}	

		public IEnumerator LevelEndCinematicWithBirdFlock(BirdScript.DashListener dashListener) {
			
			// Drifts the camera follow offset 0.2 units down over four seconds with cubic easing
			// while the flock runs.
			Vector3 cameraTarget = CameraOffset - new Vector3(0f,0.2f,0f);
			GoKitLite.instance.propertyTween(new Vector3TweenProperty(this, "CameraOffset", cameraTarget), 4f).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
			enabled = true;
			endCinematicPlaying = true;
			endCinematicStarted = Time.timeSinceLevelLoad;

			BirdScript leaderBird = balloonGame.aidingBird;
			yield return StartCoroutine(leaderBird.LeeroyJenkins());
			
			float birdDepth = Vector3.Dot(leaderBird.transform.position - Camera.main.transform.position, Camera.main.transform.forward);
			Vector3 topLeftViewport = Camera.main.ViewportToWorldPoint(new Vector3(0f, 1f, birdDepth));
			Vector3 topRightViewport = Camera.main.ViewportToWorldPoint(new Vector3(1f, 1f, birdDepth));

			
			// Worked example for three balloons: raw times 1.0, 0.8 and 1.2 sum to 3.0. With
			// birdFlockDuration 3 they scale to 1.0, 0.8 and 1.2. The cumulative dash offsets are
			// then 1.0, 1.8 and 3.0, so the last dash starts at birdFlockDuration.
			IList<GameObject> balloons = balloonGame.balloons;
			//movement time
			List<float> times = new List<float>(balloons.Count);
			float timeSum = 0;
			
			for(int i=0; i<balloons.Count; i++) {
				float addition = RandRange.RandFloat(0.75f, 1.25f);
				timeSum += addition;
				times.Add(addition);
			}
			//randomize and limit to birdFlockDuration
			for(int i=0; i<times.Count; i++) {
				times[i] = times[i] / timeSum * birdFlockDuration;
			}

			List<BirdScript> allBirds = new List<BirdScript>(balloons.Count);
			
			float timeOffset = 0.0f;
			
			for(int i=0; i<balloons.Count; i++){
				
				
				
				// A null balloon gets no bird, but its time share still counts in timeSum, so
				// later offsets do not shift.
				if(balloons[i] == null) {
					Debug.LogWarning("Balloon " + i + " (count: " + balloons.Count + ") is null! This shouldn't happen.");
					continue;
				}
				
				// Each bird spawns at a random x across the top of the view. Its y is up to 0.5
				// below the top edge, raised by the leader bird's flightBoundMaxY.
				Vector3 birdPos = new Vector3(
					RandRange.RandFloat(topLeftViewport.x, topRightViewport.x),
					topLeftViewport.y - RandRange.RandFloat(0f,0.5f) + leaderBird.flightBoundMaxY,
					leaderBird.transform.position.z
					);

				BirdScript newBird = Instantiate(birdPrefab);
				newBird.transform.position = birdPos;
				newBird.name += " - Flock " + i;
				newBird.constantFacingUpdate = true;
				newBird.Flying = true;

				allBirds.Add(newBird);
				timeOffset += times[i];
				// Each balloon gets its own new bird; timeOffset is the running sum, so the dashes
				// are staggered in list order.
				newBird.Dash(balloons[i], true, dashListener, timeOffset);
			}
			//End dash cinematic

			// ---------- Level end cinematic -----------
			List<BirdScript> dashingBirds = new List<BirdScript>(allBirds);

			// Polls once per frame. Each bird whose Flying is true has SetCinematicState(false)
			// called once and is dropped from the list. Iterating backwards keeps RemoveAt from
			// skipping entries. An empty list ends the loop at once.
			while(dashingBirds.Count > 0) {
				
				for(int i=dashingBirds.Count-1; i>=0; i--) {
					if(dashingBirds[i].Flying) {
						dashingBirds[i].SetCinematicState(false);
						dashingBirds.RemoveAt(i);
					}
				}


				if(dashingBirds.Count > 0) {
					yield return null;
				}
			}

			endCinematicPlaying = false;
			enabled = false;
			
			// LevelEndCinematic sets the flag again and resets endCinematicStarted, so the music
			// fade timing starts over from here.
			yield return StartCoroutine(LevelEndCinematic());
		}
		
		public IEnumerator LevelEndCinematic() {
			endCinematicPlaying = true;
			endCinematicStarted = Time.timeSinceLevelLoad;

			balloonGame.character.GetComponent<Animator>().enabled = false;
			
			Animator avatarAnimator = balloonGame.character.GetComponent<PlayerAvatar>().ModelInstance.GetComponent<Animator>();
			
			// Layer 1 gets zero weight. ResetTrigger clears any pending Drop first, so the trigger
			// set next fires once.
			avatarAnimator.SetLayerWeight(1, 0);
			
			avatarAnimator.ResetTrigger("Drop");
			avatarAnimator.SetTrigger("Drop");
			
			// ------------

			AudioSource audioSource = balloonGame.character.AddComponent<AudioSource>();
			audioSource.clip = endCheer;
			audioSource.volume = 0.25f;
			audioSource.Play();
			StartCoroutine(AudioFadeOut(balloonGame.character, endCheer.length));
			
			// detach the hanger from the lead bird
			Destroy(balloonGame.characterHanger.GetComponent<HingeJoint2D>());
			// Destroying the HingeJoint2D detaches the hanger, and its rotation is reset to
			// upright.
			balloonGame.characterHanger.transform.rotation = Quaternion.identity;
			
			StartCoroutine(balloonGame.aidingBird.EndDash(balloonGame.characterHanger.transform.position + Vector3.right*0.3f + Vector3.up*0.1f, 2.0f));

			GameObject wisp = GameObject.Find("WispFromCard");
			if(wisp) {
				Wisp wispComponent = wisp.GetComponent<Wisp>();
				wispComponent.ResetTarget();
				// The card wisp is sent 0.3 left of the hanger, mirroring the bird's spot 0.3 to
				// the right.
				wispComponent.TargetPosOverride = balloonGame.characterHanger.transform.position + Vector3.right * -0.3f + Vector3.up * 0.1f;
			}
			
			StartCoroutine(balloonGame.aidingBird.EndDash(balloonGame.characterHanger.transform.position + Vector3.right*0.3f + Vector3.up*0.1f, 2.0f));
			
			GoKitLite.instance.localPositionTo(balloonGame.character.transform, 0.25f, Vector3.down*0f + Vector3.back*0f, false).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
			GoKitLite.instance.localRotationTo(balloonGame.character.transform, 0.25f, Vector3.up * 180f, false).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
						
			yield return new WaitForSeconds(2f);

			// play victory dance and cheer here
			balloonGame.PlayVictorySequence(true, avatarAnimator, "Dance", true);

			// Requires at least five chirp clips on the aiding bird.
			SoundEngine.Instance.Play(balloonGame.aidingBird.chirps[4], 0.4f, 1.0f);

			yield return new WaitForSeconds(4f);
			
			endCinematicPlaying = false;
			enabled = false;
		}

		/// <summary>
		/// Linear fade from the current volume to zero over t seconds. The last frame's lerp stops
		/// short of zero, so the volume is set to zero after the loop; with t of zero the loop is
		/// skipped.
		/// </summary>
		private IEnumerator AudioFadeOut (GameObject go, float t)
		{
			float audioStartVolume = go.GetComponent<AudioSource>().volume;
			float timeFaded = 0f;
			while(timeFaded < t) {
				go.GetComponent<AudioSource>().volume = Mathf.Lerp(audioStartVolume, 0, (timeFaded/t));
				timeFaded += Time.deltaTime;
				yield return null;
			}

			go.GetComponent<AudioSource>().volume = 0f;
		}

		/// <summary>
		/// Creates a Skip Button for the cinematic sequence.
		/// </summary>
		private void CreateCinematicSkipButton() {
			GameObject skipButtonPrefab = Resources.Load("graphics/controls2/SkipButton_old") as GameObject;
			skipButton = Instantiate(skipButtonPrefab);
			skipButton.SetObjectLayer( ObjectLayer.UI );
			// The click handler removes the button and then defers to SkipCinematic, which does
			// nothing unless the start sequence is still running.
			skipButton.AddEventListener<QuateVia.game.MouseClickedEvent>( e => {
				Destroy(skipButton);
				enabled = false;
				SkipCinematic();
			});
		}

		/// <summary>
		/// Skips the start cinematic sequence
		/// </summary>
		private void SkipCinematic() {
			if(!startCinematicPlaying) {
				return;
			}

			startCinematicPlaying = false;
			// Jumps straight to the final zoom and bird state that the normal sequence would
			// reach, so gameplay starts from the same setup.
			Camera.main.orthographicSize = 1f;
			balloonGame.aidingBird.transform.Find("Text").gameObject.SetActive(false);
			balloonGame.aidingBird.CinematicStateChange();
			balloonGame.aidingBird.Flying = true;

			SoundEngine.Instance.StopAllSounds(true);

			GetComponent<AudioSource>().Stop();			
			ExitCinematic();
			
			cinematicEndListener ();
		}
			
		/// <summary>
		/// For the first endSoundFadingTime seconds the music fades linearly; for example, one
		/// second in with a two-second fade gives half of musicVolume. After that all sounds stop
		/// once, guarded by soundFaded.
		/// </summary>
		private void EndCinematicUpdate () {
			if (Time.timeSinceLevelLoad - endCinematicStarted < endSoundFadingTime) {
				GetComponent<AudioSource> ().volume = Mathf.Lerp (musicVolume, 0, (Time.timeSinceLevelLoad - endCinematicStarted) * (1f / endSoundFadingTime));
			} else if(!soundFaded) {
				soundFaded = true;
				SoundEngine.Instance.StopAllSounds(true);
			}
		}

		private IEnumerator MusicFadeOut(float t) {
			float musicStartVolume = GetComponent<AudioSource> ().volume;
			float timeFaded = 0f;
			
			while(timeFaded < t) {
				GetComponent<AudioSource> ().volume = Mathf.Lerp (musicStartVolume, 0, timeFaded/t);
				timeFaded += Time.deltaTime;
				yield return null;
			}
			GetComponent<AudioSource> ().volume = 0f;
		}
	}
}
