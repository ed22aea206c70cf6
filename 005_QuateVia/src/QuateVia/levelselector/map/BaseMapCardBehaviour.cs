/*
 * Base for cards used on the map. It puts them in the map category, gives them a zero after-use
 * delay by default and finds the map screen lazily.
 */
using UnityEngine;
using QuateVia.ingame;

namespace QuateVia.levelselector.map
{
/// <summary>
/// Abstract class (honestly a type) for map effect cards (avatar scaler card etc.).
/// </summary>
/// <seealso cref="BaseCardBehaviour" />
public abstract class BaseMapCardBehaviour : BaseCardBehaviour
{
	/// <summary>
	/// Typically the card will restore level selector inputs after use. 
	/// If keepInputsDisabled is set, this won't happen and user will need enable level selector inputs by himself.
	/// </summary>
	[TooltipAttribute("If true, using the map card won't restore level selector inputs automatically.")]
	public bool keepInputsDisabled;

	private MapScreen m_mapScreen;
	public MapScreen MapScreenModule
	{
		get
		{
			// Prefers MapScreen.Instance, falls back to a scene search, and caches the result. It
			// can still be null when no map screen exists.
			if (m_mapScreen == null)
			{
				m_mapScreen = MapScreen.Instance;
			}
			if (m_mapScreen == null)
			{
				m_mapScreen = FindObjectOfType<MapScreen>();
			}
			return m_mapScreen;
		}
	}

	// Number of seconds to wait after use before the card disappears (see CardButton2).
	public virtual float AfterUseDelay { get { return 0f; } }

	public override CardCategory GetCategory()
	{
		return CardCategory.MAP;
	}
}
}
