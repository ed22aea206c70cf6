/*
 * A map pawn whose visible content is a separate object parented under it. Setting the content
 * finds its shadow and main renderer, may give it a random turn, and picks its bounds. The pawn
 * can also attach a springy joint to its rigidbody and save its position as progress. Alpha only
 * switches the renderers on or off.
 */
using UnityEngine;

namespace QuateVia.levelselector.map {

	public class Map3DPawn : MapPawn {

		private Renderer m_contentObjectRenderer;
		private GameObject m_contentObject;
		private SpriteRenderer m_contentShadow;
		private MapPawnBounds m_contentBounds;

		[SerializeField]
		private bool randomRotation = true;

		private float m_fakeAlpha = 1f;

		public virtual GameObject Content {
			get {
				return m_contentObject;
			}
			// The old content is unparented but kept. The first SpriteRenderer found becomes the
			// shadow, and the first other renderer becomes the one that Alpha toggles.
			set {
				if (m_contentObject != null) {
					m_contentObject.transform.parent = null;
				}
				m_contentObject = value;
				if (value != null) {
					m_contentObject.transform.parent = this.transform;
					m_contentShadow = m_contentObject.GetComponentInChildren<SpriteRenderer>();
					m_contentObjectRenderer = null;
					foreach (Renderer r in value.GetComponentsInChildren<Renderer>()) {
						if (r != m_contentShadow) {
							m_contentObjectRenderer = r;
							break;
						}
					}

					if (randomRotation){
						// The turn is around the vertical axis through the world origin, not
						// through the content's own position.
						m_contentObject.transform.RotateAround(Vector3.zero, Vector3.up, RandRange.RandFloat(0, 360));
					}

					UpdatePawnBounds();
				}
				else {
					m_contentShadow = null;
					m_contentObjectRenderer = null;
				}
			}
		}

		/// <summary>
		/// Bounds on the content win, and the pawn's own MapPawnBounds component is destroyed along
		/// with the base reference. Without content bounds, the pawn's own bounds are used.
		/// </summary>
		private void UpdatePawnBounds() {
			m_contentBounds = m_contentObject.GetComponent<MapPawnBounds>();
			MapPawnBounds baseBounds = gameObject.GetComponent<MapPawnBounds>();

			if (m_contentBounds != null) {
				if (baseBounds != null) {
					Destroy(baseBounds);
					m_pawnBounds = null;
				}
			}
			else {
				m_contentBounds = baseBounds;
			}
		}

		public override MapPawnBounds PawnBounds {
			get {
				if (m_contentBounds == null) {
					UpdatePawnBounds();
				}
				return m_contentBounds;
			}
		}

		/// <summary>
		/// Only content that carries a joint is saved.
		/// </summary>
		public override bool ShouldSave {
			get {
				return Content != null && Content.GetComponent<Joint>() != null;
			}
		}

		/// <summary>
		/// Fixes the rigidbody in place but lets it tilt within limits. Weak springs with heavy
		/// damping pull it back upright. Infinite break force and torque mean the joint cannot
		/// break from forces.
		/// </summary>
		public override void CreateJoint() {
			Rigidbody r = GetComponentInChildren<Rigidbody>();
			if (r != null) {
				GameObject go = r.gameObject;
				ConfigurableJoint c = go.AddComponent<ConfigurableJoint>(); 

				c.autoConfigureConnectedAnchor = true;
				c.configuredInWorldSpace = true;
				c.anchor = Vector3.zero;
				c.axis = Vector3.up;
				c.secondaryAxis = Vector3.right;
				c.angularXMotion = ConfigurableJointMotion.Limited;
				c.angularYMotion = ConfigurableJointMotion.Limited;
				c.angularZMotion = ConfigurableJointMotion.Limited;
				c.xMotion = ConfigurableJointMotion.Locked;
				c.yMotion = ConfigurableJointMotion.Locked;
				c.zMotion = ConfigurableJointMotion.Locked;
				c.targetPosition = go.transform.position;
				c.targetAngularVelocity = Vector3.zero;
				JointDrive d = c.angularXDrive;
				d.positionSpring = 1f;
				d.positionDamper = 10f;
				c.angularXDrive = d;
				d = c.angularYZDrive;
				d.positionSpring = 1f;
				d.positionDamper = 10f;
				c.angularYZDrive = d;
				c.rotationDriveMode = RotationDriveMode.XYAndZ;
				c.projectionMode = JointProjectionMode.PositionAndRotation;
				c.projectionDistance = 0.01f;
				c.projectionAngle = 10f;
				c.breakForce = Mathf.Infinity;
				c.breakTorque = Mathf.Infinity;
			}
		}

		public override float Alpha {
			get {
				return m_fakeAlpha;
			}
			// Any value below 1 hides the content, so there is no partial fade. Content with a
			// main renderer must be set first; the shadow is optional.
			set {
				m_fakeAlpha = value;
				bool show = value >= 1f;
				m_contentObjectRenderer.enabled = show;
				if (m_contentShadow != null) {
					m_contentShadow.enabled = show;
				}
			}
		}

		public override MapLevelProgress.Pawn GetProgressData() {
			return new MapLevelProgress.Pawn(this.name, Positioner.GetPosition());
		}
	}
}
