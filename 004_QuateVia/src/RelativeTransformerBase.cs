/*
 * Base for relative layout components. It finds its own BoundsReader, adding one if missing, and
 * its parent's, exposing own bounds and parent bounds, which are camera bounds when no parent is
 * set. Start forwards bounds-change events through ChangedListeners and registers with
 * RelativeTransformerUpdater, which calls OrderedBaseUpdate so the subclass's OrderedUpdate runs.
 */
using System;
using UnityEngine;

// This class can be used to get easily relative bounds to some other item.
[RequireComponent(typeof(BoundsReader))]
public abstract class RelativeTransformerBase : MonoBehaviour
{
	public delegate void ChangedHandler(RelativeTransformerBase sender);

	private BoundsReader m_ownBounds;
	private int m_frameId = 0;
	private bool m_started = false;

	public ChangedHandler ChangedListeners;

	[SerializeField]
	private Transform m_parentTransform;
	public Transform RelativeTo
	{
		get
		{
			return m_parentTransform;
		}
		// Adds a BoundsReader to the new parent if it lacks one, so ParentBounds can always read
		// it.
		set
		{
			if(value == transform)
			{
				// No relative to self
				value = null;
			}

			if(m_parentTransform != value)
			{
				if(m_started && m_parentBounds != null)
				{
					m_parentBounds.ChangedListener -= HandleBoundsChanged;
				}

				m_parentTransform = value;

				if(value != null)
				{
					m_parentUpdater = value.GetComponent<RelativeTransformerBase>();

					m_parentBounds = value.GetComponent<BoundsReader>();
					if(m_parentBounds == null)
					{
						m_parentBounds = value.gameObject.AddComponent<BoundsReader>();
					}
				}
				else
				{
					m_parentBounds = null;
					m_parentUpdater = null;
				}

				if(m_started && m_parentBounds != null)
				{
					m_parentBounds.ChangedListener += HandleBoundsChanged;
				}
			}
		}
	}

	protected internal Camera RenderingCamera
	{
		get
		{
			return OwnBoundsReader.RenderingCamera;
		}
	}

	[SerializeField]
	private BoundsReader m_parentBounds;

	[SerializeField]
	private RelativeTransformerBase m_parentUpdater;

	internal BoundsReader OwnBoundsReader
	{
		get
		{
			if(m_ownBounds == null)
			{
				m_ownBounds = GetComponent<BoundsReader>();
			}
			if(m_ownBounds == null)
			{
				m_ownBounds = gameObject.AddComponent<BoundsReader>();
			}
			
			return m_ownBounds;
		}
	}
	public virtual Bounds OwnBounds
	{
		get
		{
			return OwnBoundsReader.ObjectBounds;
		}
	}

	public virtual Bounds ParentBounds
	{
		get
		{
			// With no parent reader the camera bounds stand in, making layout relative to the
			// screen.
			if(m_parentBounds == null)
			{
				return OwnBoundsReader.CameraBounds;
			}
			else
				return m_parentBounds.ObjectBounds;
		}
	}

	private void Start()
	{
		OwnBoundsReader.ChangedListener += HandleBoundsChanged;
		if(m_parentBounds != null)
		{
			m_parentBounds.ChangedListener += HandleBoundsChanged;
		}

		RelativeTransformerUpdater.Instance.Register(this);
		m_started = true;
	}

	private void OnDestroy()
	{
		if(m_ownBounds != null)
		{
			m_ownBounds.ChangedListener -= HandleBoundsChanged;
		}
		if(m_parentBounds != null)
		{
			m_parentBounds.ChangedListener -= HandleBoundsChanged;
		}
	}

	private void HandleBoundsChanged(BoundsReader sender)
	{
		if(ChangedListeners != null)
			ChangedListeners(this);
	}

	public void Invalidate()
	{
		// Looks the reader up directly and does nothing if none exists, unlike OwnBoundsReader,
		// which adds one.
		BoundsReader myBounds = GetComponent<BoundsReader>();
		if(myBounds)
		{
			myBounds.Invalidate();
		}
	}

	internal void OrderedBaseUpdate()
	{
		// We can assume that our parent does not require an update if:
		//  parent is null OR parents frameId is not less than ours ie. it has already been updated
		m_frameId = Time.frameCount;

		// Otherwise update parent first
		if(m_parentUpdater != null && m_frameId > m_parentUpdater.m_frameId)
		{
			m_parentUpdater.OrderedBaseUpdate();
		}

		OrderedUpdate();
	}

	protected abstract void OrderedUpdate();

	protected bool changedViaProperty = false;

	/// <summary>
	/// The field is always assigned, but the change flag is raised and bounds invalidated only when
	/// the value really differs.
	/// </summary>
	protected void ApplyPropertyValue<T>(ref T property, T newValue)
	{
		T oldValue = property;
		property = newValue;
		if(!oldValue.Equals(newValue))
		{
			changedViaProperty = true;
			OwnBoundsReader.Invalidate();
		}
	}
}
