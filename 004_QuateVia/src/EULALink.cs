/*
 * Opens the link ID of whichever TextMeshPro link tag is clicked as a URL. Awake caches the text,
 * its parent canvas and, for canvases not in overlay mode, the canvas camera used for the hit
 * test.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class EULALink : MonoBehaviour, IPointerClickHandler
{

    private TextMeshProUGUI m_TextMeshPro;
    private Canvas m_Canvas;
    private Camera m_Camera;

    void Awake()
    {
        m_TextMeshPro = gameObject.GetComponent<TextMeshProUGUI>();
        m_Canvas = gameObject.GetComponentInParent<Canvas>();

        // Get a reference to the camera if Canvas Render Mode is not ScreenSpace Overlay.
        if (m_Canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            m_Camera = null;
        else
            m_Camera = m_Canvas.worldCamera;

    }




    public void OnPointerClick(PointerEventData eventData)
    {

        // The hit test uses the current mouse position, not the event's, and returns -1 when no
        // link lies under it.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(m_TextMeshPro, Input.mousePosition, m_Camera);

        if (linkIndex != -1)
        {
            TMP_LinkInfo linkInfo = m_TextMeshPro.textInfo.linkInfo[linkIndex];

            // Open URL.
            Application.OpenURL(linkInfo.GetLinkID());
        }
    }
}
