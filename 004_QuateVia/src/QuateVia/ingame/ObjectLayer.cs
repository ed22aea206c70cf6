/*
 * Depth layers for GameObjectExtensions.SetObjectLayer, from back to front: layer n is placed at
 * local z = -0.05·n, nearer the camera the higher it is.
 */
namespace QuateVia.ingame
{
	public enum ObjectLayer
	{
		LAYER_BACKGROUND = 0,
		WORLD_SPACE = 1,
		GAME_OBJECTS = 2,
		INGAME_ITEMS_LAYER = 3,
		LADDERMAZE_LAYER = 4,
		DRAGGABLE = 5,
		UI = 6
	}
}
