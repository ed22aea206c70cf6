/*
 * A player's or avatar's gender, stored as a byte in the save data.
 */
namespace QuateVia.player
{
	public enum Gender : byte
	{
		boy = 0,
		Male = boy,
		girl = 1,
	}
}
