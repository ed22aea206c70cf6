/*
 * Which PIN a new player is asked for: none, the player's own, or the house pass code.
 */
namespace QuateVia.player
{
	public enum PINType
	{
		None = 0,
		Default = 1,
		HousePassCode = 2,
	}
}
