/*
 * Reuses a balloon between trials. It clears its item, restores its name and original colour, and
 * disables it with its text hidden but at full alpha.
 */
using UnityEngine;

namespace QuateVia.ingame.balloongame {
public class BalloonTrialObject : TrialObject {

	/// <summary>
	/// Serialized reference; when it is left empty, the property looks up the Balloon on the same
	/// object once and caches it.
	/// </summary>
	[SerializeField] private Balloon m_balloon;
	public Balloon Balloon {
		get {
			if(m_balloon == null) {
				m_balloon = GetComponent<Balloon>();
			}
			return m_balloon;
		}
	}

	public override void ResetTrialObject ()
	{
		Item = null;
		name = "Balloon";
		Balloon.hilighter.baseColor = Balloon.OriginalColor;
		Balloon.hilighter.SetSpriteColors(Balloon.hilighter.baseColor);
		ItemState = TrialItemState.DISABLED;
		TextEnabled = false;
		text.alpha = 1f;
	}
}
}
