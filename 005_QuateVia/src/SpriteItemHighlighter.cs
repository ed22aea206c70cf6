/*
 * Swaps this object's SpriteRenderer between base, highlight, pressed and disabled sprites as
 * mouse events arrive through the game's event system and as the component is enabled or disabled.
 * Awake checks the required sprites, caches the renderer and subscribes the handlers. Press and
 * release handlers are added only when a pressed sprite exists. Every handler acts only while both
 * the component's enabled flag and MonitorMouseEvents are true, so clearing either one freezes the
 * current look.
 */
using System;
using UnityEngine;
using QuateVia.game;

/// <summary>
/// Changes the trial item sprite when highlighted or clicked.
/// </summary>
[DisallowMultipleComponent]
public class SpriteItemHighlighter : ItemHighlighter
{
    /// <summary>
    /// Gates all mouse handlers; the setter also resets the sprite when monitoring is switched off.
    /// </summary>
    private bool _monitorMouseEvents = true;
    public bool MonitorMouseEvents
    {
        set
        {
            _monitorMouseEvents = value;
            // Switching monitoring off drops any hover or press look at once: the base sprite
            // while enabled, otherwise the disabled sprite when one is assigned.
            if (!value)
            {
                _spriteRenderer.sprite = enabled ? baseSprite : (disabledSprite != null ? disabledSprite : _spriteRenderer.sprite);
            }
        }
        get { return _monitorMouseEvents; }
    }
    public bool alwaysChangeToDisabled;
    
    public Sprite baseSprite, highlightSprite, pressedSprite, disabledSprite;

    private SpriteRenderer _spriteRenderer;

    private void Awake()
    {
        // Base and highlight sprites are required and checked here; pressed and disabled sprites
        // are optional and tested wherever they are used.
        if (baseSprite == null)
        {
            throw new Exception(
                "No base sprite for SpriteItemHighlighter of GameObject " + gameObject.name);
        }
        if (highlightSprite == null)
        {
            throw new Exception(
                "No highlight sprite for SpriteItemHighlighter of GameObject " + gameObject.name);
        }
        
        _spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
        
        gameObject.AddEventListener<MouseEnterEvent>(HandleMouseEnter);
        gameObject.AddEventListener<MouseExitEvent>(HandleMouseExit);

        // Without a pressed sprite, press and release events are never subscribed, so the item
        // only toggles between base and highlight.
        if (pressedSprite != null)
        {
            gameObject.AddEventListener<MouseDownEvent>(HandleMouseDown);
            gameObject.AddEventListener<MouseUpEvent>(HandleMouseUp);
        }

        // Registers this object with the dispatcher as a clickable item, with this component as
        // its handler.
        EventDispatcher.RegisterClickableItemComponent(gameObject, this);
    }

    private void OnEnable()
    {
        _spriteRenderer.sprite = baseSprite;
    }

    private void OnDisable()
    {
        if (disabledSprite != null)
        {
            // Normally the disabled sprite replaces only the base look, so a highlighted or
            // pressed item keeps that sprite when disabled; alwaysChangeToDisabled makes it
            // replace any sprite.
            if (alwaysChangeToDisabled || _spriteRenderer.sprite == baseSprite)
            {
                _spriteRenderer.sprite = disabledSprite;
            }
        }
    }

    private void HandleMouseEnter(MouseEvent e)
    {
        if (enabled && MonitorMouseEvents)
        {
            // Entering with the button already held, for example dragging back onto the item,
            // shows the pressed sprite instead of the highlight.
            if (pressedSprite != null && e.isPressed)
            {
                _spriteRenderer.sprite = pressedSprite;
            }
            else
            {
                _spriteRenderer.sprite = highlightSprite;
            }
        }
    }

    private void HandleMouseExit(MouseEvent e)
    {
        if (enabled && MonitorMouseEvents)
        {
            _spriteRenderer.sprite = baseSprite;
        }
    }

    private void HandleMouseDown(MouseEvent e)
    {
        if (enabled && MonitorMouseEvents && pressedSprite != null)
        {
            _spriteRenderer.sprite = pressedSprite;
        }
    }

    private void HandleMouseUp(MouseEvent e)
    {
        // Reverts only from the pressed sprite, so a release after the pointer left (sprite
        // already back to base) does not light the item up.
        if (enabled && MonitorMouseEvents && _spriteRenderer.sprite == pressedSprite)
        {
            _spriteRenderer.sprite = highlightSprite;
        }
    }
}
