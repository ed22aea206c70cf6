/*
 * Drives the player avatar's throw at an answer item. A pooled item is put in the right hand, the
 * Throw animation and sound start, and after a short delay the item is released as a physics body
 * aimed on a low arc. ThrowRoutine waits for the throw to resolve before playing a correct or
 * wrong reaction. ThrownObject's static hit event returns items that land a hit to the pool.
 */
using System.Collections;
using UnityEngine;
using QuateVia.avatar;
using QuateVia.sound;

public class ShootingAvatar : MonoBehaviour
{
    private Animator animator;
    private PlayerAvatar avatar;

    private int throwHash;

    public GameObject throwedItemPrefab;
    public AudioClip throwSound;

    private void Start()
    {
        avatar = transform.GetComponent<PlayerAvatar>();
        animator = avatar.ModelInstance.GetComponent<Animator>();
        throwHash = Animator.StringToHash("Throw");
        ObjectPool.CreatePool(throwedItemPrefab, 4);
    }

    private void OnEnable()
    {
        ThrownObject.OnItemHit += HandleThrownHit;
    }

    private void OnDisable()
    {
        ThrownObject.OnItemHit -= HandleThrownHit;
    }

    private void HandleThrownHit(GameObject thrownItem, GameObject collidedObject)
    {
        ObjectPool.Recycle(thrownItem);
    }

    public IEnumerator ThrowRoutine(Transform target, bool wasCorrect)
    {
        GameObject thrownItem = ObjectPool.Spawn(throwedItemPrefab);
        ThrownObject thrown = thrownItem.GetComponent<ThrownObject>();

        ResetItem(thrownItem);

        // A wrong throw gets no collider, so it never raises a hit and is recycled by
        // ThrownObject's four-second timeout instead.
        if (!wasCorrect)
        {
            thrownItem.transform.Find("Model").GetComponent<Collider>().enabled = false;
        }
        else
        {
            // A correct throw ignores collisions with other spawned items that still have
            // colliders, so an earlier item still in the air cannot intercept it.
            foreach (GameObject spawnedItem in throwedItemPrefab.GetSpawned())
            {
                if (spawnedItem != thrownItem)
                {
                    ThrownObject otherThrown = spawnedItem.GetComponent<ThrownObject>();

                    if (otherThrown.GetCollider().enabled)
                    {
                        Physics.IgnoreCollision(otherThrown.GetCollider(), thrown.GetCollider(), true);
                    }
                }
            }
        }

        animator.ResetTrigger(throwHash);
        animator.SetTrigger(throwHash);

        if(throwSound != null)
        {
            SoundEngine.Instance.Play(throwSound);
        }

        // The item stays parented to the hand for 0.25 s after the trigger, then is detached in
        // world space.
        yield return new WaitForSeconds(0.25f);

        thrownItem.transform.parent = null;

        Rigidbody rbody = thrownItem.GetComponent<Rigidbody>();
        rbody.isKinematic = false;
        rbody.interpolation = RigidbodyInterpolation.Interpolate;

        float throwForce = 10f;
        // Trajectory.CalculateAngle gives a launch direction for a fixed speed of 10 on the low
        // arc, and an impulse of that direction times 10 sets the speed.
        Vector3 dir = Trajectory.CalculateAngle(thrownItem.transform.position, target.position, throwForce, PreferredTrajectory.LOW);
        rbody.AddForce(dir * throwForce, ForceMode.Impulse);

        thrown.flying = true;
        thrown.expectingHit = wasCorrect;

        float timer = 0;
        if (wasCorrect)
        {
            // flying turns false when the item collides, so a correct throw waits for its hit and
            // gives up with an error after 2 s. A wrong throw waits a fixed 0.75 s.
            while (thrown.flying)
            {
                timer += Time.deltaTime;
                if (timer > 2f)
                {
                    Debug.LogError("Missed target item: " + target + ", ID: " + target.GetInstanceID() + ", position: " + target.position);
                    break;
                }
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(0.75f);
        }


        CharacterReaction(wasCorrect);
    }

    private void ResetItem(GameObject thrownItem)
    {
        ThrownObject thrown = thrownItem.GetComponent<ThrownObject>();
        GameObject hand = avatar.GetBone(AvatarSlot.rightHandItem);
        Rigidbody rbody = thrownItem.GetComponent<Rigidbody>();

        // Kinematic with no interpolation while held, so the item follows the hand bone instead of
        // being simulated.
        rbody.isKinematic = true;
        rbody.interpolation = RigidbodyInterpolation.None;

        Transform model = thrownItem.transform.Find("Model");
        // Re-enables the model's collider and renderer, which ThrownObject turns off on impact.
        model.GetComponent<Collider>().enabled = true;
        model.GetComponent<Renderer>().enabled = true;

        thrownItem.transform.SetParent(hand.transform, false);
        thrownItem.transform.localScale = Vector3.one;
        thrownItem.transform.localRotation = Quaternion.Euler(Vector3.zero);
        thrownItem.transform.localPosition = Vector3.zero;

        // Scale and reposition the model for new avatar models
        if (avatar.IsNewAvatarModel)
        {
            Vector3 scale = new Vector3(0.011f, 0.011f, 0.011f);

            model.transform.localScale = scale;
            model.transform.localPosition = new Vector3(0.0095f, 0.0001f, 0.0011f);
        }

        thrown.flying = false;
        thrown.expectingHit = false;
    }

    public void CharacterReaction(bool wasCorrect)
    {
        string trigger;
        // The int overload of Random.Range excludes its maximum, so reaction is 1 or 2, giving
        // triggers such as Correct1 or Wrong2.
        int reaction = UnityEngine.Random.Range(1, 3);

        if (wasCorrect)
        {
            trigger = "Correct" + reaction;
        }
        else
        {
            trigger = "Wrong" + reaction;
        }

        // Resetting first clears a trigger still pending from an earlier reaction before setting
        // it again.
        animator.ResetTrigger(trigger);
        animator.SetTrigger(trigger);
    }
}
