/*
 * Forwards a given address to Application.OpenURL so UI events can open it.
 */
using UnityEngine;


//attach this to any clickable object (or even a empty object with collider) to open a url
class OpenUrl : MonoBehaviour
{
    public void OpenURL( string url )
    {
        Application.OpenURL( url );
    }
}
