/*
 * Surrounds a sprite with four large black fills so the area around its edges stays black as the
 * sprite is scaled by a zoom factor. Awake builds one black texture and four fill sprites under a
 * wrapper object. Whenever zoom has changed, Update rescales the sprite and moves each fill to a
 * corner of the scaled image. OnEnable and OnDisable show and hide the fills along with the
 * component.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class ZoomFill : MonoBehaviour
{
    /// <summary>
    /// Pixels per unit for the fills, so each 2-pixel slice of the texture is 2 / 0.05 = 40 units
    /// per side.
    /// </summary>
    const float pixelToUnitsSize = 0.05f;
    public float zoom = 1f;
    static Texture2D texture;
    public float Zoom { get { return zoom; } set { zoom = value; } }

    public Transform Wrapper { get { return m_wrapper.transform; } }
    public bool HasWrapper { get { return m_wrapper != null; } }
    public Vector3 scaleMul = Vector3.one;

    SpriteRenderer m_target;
    GameObject m_wrapper;
    SpriteRenderer m_top;
    SpriteRenderer m_left;
    SpriteRenderer m_right;
    SpriteRenderer m_bottom;
    /// <summary>
    /// The zoom last laid out by Update. It starts at 0, so a zoom of 0 lays nothing out until zoom
    /// changes.
    /// </summary>
    float m_updatedZoom;

    [SerializeField] Material materialOverride;

    SpriteRenderer CreateSprite(string name, float pivotX, float pivotY)
    {
        SpriteRenderer result = (new GameObject(name)).AddComponent<SpriteRenderer>();
        result.sprite = Sprite.Create(texture, new Rect(1, 1, 2, 2), new Vector2(pivotX, pivotY), pixelToUnitsSize);
        result.transform.parent = m_wrapper.transform;
        result.transform.localEulerAngles = Vector3.zero;
        result.gameObject.SetActive(false);
        result.sortingLayerID = GetComponent<SpriteRenderer>().sortingLayerID;
        result.sortingOrder = GetComponent<SpriteRenderer>().sortingOrder;
        result.gameObject.layer = gameObject.layer;
        if (materialOverride != null) {
            result.sharedMaterial = materialOverride;
        }
        return result;
    }

    void Awake()
    {
        m_wrapper = gameObject.Wrap();
        m_target = GetComponent<SpriteRenderer>();
        if (texture == null)
        {
            texture = new Texture2D(4, 4);
            for (var i = 0; i < texture.width; ++i)
            {
                for (var j = 0; j < texture.height; ++j)
                {
                    texture.SetPixel(j, i, Color.black);
                }
            }
            texture.Apply();
        }

        // Each pivot sits almost on one corner, and Update puts that corner on a different corner
        // of the image, so the fills form a ring: Top reaches up and left from the top-right,
        // Right up and right from the bottom-right, Bottom down and right from the bottom-left,
        // and Left down and left from the top-left.
        m_top = CreateSprite("Top", 0.9999f, 0.0001f);
        m_right = CreateSprite("Right", 0.0001f, 0.0001f);
        m_bottom = CreateSprite("Bottom", 0.0001f, 0.9999f);
        m_left = CreateSprite("Left", 0.9999f, 0.9999f);
    }

    void OnEnable()
    {
        Update();
        m_top.gameObject.SetActive(true);
        m_right.gameObject.SetActive(true);
        m_bottom.gameObject.SetActive(true);
        m_left.gameObject.SetActive(true);
    }

    void OnDisable()
    {
        m_top.gameObject.SetActive(false);
        m_right.gameObject.SetActive(false);
        m_bottom.gameObject.SetActive(false);
        m_left.gameObject.SetActive(false);
    }

    void Update()
    {
        if (m_updatedZoom != zoom)
        {
            m_updatedZoom = zoom;
            gameObject.transform.localScale = scaleMul * zoom;
            // The sprite's half-size at world scale, read after the new local scale is set so that
            // it includes the zoom.
            Vector3 extents = new Vector3(
                m_target.sprite.bounds.extents.x * transform.lossyScale.x, m_target.sprite.bounds.extents.y * transform.lossyScale.y, m_target.sprite.bounds.extents.z * transform.lossyScale.z);
            m_top.transform.localPosition = new Vector3(extents.x, extents.y, 0);
            m_right.transform.localPosition = new Vector3(extents.x, -extents.y, 0);
            m_bottom.transform.localPosition = new Vector3(-extents.x, -extents.y, 0);
            m_left.transform.localPosition = new Vector3(-extents.x, extents.y, 0);
        }
    }
}
