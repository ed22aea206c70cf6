/*
 * Turns an object, or a pivot object created for it, so that one chosen axis follows the camera
 * every LateUpdate. With createPivot set, a pivot is made on demand, and this object is offset
 * within it so a chosen sprite corner or edge stays at the pivot while the pivot rotates. Clearing
 * createPivot moves the object back to the pivot's parent and position and destroys the pivot. The
 * direction is the camera's forward when orthographic, or camera-to-object otherwise, and
 * inverseFacing reverses it.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
    public enum FacingAxle
    {
        X,
        Y,
        Z
    }

    public FacingAxle facingAxle = FacingAxle.Z;

    public bool orthographic = true;


    private GameObject m_pivotObject;

    public Transform Pivot
    {
        get
        {
            // Falls back to this transform when no pivot object exists.
            return m_pivotObject == null ? transform : m_pivotObject.transform;
        }
    }

    public Camera facingCamera;

    // Create a pivot point? This makes the rotation on the center,
    // otherwise the span is calculated from object's pivot point.
    public bool createPivot;
    public SpriteAlignment pivotPoint;
    public bool inverseFacing;    // This is false for UI assets on Canvas

    private Renderer _renderer;

    void Awake()
    {
        _renderer = GetComponent<Renderer>();
    }

    // Use this for initialization
    void OnEnable()
    {
        // Fills in Camera.main on each enable, only when nothing was assigned.
        if (facingCamera == null)
            facingCamera = Camera.main;
    }

    void OnDestroy()
    {
        // The pivot is a separate object, so it has to be destroyed here as well.
        if (m_pivotObject)
            Destroy(m_pivotObject);
    }

    // Update is called once per frame
    void LateUpdate()
    {

        Transform tMod = transform;

        if (createPivot)
        {
            // Ensure we have a valid pivot object
            if (m_pivotObject == null)
            {
                m_pivotObject = gameObject.Wrap(name + " - Pivot");
            }

        }
        else
        {
            // check if a pivot is there to be removed
            if (m_pivotObject != null)
            {
                transform.parent = m_pivotObject.transform.parent;
                transform.localPosition = Vector3.zero;
                transform.position = m_pivotObject.transform.position;
                Destroy(m_pivotObject);
                m_pivotObject = null;
            }
        }

        // Update the prefab, whether we use pivot objects or not
        // This must be done after we deal with creation and destruction
        // of the pivot object
        if (m_pivotObject != null)
        {
            // Basically, we do the transform on this object instead of pivot object
            tMod = m_pivotObject.transform;
            // The rotation below is applied to the pivot, which keeps these offsets, so the object
            // swings around the chosen point.
            Bounds rendBounds = _renderer.bounds;

            switch (pivotPoint)
            {
                case SpriteAlignment.TopLeft:
                    // Offsets use the renderer's world-space half size. Example: a 2 by 1 unit
                    // sprite with TopLeft gets (1, −0.5, 0), which puts its top-left corner at the
                    // pivot when its origin is its centre.
                    transform.localPosition = new Vector3(rendBounds.extents.x, -rendBounds.extents.y, 0);
                    break;

                case SpriteAlignment.TopCenter:
                    transform.localPosition = new Vector3(0, -rendBounds.extents.y, 0);
                    break;

                case SpriteAlignment.TopRight:
                    transform.localPosition = new Vector3(-rendBounds.extents.x, -rendBounds.extents.y, 0);
                    break;

                case SpriteAlignment.RightCenter:
                    transform.localPosition = new Vector3(-rendBounds.extents.x, 0, 0);
                    break;

                case SpriteAlignment.BottomRight:
                    transform.localPosition = new Vector3(-rendBounds.extents.x, rendBounds.extents.y, 0);
                    break;

                case SpriteAlignment.BottomCenter:
                    transform.localPosition = new Vector3(0, rendBounds.extents.y, 0);
                    break;

                case SpriteAlignment.BottomLeft:
                    transform.localPosition = new Vector3(rendBounds.extents.x, rendBounds.extents.y, 0);
                    break;

                case SpriteAlignment.LeftCenter:
                    transform.localPosition = new Vector3(rendBounds.extents.x, 0, 0);
                    break;

                default:
                    // Center and Custom alignments leave the object on the pivot itself.
                    transform.localPosition = Vector3.zero;
                    break;
            }
        }

        // Perform the rotation, if there's a camera to look at
        if (facingCamera != null)
        {
            // Orthographic keeps every such object parallel to the view direction; perspective
            // aims each one along its own line from the camera.
            Vector3 facingDir = orthographic ? facingCamera.transform.forward : transform.position - facingCamera.transform.position;
            Vector3 dir = inverseFacing ? -facingDir : facingDir;

            switch (facingAxle)
            {
                case FacingAxle.X:
                    tMod.right = dir;
                    break;
                case FacingAxle.Y:
                    {
                        // Zeroing x limits the turn to tilting within the YZ plane.
                        dir.x = 0;
                        tMod.up = dir;
                    }
                    break;
                case FacingAxle.Z:
                    tMod.forward = dir;
                    break;
            }
        }
    }
}
