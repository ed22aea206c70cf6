/*
 * A single updater object, created on first use, that runs every registered scaler and positioner
 * in LateUpdate. It repeats whole passes while anything invalidates it. Registering,
 * unregistering, a transformer's change event or a resolution change all set requiresUpdate.
 * Instance throws once Game.Exited is set rather than building a new object.
 */
using System;
using System.Collections.Generic;
using QuateVia;
using UnityEngine;

public class RelativeTransformerUpdater : MonoBehaviour
{
	private static RelativeTransformerUpdater instance;

	public static RelativeTransformerUpdater Instance
	{
		get
		{
			if(instance == null)
			{
				if(Game.Exited)
				{
					throw new System.Exception("Trying to instantiate RelativeTransformerUpdater after game has exited");
				}

				instance = new GameObject("RelativeTransformerUpdater").AddComponent<RelativeTransformerUpdater>();
			}
			
			return instance;
		}
	}

	/// <summary>
	/// Built only through AddComponent in Instance.
	/// </summary>
	private RelativeTransformerUpdater() {}
	
	private List<RelativeScaler> transformerRescalers;
	private List<RelativePositioner> transformerPositioners;

	private bool requiresUpdate = true;

	private void Awake()
	{
		transformerRescalers = new List<RelativeScaler>();
		transformerPositioners = new List<RelativePositioner>();
	}
	
	private void Start()
	{
		ResolutionChange.Instance.AttachListener(Invalidate, true);
	}

	private void OnDestroy()
	{
		// Skips detaching once the game has exited.
		if(!Game.Exited)
		{
			ResolutionChange.DetachListener(Invalidate);
		}
	}

	private static void UpdateTransformer(RelativeTransformerBase transformer)
	{
		if(transformer != null && transformer.enabled)
		{
			transformer.OrderedBaseUpdate();
		}
	}

	private void LateUpdate()
	{
		// Cycles is pre-incremented, so at most 99 passes run; the error appears only if work was
		// still pending at that limit.
		int maxUpdates = 100, cycles = 0;

		while(requiresUpdate && ++cycles < maxUpdates)
		{
			requiresUpdate = false;

			if(transformerRescalers != null)
			{
				// Rescale first. Must be we assume that re-posit does not affect rescaling
				for(int i = 0; i < transformerRescalers.Count; i++)
				{
					UpdateTransformer(transformerRescalers[i]);
				}
				
				// Positioners run only after a scaling pass that raised no new invalidation,
				// because positions depend on final sizes.
				if(!requiresUpdate)
				{
					for(int i = 0; i < transformerPositioners.Count; i++)
					{
						UpdateTransformer(transformerPositioners[i]);
					}
				}
			}
		}

		if(cycles >= maxUpdates)
			Debug.LogError("Too many updates on relative updater!");
	}

	/// <summary>
	/// A duplicate registration is neither stored nor subscribed a second time.
	/// </summary>
	public void Register(RelativeTransformerBase transformer)
	{
		bool addingFailed = false;

		if(transformer is RelativeScaler)
		{
			RelativeScaler rescaler = transformer as RelativeScaler;
			if(!transformerRescalers.Contains(rescaler))
			{
				transformerRescalers.Add(rescaler);
			}
			else addingFailed = true;
		}
		else if(transformer is RelativePositioner)
		{
			RelativePositioner rescaler = transformer as RelativePositioner;

			if(!transformerPositioners.Contains(rescaler))
			{
				transformerPositioners.Add(rescaler);
			}
			else addingFailed = true;
		}

		// A transformer of neither type is not stored but still gets the listener and forces a
		// pass.
		if(!addingFailed)
		{
			transformer.ChangedListeners += HandleRelativeTransformerChanged;
			Invalidate();
		}
	}

	/// <summary>
	/// Static and a no-op without an instance, so teardown never creates the updater.
	/// </summary>
	public static void Unregister(RelativeTransformerBase transformer)
	{
		if(instance != null)
		{
			bool removingFailed = true;
			
			if(transformer is RelativeScaler)
			{
				removingFailed = !instance.transformerRescalers.Remove(transformer as RelativeScaler);
			}
			else if(transformer is RelativePositioner)
			{
				removingFailed = !instance.transformerPositioners.Remove(transformer as RelativePositioner);
			}
			
			if(!removingFailed)
			{
				transformer.ChangedListeners -= instance.HandleRelativeTransformerChanged;
				instance.Invalidate();
			}
		}
	}

	private void HandleRelativeTransformerChanged(RelativeTransformerBase sender)
	{
		Invalidate();
	}

	private void HandleResolutionChanged()
	{
		Invalidate();
	}

	private void Invalidate()
	{
		requiresUpdate = true;
	}
}
