/*
 * Interface instructions; each name is its sound's name in sound/interface. NullSound is none.
 */
namespace QuateVia.game
{
	public enum InstructionSound
	{
		NullSound = 0,
		choosecorrect,
		skipWithArrow,
		wordFormCorrect,
		WFButYouWrote,
		WFCorrectWordWas,
		WFNotQuite,
		PlayerPassCode,
	}
}
