/*
 * Spawns the Fireworks resource prefab at the camera's x, with y and z at zero.
 */
using UnityEngine;

public class FireworksStarter : MonoBehaviour
{
    public void StartFireworks()
    {
        Instantiate(Resources.Load("Fireworks"), new Vector3(Camera.main.transform.position.x, 0, 0), Quaternion.identity);
    }
}
