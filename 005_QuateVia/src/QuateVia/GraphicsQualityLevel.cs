/*
 * The engine's quality levels by index, lowest first.
 */
namespace QuateVia
{
	public enum GraphicsQualityLevel
	{
		VERY_LOW = 0,
	}
}
