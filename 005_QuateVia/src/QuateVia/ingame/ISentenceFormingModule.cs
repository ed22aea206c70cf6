/*
 * A game whose trial behaviour builds the sentence panel's word holders when a trial becomes
 * active (sentence forming and freestyle forming).
 */
namespace QuateVia.ingame
{
	public interface ISentenceFormingModule
	{
		void SetupWordHolders();
	}
}
