/*
 * A trial item drawn with sprites: the background sprite sits on this object's own SpriteRenderer
 * and an optional front image on a child named "Image". Colours are kept in fields and pushed to
 * the renderers by UpdateColors whenever a setter changes them; while disabled, the back colour is
 * darkened to 80% unless IgnoreDisabledGreyout is set. Setting Item loads the item's image through
 * ResourceList into the front sprite. Activate and Disable flip IsDisabled before running the base
 * behaviour, and ResetTrialObject returns a pooled object to its starting look before the base
 * reset.
 */
using System;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteTrialObject : TrialObject
{
	[Header("SpriteTrialObject")]
	public Sprite baseSprite;

	public SpriteRenderer m_backSpriteRenderer;
    private SpriteRenderer m_frontSpriteRenderer;

    private ItemFadeOut m_fader;
    private ItemHighlighter m_highlighter;
    private SpriteItemHighlighter m_spriteHighlighter;
    
    /// <summary>
    /// Cleared again on reset, so a greyout exemption lasts for a single use of the pooled object.
    /// </summary>
    private bool _ignoreDisabledGreyout;
    public bool IgnoreDisabledGreyout
    {
        get { return _ignoreDisabledGreyout; }
        set 
        { 
            _ignoreDisabledGreyout = value;
            UpdateColors();
        }
    }

    /// <summary>
    /// The undarkened back colour; the disabled shading is applied only to the renderer, so this
    /// value survives toggling IsDisabled.
    /// </summary>
    private Color _backColor;
	/// <summary>
	/// Captured once in Awake and written back on reset.
	/// </summary>
	private Color _originalBackColor;

    private Color _frontColor;


    private bool disabled;
    public bool IsDisabled
    {
        get { return disabled; }
        set
        {
            disabled = value;
            // Both references point to the same component when the highlighter is a
            // SpriteItemHighlighter. Mouse monitoring follows ItemState rather than the new value.
            // It is switched before the highlighter is disabled: turning monitoring off while
            // still enabled picks the base sprite, and disabling then lets OnDisable swap that
            // base sprite for the disabled one.
            if (m_highlighter && m_spriteHighlighter != null)
            {
                m_spriteHighlighter.MonitorMouseEvents = (ItemState == TrialItemState.ACTIVE);
                m_highlighter.enabled = !value;
            }
            UpdateColors();
        }
    }

    public override TrialItem Item
    {
        get { return base.Item; }
        set
        {
            base.Item = value;

            // Load image if the trial item contains one //
            Sprite image = null;
            // A null item or an item without an image name clears the front sprite, which also
            // hides the child.
            if (value != null && !String.IsNullOrEmpty(value.Image))
            {
                image = ResourceList.Instance.GetSprite(value.Image);
            }
            FrontSprite = image;
        }
    }

    public Color BackSpriteColor
    {
        get { return _backColor; }
        set
        {
            _backColor = value;
            UpdateColors();
        }
    }
	
    public Color FrontSpriteColor
    {
        get { return _frontColor; }
        set
        {
            _frontColor = value;
            UpdateColors();
        }
    }

    public Sprite FrontSprite
    {
        get
        {
            if (m_frontSpriteRenderer != null)
            {
                return m_frontSpriteRenderer.sprite;
            }
            else
            {
                return null;
            }
        }
        set
        {
            if (m_frontSpriteRenderer != null)
            {
                m_frontSpriteRenderer.sprite = value;
                // The child object is active only while a front sprite is set.
                m_frontSpriteRenderer.gameObject.SetActive(value != null);
                UpdateColors();
            }
        }
    }

    public SpriteRenderer FrontSpriteRenderer {
        get {
            return m_frontSpriteRenderer;
        }
    }

    public Sprite BackSprite
    {
        get { return m_backSpriteRenderer.sprite; }
        set
        {
            if (m_backSpriteRenderer != null)
            {
                m_backSpriteRenderer.sprite = value;
                UpdateColors();
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Replaces any serialized back renderer with this object's own SpriteRenderer, which
        // RequireComponent guarantees.
        m_backSpriteRenderer = GetComponent<SpriteRenderer>();
        m_fader = GetComponent<ItemFadeOut>();
        m_highlighter = GetComponent<ItemHighlighter>();
        m_spriteHighlighter = m_highlighter as SpriteItemHighlighter;

        // The first child is the image //
        Transform firstChild = transform.Find("Image");
        // The child is looked up by the name "Image", so its position among the children does not
        // matter; without such a child every front-sprite setter does nothing.
        if (firstChild != null)
        {
            m_frontSpriteRenderer = firstChild.GetComponent<SpriteRenderer>();
        }
        // Starting colours are read from the renderers as set up in the prefab; missing renderers
        // give clear.
        _backColor = m_backSpriteRenderer != null ? m_backSpriteRenderer.color : Color.clear;
			
		_originalBackColor = _backColor;

        _frontColor = m_frontSpriteRenderer != null ? m_frontSpriteRenderer.color : Color.clear;
    }

    protected override void Disable()
    {
        // IsDisabled is set first so the greyout and highlighter change happen before the base
        // makes the object active but unclickable.
        IsDisabled = true;			
        base.Disable();
    }

    private void UpdateColors()
    {
        if (m_backSpriteRenderer != null)
        {
            Color col = _backColor;
			if (IsDisabled && !IgnoreDisabledGreyout)
                {
                    // Only RGB is scaled; for example (1, 0.5, 0.25, 1) becomes (0.8, 0.4, 0.2,
                    // 1), keeping alpha.
                    col = new Color(_backColor.r * 0.8f, _backColor.g * 0.8f, _backColor.b * 0.8f, _backColor.a);
                }
            m_backSpriteRenderer.color = col;
            
        }
        if (m_frontSpriteRenderer != null)
        {
            m_frontSpriteRenderer.color = _frontColor;
        }
    }

    protected override void Activate()
    {
        // Re-enables the highlighter and clears the greyout before the base makes the object
        // active and clickable.
        IsDisabled = false;
        base.Activate();
    }

    public override void ResetTrialObject()
    {
        //Reset fields in the specific trial object class
        m_backSpriteRenderer.enabled = true;
        // Reset alpha to the original value
        if (m_fader != null)
        {
            // Alpha is restored before the fader is turned off, so a pooled item faded out in its
            // last use is fully visible again.
            m_fader.SetAlpha(1.0f);
            m_fader.enabled = false;
        }
		
        gameObject.StopPulseAnimation();
        transform.localScale = Vector3.one;

		// Drops click handlers from the previous use so a reused item does not call them again.
		gameObject.RemoveEventListeners<MouseClickedEvent>();

        // Going through the Item setter also clears and hides the front image.
        Item = null; 
		
		if (baseSprite != null)
		{
			BackSprite = baseSprite; 
        }
		
		// These fields are written directly, so the renderers show them the next time a setter
		// runs UpdateColors.
		_backColor = _originalBackColor;
		
		_ignoreDisabledGreyout = false;
			
		// Restores full text opacity and empties the text.
		if (text != null) {
			var colour = text.color;
			colour.a = 1;
			text.color = colour;
			text.text = "";
        }

		// Reset base fields
		//////////////////////
		base.ResetTrialObject();
    }
}
