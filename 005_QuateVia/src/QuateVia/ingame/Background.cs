/*
 * Named background choices of the custom classic game. TwoRainbows is its own template
 * background, which the game sets up itself (UseTemplateBackground) instead of loading a
 * background scene, so it is the no-scene value of BackgroundScene.
 */
using QuateVia.adaptation;

namespace QuateVia.ingame
{
	public static class Background
	{
		public static class Scenes
		{
			public const BackgroundScene TwoRainbows = BackgroundScene.Template;
		}
	}
}
