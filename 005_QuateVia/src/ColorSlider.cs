/*
 * Turns a horizontal drag over a gradient image into a colour sampled from the middle row of its
 * sprite texture, moves a pointer child to match, and sends the colour upward with SetColor.
 * Setting Color works the other way: once Start has run, it searches the texture row for that
 * exact colour to place the pointer. Texture sampling and GetPixels need the texture to be
 * readable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

public class ColorSlider : MonoBehaviour
{
    /// <summary>
    /// Black doubles as an "unset" marker: Start replaces it with the first colour inside the
    /// margin.
    /// </summary>
    private Color color = Color.black;
    private float sliderPos;
    private float colorUVx;
    /// <summary>
    /// Texture pixels skipped at each end; with a 256 px texture, uvMargin becomes 4 / 256 =
    /// 0.015625.
    /// </summary>
    private int pixelMargin = 4;
    public Image image;

    private Texture2D texture;
    private float texWidth, uvMargin;

    private bool initialized = false;

    private RectTransform rectTrans;
    private RectTransform pointer;

    private Vector3[] screenCorners;

    public Color Color
    {
        get { return color; }
        set
        {
            color = value;
            if (initialized)
            {
                SetPointerPositionToColor();
            }
        }
    }

    void Awake()
    {
        screenCorners = new Vector3[4];
        rectTrans = (RectTransform)transform;
    }

    IEnumerator Start()
    {
        texture = image.sprite.texture;
        pointer = (RectTransform)transform.GetChild(0);
        texWidth = texture.width;
        uvMargin = pixelMargin / texWidth;

        if (color == Color.black)
        {
            color = texture.GetPixelBilinear(uvMargin, 0.5f);
        }

        initialized = true;

        // wait for layout system to stabilize, then set pointer position
        yield return new WaitForEndOfFrame();
        SetPointerPositionToColor();
    }

    public void HandleMouseDrag(BaseEventData eventData)
    {
        PointerEventData pe = (PointerEventData)eventData;
        PickColor(pe.position, pe.pressEventCamera);
    }

    private void PickColor(Vector2 cursorScreenPos, Camera cam)
    {
        rectTrans.GetWorldCorners(screenCorners);
        float spLeft, spRight;
        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so indices 0
        // and 2 give the left and right edges, and spRight ends up holding the width in screen
        // pixels. A null camera means an overlay canvas, where world corners already are screen
        // points.
        if (cam != null)
        {
            spLeft = cam.WorldToScreenPoint(screenCorners[0]).x;
            spRight = cam.WorldToScreenPoint(screenCorners[2]).x - spLeft;
        }
        else
        {
            spLeft = screenCorners[0].x;
            spRight = screenCorners[2].x - spLeft;
        }

        // Example: left edge 100, width 400 and cursor at 300 give (300 - 100) / 400 = 0.5,
        // clamped to 0..1.
        sliderPos = (cursorScreenPos.x - spLeft) / spRight;
        sliderPos = Mathf.Clamp01(sliderPos);
        PickColor(sliderPos);
    }

    public void PickColor(float percentage)
    {
        float width = rectTrans.rect.width;
        UpdatePointerPosition(width, percentage);

        // get color from texture
        color = texture.GetPixelBilinear(colorUVx, 0.5f);

        // RequireReceiver logs an error if no component up the hierarchy has a SetColor method.
        SendMessageUpwards("SetColor", color, SendMessageOptions.RequireReceiver);
    }

    private void UpdatePointerPosition(float width, float position)
    {
        // The UV stays between the margins, while the pointer is placed across the full rect
        // width.
        colorUVx = Mathf.Lerp(uvMargin, 1f - uvMargin, position);
        if (width < 0f)
        {
            // Width is negative until the layout system is up (e.g. until this slider is active for the first time).
            // Negative anchoredPosition would mean positioning the pointer outside the slider, so prevent this.
            width = 0f;
        }

        Vector2 offsets = pointer.anchoredPosition;
        offsets.x = width * position;
        pointer.anchoredPosition = offsets;
    }


    // make sure that you don't pass in a color that's not in the image
    private void SetPointerPositionToColor()
    {
        int colors = texture.width - 2 * pixelMargin;
        Color[] colorsInSliderRow = texture.GetPixels(pixelMargin, texture.height / 2, colors, 1);
        int colorCount = colorsInSliderRow.Length;

        uint colorValue = color.ColorToARGBUInt();
        float width = rectTrans.rect.width;

        // Only an exact match counts; if no pixel in the row matches, the pointer stays where it
        // was.
        for (int i = 0; i < colorCount; i++)
        {
            if (colorsInSliderRow[i].ColorToARGBUInt() == colorValue)
            {
                // if we have a match, calculate a percentage and move the pointer
                sliderPos = i / (float)colors;
                UpdatePointerPosition(width, sliderPos);
                return;
            }
        }
    }
}
