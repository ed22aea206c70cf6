/*
 * Animates one memory card, driven each frame by the game. Its visuals ease toward a target offset
 * that lifts 15 units on hover. A flip squashes the x scale along a curve and swaps the face
 * partway through. SetExposed records the face state and changes the content either at once or
 * during the flip.
 */
using QuateVia.game;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.ingame.memorygame
{
	public class MemoryGameItemObject : UITrialObject, IPointerEnterHandler, IPointerExitHandler
	{
		[Header("Memory Game Item")]
		[SerializeField]
		private AnimationCurve flipAnimCurve;

		private Vector2 targetOffset;
		private Vector2 vel;

		private bool flipping;
		private bool flipped;
		private float flipTimer;

		public MemoryGame Game { get; set; }

		public Vector2 Offset { get; set; }

		public RectTransform VisualsTransform { get; set; }

		public bool Exposed { get; private set; }

		void Start()
		{
			targetOffset = Offset;
		}

		public void SetExposed(bool exposed, bool animate)
		{
			Exposed = exposed;

			if (!exposed)
			{
				ResetOffset();
			}

			if (animate)
			{
				flipping = true;
				flipped = false;
				flipTimer = 0.0f;
			}
			else
			{
				SetContentExposed(exposed);
			}
		}

		internal void UpdateCard()
		{
			VisualsTransform.anchoredPosition = Vector2.SmoothDamp(VisualsTransform.anchoredPosition, targetOffset, ref vel, 0.1f, float.MaxValue, Time.deltaTime);

			if (flipping)
			{
				if (!flipped && flipTimer >= 0.5f)
				{
					SetContentExposed(Exposed);
					flipped = true;
				}

				// At six per second a flip lasts about 1/6 s. At 60 fps each frame adds 0.1, so
				// the face swaps on the sixth frame and the flip ends after about ten.
				flipTimer += Time.deltaTime * 6.0f;

				if (flipTimer >= 1.0f)
				{
					flipping = false;
					VisualsTransform.localScale = Vector3.one;

					// If a long frame jumps past both 0.5 and 1.0 in one step, the face is still
					// set here.
					if (!flipped)
					{
						SetContentExposed(Exposed);
					}
				}
				else
				{
					VisualsTransform.localScale = new Vector3(flipAnimCurve.Evaluate(flipTimer), 1.0f, 1.0f);
				}
			}
		}

		private void SetContentExposed(bool val)
		{
			if (text != null)
			{
				text.enabled = val;
			}

			if (itemImage != null)
			{
				itemImage.enabled = val;
			}

			// Game must already be set, as GenerateTrial does, before content is shown.
			itemBackground.sprite = val ? Game.cardExposed : Game.cardBackground;
		}

		public void OnPointerEnter (PointerEventData eventData)
		{
			// Only face-down cards that are still interactable lift, so matched cards stay put.
			if (!Exposed && selectable.IsInteractable())
			{
				targetOffset = new Vector2(Offset.x, Offset.y + 15.0f);
				vel = Vector2.zero;
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (!Exposed && selectable.IsInteractable())
			{
				ResetOffset();
			}
		}

		internal void ResetOffset()
		{
			targetOffset = Offset;
			vel = Vector2.zero;
		}
	}
}
