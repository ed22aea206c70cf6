/*
 * Drives the creature: the head chases a target item, or the mouse when there is no target, with a
 * springy, speed-capped movement and a sine wobble. Every physics step the head moves, each tail
 * part follows the part before it, and a digestion bulge runs down the body. EatItem starts the
 * chain: the state goes to EATING, the head reaches the item, the state goes to EATEN, and after
 * the digestion wait the progress grows and the state returns to IDLE. Progress sets the Level,
 * which adds tail parts up to MAX_WORM_LENGTH. Other code can watch each state change through
 * stateHandler.
 */
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.flowgame;
using QuateVia.sound;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public delegate void WormStateChangeHandler(Worm sender, Worm.WormState lastState, Worm.WormState currentState);

/// <summary>
/// Control the worm object in FlowGame.
/// </summary>
public class Worm : MonoBehaviour
{
	public enum WormState { IDLE, EATING, EATEN }; // Worm states are idle, eating or the material is eaten, and the endpoint (target) reached.

	public const int MAX_WORM_LENGTH = 10; // Maximum length of the worm.
	public const int WORM_GROWTH_RATE = 3; // Number of points per each worm tail piece.
	public const float DEFAULT_WOBBLE = 0.2f; // Defines how much the head goes up and down (idle behavior).
	public const float DEFAULT_TRACKING_SPEED = 1.25f; // How quickly the head goes towards the next item in idle state.

	public const float DEFAULT_EATING_SPEED = 1.3f; // Maximum head speed while eating.
	public AudioClip eatingSound;
	public AudioClip failingSound;

	public const float FOOD_DIGEST_TIME = 0.15f; // Determines the eating speed, bigger value means longer eating time.
	/// <summary>
	/// Set each time EATEN is entered; it is both the length of the bulge animation and the wait
	/// inside FinishedEating.
	/// </summary>
	float foodDigestLength;
	float foodDigestTimer;
	/// <summary>
	/// Stored by EatItem and added to Progress after digestion, but only when it is positive.
	/// </summary>
	int nextProgressIncrement = 1;
	/// <summary>
	/// Chooses the face sprite and the sound when EATEN is entered.
	/// </summary>
	bool nextProgressCorrectAnim = true;

	List<WormPart> wormParts; // Worm parts (body + tail).

	public float targetWobble = DEFAULT_WOBBLE; // Actively overwritable wobble.
	public float trackingSpeed = DEFAULT_TRACKING_SPEED; // Actively overwritable tracking speed.
	float timerX; // Timer for the horizontal wobble.
	float timerY; // Timer for the vertical wobble.
	float speedX; // X axis movement speed.
	float speedY; // Y axis movement speed.
	WormState state; // Current worm state; idle, eating or done eating.
	GameObject target; // Currently chased game object.
	BaseTrialObject eatingTarget;
	Vector3 targetPosition; // Active target position of the worm.

	/// <summary>
	/// Event fired when the state of the worm changes.
	/// </summary>
	public event WormStateChangeHandler stateHandler;

	SpriteRenderer faceRenderer; // Renderer component of the worm face.
	bool paused; // Is the worm currently paused?

	int progress=0; // Int value to represent worm progress.

	public Transform wormHolder; // Parent object of all worm parts.
	public WormPart head; // Head part, also contains the fins.
	public GameObject face; // Face object, "mouth" moves.
	public Sprite faceIdle; // Face spriet in IDLE mode.
	public Sprite faceEating; // Face sprite in "mouth open" mode.
	public Sprite faceEaten; // Face sprite while "eating".
	public Sprite faceFailed; // Failed to eat (wrong item)
	public WormPart tailPrefab; // Template for the worm tail parts.

	Camera mainCam;

	/// <summary>
	/// Length of the worm's tail.
	/// </summary>
	public int TailLength
	{
		// wormParts always holds the head at index 0, so the tail length is the count minus one.
		get { return wormParts.Count - 1; }
	}

	/// <summary>
	/// Is the progress paused?
	/// </summary>
	public bool Paused
	{
		get { return paused; }
		set { paused = value; }
	}

	/// <summary>
	/// Direction of the worm face.
	/// </summary>
	public Vector3 HeadDirection
	{
		get { return face.transform.right; }
		// The face and the fins turn together so the face stays lined up with the head.
		set { face.transform.right = value; head.fins.transform.right = value; }
	}

	/// <summary>
	/// Where the target is located in logical coordinates.
	/// </summary>
	public Vector3 TargetLogicalPosition
	{
		get
		{
			if (target)
				return new Vector3(target.GetLogicalPositionX(), target.GetLogicalPositionY(), target.transform.position.z);
			else
				return targetPosition;
		}
		set
		{
			// Set target logical position to some object or vector
			if (target)
			{
				target.SetLogicalPosition(value.x, value.y);
			}

			targetPosition = value;
		}
	}

	/// <summary>
	/// Set the target object for the worm to eat.
	/// </summary>
	public GameObject Target
	{
		get { return target; }
		set
		{
			target = value;
		}
	}

	public BaseTrialObject EatingTarget
	{
		get { return eatingTarget; }
		// A null value returns the worm to IDLE and clears the target; any other value starts
		// EATING and chases that object.
		set
		{
			eatingTarget = value;
			if (eatingTarget == null)
			{
				State = WormState.IDLE;
				Target = null;
			}
			else
			{
				State = WormState.EATING;
				Target = eatingTarget.gameObject;
			}
		}
	}

	/// <summary>
	/// Current state of the worm.
	/// </summary>
	public WormState State
	{
		get { return state; }
		set
		{
			// Reassigning the same state does nothing, so the visuals and the event run only on a
			// real change. The switch reads the field after the handler runs, so the visuals
			// follow any state the handler has set.
			if (value != state)
			{
				// Keep the old state in a local variable, as the event handler may change the state as well.
				WormState lastState = state;
				state = value;

				if (stateHandler != null)
					stateHandler(this, lastState, state);

				switch (state)
				{
					case WormState.EATING:
						faceRenderer.sprite = faceEating;
						// A high tracking speed and a small wobble make the head dart almost
						// straight at the item.
						trackingSpeed = 40f;
						targetWobble = 0.025f;
						break;

					case WormState.EATEN:
						faceRenderer.sprite = nextProgressCorrectAnim ? faceEaten : faceFailed;
						SoundEngine.Instance.Play(nextProgressCorrectAnim ? eatingSound : failingSound, 1, 1);
						targetWobble = DEFAULT_WOBBLE;
						trackingSpeed = DEFAULT_TRACKING_SPEED;
						// Example: 3 parts give 0.45 seconds, which is clamped up to 0.7; 11
						// parts, the most possible, give 1.65 seconds.
						foodDigestLength = Mathf.Clamp(FOOD_DIGEST_TIME * wormParts.Count, 0.7f, 4f);
						foodDigestTimer = foodDigestLength;
						break;

					case WormState.IDLE:
						faceRenderer.sprite = faceIdle;
						targetWobble = DEFAULT_WOBBLE;
						trackingSpeed = DEFAULT_TRACKING_SPEED;
						break;
				}
			}
		}
	}

	/// <summary>
	/// Configure the amount of progress in the worm.
	/// </summary>
	public int Progress
	{
		get
		{
			return progress;
		}
		set
		{
			progress = value;
			// Reassigning progress always runs UpdateProgress, even when the value has not
			// changed.
			UpdateProgress();
		}
	}

	/// <summary>
	/// Worm's level.
	/// </summary>
	public int Level
	{
		// Integer division comes first. Example: progress 9 gives 9/3 + 1 = 4, and log base 1.75
		// of 4 is about 2.48, which rounds to 2. Progress 0 to 2 gives level 0.
		get
		{
			// More progress more levels.
			return Mathf.RoundToInt(Mathf.Log((progress / 3) + 1, 1.75f));
		}
	}

	/// <summary>
	/// Update worm length based on progress.
	/// </summary>
	public void UpdateProgress()
	{
		if (wormParts == null)
			return;

		// The worm only grows here; lower progress never removes parts. Example: level 2 with just
		// the head adds parts for j = 1 and 2, so TailLength is 2.
		int desiredLength = Mathf.Clamp(Level, 0, MAX_WORM_LENGTH);
		for (int j = wormParts.Count; j <= desiredLength; ++j)
		{
			WormPart wp = Instantiate(tailPrefab);
			wp.gameObject.SetScale(0.01f);
			wp.worm = this;
			wp.wormPartRenderer.enabled = true;
			// The first tail part gets PartId 0; each part follows the one added before it.
			wp.PartId = wormParts.Count-1;
			wp.name = "WormTail_" + wp.PartId;
			wp.Target = wormParts[j-1];
			wp.transform.position = wp.Target.transform.position;
			// The small z offset keeps each new part drawn behind the part it follows.
			wp.transform.position += new Vector3(0, 0, 0.001f);
			wp.transform.SetParent(wormHolder);
			wormParts.Add(wp);
		}
	}

	public void EatItem(BaseTrialObject target, bool correct, int deltaProgress)
	{
		// Setting EatingTarget switches to EATING at once, while the two flags are read later,
		// when EATEN is reached.
		EatingTarget = target;
		nextProgressCorrectAnim = correct;
		nextProgressIncrement = deltaProgress;
	}

	private void Awake()
	{
		wormParts = new List<WormPart>(MAX_WORM_LENGTH + 1);
		wormParts.Add(head);
		faceRenderer = face.GetComponent<SpriteRenderer>();
		mainCam = Camera.main;
	}

	/// <summary>
	/// Coroutine for eating an item.
	/// </summary>
	/// <param name="digestionTime">How long the digestion takes.</param>
	/// <param name="wasCorrect">Was it a correct item?</param>
	/// <returns>Coroutine enumerator.</returns>
	private IEnumerator FinishedEating(float digestionTime, bool wasCorrect)
	{
		// Wait, process stuff, become idle.
		yield return new WaitForSeconds(digestionTime);
		if (wasCorrect)
		{
			Progress += nextProgressIncrement;
		}
		State = WormState.IDLE;
	}

	protected void UpdateWormMovement(float deltaTime)
	{
		// No target, use mouse position to navigate worm.
		if (!target)
		{
			// The mouse is mapped to -1..1 with the vertical sign flipped, then clamped to a
			// circle of radius 0.4. Example: the mouse at the middle of the right edge gives x 1,
			// y 0, which is cut to x 0.4.
			float x = Mathf.Clamp(((GInput.mousePosition.x / Screen.width) * 2f) - 1f, -1f, 1f);
			float y = Mathf.Clamp(((GInput.mousePosition.y / Screen.height) * -2f) + 1f, -1f, 1f);

			float v = x*x + y*y;
			float d = 0.4f;

			if(v > d*d)
			{
				v = Mathf.Sqrt(v);
				x = x / v * d;
				y = y / v * d;
			}

			TargetLogicalPosition = new Vector3(x, y, TargetLogicalPosition.z);
		}

		// Tracking movement (up & down) (on head)
		timerX += deltaTime * 2f;
		// The two timers run at different rates, so the wobble traces a loop that does not repeat
		// quickly.
		timerY += deltaTime * 1.2f;

		// Ripple movement target (wobble / head bobbing motion while tracking)
		// Add sinus values to target position to create wobble motion
		float targetX = TargetLogicalPosition.x + (targetWobble * Mathf.Sin(timerX) * mainCam.aspect);
		float targetY = TargetLogicalPosition.y + (targetWobble * Mathf.Cos(timerY));

		// Calculate position vectors
		float thisX = gameObject.GetLogicalPositionX();
		float thisY = gameObject.GetLogicalPositionY();
		// The x offset is scaled by the camera aspect so that steering and the speed cap act in
		// screen-proportional space; the position update divides it back out.
		float dx = (targetX-thisX) * mainCam.aspect;
		float dy = (targetY-thisY);
		float length = Mathf.Sqrt(dx*dx + dy*dy);

		// Normalization of target distance
		if (length > Mathf.Epsilon)
		{
			dx /= length;
			dy /= length;
		}
		else
		{
			dx = dy = 0;
		}

		// Speed of the head (final speed)
		float targetSpeed = trackingSpeed * length;
		speedX += dx * targetSpeed * deltaTime;
		speedY += dy * targetSpeed * deltaTime;

		// While idle track movement speed. Try not to go too fast...
		// Squared speed, compared against the squared maximum speed.
		float msd = (speedX*speedX + speedY*speedY);
		// The speed is capped at 1.3 while eating and at 0.35 otherwise, by rescaling the velocity
		// vector to that length.
		float maxSpeed = state == WormState.EATING ? DEFAULT_EATING_SPEED : 0.35f;

		if (msd > maxSpeed * maxSpeed)
		{
			msd = Mathf.Sqrt(msd);
			speedX = speedX / msd * maxSpeed;
			speedY = speedY / msd * maxSpeed;
		}

		// Head actual position
		thisX += (speedX / mainCam.aspect) * deltaTime;
		thisY += speedY * deltaTime;

		// The position from before the move gives the direction the head turns toward.
		var oldPos = transform.position;
		gameObject.SetLogicalPosition(thisX, thisY);

		// Turn worm head towards movement
		head.TurnTowards(transform.position - oldPos, head.turnSpeed * deltaTime);

		// Face movement (up & down / towards target)
		face.transform.rotation = head.fins.transform.rotation;
	}

	void FixedUpdate()
	{
		if (!Paused)
		{
			// Inside FixedUpdate, Unity's Time.deltaTime returns the fixed timestep.
			float deltaTime = Time.deltaTime;

			// UPDATE WORM MOVEMENT
			UpdateWormMovement(deltaTime);

			// REAR PARTS
			// Tail movement (see WormPart.cs)
			int numParts = wormParts.Count;
			// The parts are updated before the bulge so that the bulge adds to the scale the parts
			// have just set in this step.
			for (int i = 0; i < numParts; i++)
				wormParts[i].UpdatePart(deltaTime, head, i, numParts);

			if (foodDigestTimer > 0.0f)
			{
				if (numParts > 1)
				{
					float wavewidth = 0.25f;
					// wavepos goes from 0 to 1 as the timer runs down; parts within 0.25 of it
					// swell.
					float wavepos = 1.0f - foodDigestTimer / foodDigestLength;
					float baseScale = head.transform.localScale.x;

					for (int i = 0; i < numParts; i++)
					{
						float relPos = i / (float)(numParts-1);

						float d = Mathf.Abs(relPos - wavepos);
						if (d <= wavewidth)
						{
							// Example: at relPos 0.5 with wavepos 0.5 and a base scale of 1, the
							// scale is 0.25 * 0.5 * 1 * 0.5 = 0.0625. The bulge shrinks toward the
							// tail, and the head's share is 2.5 times larger.
							float scale = (wavewidth - d) * (1f-relPos) * baseScale * 0.5f;
							if (wormParts[i] == head)
								scale *= 2.5f;

							var wpt = wormParts[i].transform;
							Vector3 s = wpt.localScale;
							wpt.localScale = new Vector3(s.x + scale, s.y + scale, s.z + scale);
						}
					}
				}
				foodDigestTimer -= Time.deltaTime;
			} else
			{
				// CHECK EATING PROGRESS
				if (State == WormState.EATING)
				{
					// If the chased object is gone, the item counts as eaten at once.
					if (target == null)
					{
						State = WormState.EATEN;
						StartCoroutine(FinishedEating(foodDigestLength, nextProgressIncrement > 0));
					}
					else
					{
						// Calculate distance between target and head
						float distSquare = Vector3.Distance(head.transform.position, target.transform.position);
						float headRadius = head.wormPartRenderer.bounds.extents.x;

						if (distSquare <= headRadius * 1.2f)
						{
							// EATEN must be set before StartCoroutine, because entering EATEN is
							// what computes the foodDigestLength that the coroutine waits on.
							State = WormState.EATEN;
							var mr = target.GetComponentInChildren<MeshRenderer>();
							if (mr != null)
							{
								mr.enabled = false;
							}

							target = null;
							StartCoroutine(FinishedEating(foodDigestLength, nextProgressIncrement > 0));
						}
						else if (distSquare <= headRadius * 6)
						{
							// Within six half-widths the tracking speed jumps for a final dash
							// onto the item.
							trackingSpeed = 80f;
						}
					}
				}
			}
		}
	}
}
