/*
 * The direction of one step of the digger through the block grid: down a row, or one column to
 * the left or right.
 */
namespace QuateVia.ingame
{
	public enum DigStep
	{
		Down,
		Left,
		Right,
	}
}
