/*
 * Runs a PulseAnimation only while the pointer is over the object, turning it on at mouse enter
 * and off at exit.
 */
using UnityEngine;
using QuateVia.game;

/// <summary>
/// Enables PulseAnimation when mouse is over component
/// </summary>
[RequireComponent(typeof(PulseAnimation))]
public class HoverPulse : MonoBehaviour {
	private PulseAnimation _pulseAnim;

	void OnEnable() {
		_pulseAnim = GetComponent<PulseAnimation>();

		if (_pulseAnim == null) {
			_pulseAnim = gameObject.AddComponent<PulseAnimation>();
		}

		_pulseAnim.enabled = false;

		// Listeners are added on each enable and removed in OnDisable, so toggling the object
		// never registers them twice.
		gameObject.AddEventListener<MouseEnterEvent>(HandleMouseEnter);
		gameObject.AddEventListener<MouseExitEvent>(HandleMouseExit);
	}

	void OnDisable() {
		gameObject.RemoveEventListener<MouseEnterEvent>(HandleMouseEnter);
		gameObject.RemoveEventListener<MouseExitEvent>(HandleMouseExit);

		if (_pulseAnim != null) {
			_pulseAnim.enabled = false;
		}
	}

	void HandleMouseEnter(MouseEvent e) {
		_pulseAnim.enabled = true;
	}

	void HandleMouseExit(MouseEvent e) {
		_pulseAnim.enabled = false;
	}
    
}
