/*
 * Swaps the mesh's material to the highlight material while the pointer is over a registered
 * clickable item, and back to the base material when it leaves. The swap is skipped while the
 * component is disabled, which OnEnable and OnDisable track in m_enabled.
 */
using QuateVia;
using QuateVia.game;

using UnityEngine;
using UnityEngine.Serialization;

public class MeshItemHighlighter : ItemHighlighter {
    public Material baseMaterial;

    public Material highlightMaterial;

    private bool m_enabled;

    private void Start()
    {
		EventDispatcher.RegisterClickableItemComponent(gameObject, this);
        gameObject.AddEventListener<MouseEnterEvent>(HandleMouseEnter);
        gameObject.AddEventListener<MouseExitEvent>(HandleMouseExit);
    }

    private void OnEnable()
    {
        m_enabled = true;
    }

    private void OnDisable()
    {
        m_enabled = false;
    }

    private void HandleMouseEnter(MouseEvent e)
    {
        GameObject gObj = e.sender;

        if (m_enabled)
        {
            // Both materials are read from the sender's own highlighter component.
            gObj.GetComponent<MeshRenderer>().material = gObj.GetComponent<MeshItemHighlighter>().highlightMaterial;
        }
    }

    private void HandleMouseExit(MouseEvent e)
    {
        GameObject gObj = e.sender;

        if (m_enabled)
        {
            gObj.GetComponent<MeshRenderer>().material = gObj.GetComponent<MeshItemHighlighter>().baseMaterial;
        }
    }
}
