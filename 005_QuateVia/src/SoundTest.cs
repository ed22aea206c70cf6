/*
 * Every frame, picks a random character from a fixed letter string, looks up its sound in the
 * given folder and plays it when one is found.
 */
using QuateVia.adaptation;
using QuateVia.sound;
using UnityEngine;

public class SoundTest : MonoBehaviour {
    private void Start() {
        
    }

	// Update is called once per frame
	private void Update () {
        string text = "qwertyuiiopasdfghjklöäzxcvbnm";
        // Random.Range with ints excludes the maximum, so the index stays inside the string.
        RandomSound sound = TrialItem.FindItemSound(text.Substring(Random.Range(0, text.Length), 1), "sound/kirjainaanet");
        
        if (sound != null) {
            SoundEngine.Instance.LoadAndPlay(sound);
        }
	}
}
