/*
 * Turns a card click back into its MemoryGameItemObject and hands it to the game, leaving
 * selection notifications empty.
 */
using QuateVia.game;

namespace QuateVia.ingame.memorygame
{
	public class MemoryGameItemBehaviour : BaseItemBehaviour
	{
		MemoryGame game;

		void Start()
		{
			game = baseModule as MemoryGame;
		}

		internal override void ItemClicked(BaseEvent e)
		{
			MemoryGameItemObject itemObj = e.sender.GetComponent<MemoryGameItemObject>();
			game.HandleCardClick(itemObj);
		}

		protected override void NotifySelection(BaseTrialObject trialObject, bool answerWasCorrect)
		{
			
		}
	}
}
