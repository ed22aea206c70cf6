/*
 * Binds a slider to an exposed audio mixer volume parameter. Setting volume or calling
 * UpdateVolume converts the slider value to gain with BaseSoundEngine.VolumeToGain and writes it
 * to the mixer behind audioSource's output group. It also shows disabledIcon when the value is
 * zero. Selecting the slider plays audioSource as a preview, and deselecting stops it.
 */
using QuateVia.sound;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SoundVolumeSlider : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    public Image disabledIcon;       // icon that is shown when the volume slider value is zero
    public AudioSource audioSource;  // required audio source for sound preview
    public Slider slider;            // reference to the slider component
    public string audioPropertyName; // mixer volume property name, e. g. SongsVolume

    // gets/sets the volume slider value
    public float volume
    {
        get { return slider.value; }
        set {
            slider.value = value;
            // UpdateVolume is called directly here, so the mixer and icon update whether or not
            // the slider raises its own change event.
            UpdateVolume(); }
    }

    // called in editor to set the volume based on slider value
    public void UpdateVolume()
    {
        disabledIcon.gameObject.SetActive(slider.value <= 0);
        // The mixer is reached through audioSource's output group, so that group must be assigned
        // and audioPropertyName must be exposed on its mixer for SetFloat to take effect.
        audioSource.outputAudioMixerGroup.audioMixer.SetFloat(audioPropertyName, BaseSoundEngine.VolumeToGain(slider.value));
    }

    // called to play sound preview
    public void OnSelect(BaseEventData eventData)
    {
        audioSource.Play();
    }

    // called to stop sound preview
    public void OnDeselect(BaseEventData eventData)
    {
        audioSource.Stop();
    }
}
