/*
 * Each frame, sets the local scale so the world scale equals absoluteScale: it resets the local
 * scale to one, reads the parents' lossy scale and divides by it. For example, a parent scale of 2
 * with a target of 1 gives 0.5; any non-positive axis leaves the scale at one.
 */
using UnityEngine;

/// <summary>
/// Apply absolute scale to objects
/// </summary>
public class AbsoluteScale : MonoBehaviour
{
    public Vector3 absoluteScale = new Vector3(1, 1, 1);

    void Start()
    {
    }

    void Update()
    {
        transform.localScale = Vector3.one;
        Vector3 ls = transform.lossyScale;

        if (ls.x > 0 && ls.y > 0 && ls.z > 0)
        {
            transform.localScale = new Vector3(absoluteScale.x / ls.x, absoluteScale.y / ls.y, absoluteScale.z / ls.z);
        }
    }
}
