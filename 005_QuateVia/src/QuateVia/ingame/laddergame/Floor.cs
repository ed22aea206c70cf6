/*
 * Builds one storey of the ladder maze from pieces supplied by trialResources: two side walls, a
 * floor strip along the top edge and, unless it is the last floor, a centred row of LadderCount
 * ladders. The object starts inactive, and the caller sets trialResources, IsLastFloor and
 * LadderCount before InitFloor, which activates it and sets IsInitialized. Clear returns every
 * piece through trialResources.Free so the floor can be built again.
 */
using UnityEngine;

namespace QuateVia.ingame.laddergame
{
	public class Floor : MonoBehaviour
	{
		/// <summary>
		/// Height of one floor; the walls and floor strip are placed from it, and Ghost climbs
		/// exactly this far per floor.
		/// </summary>
		public const float logicalHeight = 0.6666667f;
		
		private GameObject wallLeft;
		private GameObject wallRight;
		[HideInInspector] public GameObject floor;
		/// <summary>
		/// Filled only by InitFloor, with ladders added from left to right.
		/// </summary>
		public System.Collections.Generic.IList<GameObject> ladders;

		protected int floorId = -1;

		public int FloorId {
			get {
				return floorId;
			}
			set {
				floorId = value;
			}
		}

		protected bool lastFloor;

		protected uint ladderCount;

		public uint LadderCount {
			get {
				return ladderCount;
			}
			set {
				ladderCount = value;
			}
		}

		public bool IsLastFloor {
			get {
				return lastFloor;
			}
			set {
				lastFloor = value;
			}
		}

		public bool IsInitialized { get; private set; }

		public TrialResources trialResources { get; set; }

		void Awake()
		{
			ladders = new System.Collections.Generic.List<GameObject>();
			// Stays hidden until InitFloor turns it on.
			gameObject.SetActive(false);
		}

		public void Clear()
		{
			trialResources.Free(wallLeft);
			trialResources.Free(wallRight);
			trialResources.Free(floor);

			wallLeft = null;
			wallRight = null;
			floor = null;

			for (int i = 0; i < ladders.Count; ++i) {
				trialResources.Free(ladders[i]);
			}
			ladders.Clear();
			IsInitialized = false;
		}

		/// <summary>
		/// Scales go so its rendered bounds match newSize. A zero component copies the other axis's
		/// ratio when keepAspectRatio is set, or gets scale 1 otherwise; if both are zero, go is
		/// left unchanged. Bounds already include the current scale, which is why the ratio is
		/// multiplied by localScale: bounds height 2 at scale 1 with newSize (0, 0.5) gives scale
		/// 0.25 on both axes.
		/// </summary>
		public static void SetLogicalSize(GameObject go, Vector2 newSize, bool keepAspectRatio = true)
		{
			Renderer r = go.GetComponent<Renderer>();
			if (r != null) {
				Vector3 originalSize = r.bounds.size;

				float wRatio = go.transform.localScale.x * (newSize.x / originalSize.x);
				float hRatio = go.transform.localScale.y * (newSize.y / originalSize.y);

				if (newSize.x == 0) {
					if (newSize.y == 0) {
						return;
					}
					if (keepAspectRatio) {
						wRatio = hRatio;
					}
					else {
						wRatio = 1;
					}
				}
				else if (newSize.y == 0) {
					if (keepAspectRatio) {
						hRatio = wRatio;
					}
					else {
						hRatio = 1;
					}
				}

				go.SetScaleX(wRatio);
				go.SetScaleY(hRatio);
			}
		}

		/// <summary>
		/// Keeps the floor's width in step with the screen's aspect ratio; InitFloor registers it
		/// on the floor's resolution-change listener.
		/// </summary>
		void HandleFloorResize(GameObject floor, float oldAspectRatio, float newAspectRatio)
		{
			Vector3 floorScale = floor.transform.localScale;
			floorScale.x = floorScale.x * (newAspectRatio/oldAspectRatio);
			floor.transform.localScale = floorScale;
		}

		public void InitFloor()
		{			
			gameObject.SetActive(true);

			wallLeft = trialResources.CreateWall(IsLastFloor ? TrialResources.WallType.TOP_LEFT : TrialResources.WallType.MIDDLE_LEFT, transform);
			wallRight = trialResources.CreateWall(IsLastFloor ? TrialResources.WallType.TOP_RIGHT : TrialResources.WallType.MIDDLE_RIGHT, transform);
			wallLeft.SetObjectLayer(ObjectLayer.LADDERMAZE_LAYER);
			wallRight.SetObjectLayer(ObjectLayer.LADDERMAZE_LAYER);

			// The last floor gets half-height walls.
			SetLogicalSize(wallLeft, new Vector3(0, logicalHeight * (IsLastFloor ? 0.5f : 1.0f)));
			SetLogicalSize(wallRight, new Vector3(0, logicalHeight * (IsLastFloor ? 0.5f : 1.0f)));
			wallLeft.SetLogicalPosition(-1, 0f);
			wallRight.SetLogicalPosition(1, 0f);
			// Walls and ladders are nudged one way in z and the floor strip the other, so they
			// never share a depth.
			wallLeft.transform.Translate (new Vector3 (0, 0, -0.001f));
			wallRight.transform.Translate (new Vector3 (0, 0, -0.001f));

			floor = trialResources.CreateFloor (transform);
			floor.SetObjectLayer(ObjectLayer.LADDERMAZE_LAYER);
			SetLogicalSize(floor, new Vector2(0, 1.0f/7.5f));

			float floorWidth = 1.95f;

			// Stretches the strip to a fixed width of 1.95 logical units, then lines up its top
			// edge with the top of the floor.
			floor.SetScaleX(floor.transform.localScale.x * (floorWidth / floor.GetLogicalWidth()));
			floor.SetLogicalPositionY((logicalHeight*0.5f) - floor.GetLogicalHeight() * 0.5f);

			floor.transform.Translate(new Vector3 (0, 0, 0.001f));
			floor.GetComponent<GameObjectResolutionChangeListener>().EventHandler += HandleFloorResize;

			if (!IsLastFloor) {
				// Ladder positions:
				float xSpacing = 0.5f;
				for (int i = 1; i <= LadderCount; i++) {
					GameObject ladderObj = trialResources.CreateLadder(transform);
					ladderObj.transform.parent = transform;
					ladderObj.SetObjectLayer(ObjectLayer.LADDERMAZE_LAYER);
					SetLogicalSize(ladderObj, new Vector2(0, 0.8000001f));
					ladderObj.SetLogicalPositionY(floor.GetLogicalHeight() * -1.25f);
					float ladderWidth = ladderObj.GetLogicalWidth();
					// Centres the row: its total width is LadderCount ladders plus the gaps
					// between them, and each ladder is shifted by one ladder-plus-gap step. With
					// two ladders 0.2 wide, the row is 0.9 wide, so x is -0.35 and 0.35.
					float x = ((((ladderWidth + xSpacing) * LadderCount) - xSpacing) * -0.5f) + (ladderWidth * 0.5f) + ((ladderWidth + xSpacing) * (i - 1));
					ladderObj.SetLogicalPositionX(x);
					ladderObj.transform.Translate(new Vector3(0, 0, -0.01f));
					ladders.Add(ladderObj);
				}
			}
			IsInitialized = true;
		}
	}
}
