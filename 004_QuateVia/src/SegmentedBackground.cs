/*
 * Tiles background segments along one axis and moves them with the camera so the strip seems
 * endless. Start lays the segments end to end from zero, storing each center and the total length.
 * LateUpdate, whenever the camera has moved more than 0.01 units, places each segment at whichever
 * copy of its spot, shifted by whole strip lengths, lies nearest the camera. GetLastSegment
 * reports the segment furthest along the axis.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SegmentedBackground : MonoBehaviour 
{
	[SerializeField]
	private List<Transform> m_backgroundSegments;
	public Camera backgroundCamera;

	[SerializeField]
	private bool isVertical;

	private Vector3 oldCameraPosition = Vector3.zero;
	private List<Bounds> segmentBounds;
	private float segmentSizeSum;

	void Start()
	{
		// Gather sizes
		segmentSizeSum = 0;
		segmentBounds = new List<Bounds>(m_backgroundSegments.Count);
		for(int i = 0; i < m_backgroundSegments.Count; i++)
		{
			Bounds bounds = m_backgroundSegments[i].gameObject.GetBounds();
			
			if(isVertical)
			{
				// Example: sizes 4 then 6 give centers 2 and 7 and a length of 10.
				segmentBounds.Add(new Bounds(new Vector3(0, bounds.extents.y + segmentSizeSum, 0), bounds.size));
				segmentSizeSum += bounds.size.y;
			}
			else
			{
				segmentBounds.Add(new Bounds(new Vector3(bounds.extents.x + segmentSizeSum, 0, 0), bounds.size));
				segmentSizeSum += bounds.size.x;
			}
		}
	}

	void LateUpdate()
	{
		Vector3 position = backgroundCamera.transform.position;
		if(Vector3.SqrMagnitude(position - oldCameraPosition) > 0.0001f)
		{
			oldCameraPosition = position;
			UpdateSegmentPositions(position);
		}
	}

	/// <summary>
	/// With no segments, returns null and empty bounds.
	/// </summary>
	public Transform GetLastSegment(out Bounds bounds)
	{
		float highestPosition = float.MinValue;
		Transform highestSegment = null;
		bounds = new Bounds();
		for(int i = 0; i < m_backgroundSegments.Count; i++)
		{
			Transform segment = m_backgroundSegments[i];
			float position = isVertical ? segment.transform.position.y : segment.transform.position.x;
			if(position > highestPosition)
			{
				highestSegment = segment.transform;
				bounds = segmentBounds[i];
				highestPosition = position;
			}
		}

		return highestSegment;
	}

	private void UpdateSegmentPositions(Vector3 position)
	{	
		int posIndex;
		if(isVertical)
		{
			// Example: camera at 23 with length 10 gives index 1; the segment at 2 picks 22 over
			// 12, the one at 7 picks 27 over 17.
			posIndex = Mathf.FloorToInt((position.y - segmentSizeSum * 0.5f) / segmentSizeSum);
			
			for(int i = 0; i < m_backgroundSegments.Count; i++)
			{
				Vector3 localPos = m_backgroundSegments[i].position;
				
				// Find closest points
				float bot = (segmentBounds[i].center.y) 
					+ (posIndex) 
						* segmentSizeSum;
				
				float top = (segmentBounds[i].center.y) 
					+ (posIndex + 1) 
						* segmentSizeSum;
				
				float newPos;
				if(top - position.y > position.y - bot)
				{
					newPos = bot;
				}
				else
				{
					newPos = top;
				}
				
				// The transform position is set to the stored center, so segments line up only if
				// each position matches its bounds center.
				m_backgroundSegments[i].position = new Vector3(localPos.x, newPos, localPos.z);
			}
		}
		else
		{		
			posIndex = Mathf.FloorToInt((position.x - segmentSizeSum * 0.5f) / segmentSizeSum);
			
			for(int i = 0; i < m_backgroundSegments.Count; i++)
			{
				Vector3 localPos = m_backgroundSegments[i].position;
				
				// Find closest points
				float bot = (segmentBounds[i].center.x) 
					+ (posIndex) 
						* segmentSizeSum;
				
				float top = (segmentBounds[i].center.x) 
					+ (posIndex + 1) 
						* segmentSizeSum;
				
				float newPos;
				if(top - position.x > position.x - bot)
				{
					newPos = bot;
				}
				else
				{
					newPos = top;
				}
				
				m_backgroundSegments[i].position = new Vector3(newPos, localPos.y, localPos.z);
			}
		}
	}
}
