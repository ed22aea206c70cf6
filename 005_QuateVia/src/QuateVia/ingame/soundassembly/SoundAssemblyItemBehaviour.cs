/*
 * Disabled items become unclickable and marked DISABLED, then the game fades and resets them using
 * the given fade time and delay.
 */
using QuateVia.game;

namespace QuateVia.ingame.soundassembly
{
public class SoundAssemblyItemBehaviour : BaseItemBehaviour
{
	protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime = 0.6f, float delay = 0)
	{
		SetCanClickItem(itemObject, false);
		itemObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
		baseModule.FadeAndResetTrialItem(itemObject.gameObject, false, fadeTime, delay);
	}
}
}
