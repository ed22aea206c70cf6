/*
 * Caches an object's world bounds and the world rectangle its orthographic rendering camera shows,
 * and tells a listener when they may have changed. Update compares the transform, camera aspect,
 * sprite, mesh, box collider and text against snapshots taken by the last FetchBounds; any
 * difference calls Invalidate, which clears the valid flag and always fires ChangedListener. The
 * ObjectBounds and CameraBounds getters refetch lazily on the first read after invalidation, so a
 * listener that reads them in its callback gets fresh values.
 */
using UnityEngine;
using System.Collections.Generic;
using QuateVia;

/// <summary>
/// Calculates the bounds of a game object.
/// </summary>
[DisallowMultipleComponent]
public class BoundsReader : MonoBehaviour
{
    /// <summary>
    /// Used as a threshold in degrees for rotation, directly on the aspect difference, and on the
    /// squared position change, so the object must move about 0.0316 units before bounds are
    /// refetched.
    /// </summary>
    private const float EPSILON = 0.001f;
    /// <summary>
    /// Compared with squared distances, so it corresponds to about 0.0032 units of change in scale
    /// or in the collider's offset and size.
    /// </summary>
    private const float SQR_EPSILON = 0.00001f;

    public delegate void ChangedHandler(BoundsReader reader);
    /// <summary>
    /// Until a getter refetches and refreshes the snapshots, Update keeps seeing the same
    /// difference and fires this on every frame.
    /// </summary>
    public ChangedHandler ChangedListener;

    /// <summary>
    /// Each flag turns on one group of checks in Update.
    /// </summary>
    public bool checkTransform = true;
    public bool checkSprite = true;
    public bool checkBoxCollider = true;
    public bool checkMesh = true;
    public bool checkText = true;

    /// <summary>
    /// False before the first fetch and after any Invalidate; the getters refetch whenever it is
    /// false.
    /// </summary>
    private bool m_isValid;
    private Bounds m_lastBounds;
    private Bounds m_lastCameraBounds;

    [SerializeField]
    private Camera m_camera;

    private SpriteRenderer m_spriteRenderer;
    private MeshFilter m_meshFilter;
    private TextMesh m_textMesh;
    private BoxCollider2D boxCollider;

    private Vector3 old_position;
    private Quaternion old_rotation;
    private Vector3 old_scale;

    private Vector2 oldBoxCenter;
    private Vector2 oldBoxSize;
    private float old_cameraAspect;
    private Sprite old_sprite;
    private Mesh old_mesh;
    private int old_layer;
    private string old_text;

    public Camera RenderingCamera
    {
        get
        {
            // The camera is looked up again when none is cached or when the object's layer differs
            // from the one recorded here or in Awake.
            if (m_camera == null || old_layer != gameObject.layer)
            {
                old_layer = gameObject.layer;
                FetchRenderingCamera();
            }

            return m_camera;
        }
        set
        {
            // Assigning null goes back to the looked-up camera.
            if (value == null)
                FetchRenderingCamera();
            else
                m_camera = value;
        }
    }
    public Bounds ObjectBounds
    {
        get
        {
            if (!m_isValid)
            {
                FetchBounds();
            }
            return m_lastBounds;
        }
    }

    public Bounds CameraBounds
    {
        get
        {
            if (!m_isValid)
            {
                FetchBounds();
            }
            return m_lastCameraBounds;
        }
    }

    void Awake()
    {
        m_spriteRenderer = GetComponent<SpriteRenderer>();
        m_meshFilter = GetComponent<MeshFilter>();
        m_textMesh = GetComponent<TextMesh>();
        boxCollider = GetComponent<BoxCollider2D>();
        old_layer = gameObject.layer;
    }

    void Update()
    {
        // The checks form an else-if chain, so only the first detected change is acted on, and
        // every branch leads to the same Invalidate. A null camera also counts as a change, and
        // reading RenderingCamera here may itself refetch the camera; with checkTransform off,
        // these camera checks are skipped.
        if (checkTransform &&
            ((this.old_scale - transform.lossyScale).sqrMagnitude > SQR_EPSILON ||
             Quaternion.Angle(this.old_rotation, transform.rotation) > EPSILON ||
             ((this.old_position - transform.position).sqrMagnitude > EPSILON) ||  // Make sure we calculate bounds again if the object moves
             RenderingCamera == null ||
             Mathf.Abs(RenderingCamera.aspect - old_cameraAspect) > EPSILON))
        {
            Invalidate();
        }
        else if (checkSprite && m_spriteRenderer != null &&
                 this.old_sprite != m_spriteRenderer.sprite)
        {
            Invalidate();
        }
        else if (checkMesh && m_meshFilter != null &&
                 this.old_mesh != m_meshFilter.sharedMesh)
        {
            Invalidate();
        }
        else if (checkBoxCollider && this.boxCollider != null &&
                 ((this.oldBoxCenter - this.boxCollider.offset).sqrMagnitude > SQR_EPSILON ||
                  (this.oldBoxSize - this.boxCollider.size).sqrMagnitude > SQR_EPSILON))
        {
            Invalidate();
        }
        else if (checkText && m_textMesh != null &&
                 this.old_text != m_textMesh.text)
        {
            Invalidate();
        }
    }

    void OnEnable()
    {
        // Enabling forces a refetch on the next read and notifies listeners.
        Invalidate();
    }

    public void Invalidate()
    {
        // Invalidated if object is moved
        if (m_isValid)
        {
            m_isValid = false;
        }

        // Always notify subscribers
        NotifyChangingListeners();
    }

    /// <summary>
    /// Subclasses can override this to supply other object bounds; the default asks the GameObject
    /// extension GetBounds, passing false.
    /// </summary>
    protected virtual Bounds GetBounds()
    {
        return gameObject.GetBounds(false);
    }

    private void NotifyChangingListeners()
    {
        if (ChangedListener != null)
        {
            ChangedListener(this);
        }
    }

    private void FetchBounds()
    {
        // The snapshots below are what Update compares against; sprite, mesh, text and collider
        // values are refreshed only when those components exist.
        m_isValid = true;
        m_lastBounds = GetBounds();
        m_lastCameraBounds = GetCameraBounds();
        this.old_position = transform.position;
        this.old_scale = transform.lossyScale;
        this.old_cameraAspect = RenderingCamera != null ? RenderingCamera.aspect : this.old_cameraAspect;
        this.old_rotation = transform.rotation;
        if (m_spriteRenderer != null)
            this.old_sprite = m_spriteRenderer.sprite;
        if (m_meshFilter != null)
            this.old_mesh = m_meshFilter.sharedMesh;
        if (m_textMesh != null)
            this.old_text = m_textMesh.text;
        if (this.boxCollider != null)
        {
            this.oldBoxCenter = this.boxCollider.offset;
            this.oldBoxSize = this.boxCollider.size;
        }
    }

    protected Bounds GetCameraBounds()
    {
        Camera cam = RenderingCamera;
        if (cam != null)
        {
            if (cam.orthographic)
            {
                // Centred on the camera in x and y but at the object's depth, with zero thickness;
                // for example, orthographicSize 5 and aspect 1.6 give a 16 by 10 rectangle.
                Bounds bounds = new Bounds(
                    new Vector3(cam.transform.position.x, cam.transform.position.y, transform.position.z),
                    new Vector3(cam.orthographicSize * 2 * cam.aspect, cam.orthographicSize * 2, 0));

                return bounds;
            }
            else
            {
                // Only orthographic cameras are supported, so with a perspective camera the bounds
                // getters throw.
                throw new System.NotImplementedException("Camera " + cam.name + " is not orthographic");
            }
        }
        else
        {
            Debug.LogError(name + " doesn't have rendering camera!");
            // Without a camera, an error is logged and a zero-size box at the object's position is
            // returned.
            return new Bounds(transform.position, Vector3.zero);
        }
    }

    private void FetchRenderingCamera()
    {
        // Doesn't account for multiple cameras per layer, only uses the first one.
        List<Camera> foundCameras = gameObject.RenderingCameras(true);
        // Takes the first camera found for this object and falls back to Camera.main when none is
        // found, so m_camera can still end up null when there is no main camera.
        m_camera = foundCameras.Count > 0 ? foundCameras[0] : Camera.main;
    }
}
