/*
 * Who gives the instructions in a level; Default lets the game decide.
 */
namespace QuateVia.game
{
	public enum InstructorType
	{
		Default = 0,
		Starling = 1,
		Pelican = 2,
		SoundOnly = 3,
	}
}
