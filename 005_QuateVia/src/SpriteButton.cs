/*
 * Drives a sprite-based button from mouse events sent to its GameObject, swapping the renderer's
 * sprite between normal, highlighted and selected states. A checkable button flips its toggled
 * flag on click and then draws from the toggled sprite set. Every sprite swap also resizes an
 * optional BoxCollider2D to the sprite's bounds.
 */
using System;
using QuateVia.game;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[ExecuteInEditMode]
public class SpriteButton : MonoBehaviour
{
    /// <summary>
    /// Sprites for one visual state set; GetSprite returns null for an unknown state, and SetSprite
    /// ignores null.
    /// </summary>
    [Serializable]
    public class StateSprites
    {
        public enum State
        {
            NORMAL,
            HIGHLIGHTED,
            SELECTED
        }

        public Sprite normal;
        public Sprite highlighted;
        public Sprite selected;

        public Sprite GetSprite(State state)
        {
            switch(state)
            {
                case State.NORMAL: return normal;
                case State.HIGHLIGHTED: return highlighted;
                case State.SELECTED: return selected;
                default: return null;
            }
        }
    }

    private SpriteRenderer m_spriteRenderer;
    private BoxCollider2D m_collider;
    private bool old_toggled = false;

    public bool checkable = false;
    public StateSprites normalSprites;
    public StateSprites toggledSprites;

    public bool toggled = false;

    void Awake()
    {
        m_spriteRenderer = GetComponent<SpriteRenderer>();
        m_collider = GetComponent<BoxCollider2D>();

        // Guarantees both sets exist, so GetSprite calls never dereference null.
        if(normalSprites == null)
            normalSprites = new StateSprites();
        if(toggledSprites == null)
            toggledSprites = new StateSprites();

        gameObject.AddEventListener<MouseEnterEvent>(HandleMouseEnter);
		gameObject.AddEventListener<MouseExitEvent>(HandleMouseExit);
        gameObject.AddEventListener<MouseDownEvent>(HandleMouseDown);
		gameObject.AddEventListener<MouseUpEvent>(HandleMouseUp);
        gameObject.AddEventListener<MouseClickedEvent> (HandleMouseClicked);

        UpdateSprite(StateSprites.State.NORMAL);
    }

    void Update()
    {
        // A change of toggled, from a click or from outside, swaps in the new set's normal
        // sprite only while the renderer shows the other set's normal sprite. Any other sprite stays
        // until the next mouse event.
        if(old_toggled != toggled)
        {
            old_toggled = toggled;
            StateSprites fromSprites = toggled ? normalSprites : toggledSprites;
            StateSprites toSprites = toggled ? toggledSprites : normalSprites;
            if(m_spriteRenderer.sprite == fromSprites.GetSprite(StateSprites.State.NORMAL))
            {
                SetSprite(toSprites.GetSprite(StateSprites.State.NORMAL));
            }
        }
    }


	private Sprite GetSprite()
    {
        return m_spriteRenderer.sprite;
    }

	private void SetSprite(Sprite s)
    {
        // A missing state sprite leaves the current sprite in place. The collider tracks the
        // sprite size so the clickable area matches what is drawn.
        if(s != null)
        {
            m_spriteRenderer.sprite = s;
            if(m_collider != null)
                m_collider.size = s.bounds.size;
        }
    }

    private void UpdateSprite(StateSprites.State state)
    {
        if(checkable && toggled)
            SetSprite(toggledSprites.GetSprite(state));
        else
            SetSprite(normalSprites.GetSprite(state));
    }

    private void HandleMouseClicked(MouseEvent e)
    {
        // Flips before sending OnClick, so receivers see the new state.
        if(checkable)
            toggled = !toggled;
        e.sender.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }
		
	private void HandleMouseEnter(MouseEvent e)
    {
        // When e.isStartingPress is set, entering shows SELECTED instead of HIGHLIGHTED.
        if(e.isStartingPress)
            UpdateSprite(StateSprites.State.SELECTED);
        else
            UpdateSprite(StateSprites.State.HIGHLIGHTED);
    }
    
	/// <summary>
	/// Returns to NORMAL, not HIGHLIGHTED, even when the pointer is still over the button.
	/// </summary>
	private void HandleMouseUp(MouseEvent e) {
        UpdateSprite(StateSprites.State.NORMAL);
	}

	private void HandleMouseDown(MouseEvent e) {
		UpdateSprite(StateSprites.State.SELECTED);
	}

	private void HandleMouseExit(MouseEvent e) {
        UpdateSprite(StateSprites.State.NORMAL);
	}

    
}
