/*
 * Lets the player spin the avatar with horizontal drags and toggle auto-rotation with a click. The
 * optional AutoRotation is paused during a drag and restored to the chosen state afterwards.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AvatarDragRotation : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerClickHandler
{
    public Transform avatarTransform;
    public bool autorotationEnabled = true;
    public AutoRotation autoRotator;   //If supplied, will be paused and resumed appropriately

    private bool dragging = false;

    private void Start()
    {
        if (autoRotator != null)
            autoRotator.enabled = autorotationEnabled;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Turns half a degree per pixel about the local up axis; a 40 px drag to the right turns
        // the avatar by -20 degrees.
        avatarTransform.Rotate(Vector3.up, -eventData.delta.x * .5f);
    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        dragging = true;
        if (autoRotator != null)
            autoRotator.enabled = false;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        dragging = false;
        if (autoRotator != null)
            autoRotator.enabled = autorotationEnabled;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks that arrive while a drag is in progress do not flip auto-rotation.
        if (!dragging)
        {
            autorotationEnabled = !autorotationEnabled;
            if (autoRotator != null)
                autoRotator.enabled = autorotationEnabled;
        }
    }
}
