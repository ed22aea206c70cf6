/*
 * Moves a floor tile up or down toward a target height. Setting Usable picks the target:
 * TileHeight, or a random depth below it. UpdateTile has to be called each frame, because the tile
 * has no Update of its own. It first waits out AnimationDelay, then smooth-damps toward the target
 * and hides the mesh below a fixed depth.
 */
using UnityEngine;

public class TempleTile : MonoBehaviour {
	public TempleTrialObject Item { get; set; }
	public Transform tileMesh;

	[SerializeField]
	private Mesh[] meshVariants;
	public Vector3 OriginalPos {
		get { return new Vector3(transform.position.x, TileHeight, transform.position.z); }
	}

	public float TileHeight { get; set; }
	public float TargetY {
		get { return targetY; }
		internal set { targetY = value; }
	}

	public float AnimationDelay { get; set; }

	public bool Usable {
		get { return usable; }
		set {
			usable = value;
			// Random.Range with int arguments excludes the maximum, so an unusable tile sinks 3 or
			// 4 units below TileHeight.
			targetY = value ? TileHeight : TileHeight - Random.Range (3, 5);
		}
	}

	[SerializeField]
	private float movementSmoothing = (1f / 4f);
	[SerializeField]
	private float maxVelocity = 1f;
	private float currentVelocity;
	private float targetY;
	private bool usable = true;

	private MeshRenderer meshRenderer;

	// Use this for initialization
	void Awake () {
        if (meshVariants != null && meshVariants.Length > 0)
        {
            GetComponentInChildren<MeshFilter>().sharedMesh = meshVariants[Random.Range(0, meshVariants.Length)];
        }
        meshRenderer = tileMesh.GetComponent<MeshRenderer>();
	}
	
	public void UpdateTile () {
		if (AnimationDelay > 0) {
			AnimationDelay -= Time.deltaTime;
			return;
		}

		Vector3 p = transform.position;
		// maxVelocity caps the speed at 1 unit per second by default, so sinking 4 units takes at
		// least 4 seconds.
		p.y = Mathf.SmoothDamp (p.y, targetY, ref currentVelocity, movementSmoothing, maxVelocity);
		transform.position = p;

		meshRenderer.enabled = p.y >= HIDE_MESH_BELOW_Y;
	}

	internal const float HIDE_MESH_BELOW_Y = -4.1f;
}
