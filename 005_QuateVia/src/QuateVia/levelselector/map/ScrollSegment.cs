/*
 * Draws one piece of the scroll paper as a quad mesh using either the left end material or the
 * center material. Left end pieces, and segments whose size matches the texture aspect, share one
 * static full mesh. Any other size uses a second static mesh that is resized and cropped in UV
 * space, so the texture is cut off rather than stretched. Changes to size or type update the mesh
 * right away.
 */
using System;
using UnityEngine;

namespace QuateVia.levelselector.map
{
	/// <summary>
	/// Visible part of the scroll (map) that depending on the case either shows the scroll with level spots
	/// and move bits of them on the screen, or just levels spots of limited amount.
	/// </summary>
	[RequireComponent(typeof(MeshRenderer))]
	[RequireComponent(typeof(MeshFilter))]
	public class ScrollSegment : MonoBehaviour
	{
		private static readonly Vector3[] normals = { -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward };

		public enum SegmentType
		{
			LeftEnd,
			Center
		}

		public Material leftEndMaterial;
		public Material centerMaterial;

		private SegmentType m_type;

		// Mesh defining
		private float m_width;
		private float m_height;

		// Mesh data.
		private static Mesh fullSegmentMesh = null;
		private static Mesh partialSegmentMesh = null;
		private MeshFilter m_meshFilter;

		public SegmentType Type
		{
			get
			{
				return m_type;
			}
			set
			{
				m_type = value;
				Material m = null;
				switch (m_type)
				{
					case SegmentType.LeftEnd:
						{
							m = leftEndMaterial;
							break;
						}
					case SegmentType.Center:
						{
							m = centerMaterial;
							break;
						}
				}
				// Assigning through .material gives this renderer its own material instance.
				GetComponent<Renderer>().material = m;
				UpdateMesh();
			}
		}

		public float Width
		{
			get
			{
				return m_width;
			}
			set
			{
				if (m_width != value)
				{
					m_width = value;
					UpdateMesh();
				}
			}
		}

		public float Height
		{
			get
			{
				return m_height;
			}

			set
			{
				if (m_height != value)
				{
					m_height = value;
					UpdateMesh();
				}
			}
		}

		public void SetSize(float w, float h)
		{ 
			m_height = h;
			m_width = w;
			UpdateMesh();
		}

		public float GetTextureAspect(SegmentType type = SegmentType.Center)
		{
			Texture t = null;
			
			switch (type)
			{
				case SegmentType.Center:
				{
					t = centerMaterial.mainTexture;
					break;
				}

				case SegmentType.LeftEnd:
				{
					t = leftEndMaterial.mainTexture;
					break;
				}

				default:
				return 1;
			}
			return ((float)t.width / t.height);
		}

		private void Awake()
		{
			m_meshFilter = GetComponent<MeshFilter>();
			// The mesh filter must be fetched before Type is set, because the Type setter calls
			// UpdateMesh.
			Type = SegmentType.Center;
			centerMaterial.renderQueue = leftEndMaterial.renderQueue = 2500;
		}

		private void UpdateMesh()
		{
			// A width-to-height ratio within 0.01 of the center texture aspect counts as a full
			// segment.
			if ((m_type == SegmentType.LeftEnd) || Math.Abs(GetTextureAspect() - m_width / m_height) < 0.01f)
			{
				if (fullSegmentMesh == null)
				{
					fullSegmentMesh = CreatePaperMesh(m_width, m_height);
				}

				m_meshFilter.sharedMesh = fullSegmentMesh;
				return;
			}
			
			if (partialSegmentMesh == null)
			{
				partialSegmentMesh = CreatePaperMesh(m_width, m_height);
			}

			UpdatePaperMeshSize(partialSegmentMesh, m_width, m_height);
			
			m_meshFilter.sharedMesh = partialSegmentMesh;
		}

		private void UpdatePaperMeshSize(Mesh target, float width, float height)
		{
			if (target == null) return;
			float halfH = height * 0.5f;
			// The horizontal UV range crops the texture. Aspect 0.8, height 10 and width 4 give (4
			// / 10) / 0.8 = 0.5, so the left half of the texture is shown.
			float uvRange = (width / height) / GetTextureAspect();

			var vertices = target.vertices;
			vertices[0] = new Vector3(0, -halfH);
			vertices[1] = new Vector3(width, -halfH);
			vertices[2] = new Vector3(width, halfH);
			vertices[3] = new Vector3(0, halfH);

			var uv = target.uv;
			uv[0] = new Vector3(0, 0);
			uv[1] = new Vector3(uvRange, 0);
			uv[2] = new Vector3(uvRange, 1);
			uv[3] = new Vector3(0, 1);
			
			target.vertices = vertices;
			target.uv = uv;
			target.normals = normals;
			target.RecalculateBounds();
			TangentSolver.SolveSimple(target);
		}

		private Mesh CreatePaperMesh(float width, float height)
		{
			// A zero size yields no mesh, and UpdateMesh then assigns null to the filter.
			if (width == 0 || height == 0) return null;

			Mesh m = new Mesh();
			m.name = "Paper Mesh";
			m.Clear();

			// Four-element arrays are set first because UpdatePaperMeshSize reads the existing
			// vertex and UV arrays and fills them in.
			m.vertices = new Vector3[4];
			m.uv = new Vector2[4];

			UpdatePaperMeshSize(m, width, height);

			m.triangles = new int[6] { 2, 1, 0, 3, 2, 0 };
			m.RecalculateNormals();

			return m;
		}
	} // ScrollSegment
}
