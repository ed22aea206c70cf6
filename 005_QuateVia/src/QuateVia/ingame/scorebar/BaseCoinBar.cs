/*
 * Ties a coin bonus marker to the score bar: when the progress value actually changes, or when the
 * bonus limit is set, the coin is repositioned against MaxValue so it stays aligned with the bar.
 */
using UnityEngine;
using QuateVia.adaptation;
using UnityEngine.UI;

namespace QuateVia.ingame.scorebar {
	/// <summary>
	/// Base class for InGameScoreBar and ScoreBarRadial
	/// </summary>
	public abstract class BaseCoinBar : BaseScoreBar {

		[SerializeField]
		protected CoinBonus coinBonus;

		/// <summary>
		/// Gets or sets the progress value. Repositions the progress
		/// indicator.
		/// </summary>
		/// <value>The current value.</value>
		public override int CurrentValue {
			get { return base.CurrentValue; }
			set {
				// Setting the same value skips both the base update and the coin repositioning.
				if (value != CurrentValue) {
					base.CurrentValue = value;
					// update the coin's position
					coinBonus.PositionCoin(MaxValue);
				}
			}
		}

		public int BonusLimit {
			get { return coinBonus.BonusLimit; }
			set {
				coinBonus.BonusLimit = value;
				coinBonus.PositionCoin(MaxValue);
			}
		}
	}
}
