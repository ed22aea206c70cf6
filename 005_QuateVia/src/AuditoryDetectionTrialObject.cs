/*
 * A trial object whose button plays an instruction sound. PlayInstruction lightens the button and
 * shows the audio icon. It then queues either the item's own sounds or a given clip, and checks
 * every frame until the sound engine's listener clears the playing flag, after which it hides the
 * icon and restores the color. Activate and Deactivate recolor the button around the base
 * behaviour. ResetTrialObject turns off any fade and restores full alpha, and IsFading reports
 * whether the fader component is running.
 */
using System.Collections;
using QuateVia.ingame;
using QuateVia.sound;
using QuateVia.game.Logging;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class is used in the AuditoryDetection module for a trial object that plays its instruction sound through a button.
/// </summary>
public class AuditoryDetectionTrialObject : TrialObject {

    [SerializeField]
    private Image audioIcon;
    [SerializeField]
    private Button button;
    private ItemFadeOut fader;
    public Color activeColor = Color.green;

    /// <summary>
    /// Set before the sound is queued and cleared only by the sound listener; both the wait loop
    /// and IsPlayingInstruction read it.
    /// </summary>
    private bool playingInstruction = false;

    public bool IsPlayingInstruction {
        get { return playingInstruction; }
    }

    public IEnumerator PlayInstruction(BaseSoundEngine soundEngine, AudioClip instruction = null) {
        var originalColor = button.targetGraphic.color;
        // Each color channel is raised by 0.2 and clamped to 1, and alpha is kept: for example
        // (0.9, 0.5, 0.1) becomes (1, 0.7, 0.3).
        button.targetGraphic.color = new Color(Mathf.Clamp01(button.targetGraphic.color.r + 0.2f), Mathf.Clamp01(button.targetGraphic.color.g + 0.2f), Mathf.Clamp01(button.targetGraphic.color.b + 0.2f), button.targetGraphic.color.a);

        audioIcon.enabled = true;
        playingInstruction = true;

        SoundListener listener = (s) => {
            playingInstruction = false;
        };

        if (instruction == null) {
            soundEngine.LoadAndQueueSounds(this.Item.ItemSounds, listener);
        } else {
            soundEngine.QueueSound(instruction, listener);
        }

        while (playingInstruction) {
            yield return null;
        }
        audioIcon.enabled = false;

        button.targetGraphic.color = originalColor;
    }

    protected override void Awake() {
        // Cached once; IsFading reports false whenever no ItemFadeOut is attached.
        fader = GetComponent<ItemFadeOut>();
        // Start audio icon inactive
        audioIcon.enabled = false;
    }

    // Remove fadeout
    public override void ResetTrialObject() {
        base.ResetTrialObject();
        GUIFadeOut fadeOut = GetComponent<GUIFadeOut>();
        if (fadeOut != null) {
            fadeOut.enabled = false;
            fadeOut.Alpha = 1.0f;
        }
    }

    // Override to give the button the active color
    protected override void Activate() {
        base.Activate();
        button.targetGraphic.color = activeColor;
    }

    protected override void Deactivate() {
        button.targetGraphic.color = Color.grey;
        base.Deactivate();
    }

    public bool IsFading {
        get {
            return gameObject.activeSelf && fader != null && fader.enabled;
        }
    }
}
