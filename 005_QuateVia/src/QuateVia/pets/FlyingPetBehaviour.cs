/*
 * Keeps a pet hovering above the avatar while it drifts around it, and turns the pet to face the
 * way it is moving across the ground. FollowAvatar finds the avatar's transform and enables the
 * component. Each frame, Update advances the orbit phases, moves the pet directly in Simple mode,
 * turns it and keeps it above a minimum height. In Natural mode, FixedUpdate builds up a velocity
 * toward the orbit point instead. Both paths share prevPosition, currentSpeed and the orbit
 * counters, and nothing is saved.
 */
namespace QuateVia.pets
{
  using UnityEngine;

  public class FlyingPetBehaviour : BasePetBehaviour
  {
    [SerializeField] private float flySpeed = 1.0f;
    [SerializeField] private float maxMoveDistance = 1.0f;
    [SerializeField] private float turningSpeed = 360.0f;
    [SerializeField] private Vector3 targetOffset = new Vector3(0.0f, 3.0f, 0.0f);

    [Space]
    [SerializeField] private FlyingMode flyingMode = FlyingMode.Natural;
    [SerializeField] private float maxAcceleration = 1.0f;
    [SerializeField] private float orbitRadius = 1.0f;

    private Transform target;
    private Vector3 prevPosition;
    private Vector3 currentSpeed;
    /// <summary>
    /// Phases fed to cos and sin in GetTargetPos. X advances 1.25 times as fast as Y, so the path
    /// keeps shifting rather than repeating one circle. Start randomises both phases so separate
    /// pets do not move in step.
    /// </summary>
    private float orbitCounterX, orbitCounterY;

    public enum FlyingMode
    {
      Simple,
      Natural
    }

    private void Start()
    {
      prevPosition = this.transform.position;
      orbitCounterX = Random.value;
      orbitCounterY = Random.value;
    }

    public override void FollowAvatar()
    {
      if (adventuremap.AvatarNavigator.HasInstance)
        this.target = adventuremap.AvatarNavigator.Instance.transform;

      // Update and FixedUpdate run only while the component is enabled, so the pet stays still
      // until an avatar is found.
      this.enabled = this.target != null;
    }

    private Vector3 GetTargetPos()
    {
      Vector3 targetPos = target.position + targetOffset;
      // Example: with orbitRadius 1 and both counters at 0, xOff is 1 and zOff is 0, so the aim
      // point is one unit along +x from the avatar plus targetOffset.
      float xOff = Mathf.Cos(orbitCounterX) * orbitRadius, zOff = Mathf.Sin(orbitCounterY) * orbitRadius;
      targetPos.x += xOff;
      targetPos.z += zOff;
      return targetPos;
    }

    private void FixedUpdate()
    {
      if (this.target != null && flyingMode == FlyingMode.Natural)
      {
        Vector3 currentPos = transform.position;
        Vector3 moveDir = GetTargetPos() - currentPos;
        Vector3 moveDirNormal = moveDir.normalized;

        if (moveDir.sqrMagnitude > maxAcceleration * maxAcceleration)
        {
          moveDir = moveDirNormal * maxAcceleration;
        }

        // The velocity grows by the clamped acceleration times flySpeed, scaled by the physics
        // step, and is then capped at maxMoveDistance per step.
        currentSpeed += moveDir * flySpeed * Time.fixedDeltaTime;

        if (currentSpeed.sqrMagnitude > maxMoveDistance * maxMoveDistance)
        {
          currentSpeed = currentSpeed.normalized * maxMoveDistance;
        }

        transform.position = currentPos + currentSpeed;
      }
    }

    private void Update()
    {
      // The avatar can be destroyed at runtime, so the pet switches itself off rather than reading
      // a missing transform.
      if (target == null)
      {
        this.enabled = false;
        return;
      }

      orbitCounterX += Time.deltaTime * 1.25f;
      orbitCounterY += Time.deltaTime;

      Vector3 currentPos = transform.position;

      if (flyingMode == FlyingMode.Simple)
      {
        Vector3 moveDir = GetTargetPos() - currentPos;

        if (moveDir.sqrMagnitude > maxMoveDistance * maxMoveDistance)
        {
          moveDir = moveDir.normalized * maxMoveDistance;
        }

        // Example: target 5 units away, maxMoveDistance 1, flySpeed 1, deltaTime 0.02. The step is
        // clamped to 1 and then scaled, so the pet moves 0.02 units this frame.
        currentPos += moveDir * flySpeed * Time.deltaTime;
        transform.position = currentPos;
      }

      // In Natural mode currentPos holds wherever FixedUpdate left the pet, so this delta covers
      // all motion since the last Update.
      Vector3 moveDelta = currentPos - prevPosition;

      if (moveDelta.sqrMagnitude > 0.0001f)
      {
        // Removes the vertical part so that climbing or sinking never turns the pet; only its
        // heading across the ground counts.
        Vector3 movementOnGround = moveDelta - Vector3.Project(moveDelta, Vector3.up);
        // The turn is capped at turningSpeed times deltaTime, for example 7.2 degrees at 360 per
        // second and 0.02 seconds. The sign of the dot product with the pet's right side picks a
        // right or left turn.
        float angleDiff = Mathf.Min(turningSpeed * Time.deltaTime, Vector3.Angle(transform.forward, movementOnGround))
          * Mathf.Sign(Vector3.Dot(transform.right, movementOnGround));

        // Squared turns at or below 0.001, about 0.03 degrees, are skipped to avoid jitter.
        if (angleDiff * angleDiff > 0.001f)
        {
          transform.localEulerAngles += new Vector3(0.0f, angleDiff, 0.0f);
        }
      }

      // Example: target at y 0 with targetOffset.y of 3 gives a floor of 1.5.
      float minAllowedHeight = target.position.y + (targetOffset.y * 0.5f);

      if (currentPos.y < minAllowedHeight)
      {
        currentPos.y = minAllowedHeight;
        transform.position = currentPos;
        // Downward speed is reversed and halved, so a Natural-mode pet bounces softly off the
        // floor instead of sticking to it.
        if (currentSpeed.y < 0.0f)
          currentSpeed.y *= -0.5f;
      }

      prevPosition = currentPos;
    }

    /// <summary>
    /// Nothing about a flying pet is stored; SerializeBytes gives null and DeserializeBytes ignores
    /// its input.
    /// </summary>
    public override bool NeedsToSave() => false;

    public override byte[] SerializeBytes() => null;

    public override void DeserializeBytes(byte[] bytes)
    {

    }
  }
}
