/*
 * Fills mesh tangents for normal mapping. Solve derives each vertex's tangent from the UV layout
 * of the triangles around it. SolveSimple, used for the flat paper quads, takes the world x axis
 * as every vertex's tangent. Both require the mesh's normals to be set.
 */
using UnityEngine;

namespace QuateVia.levelselector.map
{
	internal class TangentSolver
	{
		public static void Solve(Mesh mesh)
		{
			int triangleCount = mesh.triangles.Length / 3;
			int vertexCount = mesh.vertices.Length;
			Vector3[] tan1 = new Vector3[vertexCount];
			Vector3[] tan2 = new Vector3[vertexCount];
			Vector4[] tangents = new Vector4[vertexCount];
			for(long index = 0; index < triangleCount * 3; index += 3)
			{
				long i1 = mesh.triangles[index];
				long i2 = mesh.triangles[index + 1];
				long i3 = mesh.triangles[index + 2];

				Vector3 v1 = mesh.vertices[i1];
				Vector3 v2 = mesh.vertices[i2];
				Vector3 v3 = mesh.vertices[i3];

				Vector2 w1 = mesh.uv[i1];
				Vector2 w2 = mesh.uv[i2];
				Vector2 w3 = mesh.uv[i3];

				float x1 = v2.x - v1.x;
				float x2 = v3.x - v1.x;
				float y1 = v2.y - v1.y;
				float y2 = v3.y - v1.y;
				float z1 = v2.z - v1.z;
				float z2 = v3.z - v1.z;

				float s1 = w2.x - w1.x;
				float s2 = w3.x - w1.x;
				float t1 = w2.y - w1.y;
				float t2 = w3.y - w1.y;

				// Inverse of the UV determinant. Solving the two edge equations with it gives the
				// directions in which u and v grow across the triangle.
				float r = 1.0f / (s1 * t2 - s2 * t1);
				Vector3 sDir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
				Vector3 tDir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

				tan1[i1] += sDir;
				tan1[i2] += sDir;
				tan1[i3] += sDir;

				tan2[i1] += tDir;
				tan2[i2] += tDir;
				tan2[i3] += tDir;
			}

			for (long index = 0; index < vertexCount; index++)
			{
				Vector3 n = mesh.normals[index];
				Vector3 t1 = tan1[index];

				// Gram-Schmidt step that removes the normal component so the tangent lies in the
				// surface plane. w records handedness from the accumulated v direction.
				Vector3 @out = (t1 - n * Vector3.Dot(n, t1)).normalized;
				tangents[index] = new Vector4(@out.x, @out.y, @out.z);
				tangents[index].w = (Vector3.Dot(Vector3.Cross(n, t1), tan2[index]) < 0.0f) ? -1.0f : 1.0f;

			}

			mesh.tangents = tangents;
		}

		public static void SolveSimple(Mesh mesh)
		{
			int vertexCount = mesh.vertices.Length;
			Vector4[] tangents = new Vector4[vertexCount];
			for (long i = 0; i < vertexCount; i++)
			{
				Vector3 n = mesh.normals[i];
				Vector3 t = Vector3.right;
				
				Vector3 @out = (t - n * Vector3.Dot(n, t)).normalized;
				tangents[i] = new Vector4(@out.x, @out.y, @out.z);
				// Cross(n, t) is perpendicular to t, so the dot product is zero and w is always 1.
				tangents[i].w = (Vector3.Dot(Vector3.Cross(n, t), t) < 0.0f) ? -1.0f : 1.0f;

			}
			
			mesh.tangents = tangents;
		}
	}
}
