/*
 * Sends wrong clicks to the rocket game's resting animation before the base wrong-click handling
 * runs.
 */
using UnityEngine;

namespace QuateVia.ingame.rocketgame
{
	public class RocketGameItemBehaviour : BaseItemBehaviour
	{
		private RocketGame Game;

		protected override void  Awake()
		{
			base.Awake();
			Game = (baseModule as RocketGame);
		}

		protected internal override void WrongItemClicked(GameObject gameItem)
		{
			Game.WrongAnswerAnim();

			base.WrongItemClicked(gameItem);
		}
	}

}
