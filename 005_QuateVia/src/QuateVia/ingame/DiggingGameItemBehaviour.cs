/*
 * Handles clicks in the digging minigame and drives the digger. A wrong answer, or the last
 * correct one, starts a Dig coroutine that either knocks against an obstacle or tunnels toward the
 * clicked block. The clicked block's coordinate is remembered so IsDiggingLastBlock can tell when
 * the digger is on its final step; item enabling and DiggingGame's item hiding wait on this. The
 * forced correct answer after a wrong one waits for the digger to stop. Dig keeps levelAnimPlaying
 * set for its whole run.
 */
using System.Collections;
using QuateVia.game;
using QuateVia.ingame.digging;
using UnityEngine;

namespace QuateVia.ingame
{
	public class DiggingGameItemBehaviour : BaseItemBehaviour
	{
		private DiggingGame _module;
		public DiggingGame Module
		{
			get
			{
				// Resolved lazily from baseModule and cached; stays null if baseModule is not a
				// DiggingGame.
				if (_module == null)
					_module = baseModule as DiggingGame;
				return _module;
			}
		}

		private BlockGrid.Coordinate _lastClickedCoordinate = BlockGrid.Coordinate.zero;
		public BlockGrid.Coordinate LastClickedCoordinate
		{
			get { return _lastClickedCoordinate; }
		}

		public bool IsDiggingLastBlock
		{
			get
			{
				// True only while the digger runs and blocks.Center already equals the clicked
				// block's coordinate.
				if (Module.digger.IsActive)
				{
					return Module.blocks.Center.Equals(_lastClickedCoordinate);
				}
				return false;
			}
		}

		internal override void ItemClicked(BaseEvent e)
		{
			base.ItemClicked(e);

			var targetObject = e.sender.GetComponent<BlockTrialObject>();
			_lastClickedCoordinate = targetObject.Block.Coordinate;

			var hasMoreCorrectAnswers = HasMoreCorrectAnswers();

			// Digging starts only on a wrong pick or when no correct answer is left; a correct
			// pick with others remaining only greys its own text, and only when correct feedback
			// is on.
			if (!targetObject.Item.isTarget || !hasMoreCorrectAnswers)
			{
				// wrong answer - hit obstacle

				// if there are no more correct answers, ungrey out other item text
				if (!hasMoreCorrectAnswers)
				{
					foreach (var item in Module.TargetObjects)
					{
						item.GrayOutText = false;
					}
				}

				// only dig up if wrong and feedback is on, otherwise it will be left to the last of the right ones
				bool digUp = !targetObject.Item.isTarget && Module.trialBehaviour.feedback.HasWrongTrialFeedback;

				// With digUp false, Dig tunnels to the clicked block instead of hitting an
				// obstacle.
				StartCoroutine(Dig(_lastClickedCoordinate, digUp));
			}
			else if (targetObject.Item.isTarget && Module.trialBehaviour.feedback.HasCorrectTrialFeedback)
			{
				targetObject.GrayOutText = true;
			}
		}

		/// <summary>
		/// Sets levelAnimPlaying while it runs and clears it only after every step has finished.
		/// </summary>
		private IEnumerator Dig(BlockGrid.Coordinate targetCoordinate, bool hitObstacle)
		{
			Module.levelAnimPlaying = true;

			if (hitObstacle)
			{
				DigStep digDirection = DigStep.Down;
				Transform blockGroup = null;

				// A clicked block on the center's row makes the digger hit sideways toward it,
				// unless the neighbour on that side is already dug; otherwise it hits the block
				// below.
				if (targetCoordinate.row == Module.blocks.Center.row)
				{
					// try to hit obstacle horizontally
					digDirection = targetCoordinate.column < Module.blocks.Center.column ? DigStep.Left : DigStep.Right;
					blockGroup = Module.blocks.Grid.GetBlockGroup(Module.blocks.Center.row,
						Module.blocks.Center.column + (digDirection == DigStep.Left ? -1 : 1));
					if (blockGroup != null && Module.blocks.GetBlock<BackgroundBlock>(blockGroup).IsDigged)
					{
						blockGroup = null;
					}
				}

				if (blockGroup == null)
				{
					// didn't hit an obstacle horizontally (move down instead)

					// get next block group below the current one
					blockGroup = Module.blocks.Grid.GetBlockGroup(Module.blocks.Center.row + 1, Module.blocks.Center.column);

					digDirection = DigStep.Down;
					// do not move center yet in this case
				}

				yield return StartCoroutine(HitObstacle(blockGroup, digDirection));
			}
			else
			{
				// move horizontally towards target

				while (Module.blocks.Center.column != targetCoordinate.column)
				{
					var center = Module.blocks.Center;
					DigStep digDirection;

					if (targetCoordinate.column < Module.blocks.Center.column)
					{
						center.column--;
						digDirection = DigStep.Left;
					}
					else
					{
						center.column++;
						digDirection = DigStep.Right;
					}

					Transform blockGroup = Module.blocks.Grid.GetBlockGroup(center.row, center.column);
					yield return StartCoroutine(Module.digger.MoveThrough(blockGroup, digDirection));
				}

				// Rows follow columns, so the path goes sideways first, then straight down; trial
				// blocks are never above the center, so only downward steps are needed.
				while (Module.blocks.Center.row != targetCoordinate.row)
				{
					// move down towards target
					Transform blockGroup = Module.blocks.Grid.GetBlockGroup(Module.blocks.Center.row + 1, Module.blocks.Center.column);
					yield return StartCoroutine(Module.digger.MoveThrough(blockGroup, DigStep.Down));
				}
			}

			// all dig steps ended
			Module.levelAnimPlaying = false;
		}

		private IEnumerator HitObstacle(Transform blockGroup, DigStep direction)
		{
			// Adds a rock only when the block has none, so an existing rock is kept.
			if (Module.blocks.GetBlock<RockBlock>(blockGroup) == null)
			{
				// create and hide rock at the target position (but allow collider)
				Module.blocks.CreateRock(blockGroup).IsVisible = false;
			}

			yield return StartCoroutine(Module.digger.HitObstacle(blockGroup, direction));
		}

		protected override IEnumerator EnableItemsAfterDelay(float delay)
		{
			if (delay > 0)
			{
				yield return new WaitForSeconds(delay);
			}

			// Items are re-enabled once the digger stops or begins its last step, letting the
			// player act while the final animation finishes.
			while (Module.digger.IsActive && !IsDiggingLastBlock)
			{
				yield return null;
			}

			yield return base.EnableItemsAfterDelay(0);
		}

		protected override void ScheduleForceCorrectAfterWrong()
		{
			StartCoroutine(ScheduleForceCorrectAfterWrongRoutine());
		}

		private IEnumerator ScheduleForceCorrectAfterWrongRoutine()
		{
			yield return new WaitForSeconds(GameSettings.generalSettings.defaultWaitAfterWrong);
			// Wait for digging animation to complete (may take longer than previous time, so this way we'll make sure it's there)
			while (Module.digger.IsActive)
				yield return null;
			// Reached only after the digger has stopped.
			AfterWrongAnswersFaded();
		}
	}
}
