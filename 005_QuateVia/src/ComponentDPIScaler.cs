/*
 * Keeps a UI element's on-screen size between a minimum and a maximum in centimetres and,
 * optionally, under a share of the screen. It finds a GraphoResolution above it, hands it
 * OnCanvasScale, and reruns that through ForceScaleUpdate whenever its own rect changes size.
 * OnCanvasScale resizes the LayoutElement and the rect when constrainWithScale is off and a
 * LayoutElement exists; otherwise it sets a uniform localScale. Both paths first compute a factor
 * from the physical size, then may shrink further through FindLimitedScale to fit the screen
 * percentage.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using QuateVia.game;
using System;

[RequireComponent(typeof(RectTransform))]
public class ComponentDPIScaler : UIBehaviour
{
    private RectTransform rectTrans;

    [Serializable]
    public enum ConstraintDirection
    {
        Width, Height, Both
    }

    /// <summary>
    /// Which dimension makes this constraint work: Width, Height, or Both.
    /// Example: if you have a rect that is 200 x 1000, choosing height will scale this 
    /// component according to height and will overlap the width if the width is 
    /// longer than the screen.
    /// </summary>
    public ConstraintDirection constraintDirection = ConstraintDirection.Both;

    /// <summary>
    /// tells if this component should be scaled to the normal size required in centimeters.
    /// </summary>
    public bool constrainToPhysicalSize = true;
    /// <summary>
    /// the smallest size this object can be.
    /// </summary>
    public float minSizeCM = 1.35f;
    /// <summary>
    /// the maximum size this object can be.
    /// </summary>
    public float maxSizeCm = 2.2f;
    /// <summary>
    /// scale down start of object based on vertical size. Will perform the scale to fit a certain percentage of the screen
    /// space, and do nothing when the object doesn't need to scale.
    /// </summary>
    public bool constrainToPercentage = false;
    /// <summary>
    /// percentage of the screen to fit object in.
    /// </summary>
    [FormerlySerializedAs("constrainPercentage")]
    [Range(0.0f, 1.0f)]
    public float constrainPercentageVertical = 1.0f;
    /// <summary>
    /// set this to a value greater than zero and the vertical percentage is ignored.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float constrainPercentageHorizontal = 0.0f;
    /// <summary>
    /// use the rect width/height to determine the size of the object when false, use 
    /// the scale attribute of the transform for determining the size.
    /// </summary>
    public bool constrainWithScale = true;

    /// <summary>
    /// Source of the canvas scale, screen size and DPI for every resize; it may stay null until
    /// Start looks again.
    /// </summary>
    private GraphoResolution graphoRes;
    private LayoutElement layout;
    /// <summary>
    /// Preferred sizes read once in Awake; every rect-mode resize starts from them, so repeated
    /// calls don't compound.
    /// </summary>
    private float OriginalWidth;
    private float OriginalHeight;
    /// <summary>
    /// Filled by GetWorldCorners in the scale path and reused instead of allocating on each call.
    /// </summary>
    private Vector3[] corners = new Vector3[4];

    public const float INCH_TO_CM = 2.54f;

    /// <summary>
    /// Without a LayoutElement the original sizes stay zero, and OnCanvasScale takes the scale path
    /// instead.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        rectTrans = (RectTransform)transform;

        graphoRes = transform.GetComponentUpwards<GraphoResolution>();
        layout = GetComponent<LayoutElement>();

        if (layout != null)
        {
            OriginalWidth = layout.preferredWidth;
            OriginalHeight = layout.preferredHeight;
        }
    }

    protected override void Start()
    {
        base.Start();
        // Awake may have found no resolution component, so it is searched for again; missing it
        // here is an error because nothing else would drive the scaling.
        if (graphoRes == null)
        {
            graphoRes = transform.GetComponentUpwards<GraphoResolution>();
        }

        if (graphoRes == null)
        {
            throw new InvalidOperationException("Could not find GraphoResolution component");
        }

        graphoRes.AddCanvasScaleListerer(OnCanvasScale, callNow: true);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Removes the listener so the resolution component stops calling into a destroyed object.
        if (graphoRes != null)
        {
            graphoRes.RemoveCanvasScaleListener(OnCanvasScale);
        }
    }
    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        // Skipped while graphoRes is null, because ForceScaleUpdate calls into it without
        // checking.
        if (graphoRes != null)
        {
            ForceScaleUpdate();
        }
    }

    /// <summary>
    /// Forces the constraints to be performed again.
    /// Useful if for example minSizeCM is changed.
    /// </summary>
    public void ForceScaleUpdate()
    {
        graphoRes.CallListener(OnCanvasScale);
    }

    private void OnCanvasScale(Canvas canvas, float scaleFactor, Vector2 screenSize, float dpi)
    {
        // The rect path needs the stored LayoutElement sizes; without a LayoutElement, scale mode
        // is used even when constrainWithScale is off.
        if (!constrainWithScale && layout != null)
        {
            OnCanvasScaleRect(canvas, scaleFactor, screenSize, dpi);
        }
        else
        {
            OnCanvasScaleScale(canvas, scaleFactor, screenSize, dpi);
        }
    }

    private void OnCanvasScaleRect(Canvas canvas, float scaleFactor, Vector2 screenSize, float dpi)
    {
        // rect is a copy; its new width and height take effect only through
        // SetSizeWithCurrentAnchors at the end.
        Rect rect = rectTrans.rect;

        float relevantCurrentSize;
        switch (constraintDirection)
        {
            case ConstraintDirection.Width:
                relevantCurrentSize = OriginalWidth;
                break;
            case ConstraintDirection.Height:
                relevantCurrentSize = OriginalHeight;
                break;
            case ConstraintDirection.Both:
            default:
                relevantCurrentSize = Mathf.Max(OriginalWidth, OriginalHeight);
                break;
        }

        // A zero or negative original size leaves nothing to scale and would divide by zero below,
        // so the element is left as it is.
        if (relevantCurrentSize <= 0)
        {
            // this component is not a rect; probably a simple object with no rect transform.
            return;
        }

        float totalScale = 1;

        // Canvas units times scaleFactor give pixels, pixels divided by dpi give inches, and
        // inches times 2.54 give centimetres. Example: 50 units at scaleFactor 2 and 320 dpi are
        // 100 px, 0.3125 in, about 0.79 cm; with a 1.35 cm minimum this gives totalScale 1.35 /
        // 0.79 ≈ 1.70, while 100 units (about 1.59 cm) stay at 1.
        if (constrainToPhysicalSize)
        {
            // calculate the physical size of the component.
            float physicalSize = relevantCurrentSize * scaleFactor * INCH_TO_CM / dpi;

            if (physicalSize < minSizeCM)
            {
                totalScale *= minSizeCM / physicalSize;
            }
            else if (physicalSize > maxSizeCm)
            {
                totalScale /= (physicalSize / maxSizeCm);
            }
        }


        // Applied before the percentage check, because that check reads these preferred sizes
        // back.
        layout.preferredWidth = OriginalWidth * totalScale;
        layout.preferredHeight = OriginalHeight * totalScale;
        rect.width = OriginalWidth * totalScale;
        rect.height = OriginalHeight * totalScale;

        if (constrainToPercentage)
        {
            // calculate the scale to fit a certain percentage of the screen
            var width = layout.preferredWidth;
            var height = layout.preferredHeight;

            // objectSpaceWith / Height are not too useful since there's no access to measurements of the 
            // object relative to the space it needs to fit inside.
            var relativeWidthOfObject = width;
            var relativeHeightOfObject = height;

            // Dividing by scaleFactor turns the screen's pixel size into canvas units, the same
            // units as the preferred sizes.
            var scaledScreenWidth = screenSize.x / scaleFactor;
            var scaledScreenHeight = screenSize.y / scaleFactor;

            float percentScaleFactor = 1;
            // With no horizontal percentage, the vertical one sets the limit for both axes and
            // constraintDirection chooses which limits apply; otherwise each axis has its own
            // limit and the smaller factor wins. Example: 300 units tall on a 1080 px screen at
            // scaleFactor 2 gives 540 units, 15% of which is 81, so the factor is 81 / 300 = 0.27.
            if (constrainPercentageHorizontal == 0)
            {
                var percentage = constrainPercentageVertical;
                var maxWidth = scaledScreenWidth * percentage;
                var maxHeight = scaledScreenHeight * percentage;

                switch (constraintDirection)
                {
                    case ConstraintDirection.Width:
                        percentScaleFactor = FindLimitedScale(relativeWidthOfObject, maxWidth);
                        break;
                    case ConstraintDirection.Height:
                        percentScaleFactor = FindLimitedScale(relativeHeightOfObject, maxHeight);
                        break;
                    case ConstraintDirection.Both:
                    default:
                        percentScaleFactor = Mathf.Min(
                            FindLimitedScale(relativeWidthOfObject, maxWidth), 
                            FindLimitedScale(relativeHeightOfObject, maxHeight));
                        break;
                }
            }
            else
            {
                var maxWidth = scaledScreenWidth * constrainPercentageHorizontal;
                var maxHeight = scaledScreenHeight * constrainPercentageVertical;

                percentScaleFactor = Mathf.Min(
                    FindLimitedScale(relativeWidthOfObject, maxWidth),
                    FindLimitedScale(relativeHeightOfObject, maxHeight));
            }

            // The final size multiplies the original by both factors; the percentage factor only
            // ever shrinks.
            if (percentScaleFactor != 1)
            {
                layout.preferredWidth = OriginalWidth * totalScale * percentScaleFactor;
                layout.preferredHeight = OriginalHeight * totalScale * percentScaleFactor;
                rect.width = OriginalWidth * totalScale * percentScaleFactor;
                rect.height = OriginalHeight * totalScale * percentScaleFactor;
            }
        }


        rectTrans.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.width);
        rectTrans.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.height);
    }

    /// <summary>
    /// Measures the rect, which localScale does not change, so the scale set here never feeds back
    /// into the next run.
    /// </summary>
    private void OnCanvasScaleScale(Canvas canvas, float scaleFactor, Vector2 screenSize, float dpi)
    {
        Rect rect = rectTrans.rect;


        float relevantCurrentSize;
        switch (constraintDirection)
        {
            case ConstraintDirection.Width:
                relevantCurrentSize = rect.width;
                break;
            case ConstraintDirection.Height:
                relevantCurrentSize = rect.height;
                break;
            case ConstraintDirection.Both:
            default:
                relevantCurrentSize = Mathf.Max(rect.width, rect.height);
                break;
        }

        if (relevantCurrentSize <= 0)
        {
            // this component is not a rect; probably a simple object with no rect transform.
            return;
        }

        float totalScale = 1;


        if (constrainToPhysicalSize)
        {
            // calculate the physical size of the component.
            float physicalSize = relevantCurrentSize * scaleFactor * 2.54f / dpi;

            if (physicalSize < minSizeCM)
            {
                totalScale *= minSizeCM / physicalSize;
            }
            else if (physicalSize > maxSizeCm)
            {
                totalScale /= (physicalSize / maxSizeCm);
            }
        }


        // The physical-size scale is applied first so that the world corners measured below
        // include it.
        rectTrans.localScale = new Vector3(totalScale, totalScale, totalScale);

        if (constrainToPercentage)
        {
            // (re)calculate components' size for when it has been scaled above.
            rectTrans.GetWorldCorners(corners);
            // On a screen-space-camera canvas the corners are projected to pixels; otherwise they
            // are used as they are, which matches pixels on an overlay canvas.
            if (canvas.worldCamera != null && canvas.renderMode == RenderMode.ScreenSpaceCamera)
            {
                corners[0] = canvas.worldCamera.WorldToScreenPoint(corners[0]);
                corners[1] = canvas.worldCamera.WorldToScreenPoint(corners[1]);
                corners[2] = canvas.worldCamera.WorldToScreenPoint(corners[2]);
                corners[3] = canvas.worldCamera.WorldToScreenPoint(corners[3]);
            }

            // Corners come in the order bottom-left, top-left, top-right, bottom-right, so these
            // are the width and height in pixels; they are compared below with screenSize
            // directly, not with canvas units.
            var width = corners[2].x - corners[0].x;
            var height = corners[1].y - corners[0].y;

            // calculate the scale to fit a certain percentage of the screen
            var relativeWidthOfObject = width;
            var relativeHeightOfObject = height;



            float percentScaleFactor = 1;
            if (constrainPercentageHorizontal == 0)
            {
                var percentage = constrainPercentageVertical;
                var maxWidth = screenSize.x * percentage;
                var maxHeight = screenSize.y * percentage;

                switch (constraintDirection)
                {
                    case ConstraintDirection.Width:
                        percentScaleFactor = FindLimitedScale(relativeWidthOfObject, maxWidth);
                        break;
                    case ConstraintDirection.Height:
                        percentScaleFactor = FindLimitedScale(relativeHeightOfObject, maxHeight);
                        break;
                    case ConstraintDirection.Both:
                    default:
                        percentScaleFactor = Mathf.Min(
                            FindLimitedScale(relativeWidthOfObject, maxWidth),
                            FindLimitedScale(relativeHeightOfObject, maxHeight));
                        break;
                }
            }
            else
            {
                var maxWidth = screenSize.x * constrainPercentageHorizontal;
                var maxHeight = screenSize.y * constrainPercentageVertical;

                percentScaleFactor = Mathf.Min(
                    FindLimitedScale(relativeWidthOfObject, maxWidth),
                    FindLimitedScale(relativeHeightOfObject, maxHeight));
            }

            if (percentScaleFactor != 1)
            {
                // Uniform scale on all three axes that combines the physical and the percentage
                // factors.
                rectTrans.localScale = new Vector3(totalScale * percentScaleFactor, totalScale * percentScaleFactor, totalScale * percentScaleFactor);
            }
        }
    }

    /// <summary>
    /// Returns the factor that shrinks currentSize down to maxSize, or 1 when it already fits, so
    /// it never enlarges; for example, 200 against 150 gives 0.75.
    /// </summary>
    private float FindLimitedScale(float currentSize, float maxSize)
    {
        if (currentSize > maxSize)
        {
            return maxSize / currentSize;
        }
        else
        {
            return 1;
        }
    }
}
