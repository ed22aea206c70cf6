/*
 * Controls one segment of the creature: the head, or a tail part that follows its Target part.
 * Worm calls UpdatePart on each part every physics step. The part then applies new sprites, fin
 * sizes and fin growth when progress changes, lerps toward its Target, and gives the fins a sine
 * glow. A tail part copies the glow phase of the part before it, with a lag, and shrinks and
 * darkens further down the body. The head pulses in size on its own timer.
 */
using QuateVia.ingame.flowgame;
using UnityEngine;

/// <summary>
/// Worm body part.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class WormPart : MonoBehaviour
{
	public Worm worm; // Worm into which it belongs to.
	Vector3 oldPosition; // Previous object position.
	protected float radius; // Radius of the sprite.
	public float followingSpeed = 75f; // How quickly will the worm part move.
	public float turnSpeed = 360f; // How quickly will the game object be rotated.

	/// <summary>
	/// The row is chosen by Progress modulo the row count and turned into a Color with CreateColor.
	/// </summary>
	private readonly int[,] colors = // Fin colors (primary, secondary).
	{
		{0xC9EBCA, 0xC9EBD7},
		{0xEFBFEE, 0xDABFEF},
		{0xEFCABF, 0xEFBFC6},
		{0xBFD5EF, 0xBFC6EF},
		{0xEFEFBF, 0xEFE7BF}
	};

	public int PartId { get; internal set; } // Index of the part in the tail.

	public WormPart Target { get; internal set; } // Target object
	/// <summary>
	/// Starting at -1 makes the first UpdatePart always apply the visuals.
	/// </summary>
	int myProgress = -1;
	float scaleTimer; // Used to animate sin with the scale.
	float finScale; // Size of the fins
	float baseScale; // Base size of the sprite
	float finsGrowth; // Finx growth rate.
	float glowCounter; // Used to animate sin with the fins.
	Color finColor = Color.white; // Current fin palette colour.

	public SpriteRenderer wormPartRenderer { get; private set; } // SpriteRenderer to use.
	public GameObject fins; // If score increases by 10 more fins are added.
	public Sprite[] finSprites; // Sprites for fins.
	private SpriteRenderer finsRenderer; // Fin renderer component.
	private Transform finsTrans; // Fins transform component.
	public Sprite[] tailSprites; // Tail sprites.
	private Transform tr; // Worm part transform.

	public bool ShowFins
	{
		get { return finsRenderer.enabled; }
		set { finsRenderer.enabled = value; }
	}

	public float Radius
	{
		get
		{
			if (wormPartRenderer == null) return 0.0f;
			return wormPartRenderer.bounds.extents.x;
		}
	}

	public static Color CreateColor(int rgb)
	{
		// Takes the byte fields of a packed 0xRRGGBB value and always makes the colour fully
		// opaque.
		return new Color32((byte)((rgb >> 16) & 0xFF), (byte)((rgb >> 8) & 0xFF), (byte)((rgb) & 0xFF), 0xFF);
	}

	// Structure: 0xRRGGBB

	void Awake()
	{
		wormPartRenderer = GetComponent<SpriteRenderer>();
		finsRenderer = fins.GetComponent<SpriteRenderer>();
		finsTrans = fins.transform;
		tr = gameObject.transform;
		ShowFins = false;

		// A negative growth keeps the fins at their minimum scale until the first progress update
		// sets a real value.
		if (PartId % 2 == 1)
			finsGrowth = 0f - 1.5f; //Starting fin opacity
		else
			finsGrowth = 0f - 2f; //Starting fin opacity
	}

	protected void UpdatePosition(float deltaTime)
	{
		if (Target != null)
		{
			float speedMultiplier = 1.0f;

			if (worm && worm.State == Worm.WormState.EATING)
				speedMultiplier = 2.0f;

			Vector3 trPos = tr.position;
			// speedMultiplier appears twice in the lerp factor, so eating makes parts follow four
			// times faster. Example at 50 steps per second: 0.02 * 75 * 0.075 = 0.1125 per step
			// when idle.
			Vector3 p = Vector3.Lerp(trPos, Target.tr.position, speedMultiplier * Time.deltaTime * followingSpeed * 0.075f * speedMultiplier);
			tr.position = new Vector3(p.x, p.y, trPos.z);

			finsTrans.localRotation = Quaternion.Slerp(finsTrans.localRotation, Target.finsTrans.rotation, turnSpeed * Time.deltaTime * 0.0075f * speedMultiplier);
		}
	}

	public void TurnTowards(Vector3 direction, float turnSpeed)
	{
		// MoveTowardsAngle limits each call to turnSpeed degrees, taking the shorter way around.
		float angle = Mathf.MoveTowardsAngle(
			finsTrans.eulerAngles.z,
			((Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg)),
			turnSpeed);

		finsTrans.eulerAngles = new Vector3(
			0,
			0,
			angle
		);
	}

	public void UpdatePart(float deltaTime, WormPart rootPart, int index, int numParts)
	{
		// Sprites, scales and fin growth are recomputed only when progress changes.
		if (worm && worm.Progress != myProgress)
        {
            myProgress = worm.Progress;
			int colorIndex = worm.Progress % colors.GetLength(0);
			if (Target != null)
			{
				// Every fifth part, counted by PartId + 1, uses the second fin sprite.
				finsRenderer.sprite = finSprites[(PartId + 1) % 5 != 0 ? 0 : 1];
			}
			finsRenderer.color = finColor = CreateColor(colors[colorIndex, 0]);

			wormPartRenderer.sprite = tailSprites[index % tailSprites.Length];

			// The sine of the PartId gives each part a fixed but uneven size: the base scale falls
			// between 0.8 and 1.0 and the fin scale between 0.5 and 1.0.
			baseScale = PartId < 0 ? 1.0f : 0.90f + Mathf.Sin(1.5f * ((float)PartId + 1)) * 0.1f;
			finScale = PartId < 0 ? 1.0f : 0.75f + Mathf.Sin(1.5f * ((float)PartId + 1)) * 0.25f;

			// Example: progress 30 and PartId 4 give 0.26, capped at 1. Once growth turns positive
			// the fins are shown, and nothing here hides them again.
			finsGrowth = Mathf.Min((myProgress - PartId) * 0.01f, 1f);
			if (finsGrowth > 0 && !ShowFins)
				ShowFins = true;
		}

		UpdatePosition(deltaTime);

		float glowValue = Mathf.Sin(glowCounter);
		// Over one sine cycle the alpha goes from 0.25 up to 1 and the brightness of the fin colour
		// from 0.75 up to 1.
		float colVal = Mathf.Clamp(0.75f + (glowValue * 0.5f), 0f, 1f);
		float colValPlus = Mathf.Clamp(1.0f + (glowValue * 0.25f), 0f, 1f);
		finsRenderer.color = finColor * new Color(colValPlus, colValPlus, colValPlus, colVal);

        if (Target)
        {
	        float n = numParts;
	        // Example: with 5 parts, PartId 3 gets 0.9 - 0.6 * 0.7 = 0.48 of the root's y scale,
	        // and a brightness of 1 - 0.6 * 0.35 = 0.79 in red and green.
	        float s =  rootPart.transform.lossyScale.y * (0.9f - (PartId / n) * 0.7f); //Scale of the item
	        fins.SetScale(finsGrowth > 0 ? (finScale * finsGrowth) * 1.1f : 0.001f);
	        float brightness = 1.0f - (PartId / n) * 0.35f;
	        wormPartRenderer.color = new Color(brightness, brightness, 1f, 1f);
	        gameObject.SetScale(baseScale * s);
	        // Each part lags half a radian behind the part before it, so the glow moves down the
	        // body as a wave.
	        glowCounter = Target.glowCounter - 0.5f;
        }
        else
        {
	        glowCounter += 6 * Time.deltaTime;
	        scaleTimer += 2 * deltaTime;
	        // The head with no Target pulses between 1.0 and 1.1 in scale, and dividing its fin
	        // scale by s cancels the pulse on the fins.
	        float s = 1.05f + Mathf.Sin(scaleTimer) * 0.05f;
	        gameObject.SetScale(s);
	        fins.SetScale(finsGrowth > 0 ? (1f/s) * finsGrowth * 1.4f : 0.001f);
        }
    }
}
