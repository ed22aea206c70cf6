/*
 * Serializable bundle of the sounds a level uses for item clicks, right and wrong answers, and
 * victory music.
 */
using UnityEngine;

[System.Serializable]
public class LevelSounds {

	// Trial item sounds
	public AudioClip itemClickedSound;
	public SoundSet wrongItemSound;
	public AudioClip correctItemSound;
	public AudioClip correctOnFirstSound;

	// Victory music
	public AudioClip victoryMusic;

}
