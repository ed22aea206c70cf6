/*
 * Turns Unity's collider mouse callbacks, visibility changes and Unity UI button clicks on one
 * GameObject into typed events that puzzle code subscribes to. The static helpers look up the
 * dispatcher by GameObject, creating it when a listener is added, and route by the event type
 * argument to the matching event; the MouseEvent type covers all five mouse events at once.
 * Presses and clicks pass through IsClickable, which combines the pause state, a flag set by
 * SetClickable and any Button's interactable state. SetClickable also enables or disables
 * components registered for this object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using QuateVia;
using QuateVia.game;

/// <summary>
/// Event dispatching for MouseDown, MouseUp, MouseEnter and MouseExit.
/// These are primarily for use by code inside of the puzzles. 
/// Core Game events can be received via GameEventListener<GraphoGame.Event.MouseClickedEvent>
/// </summary>
[DisallowMultipleComponent]
public class EventDispatcher : MonoBehaviour
{

    /// <summary>
    /// Clickable components that will be enabled or disabled by the SetClickable function
    /// </summary>
    private List<MonoBehaviour> clickableItemComponents;

    /// <summary>
    /// The Clickable status of the Game Object this script is attached to
    /// </summary>
    [SerializeField]
    private bool isClickable = true;

    /// <summary>
    /// The minimun drag distance before consider the mouse is dragging
    /// </summary>
    [SerializeField]
    private int dragThresholdDistance = 10;

    /// <summary>
    /// For example, User starts mouse down on this StoreFrog, and then drags the mouse away. 
    /// Normally, if User stops mouse down outside of this item, <see cref="MouseUp"/> event is fired even though the mouse wasn't clicked on this item.
    /// </summary>
    public event GameEventListener<MouseDownEvent> MouseDown;
    /// <summary>
    /// Raised from OnMouseUp only while IsClickable holds; unlike MouseClicked it has no visibility
    /// check.
    /// </summary>
    public event GameEventListener<MouseUpEvent> MouseUp;

    /// <summary>
    /// This event is called when mouse is up and indicate the clicking was on this item.
    /// The click event can also be fired when mouse wasn't just up. <see cref="OnMouseUpAsButton"/>
    /// </summary>
    public event GameEventListener<MouseClickedEvent> MouseClicked;

    /// <summary>
    /// Hover events ignore the clickable flag and the Button state: they need only an unpaused
    /// game, a subscriber and Input.mousePresent being true.
    /// </summary>
    public event GameEventListener<MouseEnterEvent> MouseEnter;

    public event GameEventListener<MouseExitEvent> MouseExit;

    /// <summary>
    /// Raised from OnBecameVisible with no pause or clickable check.
    /// </summary>
    public event GameEventListener<ItemAppearEvent> BecameVisible;

    /// <summary>
    /// Raised by OnUGUIButtonClicked, both from the Button's onClick that AddEventListener wires up
    /// and at the end of every NotifyMouseClicked that passes its checks.
    /// </summary>
    public event GameEventListener<UGUIButtonPressedEvent> uguiButtonPressed;
    /// <summary>
    /// Fetched in Start, so until then it is null and IsClickable and SetClickable behave as if
    /// there were no Button.
    /// </summary>
    private Button uGUIButton;

    private const int DEFAULT_DRAGGING_PIXEL_THRESHOLD = 10;

    /// <summary>
    /// One instance per event kind is reused for every raise: each handler overwrites its fields
    /// before invoking, so a listener that keeps the object will see its values change on the next
    /// event.
    /// </summary>
    private MouseDownEvent mouseDownEvent = new MouseDownEvent();
    private MouseUpEvent mouseUpEvent = new MouseUpEvent();
    private MouseClickedEvent mouseClickedEvent = new MouseClickedEvent();
    private MouseEnterEvent mouseEnterEvent = new MouseEnterEvent();
    private MouseExitEvent mouseExitEvent = new MouseExitEvent();
    private ItemAppearEvent itemAppearEvent = new ItemAppearEvent();

    /// <summary>
    /// Get the DragThresholdDistance in pixels modified by the screen DPI
    /// </summary>
    public int DragThresholdDistance
    {
        get
        {
            // The serialized pixel distance scaled by ScreenDPI.DPIMultiplier and rounded up; for
            // example, 10 at a multiplier of 1.25 gives 12.5, returned as 13.
            return Mathf.CeilToInt(dragThresholdDistance * ScreenDPI.DPIMultiplier);
        }
    }

    void Start()
    {
        this.uGUIButton = GetComponent<Button>();
    }

    public void OnMouseUpAsButton()
    {
        // Unity calls this when the button is released over the same collider it was pressed on;
        // NotifyMouseClicked repeats the clickable check and adds the visibility test.
        if (IsClickable())
        {
            NotifyMouseClicked();
        }
    }

    public void OnMouseUp()
    {
        if (IsClickable() && MouseUp != null)
        {
            //Mouse actions only happen for objects that are clickable
            MouseUpEvent mouseUpEvent = this.mouseUpEvent;
            mouseUpEvent.sender = this.gameObject;
            mouseUpEvent.position = Input.mousePosition;
            mouseUpEvent.isPressed = false;
            mouseUpEvent.isStartingPress = true;
            MouseUp(mouseUpEvent);
        }
    }

    public void OnMouseDown()
    {
        if (IsClickable() && MouseDown != null)
        {
            //Mouse actions only happen for objects that are clickable
            MouseDownEvent mouseDownEvent = this.mouseDownEvent;
            mouseDownEvent.sender = this.gameObject;
            mouseDownEvent.position = Input.mousePosition;
            mouseDownEvent.isPressed = true;
            mouseDownEvent.isStartingPress = true;
            MouseDown(mouseDownEvent);
        }
    }

    public void OnMouseEnter()
    {
        if (!Game.Paused && MouseEnter != null && Input.mousePresent)
        {
            MouseEnterEvent mouseEnterEvent = this.mouseEnterEvent;
            mouseEnterEvent.sender = this.gameObject;
            mouseEnterEvent.position = Input.mousePosition;
            mouseEnterEvent.isPressed = false;
            mouseEnterEvent.isStartingPress = false;
            MouseEnter(mouseEnterEvent);
        }
    }

    public void OnMouseExit()
    {
        if (!Game.Paused && MouseExit != null && Input.mousePresent)
        {
            MouseExitEvent mouseExitEvent = this.mouseExitEvent;
            mouseExitEvent.sender = this.gameObject;
            mouseExitEvent.position = Input.mousePosition;
            mouseExitEvent.isPressed = false;
            mouseExitEvent.isStartingPress = false;

            MouseExit(mouseExitEvent);
        }
    }

    public void NotifyMouseClicked()
    {
        // Both the clickable test and IsVisibleToPlayer must pass. When they do,
        // OnUGUIButtonClicked runs even if MouseClicked has no listeners, so uguiButtonPressed
        // listeners also hear collider clicks.
        if (IsClickable() && gameObject.IsVisibleToPlayer())
        {
            if (MouseClicked != null)
            {
                //Mouse actions only happen for objects that are clickable
                MouseClickedEvent mouseClickedEvent = this.mouseClickedEvent;
                mouseClickedEvent.sender = this.gameObject;
                mouseClickedEvent.position = Input.mousePosition;
                mouseClickedEvent.isPressed = false;
                mouseClickedEvent.isStartingPress = true;

                MouseClicked(mouseClickedEvent);
            }

            // The Button's own onClick calls OnUGUIButtonClicked directly, without the pause and
            // visibility checks made here.
            OnUGUIButtonClicked();
        }
    }

    void OnBecameVisible()
    {
        // Unity calls this when any renderer on the object becomes visible to any camera.
        if (BecameVisible != null)
        {
            this.itemAppearEvent.sender = this.gameObject;
            BecameVisible(this.itemAppearEvent);
        }
    }

    /// <summary>
    /// Does nothing when the object has no dispatcher; otherwise clears it through RemoveAll.
    /// </summary>
    public static void Reset(GameObject gameObject)
    {
        EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
        if (dispatcher == null)
            return;

        dispatcher.RemoveAll();
    }

    /// <summary>
    /// Removes all event listeners
    /// </summary>
    public void RemoveAll()
    {
        // Assigning null drops every subscriber of an event at once; uguiButtonPressed and the
        // registered clickable components are left as they are.
        this.BecameVisible = null;
        this.MouseEnter = null;
        this.MouseExit = null;
        this.MouseDown = null;
        this.MouseUp = null;
        this.MouseClicked = null;
    }

    /// <summary>
    /// Remove an event listener. Make sure the listener is a global function, because they are removed by
    /// comparing function addresses.
    /// </summary>
    public static void RemoveEventListener<T>(GameObject gameObject, GameEventListener<T> listener) where T : BaseEvent
    {
        // With no dispatcher there is nothing to remove, so this returns without error.
        EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
        if (dispatcher == null)
            return;

        // Routing is by the exact type argument: ItemEvent and ItemAppearEvent both map to
        // BecameVisible, and MouseEvent maps to all five mouse events. The listener is converted
        // with as; a failed conversion gives null, and removing null leaves the event unchanged.
        // Each removal takes off the last entry with the same method and target.
        Type type = typeof(T);
        if (type == typeof(ItemEvent))
        {
            dispatcher.BecameVisible -= listener as GameEventListener<ItemAppearEvent>;
        }
        else if (type == typeof(ItemAppearEvent))
        {
            dispatcher.BecameVisible -= listener as GameEventListener<ItemAppearEvent>;
        }
        else if (type == typeof(MouseEvent))
        {
            dispatcher.MouseEnter -= listener as GameEventListener<MouseEnterEvent>;
            dispatcher.MouseExit -= listener as GameEventListener<MouseExitEvent>;
            dispatcher.MouseDown -= listener as GameEventListener<MouseDownEvent>;
            dispatcher.MouseUp -= listener as GameEventListener<MouseUpEvent>;
            dispatcher.MouseClicked -= listener as GameEventListener<MouseClickedEvent>;
        }
        else if (type == typeof(MouseEnterEvent))
        {
            dispatcher.MouseEnter -= listener as GameEventListener<MouseEnterEvent>;
        }
        else if (type == typeof(MouseExitEvent))
        {
            dispatcher.MouseExit -= listener as GameEventListener<MouseExitEvent>;
        }
        else if (type == typeof(MouseDownEvent))
        {
            dispatcher.MouseDown -= listener as GameEventListener<MouseDownEvent>;
        }
        else if (type == typeof(MouseUpEvent))
        {
            dispatcher.MouseUp -= listener as GameEventListener<MouseUpEvent>;
        }
        else if (type == typeof(MouseClickedEvent))
        {
            dispatcher.MouseClicked -= listener as GameEventListener<MouseClickedEvent>;
        }
        else
        {
            // Event types without a branch throw rather than being ignored.
            throw new Exception("Event type " + type + " not implemented yet!");
        }
    }

    /// <summary>
    /// Removes all event listeners of the type.
    /// 
    /// <example>
    /// For example to Remove all MouseDown listeners: 
    /// <code>RemoveEventListeners&lt;MouseDownEvent&gt;(gameObject);</code>
    /// </example>
    /// <example>
    /// Remove all Mouse events:
    /// <code>RemoveEventListeners&lt;MouseEvent&gt;(gameObject);</code>
    /// </example>
    /// 
    /// </summary>
    /// <param name="gameObject"></param>
    /// <typeparam name="T"></typeparam>
    public static void RemoveEventListeners<T>(GameObject gameObject) where T : BaseEvent
    {
        EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
        if (dispatcher == null)
            return;

        // Uses the same routing as RemoveEventListener, plus UGUIButtonPressedEvent. Setting an
        // event to null clears all its subscribers, while the Button's onClick registration made
        // by AddEventListener stays in place.
        Type type = typeof(T);
        if (type == typeof(ItemEvent))
        {
            dispatcher.BecameVisible = null;
        }
        else if (type == typeof(ItemAppearEvent))
        {
            dispatcher.BecameVisible = null;
        }
        else if (type == typeof(MouseEvent))
        {
            dispatcher.MouseEnter = null;
            dispatcher.MouseExit = null;
            dispatcher.MouseDown = null;
            dispatcher.MouseUp = null;
            dispatcher.MouseClicked = null;
        }
        else if (type == typeof(MouseEnterEvent))
        {
            dispatcher.MouseEnter = null;
        }
        else if (type == typeof(MouseExitEvent))
        {
            dispatcher.MouseExit = null;
        }
        else if (type == typeof(MouseDownEvent))
        {
            dispatcher.MouseDown = null;
        }
        else if (type == typeof(MouseUpEvent))
        {
            dispatcher.MouseUp = null;
        }
        else if (type == typeof(MouseClickedEvent))
        {
            dispatcher.MouseClicked = null;
        }
        else if (type == typeof(UGUIButtonPressedEvent))
        {
            dispatcher.uguiButtonPressed = null;
        }
        else
        {
            throw new Exception("Event type " + type + " not implemented yet!");
        }
    }

    /// <summary>
    /// Adds a new event listener. 
    /// If a Event Listener is already there, will only add the listener once and will not create duplicates.
    /// So trying to add the same listener twice will not cause it to be called twice.
    /// </summary>
    public static void AddEventListener<T>(GameObject gameObject, GameEventListener<T> listener) where T : BaseEvent
    {
        // A null listener is rejected before any dispatcher is created.
        if (listener == null)
        {
            Debug.LogWarning("Adding null event listener");
            return;
        }

        // Adding a listener creates the dispatcher on demand and enables it, so a disabled
        // dispatcher is switched back on.
        EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
        if (dispatcher == null)
            dispatcher = gameObject.AddComponent<EventDispatcher>();

        dispatcher.enabled = true;

        // Uses the same routing as the removal helpers; when the conversion with as fails it
        // yields null, and adding null leaves the event unchanged.
        System.Type type = typeof(T);
        if (type == typeof(ItemEvent))
        {
            dispatcher.BecameVisible += listener as GameEventListener<ItemAppearEvent>;
        }
        else if (type == typeof(ItemAppearEvent))
        {
            dispatcher.BecameVisible += listener as GameEventListener<ItemAppearEvent>;
        }
        else if (type == typeof(MouseEvent))
        {
            dispatcher.MouseEnter += listener as GameEventListener<MouseEnterEvent>;
            dispatcher.MouseExit += listener as GameEventListener<MouseExitEvent>;
            dispatcher.MouseDown += listener as GameEventListener<MouseDownEvent>;
            dispatcher.MouseUp += listener as GameEventListener<MouseUpEvent>;
            dispatcher.MouseClicked += listener as GameEventListener<MouseClickedEvent>;
        }
        else if (type == typeof(MouseEnterEvent))
        {
            dispatcher.MouseEnter += listener as GameEventListener<MouseEnterEvent>;
        }
        else if (type == typeof(MouseExitEvent))
        {
            dispatcher.MouseExit += listener as GameEventListener<MouseExitEvent>;
        }
        else if (type == typeof(MouseDownEvent))
        {
            dispatcher.MouseDown += listener as GameEventListener<MouseDownEvent>;
        }
        else if (type == typeof(MouseUpEvent))
        {
            dispatcher.MouseUp += listener as GameEventListener<MouseUpEvent>;
        }
        else if (type == typeof(MouseClickedEvent))
        {
            dispatcher.MouseClicked += listener as GameEventListener<MouseClickedEvent>;
        }
        else if (type == typeof(UGUIButtonPressedEvent))
        {
            // This branch needs a Button on the same object and throws without one.
            Button button = gameObject.GetComponent<Button>();
            if(button == null)
            {
                throw new Exception("No UGUI button to add event to");
            }

            //Remove and add the handler to make sure there is just one handler
            button.onClick.RemoveListener(dispatcher.OnUGUIButtonClicked);
            // Because RemoveListener runs first, the Button keeps a single registration however
            // many listeners are added; the listeners themselves are combined into
            // uguiButtonPressed.
            button.onClick.AddListener(dispatcher.OnUGUIButtonClicked);
            dispatcher.uguiButtonPressed += listener as GameEventListener<UGUIButtonPressedEvent>;
        }
        else
        {
            throw new Exception("Event type " + type + " not implemented yet!");
        }
    }

    /// <summary>
    /// Dispatches a notification that the UGUI button has been pressed.
    /// This is supposedly called though UGUI event, so there is no need for that anymore, but
    /// now we process UGUI events not though Unity UI, but through our own processing
    /// </summary>
    public void OnUGUIButtonClicked()
    {
        // Each call builds a new event object, unlike the reused instances the mouse events use.
        if(uguiButtonPressed != null)
        {
            uguiButtonPressed(new UGUIButtonPressedEvent()
            {
                sender = this.gameObject
            });
        }
    }

    /// <summary>
    /// Returns whether there is an event listener attached to the event dispatcher.
    /// If there is an event listener attached, will not attempt to add
    /// another instance of the event listener.
    /// </summary>
    public static bool ExistsEventListener<T>(GameObject gameObject) where T : BaseEvent
    {
        // Returns false when the object has no dispatcher. Otherwise a kind counts as present when
        // its event has any subscriber, and MouseEvent is true if any of the five mouse events has
        // one.
        EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
        if (dispatcher == null)
            return false;

        Type type = typeof(T);
        if (type == typeof(ItemEvent))
        {
            return dispatcher.BecameVisible != null;
        }
        else if (type == typeof(ItemAppearEvent))
        {
            return dispatcher.BecameVisible != null;
        }
        else if (type == typeof(MouseEvent))
        {
            return dispatcher.MouseEnter != null ||
                    dispatcher.MouseExit != null ||
                    dispatcher.MouseDown != null ||
                    dispatcher.MouseUp != null ||
                    dispatcher.MouseClicked != null;
        }
        else if (type == typeof(MouseEnterEvent))
        {
            return dispatcher.MouseEnter != null;
        }
        else if (type == typeof(MouseExitEvent))
        {
            return dispatcher.MouseExit != null;
        }
        else if (type == typeof(MouseDownEvent))
        {
            return dispatcher.MouseDown != null;
        }
        else if (type == typeof(MouseUpEvent))
        {
            return dispatcher.MouseUp != null;
        }
        else if (type == typeof(MouseClickedEvent))
        {
            return dispatcher.MouseClicked != null;
        }
        else
        {
            throw new Exception("Event type " + type + " not implemented yet!");
        }
    }

    public void SetClickable(bool value)
    {
        // uGUIButton is set in Start, so a call made before Start changes only the flag and the
        // registered components.
        this.isClickable = value;

        if (this.uGUIButton != null)
        {
            this.uGUIButton.interactable = value;
        }

        if (this.clickableItemComponents != null)
        {
            // Registered components are enabled exactly when clicks are allowed.
            for (int i = 0; i < this.clickableItemComponents.Count; ++i)
            {
                this.clickableItemComponents[i].enabled = value;
            }
        }
    }

    /// <summary>
    /// Used by all the event handler functions e.g. OnMouseUp to figure out 
    /// wether or not to dispatch the proper event.
    /// </summary>
    /// <returns><c>true</c>, if clickable is interactable and the game is runnning, <c>false</c> otherwise.</returns>
    public bool IsClickable()
    {
        // All three conditions must hold. For example, with isClickable true and a Button whose
        // interactable is false, this returns false; objects without a Button depend only on the
        // pause state and the flag.
        return !Game.Paused && this.isClickable && (this.uGUIButton == null || this.uGUIButton.IsInteractable());
    }

    /// <summary>
    /// Register a clickable component that will be dissabled when the EventDispatcher will dissable the component.
    /// 
    /// This can let us make sure that we don't allow any events to be sent to a component:
    /// 
    /// E.g. WordButton, is a LetMono behavior, and will obtain direct event notification, so when:
    /// 
    /// EventDispatcher.SetClickable(false) is called, it won't be enough, since the WordButton will get the event
    /// notifications directlu. But if WorldButton is registered by calling:
    /// 
    /// EventDispatcher.RegisterClickableItemComponent, then SetClickable will also dissable this component.
    /// </summary>
    public static void RegisterClickableItemComponent(GameObject gameObject, MonoBehaviour component)
    {
        // Creates and enables the dispatcher the same way AddEventListener does.
        EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
        if (dispatcher == null)
            dispatcher = gameObject.AddComponent<EventDispatcher>();

        dispatcher.enabled = true;

        // The list is created on first registration, and a component already listed is not added
        // again.
        if(dispatcher.clickableItemComponents == null)
        {
            dispatcher.clickableItemComponents = new List<MonoBehaviour>();
        }

        if(!dispatcher.clickableItemComponents.Contains(component))
        {
            // The component's enabled state is not changed here; it follows the flag only from the
            // next SetClickable call onward.
            dispatcher.clickableItemComponents.Add(component);
        }
    }
}
