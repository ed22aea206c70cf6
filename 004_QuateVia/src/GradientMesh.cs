/*
 * Builds a flat rectangle mesh whose rows of vertices follow the color keys of the Gradient, so
 * vertex colors blend from top to bottom, and shows it through this object's MeshFilter and
 * MeshRenderer. SetupGradient runs on every enable or from the context menu, passes half the width
 * and height to GenerateMesh, then turns shadows off and sets up the material. GenerateMesh lays
 * out two vertices per key from +height down to -height, adding a row at an edge whose key does
 * not reach it so the nearest key's color fills that edge.
 */
using QuateVia;
using UnityEngine;

public class GradientMesh : MonoBehaviour
{
	public float meshWidth = 1;
	public float meshHeight = 1;
	public string meshName = "GradientPlane";
	[Tooltip("Gradient colors, from top to bottom.")]
	public Gradient gradient;
	[Tooltip("Set if you want to use a custom material. (Shader needs to support vertex color!)")]
	public Material customMaterial;
	[Tooltip("If you use custom material you probably want to enable this.")]
	public bool generateUVs = false;

	private Mesh generatedMesh;

	protected void OnEnable()
	{
		SetupGradient();
	}

	[ContextMenu("Regenerate Mesh")]
	public void SetupGradient()
	{
		// Boiler plate code to give us same functionality as Image component
		generatedMesh = GenerateMesh(meshWidth * 0.5f, meshHeight * 0.5f, generatedMesh);
		MeshFilter filter = gameObject.AddOrGetComponent<MeshFilter>();
		filter.sharedMesh = generatedMesh;
		MeshRenderer renderer = gameObject.AddOrGetComponent<MeshRenderer>();
		renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		renderer.receiveShadows = false;
		// Notice we need a shader that takes vertex colors into account
		if(customMaterial != null)
			renderer.material = customMaterial;
		else
			renderer.material.shader = Shader.Find("Custom/Background (Vertex colored)");
	}

	private Mesh GenerateMesh(float width, float height, Mesh mesh = null)
	{
		if(mesh == null)
		{
			mesh = new Mesh();
		}
		mesh.Clear();
		mesh.name = meshName;

		GradientColorKey[] keys = gradient.colorKeys;

		int vertexCount = Mathf.Max(4,keys.Length * 2);

		bool hardEnd = false;
		bool hardStart = false;

		// Example: keys at 0.25 and 0.75 give 4+2+2 = 8 vertices in 4 rows at +h, +0.5h, -0.5h and
		// -h, colored key0, key0, key1, key1.
		if(keys[0].time > 0)
		{
			vertexCount += 2;
			hardStart = true;
		}
		if(keys[keys.Length - 1].time < 1)
		{
			vertexCount += 2;
			hardEnd = true;
		}

		Vector3[] vertices = new Vector3[vertexCount];
		Color32[] colors = new Color32[vertexCount];
		Vector2[] uvs = generateUVs ? new Vector2[vertexCount] : null;

		int halfVertex = vertexCount / 2;
		int gradientIndex = 0;

		for(int y = 0; y < halfVertex; y++)
		{
			float vheight = 0;


			if(y == 0)
			{
				vheight = height;
			}
			else if(hardEnd && y == halfVertex - 1)
			{
				vheight = -height;
			}
			else
			{
				// Key time maps linearly from 0 at the top edge to 1 at the bottom edge.
				vheight = height - (keys[gradientIndex].time * height * 2);
			}

			vertices[y * 2] = new Vector3(-width, vheight, 0);

			vertices[y * 2 + 1] = new Vector3(width, vheight, 0);

			colors[y * 2] = keys[gradientIndex].color;
			colors[y * 2 + 1] = keys[gradientIndex].color;

			if(generateUVs)
			{
				float uvHeight = (float)(1.0f - keys[gradientIndex].time);

				if(y == 0)
				{
					uvHeight = 1;
				}
				else if(y == halfVertex - 1)
				{
					uvHeight = 0;
				}

				uvs[y * 2] = new Vector2(0, uvHeight);
				uvs[y * 2 + 1] = new Vector2(1, uvHeight);
			}

			if(gradientIndex + 1 < keys.Length)
			{
				// With a hard start, row 0 and row 1 both use the first key: the top edge, then
				// that key's own height.
				if(!hardStart || y != 0)
				{
					gradientIndex ++;
				}
			}
		}
		halfVertex--;

		// Each pair of neighbouring rows becomes one quad of two triangles, wound clockwise as
		// seen from -z.
		int[] indices = new int[(halfVertex) * 2 * 3];;

		int t = 0;
		for(int i = 0; i < halfVertex; i++)
		{
			indices[t++] = i * 2;
			indices[t++] = i * 2 + 1;
			indices[t++] = i * 2 + 2;

			indices[t++] = i * 2 + 1;
			indices[t++] = i * 2 + 3;
			indices[t++] = i * 2 + 2;
		}

		mesh.vertices = vertices;
		mesh.colors32 = colors;
		if(generateUVs)
		{
			mesh.uv = uvs;
		}
		mesh.triangles = indices;
		mesh.RecalculateNormals();

		return mesh;
	}
}
