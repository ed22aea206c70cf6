/*
 * Copies a serialized flag onto a TextMesh Pro text's parseCtrlCharacters. The flag is applied on
 * Awake, on editor Reset and whenever the property is set.
 */
using Candlelight;
using TMPro;
using UnityEngine;

public class IgnoreCtrlCharacters : MonoBehaviour
{
    public TMP_Text tmpText;

    [SerializeField]
    [PropertyBackingField("parseCtrlCharacters")]
    private bool _parseCtrlCharacters;

    public bool parseCtrlCharacters
    {
        get => _parseCtrlCharacters;
        set
        {
            _parseCtrlCharacters = value;
            FindAndSetValue();
        }
    }

    private void Awake()
    {
        FindAndSetValue();
    }

    private void Reset()
    {
        FindAndSetValue();
    }

    /// <summary>
    /// Uses the assigned text, or else a TMP_Text on the same GameObject. If neither exists, the
    /// flag is only stored.
    /// </summary>
    private void FindAndSetValue()
    {
        if (tmpText == null)
        {
            tmpText = GetComponent<TMP_Text>();
        }
        if (tmpText != null)
        {
            tmpText.parseCtrlCharacters = _parseCtrlCharacters;
        }
    }
}
