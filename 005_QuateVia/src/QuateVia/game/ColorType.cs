/*
 * What a colour of the colours map colours; the map names it by this name.
 */
namespace QuateVia.game
{
	public enum ColorType
	{
		ComboColor = 0,
		Skin = 1,
		Hair = 2,
		Eyes = 3,
	}
}
