/*
 * Holds references to a scene's avatar and camera anchors, camera, props and background object for
 * other code to read, and has no behaviour of its own.
 */
using UnityEngine;

public class ScenePositions : MonoBehaviour
{
    [SerializeField]
    public Transform avatarPos;
    public Transform cameraPos;

    public Camera sceneCamera;
    public bool reparentAvatar = false;

    public GameObject extraProps;

    public GameObject backgroundObject;

    
}
