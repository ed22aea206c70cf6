/*
 * Tints a clickable item's sprite renderers: the base colour when idle, the highlight colour on
 * hover, and the pressed colour while the button is held if that colour is not fully transparent.
 * Awake gathers the renderers once, either the root alone or all children minus ignored names, and
 * registers the handlers; OnEnable then applies the base colour. Every handler does nothing while
 * the component is disabled.
 */
using System.Collections.Generic;
using QuateVia;
using QuateVia.game;
using QuateVia.ingame;
using UnityEngine;
using UnityEngine.Serialization;


public class SpriteColorHighlighter : ItemHighlighter {
    public Color baseColor = Color.white;

    public Color highlightColor = Color.white;

    /// <summary>
    /// base color for disabled target
    /// </summary>
    public Color disabledColor = Color.gray;
    
    /// <summary>
    /// invisible pressed color by default
    /// </summary>
    public Color pressedColor = new Color(0, 0, 0, 0);

    /// <summary>
    /// Apply highlighting to child renderers in addition to root renderer.
    /// </summary>
    public bool useChildRenderers;
    
    /// <summary>
    /// (Comma separated list) Ignore these child renderer gameObjects when using child renderers.
    /// </summary>
	public string ignoredRenderers;

    private List<SpriteRenderer> renderers = new List<SpriteRenderer>();
    
    private void Awake()
    {
        var rootRenderer = gameObject.GetComponent<SpriteRenderer>();
        if (useChildRenderers)
        {
            // GetComponentsInChildren fills the list and includes the root's own renderer.
            gameObject.GetComponentsInChildren(renderers);

            if (!string.IsNullOrEmpty(ignoredRenderers))
            {
                for (int i = 0; i < renderers.Count; i++)
                {
                    // Matching is by substring of the whole list string, so a child named Bg is
                    // also dropped when the list only holds BgShadow. The index is stepped back so
                    // the element that moves into the freed slot is checked too.
                    if (ignoredRenderers.Contains(renderers[i].gameObject.name))
                    {
                        renderers.RemoveAt(i--);
                    }
                }
            }
        }
        else
        {
            renderers.Add(rootRenderer);
        }

        gameObject.AddEventListener<MouseEnterEvent>(HandleMouseEnter);
        gameObject.AddEventListener<MouseExitEvent>(HandleMouseExit);
        
        // Down and up listeners are added only for a visible pressed colour; the setting is read
        // once here, so changing it later does not add or remove them.
        if (pressedColor.a > 0f)
        {
            gameObject.AddEventListener<MouseDownEvent>(HandleMouseDown);
            gameObject.AddEventListener<MouseUpEvent>(HandleMouseUp);
        }

        EventDispatcher.RegisterClickableItemComponent(gameObject, this);
    }

    private void OnEnable()
    {
        if (baseColor.a > 0f)
        {
            for (int i = 0; i < renderers.Count; i++)
            {
                renderers[i].color = baseColor;
            }
        }
        else // use current color as base color
        {
            // A transparent baseColor means the root renderer's current colour becomes the base
            // and is copied to the other renderers; this needs at least one renderer in the list.
            baseColor = renderers[0].color;
            for (int i = 1; i < renderers.Count; i++)
            {
                renderers[i].color = baseColor;
            }
        }
    }

    private void OnDisable()
    {
        if (disabledColor.a > 0f && renderers[0].color == baseColor)
        {
            for (int i = 0; i < renderers.Count; i++)
            {
                renderers[i].color = disabledColor;
            }
        }
    }

    public void SetSpriteColors(Color color)
    {
        for (int i = 0; i < renderers.Count; i++)
        {
            renderers[i].color = color;
        }
    }

    private void HandleMouseEnter(MouseEvent e)
    {
        if (!enabled)
            return;
        
        // Entering with the button already held shows the pressed colour straight away.
        if (pressedColor.a > 0 && e.isPressed)
            SetSpriteColors(pressedColor);
        else
            SetSpriteColors(highlightColor);
    }

    private void HandleMouseExit(MouseEvent e)
    {
        if (!enabled)
            return;
        
        SetSpriteColors(baseColor);
    }

    private void HandleMouseDown(MouseEvent e)
    {
        if (!enabled)
            return;
        
        SetSpriteColors(pressedColor);
    }

    private void HandleMouseUp(MouseEvent e)
    {
        if (!enabled)
            return;
        
        SetSpriteColors(highlightColor);
    }
}
