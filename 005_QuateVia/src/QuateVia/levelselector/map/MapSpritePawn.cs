/*
 * Map pawn drawn with sprites. The picture comes from the assigned SpriteRenderer or, if none is
 * assigned, from the first one found on the pawn or its children. Alpha changes are copied to
 * every SpriteRenderer in that hierarchy so the whole figure fades together. Progress data saves
 * only the pawn's name and position.
 */
using UnityEngine;

namespace QuateVia.levelselector.map
{
	/// <summary>
	/// Map pawn used to represent the player, or players current pet, (maybe other animated
	/// characters in the future too) on the map screen.
	/// </summary>
	public class MapSpritePawn : MapPawn
	{
		[SerializeField]
		private SpriteRenderer targetSprite;
		
		private SpriteRenderer[] m_spriteRendererChildren;

		protected SpriteRenderer PictureRenderer
		{
			get
			{
				if (targetSprite == null)
				{
					targetSprite = GetComponentInChildren<SpriteRenderer>();
				}

				return targetSprite;
			}
		}

		/// <summary>
		/// Returns sprite currently used to represent the pawn.
		/// </summary>
		public virtual Sprite Picture
		{
			get { return PictureRenderer.sprite; }
			set { PictureRenderer.sprite = value; }
		}

		public override float Alpha
		{
			get
			{
				return PictureRenderer.color.a;
			}

			set
			{
				Color c = PictureRenderer.color;
				if (c.a != value)
				{
					c.a = value;
					PictureRenderer.color = c;

					if (m_spriteRendererChildren == null)
					{
						// Child renderers are looked up once, on the first real alpha change, and
						// then reused. Renderers added after that are not included.
						m_spriteRendererChildren = GetComponentsInChildren<SpriteRenderer>();
					}
					for (int i = 0; i < m_spriteRendererChildren.Length; i++)
					{
						Color cc = m_spriteRendererChildren[i].color;
						cc.a = c.a;
						m_spriteRendererChildren[i].color = cc;
					}
				}
			}
		}

		public override MapLevelProgress.Pawn GetProgressData()
		{
			return new MapLevelProgress.Pawn(name, Positioner.GetPosition());
		}
	}
}
