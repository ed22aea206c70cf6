/*
 * Map pawn that switches the game to the sticker book screen when activated.
 */
namespace QuateVia.levelselector.map
{
	public class StickerBookPawn : MapSpritePawn
	{
		public override void Activate()
		{
            Game.Instance.ActivateModule(SceneName.StickerBookScreen);
		}
	}
}
