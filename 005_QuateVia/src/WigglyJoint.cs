/*
 * Pushes this rigidbody against its parent's movement on each physics step, so the part lags and
 * swings; for example, a 0.1 unit parent move with force 1000 applies -100 along that axis. It
 * requires a parent at Start.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class WigglyJoint : MonoBehaviour
{
    Rigidbody body;
    Transform parent;

    public float force = 1000;
    Vector3 prevParentPos;

    #region MonoBehaviour
    // Start is called before the first frame update
    void Start()
    {
        body = GetComponent<Rigidbody>();
        parent = transform.parent;
        prevParentPos = parent.position;
    }

    void FixedUpdate()
    {
        body.AddForce((prevParentPos - parent.position) * force);
        prevParentPos = parent.position;
    }
    #endregion
}
