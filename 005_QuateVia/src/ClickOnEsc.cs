/*
 * Makes the Escape key act like a click on a button. The handler is registered with GInput only
 * while the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.sound;

public class ClickOnEsc : MonoBehaviour
{
    public Button button;

    [SerializeField] private bool playClickSound = true;

    private void Awake()
    {
        // With no button assigned, it falls back to the Button on the same object.
        if (button == null)
            button = GetComponent<Button>();
    }

    private void OnEnable()
    {
        GInput.OnEscapePressedEvent += OnEscPressed;
    }

    private void OnDisable()
    {
        GInput.OnEscapePressedEvent -= OnEscPressed;
    }

    private bool OnEscPressed()
    {
        if (playClickSound)
	        SoundEngine.Instance.PlayClickEffect();
        // The sound plays before the click handlers run. The handler always returns true to
        // GInput.
        button.onClick.Invoke();

        return true;
    }
}
