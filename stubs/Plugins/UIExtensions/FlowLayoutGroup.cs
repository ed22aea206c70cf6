/*
 * Stand-in for the Unity UI Extensions plug-in's FlowLayoutGroup (UnityEngine.UI.Extensions): a
 * layout group that keeps its spacing and direction (and the padding and alignment of every
 * layout group); no layout is computed because nothing is drawn.
 */
namespace UnityEngine.UI.Extensions
{
	public class FlowLayoutGroup : LayoutGroup
	{
		public float Spacing;
		public bool rightToLeft;
	}
}
