/*
 * Two raycast filters for UI graphics. CircleButton accepts a click only inside the circle
 * inscribed in its rect width, and PreventRayCast rejects every click so its graphic never takes
 * pointer input.
 */
using UnityEngine;
using QuateVia.sound;

public class CircleButton : MonoBehaviour, ICanvasRaycastFilter
{
    RectTransform rectTransform;

    void Awake()
    {
        rectTransform = (RectTransform)transform;
    }

    /// <summary>
    /// The diameter is the rect width, so a rect wider than it is tall is still tested as a circle
    /// of that width. Example: on a 100x100 rect with pivot (0,0), a click at the centre has local
    /// point (50, 50); the pivot shift adds (-50, -50), and a distance of 0 lies within radius 50.
    /// </summary>
    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        Vector2 localPoint;
        //Get the position of the click in local coordinates
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, eventCamera, out localPoint);
        //Get the current boundaries of the rect transform
        Rect r = rectTransform.rect;
        //Get the pivot offset (by default it's 0.5, 0.5)
        Vector2 pivotOffset = rectTransform.pivot - new Vector2(0.5f, 0.5f);
        //Scale the pivot offset by the rect boundaries
        Vector2 pivotOffsetScaled = Vector2.Scale(r.size, pivotOffset);
        //Fix the click point position to be relative to the pivot.
        Vector2 fixedPoint = localPoint + pivotOffsetScaled;

        //Calculate the radius squared of the circle
        var radiusSquared = r.width / 2.0f;
        radiusSquared *= radiusSquared;

        //Check if the point is within the circle
        return fixedPoint.sqrMagnitude <= radiusSquared;
    }

    /// <summary>
    /// Plays the same shared effect as ClickSound.PlayClickSound, which the attribute points to.
    /// </summary>
    [System.Obsolete("Use ClickSounds.PlayClickSound instead")]
    public void ClickSound()
    {
        SoundEngine.Instance.PlayClickEffect();
    }
}

public class PreventRayCast : MonoBehaviour, ICanvasRaycastFilter
{
    /// <summary>
    /// Unity skips a graphic whose filter returns false, so clicks reach whatever lies beneath it.
    /// </summary>
    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        return false;
    }
}
