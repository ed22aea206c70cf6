/*
 * Gives the object's mesh one colour on every vertex, chosen at Start either in sequence or at
 * random from RandomItemColors. Setting color32 to the value it already holds does nothing.
 */
using QuateVia.ingame;
using UnityEngine;

public class RandomMeshColor : MonoBehaviour
{
	[SerializeField] private bool sequentialColors;
	
	private Color32 _color32;
    public Color32 color32
	{
		get
		{
			return _color32;
		}
		set
		{
			if (value.Equals(_color32))
				return;
			
			_color32 = value;
			SetMeshColor();
		}
	}
	
	private void SetMeshColor()
	{
		// MeshFilter.mesh gives this object its own mesh instance, so other objects sharing the
		// mesh keep their colours.
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Color32[] colors = new Color32[mesh.vertexCount];

		for (int i = 0; i < mesh.vertexCount; ++i)
		{
			colors[i] = _color32;
		}
		
		mesh.colors32 = colors;
	}

	// Use this for initialization
	void Start ()
	{
		color32 = sequentialColors ? RandomItemColors.GetNextNiceColor() : RandomItemColors.GetNiceRandomColor();
	}
}
