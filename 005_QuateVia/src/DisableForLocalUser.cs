/*
 * Once, in Start, makes the assigned selectable non-interactive for a local user and, if
 * alsoDeactivate is set, hides its object as well; a later change of user is not picked up.
 */
using QuateVia.user;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Script that disables interaction for a selectable UI object
/// when local user button is used. This is done since features such as
/// shopping in the store are only available for non-local users.
/// </summary>
public class DisableForLocalUser : MonoBehaviour
{
    [SerializeField]
    private Selectable selectable;
    [SerializeField]
    private bool alsoDeactivate; // If this is true, then we also deactivate the gameobject

	void Start ()
	{
	    if (selectable != null)
	    {
            selectable.interactable = !UserHandler.Instance.CurrentUser.isLocal;
	        if (alsoDeactivate)
	        {
	            // Visibility follows interactability, so for a user who is not local the object is
	            // explicitly activated.
	            selectable.gameObject.SetActive(selectable.interactable);
	        }
	    }
	}
}
