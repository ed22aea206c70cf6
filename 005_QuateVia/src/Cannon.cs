/*
 * Turns a cannon towards a target, tilts its tube and then fires or misfires a shot through a
 * child Shooter. AimAt and FireAt each run at most one coroutine at a time. Firing waits for any
 * aim in progress, aims at the target centre, yanks the rope, pauses, then plays either the
 * failure effects or the firing effects and launches. All turns are GoKitLite tweens, and the drag
 * effects play while the carriage and wheels rotate.
 */
using System.Collections;
using QuateVia;
using Prime31.GoKitLite;
using UnityEngine;

public class Cannon : MonoBehaviour {
	public AudioClip firingSound;
	private const string tubeAngleTweenName = "tube_angle_rotation";
	private const string carriageAngleTweenName = "carriage_angle_rotation";

	public GameObject cannonCarriage;
	public GameObject cannonTube;
	public GameObject wheelRight;
	public GameObject wheelLeft;
	public CannonFiringRope rope;
	public ParticleSystem firingFailParticleEffect;
	public AudioClip firingFailAudioClip;

	public bool manualAiming = true;
	ParticleSystem dragEffectTail;
	ParticleSystem dragEffectRightWheel;
	ParticleSystem dragEffectLeftWheel;
	ParticleSystem dragDustCloud;

	/// <summary>
	/// The wrapper created around this cannon in Awake. Aiming yaws this object, which is separate
	/// from cannonCarriage.
	/// </summary>
	GameObject carriage;

	Shooter shooter;

	Coroutine firingRoutine;
	Coroutine aimingRoutine;

	int tubeTweenId = -1;
	int carriageTweenId = -1;
	int wheelLeftTweenId = -1;
	int wheelRightTweenId = -1;

	public float ShootingVelocity {
		get {
			return shooter.shootingVelocity;
		}
		set {
			shooter.shootingVelocity = value;
		}
	}

	public bool IsStillFiring {
		get { return firingRoutine != null; }
	}

	public bool IsStillAiming {
		get { return aimingRoutine != null; }
	}

	float _verticalAimingAngle;
	/// <summary>
	/// The aiming tween drives this property by name. The setter tilts the tube by writing the
	/// negated angle to its x rotation.
	/// </summary>
	public float VerticalAimingAngle {
		get { return _verticalAimingAngle; }
		set {
			if (Mathf.Abs(_verticalAimingAngle - value) < Mathf.Epsilon) {
				return;
			}

			_verticalAimingAngle = value;
			Vector3 eulerAngles = cannonTube.transform.eulerAngles;
			eulerAngles.x = -value;
			cannonTube.transform.eulerAngles = eulerAngles;
		}
	}

	void Awake ()
	{
		// try to find child objects which are not assigned so far
		if (cannonCarriage == null) {
			cannonCarriage = transform.Find ("Carriage").gameObject;
		}
		if (cannonTube == null) {
			cannonTube = cannonCarriage.transform.Find ("Cannon Tube").gameObject;
		}
		if (wheelRight == null) {
			wheelRight = transform.Find ("Right Wheel").gameObject;
		}
		if (wheelLeft == null) {
			wheelLeft = transform.Find ("Left Wheel").gameObject;
		}

		if (dragEffectTail == null) {
			dragEffectTail = transform.Find ("Drag Effect Tail").GetComponent<ParticleSystem> ();
		}
		if (dragEffectRightWheel == null) {
			dragEffectRightWheel = transform.Find ("Drag Effect Right Wheel").GetComponent<ParticleSystem> ();
		}
		if (dragEffectLeftWheel == null) {
			dragEffectLeftWheel = transform.Find ("Drag Effect Left Wheel").GetComponent<ParticleSystem> ();
		}
		if (dragDustCloud == null) {
			dragDustCloud = dragEffectTail.transform.Find ("Drag Dust Cloud").GetComponent<ParticleSystem> ();
		}

		shooter = GetComponentInChildren<Shooter> ();

		// Kept as the yaw target for aiming. The wheel wrappers are not stored because the wheels
		// themselves are tweened.
		carriage = gameObject.Wrap (name + " Wrapper");

		wheelLeft.Wrap ();
		wheelRight.Wrap ();
	}

	IEnumerator InternalAimAt (Vector3 targetPosition)
	{
		yield return StartCoroutine (AimTowards (targetPosition, 0.5f));
        
		aimingRoutine = null;
	}

	
	void OnDestroy()
	{
		// Nothing is stopped during game exit. Otherwise this stops this cannon's own aiming
		// tweens on the shared GoKitLite instance.
		if (Game.Exited)
		{
			return;
		}

		if (GoKitLite.HasInstance)
		{
			GoKitLite.instance.stopTween(tubeTweenId, false);
			GoKitLite.instance.stopTween(carriageTweenId, false);
			GoKitLite.instance.stopTween(wheelLeftTweenId, false);
			GoKitLite.instance.stopTween(wheelRightTweenId, false);
		}
	}

	IEnumerator AimTowards (Vector3 targetPosition, float rotationDuration)
	{
		// calculate rotation angle of tube
		var launchDir = Vector3.Normalize (targetPosition - cannonTube.transform.position);
		// The launch point is estimated as the tube position plus the shooter's muzzle distance,
		// scaled by its z scale, along the line to the target. The returned angle is in radians.
		float shootingAngle = Shooter.ShootingAngle (
			                      launchDir * shooter.relativeShootingPoint.magnitude * shooter.transform.lossyScale.z + cannonTube.transform.position,
			                      targetPosition,
			                      shooter.shootingVelocity,
			                      shooter.directFire);

		// calculate rotation angle of carriage
		var vertAngle = Vector3.Angle (launchDir,
			                new Vector3 (0, launchDir.y, launchDir.z)) * (launchDir.x <= 0 ? -1f : 1f);
		// vertAngle is the angle between launchDir and its copy with x removed, signed by x, and
		// it is used as the carriage yaw. For launchDir (0.707, 0, 0.707) it is 45°, so the
		// carriage turns to 45 and the wheels to +45 and −45 about x.
		float clampedVertAngle = Mathf.Clamp (vertAngle, -90f, 90f);

		// rotate objects
		if (shootingAngle < float.PositiveInfinity && shootingAngle > float.NegativeInfinity) {
			// Reached only for a finite angle, because NaN and infinities fail both comparisons.
			// The tube tween is not waited on below.
			tubeTweenId = GoKitLite.instance.propertyTween(
				new FloatTweenProperty(this, nameof(VerticalAimingAngle), shootingAngle * Mathf.Rad2Deg, false), rotationDuration)
					.setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();
			// cannon tube rotation is always smooth
		}

		var tweenCarriage = GoKitLite.instance.localRotationTo (carriage.transform, rotationDuration, new Vector3 (0, clampedVertAngle, 0), false).setEaseFunction (GoKitLiteEasing.Cubic.EaseInOut).getId ();
		var tweenWheelLeft = GoKitLite.instance.localRotationTo (wheelLeft.transform, rotationDuration, new Vector3 (clampedVertAngle, 0, 0), false).setEaseFunction (GoKitLiteEasing.Cubic.EaseInOut).getId ();
		var tweenWheelRight = GoKitLite.instance.localRotationTo (wheelRight.transform, rotationDuration, new Vector3 (-clampedVertAngle, 0, 0), false).setEaseFunction (GoKitLiteEasing.Cubic.EaseInOut).getId ();
		carriageTweenId = tweenCarriage;
		wheelLeftTweenId = tweenWheelLeft;
		wheelRightTweenId = tweenWheelRight;

		dragEffectTail.Play ();
		dragEffectRightWheel.Play ();
		dragEffectLeftWheel.Play ();

		// The drag effects stop only after all three turning tweens have finished.
		while (GoKitLite.instance.isTweenActive (tweenCarriage) || GoKitLite.instance.isTweenActive (tweenWheelLeft) || GoKitLite.instance.isTweenActive (tweenWheelRight)) {
			yield return null;
		}

		dragEffectTail.Stop ();
		dragEffectRightWheel.Stop ();
		dragEffectLeftWheel.Stop ();
	}

	public void AimAt (Vector3 targetPosition)
	{
		if (IsStillAiming) {
			Debug.LogWarning ("The cannon is still aiming.");
			return;
		}

		aimingRoutine = StartCoroutine (InternalAimAt (targetPosition));
	}

	/// <summary>
	/// Ignored with a warning while an earlier firing routine runs. When fail is true, the misfire
	/// effects play instead of a shot.
	/// </summary>
	public void FireAt (Shooter.ShootingArea target, HotAirBalloon balloon, bool fail = false)
	{
		if (IsStillFiring) {
			Debug.LogWarning ("The cannon is still firing.");
			return;
		}

		firingRoutine = StartCoroutine (InternalAimAndFire (target, balloon, fail));
	}

	public void FireAt (Vector3 targetPosition, HotAirBalloon balloon)
	{
		// A ShootingArea centred on the point, with both of its other values zero.
		var target = new Shooter.ShootingArea (targetPosition, 0f, 0f);

		FireAt (target, balloon);
	}

	IEnumerator InternalAimAndFire (Shooter.ShootingArea target, HotAirBalloon balloon, bool fail)
	{
		// Waits out any running aim, since AimAt would otherwise refuse the new target.
		while (IsStillAiming) {
			yield return null;
		}

		AimAt (target.Center);

		while (IsStillAiming) {
			yield return null;
		}

		rope.Yank ();

		yield return new WaitForSeconds (0.25f);

		if (fail)
		{
			QuateVia.sound.SoundEngine.Instance.Play(firingFailAudioClip);
			firingFailParticleEffect.Play();
		}
		else
		{
			GetComponent<Animation>().Play("Firing Cannon");
			cannonTube.transform.Find("Smoke Ring Effect").GetComponent<ParticleSystem>().Play();
			cannonTube.transform.Find("Fire Effect").GetComponent<ParticleSystem>().Play();
			transform.Find("Dust Puff Effect").GetComponent<ParticleSystem>().Play();

			// Sets the dust cloud lifetime to 2 seconds, and it stays at that value for later
			// aims.
			var mainMod = dragDustCloud.main;
			mainMod.startLifetime = 2f;
			dragEffectTail.Emit(4);
			QuateVia.sound.SoundEngine.Instance.Play(firingSound);

			var cannonBall = shooter.Shoot(target);

			if (balloon != null)
			{
				// Assigns rather than adds, so this replaces any listener the projectile already
				// had. The balloon learns of the hit when the flight ends.
				cannonBall.GetComponent<BaseProjectile>().ProjectileFlightFinishedListener = () =>
				{
					balloon.HandleCannonBallHit();
				};
			}

			// The ball is destroyed three seconds after launch.
			Destroy(cannonBall.gameObject, 3f);
		}

		firingRoutine = null;
	}

}
