/*
 * Runs an assigned check on an input field's text and shows the result with optional valid and
 * invalid icons and a tinted field background.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputFieldValidator : MonoBehaviour
{
    public delegate bool TextValidator(string text);

    public InputField inputField;
    public Image validImage;
    public Image invalidImage;
    public TextValidator textValidator;
    public bool invalidIfEmpty;

    public bool isValid { get; private set; }

    private Color normalColor = Color.white;
    private Color invalidColor = new Color32(255, 220, 220, 255);

    void Start()
    {
        // Validation runs both at start and on every re-enable, so the display matches the current
        // text whenever the field appears.
        Validate();
    }

    void OnEnable()
    {
        Validate();
    }

    public void Validate()
    {
        // With no validator assigned nothing changes, and isValid keeps its previous value, which
        // is false before any call.
        if (textValidator != null)
        {
            var valid = textValidator(inputField.text);
            SetValid(valid);
        }
    }

    public void SetValid(bool valid)
    {
        isValid = valid;

        if (valid)
        {
            if (invalidImage != null)
                invalidImage.gameObject.SetActive(false);

            if (validImage != null)
                validImage.gameObject.SetActive(true);

            inputField.image.color = normalColor;
        }
        else
        {
            // An invalid but empty field stays neutral unless invalidIfEmpty is set, so an
            // untouched field is not marked red.
            var showInvalid = invalidIfEmpty || !string.IsNullOrEmpty(inputField.text);

            if (invalidImage != null)
                invalidImage.gameObject.SetActive(showInvalid);

            if (validImage != null)
                validImage.gameObject.SetActive(false);

            inputField.image.color = showInvalid ? invalidColor : normalColor;
        }
    }
}
