/*
 * Plays sound effects through a pool of AudioSource channels on this GameObject and runs a queue
 * that plays clips one after another. A channel is free while its source has no clip. Play takes a
 * free channel, or adds one, and sets its clip. Update clears the clip once the source stops,
 * unless the engine paused it. The queue head waits out its delay, plays through Play, and is
 * removed once it stops, at which point its played listener runs. Pausing follows the game's pause
 * event. Mixer gains come from the saved volume settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using QuateVia.files;

namespace QuateVia.sound
{
	public class BaseSoundEngine : MonoBehaviour
	{
		public AudioMixerGroup defaultAudioMixerGroup;
		/// <summary>
		/// Index 0 holds the "Default" snapshot and index 1 holds "Silent" when the mixer has one.
		/// It stays null when no mixer group is assigned.
		/// </summary>
		public AudioMixerSnapshot[] snapShots { get; protected set; }

		/// <summary>
		/// Only element 0 is ever started; the others wait their turn.
		/// </summary>
		List<QueuedSound> queue = new List<QueuedSound>();

		/// <summary>
		/// The pool only grows; channels are reused, never removed.
		/// </summary>
		List<AudioChannel> channels = new List<AudioChannel>();
		private bool paused = false;
		/// <summary>
		/// Set by SkipCurrent and used up on the next UpdateQueue.
		/// </summary>
		private bool skipCurrent;

		public delegate void AudioPlayingHandler(PlayingSound sound);
		public event AudioPlayingHandler OnPlayingStarted;

		#region Awake/Start/Methods

		private void Awake()
		{
			if (defaultAudioMixerGroup != null)
			{
				FindSnapshots();
			}
		}

		private void FindSnapshots()
		{
			if (defaultAudioMixerGroup.audioMixer.FindSnapshot("Silent") != null)
			{
				snapShots = new AudioMixerSnapshot[2];
				snapShots[0] = defaultAudioMixerGroup.audioMixer.FindSnapshot("Default");
				snapShots[1] = defaultAudioMixerGroup.audioMixer.FindSnapshot("Silent");
			}
			else {
				snapShots = new AudioMixerSnapshot[1];
				snapShots[0] = defaultAudioMixerGroup.audioMixer.FindSnapshot("Default");
			}
		}

		protected void LoadMasterVolume()
		{
			LocalSettingsManager settings = LocalSettingsManager.Instance;
			// Does nothing when no defaultAudioMixerGroup is assigned.
			if (defaultAudioMixerGroup != null)
				defaultAudioMixerGroup.audioMixer.SetFloat("masterGain", VolumeToGain(settings.MasterVolume));
		}

		// Use this for initialization
		void Start()
		{
			LoadMasterVolume();
			// Makes sure at least one channel exists before the first Play.
			AddChannel();
		}

		private void OnEnable()
		{
			Game.Instance.PauseEvent += PauseListener;
		}

		private void OnDisable()
		{
			// Once Game.Exited is set, Game.Instance is not touched while unsubscribing.
			if (!Game.Exited) {
				Game.Instance.PauseEvent -= PauseListener;
			}
		}

		/// <summary>
		/// Pause listener for pausing and unpausing AudioSources
		/// </summary>
		/// <param name="value"></param>
		/// <param name="cause"></param>
		private void PauseListener(bool value, PauseCause cause)
		{
			SetPaused(value);
		}
		#endregion

		// Update is called once per frame
		void Update()
		{
			// Runs before the AudioListener.pause check, so queue delays still count down while
			// the app is unfocused.
			UpdateQueue(Time.deltaTime);
			// AudioListener.pause is used when app loses focus to pause audio
			// So if that happens clips will stop playing, but they shouldn't be
			// considered to have finished playing. So skip this.
			if (AudioListener.pause)
				return;
			for (int i = 0; i < channels.Count; ++i)
			{
				AudioChannel chan = channels[i];
				// Clearing the clip is what marks the channel free for FindUsableChannel.
				if (chan.source.clip != null && !chan.source.isPlaying && !chan.Paused)
				{
					chan.source.clip = null;
				}
			}
		}

		private void NotifyPlayingSound(PlayingSound sound)
		{
			if (OnPlayingStarted != null)
				OnPlayingStarted(sound);
		}

		/// <summary>
		///  Stop all sounds
		/// </summary>
		public void StopAllSounds(bool callEvents = true)
		{
			ClearQueue(callEvents);
			for (int i = 0; i < channels.Count; ++i)
			{
				AudioChannel chan = channels[i];
				// Independent channels, such as those started by PlayIndependent, keep playing.
				if(!chan.parameters.Independent){
					chan.source.Stop();
					chan.Paused = false;
					chan.source.clip = null;
				}
			}
		}

		/// <summary>
		/// Returns the first channel with no clip, or a newly added one if every channel is busy.
		/// </summary>
		private AudioChannel FindUsableChannel()
		{
			AudioChannel chan = null;

			for (int i = 0; i < channels.Count; ++i)
			{
				AudioChannel cur_chan = channels[i];
				if (cur_chan.source.clip == null)
				{
					chan = cur_chan;
					break;
				}
			}

			// If there are no idle audio sources, add one to the list
			if (chan == null)
			{
				chan = AddChannel();
			}
			return chan;
		}

		private AudioChannel AddChannel()
		{
			AudioSource source = this.gameObject.AddComponent<AudioSource>();
			// New sources route into the current default group; SetAudioMixerGroup reroutes them
			// later.
			source.outputAudioMixerGroup = defaultAudioMixerGroup;

			AudioChannel channel = new AudioChannel(source);
			channels.Add (channel);

			return channel;
		}

		/// <summary>
		/// Loads and plays soundset.
		/// </summary>
		/// <returns>The PlayingSound array and play.</returns>
		/// <param name="clip">Soundset.</param>
		/// <param name="volume">Volume.</param>
		public PlayingSound LoadAndPlay(RandomSound clip, float volume = 1f)
		{
			// Picks one name from the RandomSound. Any exception, for example from a null
			// argument, is logged and gives null.
			try {
				var par = new AudioParameters(volume);
				return this.LoadAndPlay(clip.GetRandomSound(), par);
			}
			catch (System.Exception e) {
				Debug.LogException(e);
				return null;
			}
		}

		/// <summary>
		/// Loads and plays audioclip.
		/// </summary>
		/// <returns>The PlayingSound array and play.</returns>
		/// <param name="clipResName">Clip resource name.</param>
		/// <param name="volume">Volume.</param>
		public PlayingSound LoadAndPlay(string clipResName, float volume = 1f)
		{
			try {
				var par = new AudioParameters(volume);
				return this.LoadAndPlay(clipResName, par);
			}
			catch (System.Exception e) {
				Debug.LogException(e);
				return null;
			}
		}

		/// <summary>
		/// Loads and plays the audioclip.
		/// </summary>
		/// <returns>The PlayingSound array and play.</returns>
		/// <param name="clipResName">Clip resource name.</param>
		/// <param name="parameters">Parameters.</param>
		public PlayingSound LoadAndPlay(string clipResName, AudioParameters parameters)
		{
			try {
				// When LoadClip returns null, Play logs a warning and gives null.
				return this.Play(LoadClip(clipResName), parameters);
			}
			catch (System.Exception e) {
				Debug.LogException(e);
				return null;
			}
		}

		/// <summary>
		///  Play a soundset
		/// </summary>
		public PlayingSound Play(SoundSet clip, float volume = 1, float pitch = 1)
		{
			if (clip != null && clip.sounds.Length > 0)
			{
				// Random.Range with int arguments excludes the upper bound, so every index from 0
				// to Length - 1 can be chosen.
				return Play(clip.sounds[UnityEngine.Random.Range(0, clip.sounds.Length)], volume, pitch);
			}
			return null;
		}

		/// <summary>
		///  Play a clip 
		/// </summary>
		public PlayingSound Play(AudioClip clip, float volume = 1, float pitch = 1)
		{
			AudioParameters par = new AudioParameters(volume, pitch);
			return Play(clip, par);
		}

		/// <summary>
		///  Play a clip with the given parameters
		/// </summary>
		public PlayingSound Play(AudioClip clip, AudioParameters parameters)
		{
			if (clip == null)
			{
				Debug.LogWarning("SoundEngine tried to play an empty audio clip.");
				return null;
			}
			// Records the starting volume as the target volume, so later fades know the intended
			// level.
			parameters.TargetVolume = parameters.Volume;
			AudioChannel channel = FindUsableChannel();
			// The struct is copied, so later changes to the caller's parameters don't reach the
			// channel.
			channel.parameters = parameters;
			channel.source.volume = channel.parameters.Volume;

			channel.source.loop = parameters.Looping;

			channel.source.clip = clip;

			channel.source.pitch = parameters.FreqFactor;

			try {
				channel.source.Play();
			}
			catch (System.Exception e) {
				Debug.LogException(e);
				Debug.LogError("Error playing sound: " + clip.name);
				return null;

			}
			// Priority is applied only after Play succeeds.
			channel.source.priority = parameters.priority;
			PlayingSound result = new PlayingSound(channel);
			// Listeners are told only about sounds that actually started.
			NotifyPlayingSound(result);
			return result;
		}

		/// <summary>
		/// One time "fire & forget" play 
		/// </summary>
		/// <param name="clip">Clip.</param>
		/// <param name="volume">Volume.</param>
		/// <param name="pitch">Pitch.</param>
		public PlayingSound PlayIndependent(AudioClip clip, float volume = 1, float pitch = 1)
		{
			AudioParameters par = new AudioParameters(volume, pitch);
			// Marks the sound so StopAllSounds leaves it playing.
			par.Independent = true;
			return Play (clip, par);
		}

		public PlayingSound PlayLoop(AudioClip clip, float volume = 1, float pitch = 1)
		{
			var par = new AudioParameters(volume, pitch);
			par.Looping = true;
			return this.Play(clip, par);
		}

		public void LoadAndQueueSound(RandomSound sound, SoundListener playedListener = null,
									  SoundListener startedListener = null,
									  float waitSecondsBeforePlaying = 0,
									  int allowToQueueUpToCount = 2)
		{
			if (sound == null)
			{
				if(Game.IsDebugBuild)
					Debug.LogWarning("No sound to load and queue");
				// The played listener still runs, with null, so callers waiting on it can go on.
				if (playedListener != null)
					playedListener(null);
				return;
			}
			this.QueueSound(LoadClip(sound), playedListener, startedListener, waitSecondsBeforePlaying, allowToQueueUpToCount);
		}

		public void LoadAndQueueSounds(IList<RandomSound> sounds, SoundListener playedListener = null,
									   SoundListener startedListener = null,
									   float waitSecondsBeforePlaying = 0,
									   float waitBetweenSounds = 0)
		{
			if (sounds == null || sounds.Count <= 0) {
				if(Game.IsDebugBuild)
					Debug.LogWarning("No sounds to load and queue");
				if (playedListener != null)
					playedListener(null);
				return;
			}
			this.QueueSounds(LoadClips(sounds), playedListener, startedListener, waitSecondsBeforePlaying, waitBetweenSounds);
		}

		public void QueueSound(AudioClip clip, SoundListener playedListener = null,
							   SoundListener startedListener = null,
							   float waitSecondsBeforePlaying = 0,
							   int allowToQueueUpToCount = 2,
							   int priority = 128)
		{
			// Unity's object test also treats a destroyed clip as missing. The listener gets a
			// QueuedSound holding that clip.
			if (!clip) {
				if(Game.IsDebugBuild)
					Debug.LogWarning("No clip to queue");
				if (playedListener != null)
				{
					QueuedSound sound = new QueuedSound();
					sound.clip = clip;
					playedListener(sound);
				}
				return;
			}
			// Sounds without a played listener are limited by clip name. For example, with the
			// default limit of 2, a third queued "click" is dropped while two are still in the
			// queue.
			if (playedListener == null)
			{
				int sameSounds = 0;
				foreach (QueuedSound queuedSound in queue)
				{
					if (queuedSound.clip != null && queuedSound.clip.name == clip.name)
						sameSounds++;
				}
				if (sameSounds >= allowToQueueUpToCount)
				{
					return;
				}
			}
			QueuedSound sequence = new QueuedSound();
			sequence.clip = clip;
			// timeBeforePlay starts at 0, so this sets the wait.
			sequence.timeBeforePlay += waitSecondsBeforePlaying;
			sequence.startedListener = startedListener;
			sequence.playedListener = playedListener;
			sequence.priority = priority;
			queue.Add(sequence);
		}

		public void QueueSounds(IList<AudioClip> sounds, SoundListener playedListener = null,
								SoundListener startedListener = null,
								float waitSecondsBeforePlaying = 0,
								float waitBetweenSounds = 0,
								int priority = 128)
		{
			if (sounds == null || sounds.Count <= 0) {
				if(Game.IsDebugBuild)
					Debug.LogWarning("No sound to queue");
				if (playedListener != null)
					playedListener(null);
				return;
			}
			for (int i = 0; i < sounds.Count; i++)
			{
				// Only the last clip carries the played listener, so it runs once, after the whole
				// list. Every clip gets the started listener. The earlier clips have no played
				// listener, so QueueSound's name limit applies to them.
				SoundListener cur_listener = null;
				AudioClip clip = sounds[i];
				if (i == sounds.Count - 1)
					cur_listener = playedListener;
				// The first clip waits waitSecondsBeforePlaying; each later clip waits
				// waitBetweenSounds after the one before it ends.
				if (i == 0)
					QueueSound(clip, cur_listener, startedListener, waitSecondsBeforePlaying, priority: priority);
				else
					QueueSound(clip, cur_listener, startedListener, waitBetweenSounds, priority: priority);
			}
		}

		/// <summary>
		/// Skips the current sound in the queue.
		/// </summary>
		public void SkipCurrent()
		{
			if (queue.Count > 0)
			{
				// Acted on during the next UpdateQueue, not immediately.
				skipCurrent = true;
			}
		}

		/// <summary>
		/// Update Queue after time delta
		/// </summary>
		/// <param name="time">Time.</param>
		private void UpdateQueue(float time)
		{

			// Not updating queue because engine is paused.
			// Nor if there are no sounds in the queue
			if ((paused || this.queue.Count <= 0))
				return;

			// This local holds the head item and hides the list field, so the list is reached as
			// this.queue.
			QueuedSound queue = this.queue[0];

			// Skip sound.
			if (skipCurrent)
			{
				if (queue.started)
				{
					if (queue.playingSound != null)
						queue.playingSound.Stop();
				}
				// The item leaves the queue before its listener runs, so a listener that queues
				// more sounds adds them behind the remaining items.
				this.queue.RemoveAt(0);
				skipCurrent = false;
				// Sound was skipped so invoke played callback.
				if (queue.playedListener != null)
				{
					SoundListener listener = queue.playedListener;
					// The field is cleared before the call, so the listener cannot run twice for
					// one item.
					queue.playedListener = null;
					listener(queue);
				}
				return;
			}

			if (queue.started)
			{
				// Check for sound finished playing. AudioListener.pause is used when app loses
				// focus to stop audio. So if that is true the sound haven't really played.
				if ((queue.playingSound == null || (!queue.playingSound.isPlaying && !AudioListener.pause)))
				{
					this.queue.RemoveAt(0);
					if (queue.playedListener != null)
					{
						SoundListener listener = queue.playedListener;
						queue.playedListener = null;
						listener(queue);
					}
				}
			}
			else
			{
				// Counts down by frame time. For example, a 0.5 s wait at 60 fps lasts about 30
				// frames.
				queue.timeBeforePlay -= time;
				if (queue.timeBeforePlay <= 0)
				{
					// The started listener runs before Play, so it sees playingSound still null.
					queue.started = true;
					// Play started.
					if (queue.startedListener != null)
					{
						SoundListener listener = queue.startedListener;
						queue.startedListener = null;
						listener(queue);
					}
					// Queued sounds always play at volume 1 with the queued priority.
					var par = new AudioParameters(1);
					par.priority = queue.priority;
					queue.playingSound = this.Play(queue.clip, par);
				}
			}
		}

		/// <summary>
		/// Pauses and Unpauses the channels playing sounds
		/// </summary>
		/// <param name="paused">If set to <c>true</c> paused.</param>
		public void SetPaused(bool paused)
		{
			// Repeating the current state does nothing.
			if (this.paused != paused) {
				this.paused = paused;
				if (paused) {
					for (int i = 0; i < channels.Count; ++i) {
						AudioChannel chan = channels [i];
						if (chan.source.clip == null)
							continue;
						// Only sources that are playing now are marked, so resuming restarts
						// exactly those.
						if (chan.source.isPlaying) {
							chan.Paused = paused;
							chan.source.Pause ();
						}
					}
				} else {
					for (int i = 0; i < channels.Count; ++i) {
						AudioChannel chan = channels [i];
						if (chan.source.clip == null)
							continue;
						if (chan.Paused) {
							chan.Paused = paused;
							chan.source.Play ();
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets whether the engine is playing sounds or containes
		/// sounds waiting to play
		/// </summary>
		public bool IsPlaying()
		{
			// Sounds still waiting in the queue count as playing.
			if (queue.Count > 0) {
				return true;
			}
				
			for (int i = 0; i < channels.Count; ++i) {
				if (channels [i].source.isPlaying) {
					return true;
				}
			}

			return false;
		}

		public bool IsQueueEmpty()
		{
			return queue.Count == 0;
		}

		/// <summary>
		/// Clears the queue. Stops all sounds that are in the queue and calls
		/// the listeners 
		/// </summary>
		/// <param name="callEvents">If set to <c>true</c> call events.</param>
		public void ClearQueue(bool callEvents = true)
		{
			if (callEvents)
			{
				// Listeners are collected first and called only after the queue is cleared, so
				// sounds they queue are not wiped. Playback itself is not touched here;
				// StopAllSounds calls this and then stops the channels.
				List<QueuedSound> listeners = new List<QueuedSound>();
				foreach (QueuedSound sound in queue)
				{
					if (sound.playedListener != null)
						listeners.Add(sound);
				}
				queue.Clear();
				foreach (QueuedSound sound in listeners)
				{
					sound.playedListener(sound);
				}
			}
			else {
				queue.Clear();
			}
		}

		public int GetQueueLength()
		{
			return queue.Count;
		}

		public bool HasQueuedSounds()
		{
			return queue.Count > 0;
		}

		public static List<AudioClip> LoadClips(IList<RandomSound> sounds)
		{
			if (sounds == null || sounds.Count <= 0)
			{
				if (Game.IsDebugBuild)
					Debug.LogWarning("No sounds");
				return null;
			}
			var resourceNames = new List<string>();
			for (var i = 0; i < sounds.Count; i++)
			{
				// One random name is drawn per entry, so every entry must be non-null.
				resourceNames.Add(sounds[i].GetRandomSound());
			}
			return LoadClips(resourceNames);
		}

		public static List<AudioClip> LoadClips(IList<string> resourceNames)
		{
			if (resourceNames == null || resourceNames.Count <= 0)
			{
				if(Game.IsDebugBuild)
					Debug.LogWarning("No resource names");
				return null;
			}
			var result = new List<AudioClip>();
			for (var i = 0; i < resourceNames.Count; i++)
			{
				var clip = LoadClip(resourceNames[i]);
				// Names that fail to load are skipped, so the list can be shorter than the input.
				if (clip != null)
					result.Add(clip);
			}
			return result;
		}

		public static List<AudioClip> LoadRandomClips(IList<string> resourceNames)
		{
			if (resourceNames == null || resourceNames.Count <= 0)
			{
				if(Game.IsDebugBuild)
					Debug.LogWarning("No resource names");
				return null;
			}
			var result = new List<AudioClip>();
			for (var i = 0; i < resourceNames.Count; i++)
			{
				var clip = LoadRandomClip(resourceNames[i]);
				if (clip != null)
					result.Add(clip);
			}
			return result;
		}

		public static AudioClip LoadClip(RandomSound randomSound)
		{
			if (randomSound == null)
			{
				if(Game.IsDebugBuild)
					Debug.LogWarning("No sound resource");
				return null;
			}
			if (randomSound.sounds == null || randomSound.sounds.Length == 0)
			{
				if(Game.IsDebugBuild)
					Debug.LogWarning("No sounds");
				return null;
			}
			return LoadClip(randomSound.GetRandomSound());
		}

		public static AudioClip LoadRandomClip(string resourceName)
		{
			if (String.IsNullOrEmpty(resourceName))
			{
				if(Game.IsDebugBuild)
					Debug.LogWarning("No resource names");
				return null;
			}
			char[] separators = { '/', '\\' };
			// Splits at the last forward or back slash. For example, "sfx/ui/click" gives type
			// "sfx/ui" and name "click"; a name with no slash gives type "".
			var slashIndex = resourceName.LastIndexOfAny(separators, resourceName.Length - 1);
			var type = "";
			var name = resourceName;
			if (slashIndex >= 0)
			{
				type = resourceName.Substring(0, slashIndex);
				name = resourceName.Substring(slashIndex + 1, resourceName.Length - slashIndex - 1);
			}
			var randomSound = ResourceList.Instance.GetRandomSound(type, name);
			if (randomSound != null)
			{
				var clip = LoadClip(randomSound);
				if (clip != null)
					clip.name = resourceName;
				return clip;
			}
			Debug.LogWarning("Could not find sound " + resourceName);
			return null;
		}

		public static AudioClip LoadClip(string resourceName)
		{
			if (String.IsNullOrEmpty(resourceName))
			{
				if(Game.IsDebugBuild)
					Debug.LogWarning("No resource names");
				return null;
			}
			var res = ResourceList.Instance.GetResource(resourceName, true);
			if (res != null) {
				(res as AudioClip).name = resourceName;
				return res as AudioClip;
			}
			Debug.LogWarning("Could not find sound " + resourceName);
			return null;
		}

		/// <summary>
		/// Transitions the audio mixer volume.
		/// </summary>
		/// <param name="value">The value between 0 to 1</param>
		/// <param name="time">In seconds</param>
		public void TransitionAudioMixerVolume(float value, float time){
			if (this.defaultAudioMixerGroup != null) {
				if (snapShots.Length == 2) {
					// Weights the Default snapshot by value and Silent by 1 - value. For example,
					// 0.25 gives 0.25 and 0.75. Nothing happens without both snapshots.
					defaultAudioMixerGroup.audioMixer.TransitionToSnapshots (snapShots, new float[] { value, 1 - value }, time);
				}
			}
		}

		/// <summary>
		/// Sets the effects volume.
		/// </summary>
		/// <param name="volume">Volume.</param>
		public void SetEffectsVolume(float volume){
			float value = VolumeToGain (volume);
			// Uses the mixer that snapshot 0 belongs to, so Awake must have found a snapshot.
			snapShots [0].audioMixer.SetFloat ("effectsGain", value);
		}

		public static float VolumeToGain(float value)
		{
			// Maps 0 or below to -80 dB and 1 or above to 0 dB. Values in between use 10 *
			// ln(value), so 0.5 gives about -6.93.
			if (value <= 0)
				return -80;
			else if (value >= 1)
				return 0;
			return 10 * Mathf.Log(value);
		}

		public void SetAudioMixerGroup(string mixerName, string groupName){
			var mix = Resources.Load(mixerName) as AudioMixer;
			// Takes the first group whose name matches. Master gain is then reapplied, and every
			// existing channel is rerouted to the new group.
			defaultAudioMixerGroup = mix.FindMatchingGroups (groupName)[0];
			FindSnapshots();
			LocalSettingsManager settings = LocalSettingsManager.Instance;
			defaultAudioMixerGroup.audioMixer.SetFloat("masterGain", VolumeToGain(settings.MasterVolume));
			for (int i = 0; i < channels.Count; ++i)
			{
				channels[i].source.outputAudioMixerGroup = defaultAudioMixerGroup;
			}
		}
	}
}
