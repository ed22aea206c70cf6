/*
 * A text-clicking trial that gets its wisp target from its module, which must implement
 * ITextClickingModule or the cast throws.
 */
using QuateVia;
using QuateVia.ingame;
using QuateVia.ui;
using UnityEngine;

public class TextClickingTrialBehaviour : BaseTrialBehaviour
{

	public override WispTarget GetWispTarget()
	{
		return ((ITextClickingModule)baseModule).GetWispTarget();
	}
}
