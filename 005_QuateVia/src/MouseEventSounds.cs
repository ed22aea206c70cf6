/*
 * Plays an assigned clip through SoundEngine for each mouse event on this object: down, up, click,
 * enter and exit. The handlers are registered in OnEnable, and each event type has its own clip
 * field. Leaving a field empty silences that event.
 */
using QuateVia.game;
using QuateVia.sound;

using UnityEngine;

public class MouseEventSounds : MonoBehaviour {
    public AudioClip mouseDownSound;
    public AudioClip mouseUpSound;
    public AudioClip mouseDownUpSound;
    public AudioClip mouseEnterSound;
    public AudioClip mouseExitSound;

    void OnEnable() {
        gameObject.AddEventListener<MouseClickedEvent>(HandleMouseDownUpEvent);
        gameObject.AddEventListener<MouseDownEvent>(HandleMouseDownEvent);
        gameObject.AddEventListener<MouseUpEvent>(HandleMouseUpEvent);
        gameObject.AddEventListener<MouseEnterEvent>(HandleMouseEnterEvent);
        gameObject.AddEventListener<MouseExitEvent>(HandleMouseExitEvent);
    }

    /// <summary>
    /// Bound to MouseClickedEvent, which is separate from the handlers for the single down and up
    /// events.
    /// </summary>
    void HandleMouseDownUpEvent(MouseEvent e) {
        if (mouseDownUpSound != null) {
            SoundEngine.Instance.Play(mouseDownUpSound);
        }
    }

    void HandleMouseDownEvent(MouseEvent e) {
        if (mouseDownSound != null) {
            SoundEngine.Instance.Play(mouseDownSound);
        }
    }

    void HandleMouseUpEvent(MouseEvent e) {
        if (mouseUpSound != null) {
            SoundEngine.Instance.Play(mouseUpSound);
        }
    }

    void HandleMouseEnterEvent(MouseEvent e) {
        if (mouseEnterSound != null) {
            SoundEngine.Instance.Play(mouseEnterSound);
        }
    }

    void HandleMouseExitEvent(MouseEvent e) {
        if (mouseExitSound != null) {
            SoundEngine.Instance.Play(mouseExitSound);
        }
    }
}
