/*
 * Tracks one thrown item from release to impact. Setting the flying flag records the release time,
 * and Update recycles the item four seconds later if it is still flying. The first collision with
 * a non-thrown object hides the model; for a throw expected to hit, it also plays the hit sound
 * and particles and raises the static OnItemHit event.
 */
using UnityEngine;
using QuateVia.sound;

public class ThrownObject : MonoBehaviour
{
    public delegate void ItemHit(GameObject itemObject, GameObject collidedObject);
    public static event ItemHit OnItemHit;

    public GameObject hitParticles;
    public AudioClip hitSound;

    private Collider _collider;

    public bool flying
    {
        get { return _flying; }
        set
        {
            // Only a change from false to true records the time, so setting true again mid-flight
            // keeps the original start.
            if (_flying != value)
            {
                if (value)
                {
                    thrownTime = Time.time;
                }
                _flying = value;
            }

        }
    }

    public bool expectingHit { get; set; }

    public Collider GetCollider()
    {
        if (_collider == null)
        {
            _collider = GetComponentInChildren<Collider>();
        }
        return _collider;
    }

    private float thrownTime;
    private bool _flying;

    void Update()
    {
        if (flying)
        {
            float t = Time.time;

            if (thrownTime > 0 && (t - thrownTime) > 4f)
            {
                GetComponent<Rigidbody>().isKinematic = true; //Optimization
                if (expectingHit)
                {
                    Debug.LogError("Thrown item didn't hit anything when it timed out: " + this);
                }
                flying = false;
                ObjectPool.Recycle(this);
            }
        }
    }

    void Start()
    {
        // Replaces the prefab reference with this item's own particle instance, so each item moves
        // and plays its own copy.
        hitParticles = Instantiate(hitParticles, hitParticles.transform.position, hitParticles.transform.rotation);
    }

    void OnCollisionEnter(Collision collision)
    {
        // Collisions between thrown items are ignored here, and the item keeps flying.
        if(collision.gameObject.GetComponent<ThrownObject>() != null)
        {
            Debug.LogError("Thrown objects collided!");
            return;
        }

        flying = false;

        Transform model = transform.Find("Model");
        model.GetComponent<Renderer>().enabled = false;
        model.GetComponent<Collider>().enabled = false;

        if (expectingHit)
        {
            if (hitSound != null)
            {
                SoundEngine.Instance.Play(hitSound);
            }

            if (hitParticles != null)
            {
                // Particles play a quarter unit toward negative z from the first contact point.
                hitParticles.transform.position = (collision.contacts[0].point + Vector3.back * .25f);
                hitParticles.GetComponent<ParticleSystem>().Play();
            }

            if (collision.gameObject != null)
            {
                if (OnItemHit != null)
                {
                    OnItemHit(gameObject, collision.gameObject);
                }
            }
        }
    }
}
