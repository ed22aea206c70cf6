/*
 * Hides objectToDeactivate when a MouseClickedEvent reaches this object, registering the handler
 * in Start and removing it in OnDestroy.
 */
using UnityEngine;
using QuateVia.game;

[RequireComponent(typeof(Collider2D))]
public class DeactivateObjectWhenClicked : MonoBehaviour
{
    public GameObject objectToDeactivate;

    void Start()
    {
        gameObject.AddEventListener<MouseClickedEvent>(HandleMouseClicked);
    }

    void OnDestroy()
    {
        gameObject.RemoveEventListener<MouseClickedEvent>(HandleMouseClicked);
    }

    void HandleMouseClicked(MouseEvent e)
    {
        // Skips a missing or destroyed target.
        if (objectToDeactivate)
        {
            objectToDeactivate.SetActive(false);
        }
    }
}
