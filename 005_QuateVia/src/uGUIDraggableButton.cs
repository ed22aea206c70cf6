/*
 * Extends a uGUI button so it can be dragged around a RectTransform while still firing normal
 * clicks when it is not dragged. A drag that starts on an enabled, interactable button raises
 * OnDragBegin, follows the pointer while keeping the grab offset, and raises OnDrop on release;
 * dragON is the flag the handlers share.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class uGUIDraggableButton : Button, IBeginDragHandler, IEndDragHandler, IDragHandler
{
	public bool dragEnabled = true;

	private UnityEvent _onDrop = new UnityEvent();

	private UnityEvent _onDragBegin = new UnityEvent();

    bool dragON;
    public RectTransform rectParent;
    private Vector2 dragOffset;

    private RectTransform _transform;

    private Camera mainCam;

	public UnityEvent OnDrop {
		get { return _onDrop; }
		set { _onDrop = value; }
	}

	public UnityEvent OnDragBegin {
		get { return _onDragBegin; }
		set { _onDragBegin = value; }
	}

    protected override void Start()
    {
		base.Start();
        _transform = GetComponent<RectTransform>();
        mainCam = Camera.main;
    }

	/// <summary>
	/// While dragON is set the click is swallowed, so releasing a drag does not also count as a
	/// press.
	/// </summary>
	public override void OnPointerClick( PointerEventData eventData ) {
		if ( dragON )
			return;

		base.OnPointerClick( eventData );
	}

    public void OnBeginDrag(PointerEventData eventData)
    {
		if ( !dragEnabled || !IsInteractable() )
			return;

        // Falls back to the enclosing canvas's RectTransform when none is assigned.
        if (rectParent == null)
            rectParent = GetComponentInParent<Canvas>().GetComponent<RectTransform>();

        if (OnDragBegin != null)
        	OnDragBegin.Invoke();

        Vector2 actualPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectParent, eventData.position, mainCam, out actualPos);
        // Keeps the point where the button was grabbed, so the button does not jump to centre
        // itself on the pointer.
        dragOffset = actualPos - (Vector2)_transform.localPosition;
        // Moves the button to the end of its sibling list so it draws above its siblings while
        // dragged.
        _transform.SetAsLastSibling();
        dragON = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (dragON)
        {
            Vector2 actualPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectParent, eventData.position, mainCam, out actualPos);
            _transform.localPosition = actualPos - dragOffset;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (dragON)
        {
            dragON = false;
            if (OnDrop != null)
                OnDrop.Invoke();
        }
    }

}
