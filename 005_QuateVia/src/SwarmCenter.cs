/*
 * Spins around the world Y axis at speed degrees per second, starting from a random heading, so
 * anything parented to it circles around.
 */
using UnityEngine;

public class SwarmCenter : MonoBehaviour
{
    public float speed;
    #region MonoBehaviour
    // Start is called before the first frame update
    void Start()
    {
        transform.Rotate(new Vector3(0, Random.Range(0f, 360f), 0));
    }

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(new Vector3(0, speed * Time.deltaTime, 0));
    }
    #endregion
}
