/*
 * Emits a burst of particles, either as an evenly spaced ring around a point or, with no radius,
 * from the particle system's own settings. The ring can lie in the XY plane, the XZ plane, or face
 * a camera chosen in Start.
 */
using UnityEngine;

public class ItemParticles : MonoBehaviour
{
    public enum ParticlePlane
    {
        XYPlane, XZPlane, CameraAligned
    }

    public int particles = 30;
    public ParticlePlane particlePlane;

    [Space]
    [SerializeField]
    private Camera alignCamera;
    [SerializeField]
    private Vector3 particlePlaneOffset = Vector3.zero;
    [SerializeField]
    private Vector3 cameraAlignOffset = Vector3.zero;

    private ParticleSystem _particleSystem;
    private ParticleSystem ItemParticleSystem
    {
        get
        {
            if (_particleSystem == null) _particleSystem = GetComponent<ParticleSystem>();
            return _particleSystem;
        }
    }

    void Start()
    {
        // Camera.main is taken as a fallback only for CameraAligned mode; if no camera is found,
        // rings are emitted in the XY plane.
        if (alignCamera == null && particlePlane == ParticlePlane.CameraAligned)
        {
            alignCamera = Camera.main;
        }
    }

    public void EmitParticles(Vector3 point, float r = 0)
    {
        if (r > 0)
        {
            // Dividing by r cancels the radius length of dir, so every ring particle leaves at the
            // start speed; for example, start speed 2 and r 0.5 give speed 4 and a velocity of
            // length 2.
            float speed = ItemParticleSystem.main.startSpeed.constant / r;

            // With 30 particles the step is 12 degrees, spacing the ring evenly.
            float step = 2 * Mathf.PI / particles;
            float size = ItemParticleSystem.main.startSize.constant;
            float lifetime = ItemParticleSystem.main.startLifetime.constant;
            Color32 color = ItemParticleSystem.main.startColor.color;
            
            Transform cameraTransform = alignCamera != null ? alignCamera.transform : null;

            // Add one particle each step
            for (int i = 0; i < particles; i++)
            {
                float angle = i * step;

                // Coords around circle (unit circle)
                float cos = Mathf.Cos(angle);
                float sin = Mathf.Sin(angle);

                // Spread these out on the target object's radius
                float xlen = -r * sin;
                // Angle zero gives (0, r), the top of the circle, and the angles then run
                // counterclockwise.
                float ylen = r * cos;

                Vector3 dir = new Vector3(xlen, ylen, 0);
                
                if (particlePlane == ParticlePlane.CameraAligned && cameraTransform != null)
                {
                    // cameraAlignOffset is added to the in-plane lengths and along the camera's
                    // forward, so it shifts both the start position and the velocity direction.
                    dir = cameraTransform.right * (xlen + cameraAlignOffset.x) + cameraTransform.up * (ylen + cameraAlignOffset.y) + cameraTransform.forward * cameraAlignOffset.z;
                }
                else if (particlePlane == ParticlePlane.XZPlane)
                {
                    dir = new Vector3(xlen, 0, ylen);
                }
                
                Vector3 velocity = dir * speed;
                // Each particle has a specified direction and speed
                ParticleSystem.EmitParams param = new ParticleSystem.EmitParams();
                // Particles start on the circle of radius r around point and move outward;
                // particlePlaneOffset shifts only the start position.
                param.position = point + dir + particlePlaneOffset;

                param.velocity = velocity;

                param.startSize = size;
                param.startLifetime = lifetime;
                param.startColor =  color;

                ItemParticleSystem.Emit(param, 1);
            }
        }
        else
        {
            // Without a radius, the object itself is moved in local space to point and the system
            // emits with its default shape and settings.
            transform.localPosition = point;
            ItemParticleSystem.Emit(particles);
        }
    }
}
