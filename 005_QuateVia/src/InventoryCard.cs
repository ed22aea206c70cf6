/*
 * Shows the selected inventory item's card picture, title and description with a use button, and
 * plays the use animation. PlayCardEffect turns the card edge-on, hides its content, calls Use on
 * the card, clears the selection and turns the card back face-on, while a particle burst and a
 * sound play alongside.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using TMPro;
using Prime31.GoKitLite;
using System;

public class InventoryCard : MonoBehaviour
{
    [SerializeField]
    private Image cardBackground;
    [SerializeField]
    private Image cardPicture;
    [SerializeField]
    private GameObject _useButton;
    public TextMeshProUGUI header;
    public TextMeshProUGUI description;
    public ParticleSystem particleEffect;
    [SerializeField] private AudioClip cardUseAudio;

    public GameObject UseButton
    {
        get { return _useButton; }
    }

    InventoryItem _selectedItem;

    private bool m_showCardContent = true;
    /// <summary>
    /// Only cards outside the wearable, pet and colour categories are shown; those categories and
    /// null hide the content, but the item is still stored.
    /// </summary>
    public InventoryItem SelectedItem
    {
        get
        {
            return _selectedItem;
        }
        set
        {

            if (value != null && value.Card.Category != CardCategory.WEARABLE && value.Card.Category != CardCategory.PETS
                && value.Card.Category != CardCategory.COLORS)
            {
                bool cardPresent = value != null;

                if (cardPresent)
                {
                    cardPicture.sprite = value.Card.GetPictureOrOverride();
                    description.text = value.Card.TranslatedDescription;
                    header.text = value.Card.TranslatedTitle;
                    // Tints and decorates the picture from the card's game object.
                    CardIconColor.ApplyColor(cardPicture, value.Card.gameObject);
                    CardIconDetail.ApplyDetailSprite(cardPicture, value.Card.gameObject, false);
                }

                ShowCardContent = cardPresent;
            }
            else
            {
                ShowCardContent = false;
            }

            _selectedItem = value;
        }
    }

    public bool ShowCardContent
    {
        get { return m_showCardContent; }
        set
        {
            m_showCardContent = value;

            cardBackground.enabled = value;
            cardPicture.enabled = value;
            _useButton.SetActive(value);
            // The description also stays hidden when the research settings ask to hide item
            // descriptions.
            description.enabled = !QuateVia.game.GameSettings.researchSettings.hideItemDescription & value;
            header.enabled = value;
        }
    }

    public bool EnableSelecting
    {
        get { return _useButton.activeSelf; }
        set { _useButton.SetActive(value); }
    }

    private IEnumerator PlayParticleEffect(float delay)
    {
        yield return new WaitForSeconds(delay);
        particleEffect.Play();
    }
    public IEnumerator PlayCardEffect()
    {
        if (particleEffect != null)
        {
            // Started separately so the particles begin 0.2 s in without delaying the rotation.
            StartCoroutine(PlayParticleEffect(0.2f));
        }

        if (cardUseAudio != null)
        {
            QuateVia.sound.SoundEngine.Instance.Play(cardUseAudio, 1f, 1f);
        }

        yield return StartCoroutine(RotateCard(90f, .4f, GoKitLiteEasing.Cubic.EaseIn));
        
        if (SelectedItem != null)
        { 
            ShowCardContent = false;
        }
        

        // Snapping to -90 puts the card edge-on from the other side, so the last turn to 0 swings
        // it back into view.
        transform.localEulerAngles = new Vector3(0f, -90f, 0f);
        yield return StartCoroutine(RotateCard(90f, .4f, GoKitLiteEasing.Linear.EaseNone));
        transform.localEulerAngles = new Vector3(0f, -90f, 0f);

        
        // Use runs before the selection is cleared; clearing it also hides the card content.
        SelectedItem.Card.Use();
        SelectedItem = null;
        
        
        yield return StartCoroutine(RotateCard(0f, .4f, GoKitLiteEasing.Cubic.EaseOut));
        
    }
    /// <summary>
    /// Starts a GoKitLite local rotation to targetAngle about y and yields each frame until the
    /// tween ends; the three 0.4 s turns take about 1.2 s.
    /// </summary>
    private IEnumerator RotateCard(float targetAngle, float duration, Func<float, float, float> easeFunction)
    {
        var tweenId = GoKitLite.instance.localRotationTo(transform, duration, new Vector3(0f, targetAngle, 0f), false)
            .setEaseFunction(easeFunction)
            .getId();
        while(GoKitLite.instance.isTweenActive(tweenId))
            yield return null;
    }

    void Awake()
    {
        // Runs the setter with null so the card starts with all its content hidden.
        SelectedItem = null;
    }
}
