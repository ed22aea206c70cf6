/*
 * Snaps the object to the target plus offset every frame, in edit mode too.
 */
using UnityEngine;


[ExecuteInEditMode]
public class FollowTransform : FollowWithOffset
{
    void Update()
    {
        UpdatePosition();
    }

    public void UpdatePosition()
    {
        if (followTarget != null)
            transform.position = followTarget.position + offset;
    }
}
