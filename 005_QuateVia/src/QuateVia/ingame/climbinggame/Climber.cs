/*
 * Moves a climbing character whose four limbs reach for rocks while the body follows them; indices
 * 0 to 3 are the left hand, right hand, left leg and right leg. Update eases the body tilt, sets
 * or holds each limb target, and redraws wires from the body to the limbs. FixedUpdate is skipped
 * when autoGrabNearest is set; otherwise it moves the Rigidbody toward the mean of the limbs plus
 * a small hover. GameModule must be set before Init or Update, because both read its quadrants and
 * rock search. Climbing steps come from a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.climbinggame
{
	public class Climber : MonoBehaviour
	{
		public ClimbingGame GameModule { get; set; }

		[SerializeField]
		private Transform body;

		[SerializeField]
		private float bodyRotation = 10;

		[SerializeField]
		private float bodyRotationSmoothTime = 0.1f;

		[Header("Limbs")]
		[SerializeField]
		private Transform monkeyLeftHand;
		[SerializeField]
		private Transform monkeyRightHand;
		[SerializeField]
		private Transform monkeyLeftLeg;
		[SerializeField]
		private Transform monkeyRightLeg;
		[SerializeField]
		private Vector3 limbGrabOffset;

		[Header("Wires")]
		[SerializeField]
		private int wireSubdivisions = 15;

		[SerializeField]
		private GameObject wireModel;
		[SerializeField]
		private GameObject shadowWireModel;

		private LineRenderer[] wires = new LineRenderer[4];
		private LineRenderer[] shadowWires = new LineRenderer[4];

		private Vector3 monkeyTargetPos;

		[SerializeField]
		private float monkeySmoothTime = 0.5f;
		public float limbSmoothTime = 0.2f;
		public float climbAnimDelay = 0.2f;

		private Transform [] limbs = new Transform[4];
		private Vector3 [] limbOffset = new Vector3[4];
		private Vector3[] limbTargetPos = new Vector3[4];
		private Transform[] limbTarget = new Transform[4];
		/// <summary>
		/// A limb locks once it reaches its target; after that it is pinned to its target transform
		/// instead of being eased.
		/// </summary>
		private bool[] limbTargetLock = new bool[4];
		private Vector3[] velocities = new Vector3[4];

		private List<int> limbOrder = new List<int>(new int[] {0,1,2,3});


		[Space]
		public bool autoGrabNearest;

		private Vector3 monkeyVel;

		private float targetBodyRot = 0, bodyRotVel, bodyRot;

		private Coroutine climbRoutine;

		private Rigidbody rigidBody;

		private void Awake()
		{
			limbs[0] = monkeyLeftHand;
			limbs[1] = monkeyRightHand;
			limbs[2] = monkeyLeftLeg;
			limbs[3] = monkeyRightLeg;
			
			for(int i=0; i<4; i++)
			{
				limbTargetPos[i] = limbs[i].position;
				// The rest offset from the body; each wire starts at the body position plus this
				// offset.
				limbOffset[i] = limbs[i].localPosition;

				var wire = Object.Instantiate(wireModel, transform);
				wires[i] = wire.GetComponent<LineRenderer>();
				wires[i].positionCount = wireSubdivisions + 1;
			}

			for(int i=0; i<4; i++)
			{
				var wire = Object.Instantiate(shadowWireModel, transform);
				shadowWires[i] = wire.GetComponent<LineRenderer>();
				shadowWires[i].positionCount = wireSubdivisions + 1;
			}

			// The models serve only as templates: they are cloned per limb above and then removed.
			Destroy(wireModel);
			Destroy(shadowWireModel);

			monkeyTargetPos = transform.position;

			rigidBody = GetComponent<Rigidbody>();
		}

		
		internal void Init()
		{
			// In free climbing set limb targets to nearest rocks (if there is any)

			var pos = transform.position;
			for(int i=0; i<4; i++)
			{
				var v = GameModule.quadrantDirections[i];
				var nearestRock = GameModule.FindNearestRockInQuadrant(pos, v.x, v.y);
				if(nearestRock != null)
				{
					limbTargetPos[i] = nearestRock.transform.position + limbGrabOffset;
					limbTarget[i] = nearestRock.transform;
				}
				else
				{
					// With no rock in a quadrant, the limb reaches two units out along that
					// quadrant's direction.
					limbTargetPos[i] = pos + new Vector3(v.x*2, v.y*2);
				}
			}

			for(int i=0; i<4; i++)
			{
				shadowWires[i].transform.forward = GameModule.sunLight.forward;
			}
		}

		// Update is called once per frame
		void Update()
		{
			// Skip this frame if timescale is zero (pausing this game)
			if(Time.deltaTime <=0 ) return;

			bodyRot = Mathf.SmoothDampAngle(bodyRot, targetBodyRot, ref bodyRotVel, bodyRotationSmoothTime);
			// Once the tilt settles within 0.01 of its target, the target resets to 0, so each
			// ChangeBodyRotation gives a swing that returns upright.
			if(Mathf.Abs(bodyRot - targetBodyRot) < 0.01f)
			{
				targetBodyRot = 0;
			}
			// The tilt target stays within -1 to 1 and is scaled by bodyRotation, so the default
			// of 10 gives about 10 degrees at most.
			body.localEulerAngles = new Vector3(0, 0, bodyRot * bodyRotation);
		
			var pos = transform.position;


			// Optionally automatically find nearest rocks to climb
			if(autoGrabNearest)
			{
				for(int i=0; i<4; i++)
				{
					var v = GameModule.quadrantDirections[i];
					var nearestRock = GameModule.FindNearestRockInQuadrant(pos, v.x, v.y);
					if(nearestRock != null)
					{
						// Only positions change in this mode; the locked branch below needs
						// autoGrabNearest off, so limbs here keep easing.
						limbTargetPos[i] = nearestRock.transform.position + limbGrabOffset;
					}
					else
					{
						limbTargetPos[i] = pos + new Vector3(v.x*2, v.y*2);
					}
				}
			}


			for(int i=0; i<4; i++)
			{
				var limb = limbs[i];
				var targetPos = limbTargetPos[i];
				// A locked limb follows its rock transform, so it stays attached if the rock
				// moves.
				if(!autoGrabNearest && limbTargetLock[i] && limbTarget[i] != null)
				{
					limb.position = limbTarget[i].position + limbGrabOffset;
				}
				else
				{
					// Within about 0.32 units (0.1 squared distance) the limb snaps to its target
					// and locks.
					if ((limb.position-targetPos).sqrMagnitude < 0.1f)
					{
						limb.position = targetPos;
						limbTargetLock[i] = true;
					}

					limb.position = Vector3.SmoothDamp(limb.position, targetPos, ref velocities[i], limbSmoothTime);
				}
			}


		

			UpdateWires(pos);
		}

		float hoverTimer;

		private void FixedUpdate()
		{
			// In free climbing only Rigidbody controlled body entity moves
			if(autoGrabNearest || Time.deltaTime <=0 ) return;


			Vector3 position = rigidBody.position;
			// The body target is the mean of the four limb positions, keeping the body's own z.
			var pos = Vector3.zero;
			for(int i=0; i<4; i++)
			{
				pos += limbs[i].position;
			}
			pos *= 0.25f;
			pos.z = position.z;

			// Hover
			hoverTimer += Time.fixedDeltaTime;
			
			// Adds a circle of radius 0.2 that completes once every 2π seconds of fixed time.
			Vector2 h = new Vector2(Mathf.Cos(hoverTimer)*0.2f, Mathf.Sin(hoverTimer)*0.2f);
		
			Debug.DrawLine(pos, pos + new Vector3(h.x, h.y), Color.blue);
			pos.x += h.x;
			pos.y += h.y;

			monkeyTargetPos = pos;

			rigidBody.MovePosition( Vector3.SmoothDamp(position, monkeyTargetPos, ref monkeyVel, monkeySmoothTime));



		}


		public void ChangeBodyRotation(float delta)
		{
			// Tilts add up but stay within -1 to 1; zeroing the velocity restarts the easing from
			// rest.
			targetBodyRot = Mathf.Clamp(targetBodyRot + delta, -1, 1);
			bodyRotVel = 0;
		}

		private void UpdateWires(Vector3 monkeyPos)
		{
			for (int i = 0; i < 4; i++)
			{
				LineRenderer wire = wires[i];
				int subdivision = wireSubdivisions;
				Vector3 start = monkeyPos + limbOffset[i];
				Vector3 end = limbs[i].position;

				Vector3 diff = end - start;
				
				// The wire sags toward -z by up to 2 units and bends up near the start and down
				// near the end. For example, a diff of (4,0,0) gives offset 1 and yOffset 2, so c1
				// lies 2 up and 2 toward -z from the midpoint.
				float offset = Mathf.Clamp01(diff.sqrMagnitude * 0.25f * 0.25f);

				float yOffset = Mathf.Abs(diff.x) * 0.5f;

				Vector3 c1 = start + diff * 0.5f - Vector3.forward * offset * 2 + Vector3.up * Mathf.Clamp(yOffset, 0, 4);
				Vector3 c2 = end - diff * 0.5f - Vector3.forward * offset * 1 - Vector3.up * Mathf.Clamp(yOffset, 0, 3);

				var dir = BezierUtil.GetBezierDirection(start, c1,c2,  end, 1).normalized;

				// Pulls the end back 0.4 units along the end direction, so the wire stops short of
				// the limb.
				end -= (dir * 0.4f);

				for (int j = 0; j <= subdivision; j++)
				{
					float t = (float)j / subdivision;
					wire.SetPosition(j, BezierUtil.GetBezierPoint(start, c1,c2,  end, t));
				}

				// Limbs turn to face back along the wire; wires under 0.1 units long keep their
				// last facing.
				if(diff.sqrMagnitude > 0.01f)
				{
					limbs[i].forward = - dir;
				}
			}

			for (int i = 0; i < 4; i++)
			{
				LineRenderer line = wires[i];
				LineRenderer shadow = shadowWires[i];

				for (int j = 0; j < line.positionCount; j++)
				{
					shadow.SetPosition(j, line.GetPosition(j));
				}
			}
		}

		/// <summary>
		/// Compares target positions rather than current limb positions, so a limb still moving
		/// already counts as grabbing.
		/// </summary>
		internal bool IsGrabbingNearPos(Vector3 pos, float sqrDistance = 0.2f)
		{
			for(int i=0; i<4; i++)
			{
				if((limbTargetPos[i] - pos).sqrMagnitude < sqrDistance) return true;
			}
			return false;
		}

		internal Transform GetLimbTarget(int quadrant)
		{
			if(quadrant >= 0 && quadrant < 4)
				return limbTarget[quadrant];

			Debug.LogError("Invalid quadrant: " + quadrant);
			return null;
		}

		/// <summary>
		/// Unlike GrabClimbTarget, this uses the position as given, adds no limbGrabOffset and does
		/// not check the quadrant range.
		/// </summary>
		internal void SetLimbTarget(int quadrant, Transform target, Vector3 targetPos)
		{
			limbTarget[quadrant] = target;
			limbTargetLock[quadrant] = false;
			limbTargetPos[quadrant] = targetPos;
		}

		internal void GrabClimbTarget(Transform target, int quadrant = -1)
		{
			if(target == null) return;

			if(quadrant < 0)
			{
				// Autodetermine quadrant
				quadrant = GameModule.FindQuadrantForPos(transform.position, target.position);
			}

			// Any quadrant outside 0 to 3, whether passed in or found, only logs a warning.
			if(quadrant >= 0 && quadrant < 4)
			{
				limbTargetPos[quadrant] = target.position + limbGrabOffset;
				limbTarget[quadrant] = target;
				limbTargetLock[quadrant] = false;
			}
			else
			{
				Debug.LogWarning("Can't grab " + target.position + ", q: " + quadrant);
			}
			

		}

		public void StartClimbingAnim(float delay, int lastMovedLimb = -1, float climbWait=0.3f)
		{
			// A running climb is stopped first, so only one routine drives the limbs at a time.
			if(climbRoutine != null) StopCoroutine(climbRoutine);

			climbRoutine = StartCoroutine( ClimbingAnimRoutine(delay, lastMovedLimb, climbWait));
		}

		public bool IsClimbing()
		{
			return climbRoutine != null;
		}

		private IEnumerator ClimbingAnimRoutine(float delay, int lastMovedLimb, float climbWait)
		{
			if(delay > 0) yield return new WaitForSeconds(delay);

			limbOrder.Shuffle();

			var wait = new WaitForSeconds(climbWait);
			// The position is read once, so every limb in this step searches around where the body
			// was when the step began.
			var pos = transform.position;

			// Limbs skipped by the checks below take no wait; each limb tried waits climbWait, so
			// a step lasts up to four waits after the delay.
			for(int i=0; i<4; i++)
			{
				int limbIndex = limbOrder[i];
				
				// Don't climb the same hand as previously
				if(limbIndex == lastMovedLimb) continue;
				
				// Can't climb hand when it's over shoulders
				if(limbIndex < 2 && limbTargetPos[limbIndex].y > pos.y + 6) continue;

				// Find some rock near monkey
				var quadrant = GameModule.quadrantDirections[limbIndex];
				var nearestRock = GameModule.FindNearestRockInQuadrant(pos, quadrant.x, quadrant.y, limbTargetPos[limbIndex].y + 0.01f, limbTarget[limbIndex]);
				// When a rock is found, the limb is retargeted and unlocked, and the tilt target
				// moves a quarter toward the side reached.
				if(nearestRock != null)
				{
					// Grab it
					limbTargetPos[limbIndex] = nearestRock.transform.position + limbGrabOffset;
					limbTarget[limbIndex] = nearestRock.transform;
					limbTargetLock[limbIndex] = false;

					// Body rotation feedback
					if(quadrant.x < 0)
					{
						ChangeBodyRotation(-0.25f);
					}
					else
					{
						ChangeBodyRotation(0.25f);
					}
				}

				yield return wait;
			}
			
			climbRoutine = null;
		}

		internal void SetLimbsActive(bool active)
		{
			for(int i=0; i<4; i++)
			{
				// Hides the limbs and both wire sets together; Update still moves the hidden limb
				// transforms.
				limbs[i].gameObject.SetActive(active);
				wires[i].enabled = active;
				shadowWires[i].enabled = active;
			}
		}
	}
}
