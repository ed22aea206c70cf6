/*
 * Drives a ladder that comes down over a spot, catches the player avatar and is reeled back up.
 * Awake records the ladder's starting height, which later serves as the height it drops to, and
 * then hides it. DropLadderAt places the ladder above the spot, fades a sky light in and tweens
 * the top joint's connected anchor down. ReelLadderUp tweens the anchor up and, after a delay,
 * fades the light out and stops the particles. AttachAvatar ties the avatar's rigidbody to the
 * ladder with a new fixed joint so the avatar rises with it.
 */
using Prime31.GoKitLite;
using UnityEngine;

public class TempleGameLadder : MonoBehaviour
{
    [SerializeField]
    Light skyLight;
    [SerializeField]
    Joint ladderTopJoint;

    [Header("Avatar attach points")]
    [SerializeField]
    Transform avatarAttachPointFront;
    [SerializeField]
    Transform newAvatarAttachPointFront;
    [SerializeField]
    Transform avatarAttachPointBack;
    [SerializeField]
    Transform newAvatarAttachPointBack;
    [SerializeField]
    float ladderAnimHeightDown = 7.5f;
    [SerializeField]
    float ladderAnimHeightUp = 10;
    [SerializeField]
    float ladderAnimDurationDown = 2;
    [SerializeField]
    float ladderAnimDurationUp = 2;
    
    [SerializeField]
    Vector3 attachImpulse = new Vector3(0f, 0f, 10f);
    [Space]
    public Transform ladderSideMarker;
    [SerializeField]
    ParticleSystem godrays;

    float origY;
    int tweenID;
    int lightTweenID;

    public bool Animating
    {
        // True only while the ladder tween is active. A zero ID means no tween has been started
        // yet.
        get { return tweenID > 0 && GoKitLite.HasInstance && GoKitLite.instance.isTweenActive(tweenID); }
    }

    private void Awake()
    {
        // The height is read before the object is deactivated, so it is the height from the scene
        // layout.
        origY = transform.position.y;
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (GoKitLite.HasInstance)
        {
            GoKitLite.instance.stopTween(tweenID);
            GoKitLite.instance.stopTween(lightTweenID);
        }
    }

    public Transform GetAvatarAttachPointFront(QuateVia.avatar.PlayerAvatar avatar)
    {
        return avatar.IsNewAvatarModel ? newAvatarAttachPointFront : avatarAttachPointFront;
    }

    public Transform GetAvatarAttachPointBack(QuateVia.avatar.PlayerAvatar avatar)
    {
        return avatar.IsNewAvatarModel ? newAvatarAttachPointBack : avatarAttachPointBack;
    }

    public void DropLadderAt(Vector3 pos, float dropAngle)
    {
        // Rotate adds dropAngle around world Y to the current rotation, and the sky light is
        // placed above the spot at origY.
        transform.position = new Vector3(pos.x, ladderAnimHeightDown, pos.z);
        transform.Rotate(new Vector3(0f, dropAngle, 0f), Space.World);
        skyLight.transform.position = new Vector3(pos.x, origY, pos.z);
        gameObject.SetActive(true);

        // The light starts dark and eases in to intensity 1 over one second.
        skyLight.intensity = 0;
        FloatTweenProperty lightTweenProp = new FloatTweenProperty(skyLight, "intensity", 1f, false);
        lightTweenID = GoKitLite.instance.propertyTween(skyLight.transform, lightTweenProp, 1f).setEaseFunction(GoKitLiteEasing.Cubic.EaseIn).getId();

        // Turning off auto-configuration lets the script drive connectedAnchor. The anchor starts
        // at the ladder's raised position and eases down to origY over ladderAnimDurationDown
        // seconds, with the ladder hanging from it.
        ladderTopJoint.autoConfigureConnectedAnchor = false;
        ladderTopJoint.connectedAnchor = transform.position;
        Vector3TweenProperty simpleTweenProp = new Vector3TweenProperty(ladderTopJoint, "connectedAnchor", new Vector3(pos.x, origY, pos.z), false);
        tweenID = GoKitLite.instance.propertyTween(simpleTweenProp, ladderAnimDurationDown).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).getId();
    }

    public void ReelLadderUp(float delay = 0, float lightDelay = 2f)
    {
        // Stops any tween still running, such as an unfinished drop, so that two tweens never
        // drive the anchor at once. The rise then starts from wherever the anchor is now.
        if (tweenID > 0)
        {
            GoKitLite.instance.stopTween(tweenID);
            GoKitLite.instance.stopTween(lightTweenID);
        }
            

        Vector3 origConnectedAnchor = ladderTopJoint.connectedAnchor;
        // The anchor keeps its x and z and rises linearly to ladderAnimHeightUp after the given
        // delay.
        Vector3TweenProperty simpleTweenProp = new Vector3TweenProperty(ladderTopJoint, "connectedAnchor", new Vector3(origConnectedAnchor.x, ladderAnimHeightUp, origConnectedAnchor.z), false);
        tweenID = GoKitLite.instance.propertyTween(simpleTweenProp, ladderAnimDurationUp).setDelay(delay).setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();

        // The light fades to 0 over 1.5 s, starting after lightDelay. The godray particles are
        // stopped at that same moment.
        FloatTweenProperty lightTweenProp = new FloatTweenProperty(skyLight, "intensity", 0, false);
        lightTweenID = GoKitLite.instance.propertyTween(skyLight.transform, lightTweenProp, 1.5f).setDelay(lightDelay).setEaseFunction(GoKitLiteEasing.Cubic.EaseIn).getId();

        EventScheduler.Instance.ScheduleEvent(StopParticles, lightDelay);
    }

    void StopParticles()
    {
        if (godrays != null)
            godrays.Stop();
    }

    /// <summary>
    /// Frees the avatar's rigidbody, turns gravity on, gives it the attach impulse and disables its
    /// collider. It then lifts the avatar by 0.05 and shifts it 0.2 along z depending on which way
    /// it faces.
    /// </summary>
    public void AttachAvatar(QuateVia.avatar.PlayerAvatar playerAvatar, Animator animator, bool facingRight)
    {
        Rigidbody avatarRb = playerAvatar.GetComponent<Rigidbody>();
        Vector3 origPos = playerAvatar.transform.position;

        avatarRb.constraints = RigidbodyConstraints.None;
        avatarRb.useGravity = true;
        avatarRb.interpolation = RigidbodyInterpolation.Interpolate;
        avatarRb.AddForce(attachImpulse, ForceMode.Impulse);
        avatarRb.GetComponent<Collider>().enabled = false;

        if (facingRight)    // Offset avatar position depending on the direction that it's facing (sides the ladder are hitting the avatar at the moment).
        {
            playerAvatar.transform.position = new Vector3(origPos.x, origPos.y + 0.05f, origPos.z - 0.2f);
        }
        else
        {
            playerAvatar.transform.position = new Vector3(origPos.x, origPos.y + 0.05f, origPos.z + 0.2f);
        }

        avatarRb.isKinematic = false;

        // A new FixedJoint is added on each call, on the parent of the attach point that
        // GetAvatarAttachPointFront picks for this avatar model.
        FixedJoint newJoint = GetAvatarAttachPointFront(playerAvatar).parent.gameObject.AddComponent<FixedJoint>();
        newJoint.connectedBody = avatarRb;
        animator.SetTrigger("GrabLadder");
    }
}
