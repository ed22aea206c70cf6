/*
 * Builds the unrolling map paper from a fixed left end piece and a row of equally wide segments
 * that grows to the right as the rolled distance increases. Setting TargetDistance either jumps to
 * the new distance or tweens CurrentDistance towards it. Every change of CurrentDistance rebuilds
 * the segments, fits the box collider to the paper, and turns and moves the scroll bar tube to the
 * paper's edge. Awake must run first, since it sets up the segment width, the bar bounds and the
 * end piece.
 */
using System;
using Prime31.GoKitLite;
using UnityEngine;

namespace QuateVia.levelselector.map
{
	/// <summary>
	/// Actually the map, or speak more exactly the page that shows the level spots for the Graphogame world map.
	/// </summary>
	[RequireComponent(typeof(BoxCollider))]
	public class Scroll : MonoBehaviour
	{
		/// <summary>
		/// Only the last three segments are kept; older ones are destroyed and left as null
		/// entries.
		/// </summary>
		private const int MAX_VISIBLE_SEGMENTS = 3;

		public float rollingSpeed;
		public bool animateRolling;
		public float paperHeight = 10;
		public float scrollBarRadius = 1;

		public GameObject scrollBarObject;
		public ScrollSegment scrollSegmentPrefab;

		private float m_distanceRolled;
		private int m_scrollTweenId = -1;
		private Transform m_scrollObjectGroup;
		private ScrollSegment[] m_scrollSegments;
		private ScrollSegment m_scrollEndSegment;
		private float m_maxscrollSegmentWidth;
		private float m_lastDistance = 0;
		private GameObject m_barTube;
		private Bounds m_barBounds;
		private BoxCollider m_boxCollider;

		public float TargetDistance
		{
			get
			{
				return m_distanceRolled;
			}
			set
			{
				if (m_distanceRolled != value)
				{
					m_distanceRolled = value;
					
					// Stop previous tween.
					GoKitLite.instance.stopTween(m_scrollTweenId);

					// When animating, the tween length is the remaining distance divided by
					// rollingSpeed, with easing in and out. For example, going from 4 to 10 at
					// speed 2 takes 3 seconds.
					if (animateRolling)
					{
						// Start new tween.
						float seconds = Mathf.Abs(m_distanceRolled - CurrentDistance) / rollingSpeed;
						// The tween sets CurrentDistance by property name, so that property must
						// keep this name.
						FloatTweenProperty pc = new FloatTweenProperty(this, "CurrentDistance", m_distanceRolled);
						m_scrollTweenId = GoKitLite.instance.propertyTween(pc, seconds).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut).getId();
					}
					else
					{
						CurrentDistance = m_distanceRolled;
					}
				}
			}
		}

		public float CurrentDistance
		{
			get
			{
				return m_lastDistance;
			}

			set
			{
				if (value < 0)
				{
					throw new Exception("Trying to set scroll to distance " + value);
				}

				if (m_lastDistance != value)
				{ 
					m_lastDistance = value;
					HandleRolling(m_lastDistance);
				}
			}
		}

		public Bounds BarBounds
		{
			get
			{
				// The cached size is re-centred on the tube's current world position on every
				// read.
				Bounds b = m_barBounds;
				b.center = m_barTube.transform.position;
				return b; 
			}
		}

		private void Awake()
		{
			m_boxCollider = GetComponent<BoxCollider>();

			// Scroll segment handling
			m_scrollSegments = new ScrollSegment[0];
			// The full segment width keeps the center texture's aspect at the paper height. For
			// example, aspect 0.8 and height 10 give width 8.
			m_maxscrollSegmentWidth = scrollSegmentPrefab.GetTextureAspect() * paperHeight; 

			// Scroll bar handling
			m_barTube = scrollBarObject.transform.Find("Scroll Tube").gameObject;
			m_barBounds = m_barTube.GetComponent<MeshFilter>().mesh.bounds;
			// Since for x= 0 coordinate the rotation of the scroll bar is undefined (cylinder size equals to zero),
			// we need to define new bounds for the tube where the height is defined by the cylinder height in 3D-world
			// and the width of it (x&y) by the diameter of the cylinder.
			float barDiameter = scrollBarRadius * 2;
			m_barBounds.size = new Vector3(barDiameter, m_barBounds.size.y * m_barTube.transform.lossyScale.y, barDiameter);

			m_scrollObjectGroup = new GameObject("Segments").transform;
			m_scrollObjectGroup.parent = transform;
			m_scrollObjectGroup.localPosition = Vector3.zero;

			// Create scroll ending segment
			m_scrollEndSegment = Instantiate(scrollSegmentPrefab);

			m_scrollEndSegment.Type = ScrollSegment.SegmentType.LeftEnd;
			m_scrollEndSegment.transform.parent = m_scrollObjectGroup;
			m_scrollEndSegment.transform.rotation = transform.rotation;
			m_scrollEndSegment.SetSize(m_scrollEndSegment.GetTextureAspect(ScrollSegment.SegmentType.LeftEnd) * paperHeight, paperHeight);
			// Shifted left by its own width so the end piece sits just before the first segment at
			// x = 0.
			m_scrollEndSegment.transform.localPosition = new Vector3(-m_scrollEndSegment.Width, 0);
		}

		private void HandleRolling(float distance)
		{
  			// With segment width 8, distance 20 gives ceil(2.5) = 3 segments, the last one 4 wide.
  			// Distance 16 gives 2 segments, and its zero remainder becomes a full 8-wide last
  			// segment.
  			int currentSegmentCount = Mathf.CeilToInt(distance / m_maxscrollSegmentWidth);
			float lastSegmentWidth = distance % m_maxscrollSegmentWidth;
			if(lastSegmentWidth == 0)
			{
				lastSegmentWidth = m_maxscrollSegmentWidth;
			}

			ScrollSegment[] newSegments = new ScrollSegment[currentSegmentCount];
			for (int i = 0; i < currentSegmentCount; i++)
			{
				// With six segments, indices 0 to 2 are destroyed and kept as null, and only 3 to
				// 5 stay alive.
				if (currentSegmentCount - i > MAX_VISIBLE_SEGMENTS)
				{
					// Too old segments are written over. 
					// Early game optimization like this might cause disaster and exceptions in late game.
					if(i < m_scrollSegments.Length && m_scrollSegments[i] != null)
					{
						Destroy(m_scrollSegments[i].gameObject);
					}

					newSegments[i] = null;
				}
				else
				{
					ScrollSegment ss = null;
					if(i < m_scrollSegments.Length && m_scrollSegments[i] != null)
					{
						ss = m_scrollSegments[i];
					}
					else
					{
						ss = Instantiate(scrollSegmentPrefab);
						ss.transform.parent = m_scrollObjectGroup;
						ss.transform.rotation = transform.rotation;
					}

					ss.transform.localPosition = new Vector3(i * m_maxscrollSegmentWidth, 0);
					ss.SetSize((i == currentSegmentCount - 1) ? lastSegmentWidth : m_maxscrollSegmentWidth, paperHeight);
					newSegments[i] = ss;
				}
			}

			// The collider spans every segment slot from x = 0, including the slots of destroyed
			// old segments, plus the width of the last segment.
			float boundsWidth = Mathf.Max(0, newSegments.Length - 1) * m_maxscrollSegmentWidth + lastSegmentWidth;
			m_boxCollider.size = new Vector3(boundsWidth, paperHeight, 0);
			m_boxCollider.center = new Vector3(boundsWidth * 0.5f, 0, 0);

			// Destroy old out-of-bounds segments.
			for (int i = currentSegmentCount; i < m_scrollSegments.Length; i++)
			{
				if (m_scrollSegments[i] != null)
					Destroy(m_scrollSegments[i].gameObject);
			}

			m_scrollSegments = newSegments;
			// Rolling animation for the scroll bar.
			// Scroll tube perimeter = 2 * 3.14 * r
			// Mathf.PI = 3.141593f, so use that (&full precision) instead of 3.14
			float scrollTubePerimeter = Mathf.PI * 2 * m_barBounds.extents.z;
			// The bar makes one full turn per tube perimeter of paper. With radius 1 the perimeter
			// is about 6.28, so distance 3.14 turns the bar -180 degrees. extents.z equals the
			// radius because Awake set the bounds depth to the diameter.
			scrollBarObject.transform.localEulerAngles = new Vector3(0, (distance % scrollTubePerimeter) / scrollTubePerimeter * -360, 0);
			// Move scroll bar so it "follows" the scaling paper.
			scrollBarObject.transform.localPosition = new Vector3(distance, scrollBarObject.transform.localPosition.y, scrollBarObject.transform.localPosition.z);
		} // HandleRolling()
	}
}
