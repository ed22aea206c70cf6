/*
 * Moves the digging game one grid step at a time. MoveThrough inspects the block group being
 * entered and either walks through it or digs through it. Both paths first shift ground.Center,
 * then run avatar and sound coroutines alongside one tween that moves all movableObjects one block
 * the opposite way and drives each dug block's DiggingProgress. isDigging and isWalking are the
 * busy flags read through IsActive. HitObstacle only animates a blocked attempt and never changes
 * Center.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.ingame.flowgame;
using Prime31.GoKitLite;
using UnityEngine;

namespace QuateVia.ingame.digging
{
	public class BlockDigger : MonoBehaviour
	{
		public bool IsActive
		{
			get
			{
				// True for the whole of a move, including a Walk started from MoveThrough, where
				// both flags are set.
				return isDigging || isWalking;
			}
		}

		public float DiggingDuration
		{
			get
			{
				return diggingDuration;
			}
		}

		private bool isDigging;

		private bool isWalking;

		[SerializeField]
		private Transform[] movableObjects;

		[SerializeField]
		private float diggingDuration = 2f;

		[SerializeField]
		private float walkingDuration = 1f;

		[SerializeField]
		private GameObject[] backgroundObjects;

		[SerializeField]
		private bool invertMoving;

		[SerializeField]
		private Blocks ground;

		[SerializeField]
		private DiggingGameAvatar avatar;

		[SerializeField]
		private DiggingGameSounds sounds;

		/// <summary>
		/// Counts downward digs only. Once it exceeds 1, DigThrough hides the background objects.
		/// </summary>
		private int digDepthCounter;

		private Camera mainCam;

		private void Awake()
		{
			this.mainCam = Camera.main;
		}

		public IEnumerator HitObstacle(Transform blockGroup, DigStep direction)
		{
			// The digger stays busy for the whole bump animation. The group's RockBlock, if any,
			// is made visible first.
			this.isDigging = true;
			this.sounds.PlayClankSound();
			this.mainCam.GetComponent<CameraShake>().Shake(0.5f, true);
			RockBlock rockBlock = this.ground.GetBlock<RockBlock>(blockGroup);
			if (rockBlock != null)
			{
				rockBlock.IsVisible = true;
			}
			yield return base.StartCoroutine(this.avatar.HitObstacle(blockGroup, this.ground.Grid.BlockSize.x, this.ground.ItemBlockColor));
			this.isDigging = false;
			yield break;
		}

		/// <summary>
		/// Gives the world's offset, opposite to the step: digging Down moves objects up one block
		/// height, and Left moves them right. With BlockSize (2, 1), Left gives (2, 0, 0), or (-2,
		/// 0, 0) when invertMoving is set.
		/// </summary>
		private Vector3 GetWorldCoordinateOffset(DigStep direction)
		{
			Vector3 result = Vector3.zero;
			switch (direction)
			{
			case DigStep.Down:
				result = new Vector3(0f, this.ground.Grid.BlockSize.y, 0f);
				break;
			case DigStep.Left:
				result = new Vector3(this.ground.Grid.BlockSize.x, 0f, 0f);
				break;
			case DigStep.Right:
				result = new Vector3(-this.ground.Grid.BlockSize.x, 0f, 0f);
				break;
			}
			if (this.invertMoving)
			{
				result *= -1f;
			}
			return result;
		}

		public IEnumerator MoveThrough(Transform blockGroup, DigStep direction, bool moveObjects = true)
		{
			// A call made while busy only logs and returns without moving anything.
			if (this.isDigging)
			{
				Debug.LogError("Already digging!");
			}
			else
			{
				this.isDigging = true;
				SpriteBlock rockBlock = null;
				List<DiggableBlock> blocksToDig = new List<DiggableBlock>();
				for (int i = 0; i < blockGroup.childCount; i++)
				{
					Block block = blockGroup.GetChild(i).GetComponent<Block>();
					// Entering marks the group's background block as dug, which Walk later
					// requires.
					if (block is BackgroundBlock)
					{
						((BackgroundBlock)block).IsDigged = true;
					}
					else if (block is DiggableBlock)
					{
						DiggableBlock diggableBlock = (DiggableBlock)block;
						// The first RockBlock found becomes the obstacle that selects rock sounds
						// and animation, whether or not it counts as dug.
						if (rockBlock == null && diggableBlock is RockBlock)
						{
							rockBlock = (RockBlock)diggableBlock;
						}
						// Only diggable blocks whose IsDigged is false are collected. When none
						// are, the step becomes a walk.
						if (!diggableBlock.IsDigged)
						{
							diggableBlock.DiggingDirection = direction;
							blocksToDig.Add(diggableBlock);
						}
					}
				}
				if (blocksToDig.Count == 0)
				{
					yield return base.StartCoroutine(this.Walk(blockGroup, direction, moveObjects));
				}
				else
				{
					yield return base.StartCoroutine(this.DigThrough(blockGroup, direction, blocksToDig, rockBlock, moveObjects));
				}
				this.isDigging = false;
			}
			yield break;
		}

		private IEnumerator DigThrough(Transform blockGroup, DigStep direction, IList<DiggableBlock> blocksToDig, SpriteBlock obstacleBlock, bool moveObjects = true)
		{
			switch (direction)
			{
			case DigStep.Down:
				// The row number grows downward, which matches the negative y in
				// GetCoordinatePosition.
				this.ground.Center = new BlockGrid.Coordinate(this.ground.Center.row + 1, this.ground.Center.column);
				this.digDepthCounter++;
				break;
			case DigStep.Left:
				this.ground.Center = new BlockGrid.Coordinate(this.ground.Center.row, this.ground.Center.column - 1);
				break;
			case DigStep.Right:
				this.ground.Center = new BlockGrid.Coordinate(this.ground.Center.row, this.ground.Center.column + 1);
				break;
			}
			Vector3 positionOffset = this.GetWorldCoordinateOffset(direction);
			List<Coroutine> routines = new List<Coroutine>();
			if (obstacleBlock == null)
			{
				routines.Add(base.StartCoroutine(this.sounds.PlayDirtDiggingSound(this.diggingDuration)));
				routines.Add(base.StartCoroutine(this.avatar.DigDirt(direction, this.diggingDuration, positionOffset.magnitude)));
			}
			else
			{
				routines.Add(base.StartCoroutine(this.sounds.PlayRockDiggingSound(this.diggingDuration)));
				routines.Add(base.StartCoroutine(this.avatar.DigRock(blockGroup, direction, this.diggingDuration, positionOffset.magnitude, obstacleBlock.CurrentRenderer.color)));
			}
			// The tween is awaited first, then each avatar and sound routine, so the step ends
			// only when the longest of them has finished.
			yield return base.StartCoroutine(this.ProcessDiggingSteps(blocksToDig, positionOffset, this.diggingDuration, moveObjects));
			foreach (Coroutine coroutine in routines)
			{
				yield return coroutine;
			}
			// backgroundObjects[0] is read here, so the array needs at least one entry. The
			// objects are hidden once after the second downward dig; after that the activeSelf
			// test skips this block.
			if (direction == DigStep.Down && this.digDepthCounter > 1 && this.backgroundObjects[0].activeSelf)
			{
				foreach (GameObject backgroundObject in this.backgroundObjects)
				{
					backgroundObject.SetActive(false);
				}
			}
			yield break;
		}

		public IEnumerator Walk(Transform blockGroup, DigStep direction, bool moveObjects = true)
		{
			this.isWalking = true;
			// Both checks run before Center changes, so a refused walk leaves the grid position as
			// it was.
			if (!this.ground.GetBlock<BackgroundBlock>(blockGroup).IsDigged)
			{
				this.isWalking = false;
				this.isDigging = false;
				throw new InvalidOperationException("Unable to walk through a wall!");
			}
			switch (direction)
			{
			case DigStep.Down:
				this.isWalking = false;
				this.isDigging = false;
				throw new InvalidOperationException("Cannot walk downwards!");
			case DigStep.Left:
				this.ground.Center = new BlockGrid.Coordinate(this.ground.Center.row, this.ground.Center.column - 1);
				break;
			case DigStep.Right:
				this.ground.Center = new BlockGrid.Coordinate(this.ground.Center.row, this.ground.Center.column + 1);
				break;
			}
			Coroutine walkingRoutine = base.StartCoroutine(this.avatar.Walk(direction, this.walkingDuration));
			Vector3 positionOffset = this.GetWorldCoordinateOffset(direction);
			// With null blocksToDig, a walk moves the objects but changes no DiggingProgress.
			yield return base.StartCoroutine(this.ProcessDiggingSteps(null, positionOffset, this.walkingDuration, moveObjects));
			yield return walkingRoutine;
			this.isWalking = false;
			yield break;
		}

		private IEnumerator ProcessDiggingSteps(IList<DiggableBlock> blocksToDig, Vector3 positionOffset, float duration, bool moveObjects)
		{
			// Start positions are captured once, so every tween step lerps from fixed origins
			// instead of compounding. movableObjects must not hold the same transform twice, or
			// Add throws.
			Dictionary<Transform, Vector3> startingPositions = new Dictionary<Transform, Vector3>();
			foreach (Transform block in this.movableObjects)
			{
				startingPositions.Add(block, block.position);
			}

			// The tween calls this with a step that the lerp treats as progress from 0 to 1. For
			// example, step 0.5 moves each object half the offset and sets every dug block's
			// DiggingProgress to 0.5.
			Action<Transform, float> applyStep = delegate (Transform trans, float step)
			{
				if (blocksToDig != null)
				{
					for (int i = 0; i < blocksToDig.Count; i++)
					{
						blocksToDig[i].DiggingProgress = step;
					}
				}
				if (moveObjects)
				{
					foreach (Transform block in this.movableObjects)
					{
						Vector3 startPosition = startingPositions[block];
						block.position = Vector3.Lerp(startPosition, startPosition + positionOffset, step);
					}
				}
			};
			int tweenId = GoKitLite.instance.customAction(base.transform, duration, applyStep).getId();
			// Polls once per frame until GoKitLite reports that the tween is no longer active.
			while (GoKitLite.instance.isTweenActive(tweenId))
			{
				yield return null;
			}
			yield break;
		}
	}
}
