/*
 * Controls one letter button on the letters screen. The screen sets a target scale, colour and
 * highlight alpha through this class's methods, and Update eases the visible values toward those
 * targets every frame. A click plays the letter's sound and reports back to the owning screen,
 * which then highlights this letter and tints the others by confusion. The known, problematic and
 * distractor states only change these targets or toggle child objects.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.Protobuf.Logging;
using QuateVia.sound;
using QuateVia.adaptation;

public class LearnedLetter : MonoBehaviour
{
    private float targetScale = 1.0f;
    private float currentScale = 1.0f;
    private float ChangeSpeed = 4.0f;
    public Color targetColor = new Color(1, 1, 1, 1);
    public Color highlightedColor = new Color(1, 1, 1, 1);

    private float highlightAlpha = 1.0f;

    public static Color highlightedKnownColorStatic = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    public static Color highlightedColorStatic = new Color(1.0f, 1.0f, 1.0f, 0.5f);
    /// <summary>
    /// The grey used at zero distractor strength; the tint is blended from here toward
    /// warningColor.
    /// </summary>
    public static Color normalColor = new Color(0.8f, 0.8f, 0.8f, 0.9f);
    public static Color warningColor = new Color(1.0f, 0.2f, 0.2f, 1.0f);

    public TrialItem item;

    /// <summary>
    /// The scale recorded in Start. The screen sets each letter's fitted scale right after creating
    /// it and before its Start runs, so this keeps the layout size, and highlight scaling
    /// multiplies it.
    /// </summary>
    private Vector3 originalScale;

    private LearnedLettersScreen module;

    public Image background;
    public Image knownHighlight;
    public GameObject warningSign;

    public GameObject potion;

    private void Start()
    {
        originalScale = transform.localScale;
        potion.SetActive(false);
    }

    private void Update()
    {
        if (Mathf.Abs(targetScale - currentScale) > 0.01f)
        {
            // Moves a fraction of deltaTime*4 of the remaining gap each frame, easing in. It stops
            // once within 0.01 so the scale is not rewritten forever.
            currentScale = Mathf.Lerp(currentScale, targetScale, Time.deltaTime * ChangeSpeed);
            transform.localScale = originalScale * currentScale;
        }

        background.color = Color.Lerp(background.color, targetColor, Time.deltaTime * ChangeSpeed);
        if (knownHighlight.gameObject.activeInHierarchy)
        {
            Color c = knownHighlight.color;
            c.a = highlightAlpha;
            // Only the highlight's alpha is eased, toward 1 normally or 0.2 in distractor mode.
            knownHighlight.color = Color.Lerp(knownHighlight.color, c, Time.deltaTime * ChangeSpeed);
        }
    }

    internal void init(string letter, string soundFolder1, string soundFolder2, LearnedLettersScreen module)
    {
        item = new TrialItem(letter, letter, null);
        item.SoundFolder = soundFolder1;
        // If the sound does not load from the first folder, the second folder is tried.
        if (!item.InitItemSound(false))
        {
            item.SoundFolder = soundFolder2;
            item.InitItemSound(true);
        }
        this.module = module;
    }

    public void PlaySound()
    {
        SoundEngine.Instance.LoadAndPlay(item.FirstItemSound, 1f);
        // Reports the click to the screen, which decides the highlight and the other letters'
        // tints.
        module.LetterClicked(this);
    }

    public void ReturnToNormal()
    {
        targetScale = 1.0f;
        currentScale = 1.0f;
        // The scale snaps back at once instead of easing.
        transform.localScale = originalScale;
        highlightAlpha = 1.0f;
    }

    public void Highlight()
    {
        targetScale = 1.2f;
        targetColor = LearnedLetter.highlightedKnownColorStatic;
        highlightAlpha = 1.0f;
    }

    internal void SetDistractorMode(float RedColorStrength)
    {
        // Strength 0 gives grey and 1 gives red; e.g. 0.6 is 60% of the way to red.
        targetColor = Color.Lerp(LearnedLetter.normalColor, LearnedLetter.warningColor, RedColorStrength);
        // Dims the known highlight so the distractor tint stands out.
        highlightAlpha = 0.2f;
    }

    internal void ResumeDistractor()
    {
        // Returns to the colour chosen by MarkAsKnown.
        targetColor = highlightedColor;
        highlightAlpha = 1.0f;
    }

    internal void ShowPotion()
    {
        if (potion != null)
        {
            potion.SetActive(true);
        }
    }

    internal void MarkAsKnown(bool value)
    {
        knownHighlight.gameObject.SetActive(value);
        if (value)
        {
            // Remembered in highlightedColor so ResumeDistractor can restore it after distractor
            // tints.
            highlightedColor = highlightedKnownColorStatic;
        }
        else
        {
            highlightedColor = highlightedColorStatic;
        }
        targetColor = highlightedColor;
    }

    internal void MarkAsProblematic(float amount)
    {
        // Currently just makes the warning sign appear with a given size
        
        if (amount < 0.1f)
        {
            warningSign.SetActive(false);
            warningSign.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
        }
        else
        {
            warningSign.SetActive(true);
            
            // Warning sign is scaled from 0.3 to 1
            float scale = (amount + 0.3f) * 0.8f;
            
            warningSign.transform.localScale = new Vector3(scale, scale, scale);
        }
    }
}
