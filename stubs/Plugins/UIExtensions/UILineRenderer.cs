/*
 * Stand-in for the Unity UI Extensions plug-in's UILineRenderer (UnityEngine.UI.Extensions): a UI
 * graphic that keeps its line's points and sprite; nothing is drawn.
 */
namespace UnityEngine.UI.Extensions
{
	public class UILineRenderer : MaskableGraphic
	{
		public Sprite sprite;

		public Vector2[] Points = new Vector2[0];
	}
}
