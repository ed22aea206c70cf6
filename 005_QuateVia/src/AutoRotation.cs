/*
 * Spins its transform every frame by autoRotationSpeed in degrees per second. It scales by
 * unscaled delta time, so it keeps turning while a zero time scale pauses the game.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AutoRotation : MonoBehaviour
{
    public Vector3 autoRotationSpeed;
    public bool rotateLocal = false;

    public Vector3 AutoRotationSpeed
    {
        get
        {
            return autoRotationSpeed;
        }
        set
        {
            autoRotationSpeed = value;
        }
    }

    /// <summary>
    /// Each setter changes one axis and leaves the other two.
    /// </summary>
    public void SetRotationSpeedX(float val)
    {
        autoRotationSpeed.x = val;
    }

    public void SetRotationSpeedY(float val)
    {
        autoRotationSpeed.y = val;
    }

    public void SetRotationSpeedZ(float val)
    {
        autoRotationSpeed.z = val;
    }

    private void Update()
    {
        if (rotateLocal)
        {
            transform.Rotate(autoRotationSpeed*Time.unscaledDeltaTime, Space.Self);
        }
        else
        {
            transform.Rotate(autoRotationSpeed*Time.unscaledDeltaTime, Space.World);
        }
    }
}
