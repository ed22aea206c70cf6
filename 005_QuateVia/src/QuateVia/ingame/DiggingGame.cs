/*
 * Runs the digging minigame: each trial's items are placed on undug blocks around the avatar's
 * current grid position, and the trial waits on the block digger before hiding items or playing
 * the ending. Awake scales the avatar to the grid and picks a theme. Start waits a second, digs
 * the first block downward, then starts the instructions and the first trial. GenerateTrial
 * recycles the previous trial's item blocks before placing new ones. The levelAnimPlaying override
 * ties the level animation state to the digger, so waits in the base game also cover digging.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.ingame.digging;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using TMPro;

namespace QuateVia.ingame
{
	public class DiggingGame : BaseTrialGame
	{
		[Header("DiggingGame")]
		public GameObject prefabRockHitParticles;

		public DiggingGameSounds sounds;
		public DiggingGameAvatar avatarScript;
		public GameObject haloPrefab;
		public Sprite sparkSprite;
		public Blocks blocks;
		public BlockDigger digger;

		/// <summary>
		/// Builds a standalone level for testing: pseudo-random adaptation with six trials, at
		/// least three items, itemOccurs set to 1 and an item count multiplier of two, plus the
		/// shared feedback test settings.
		/// </summary>
		public override GameLevel GetLevelForTesting()
		{
			GameLevel testLevel = new GameLevel("DiggingGame");
			testLevel.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
			testLevel.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;

			testLevel.settings.adaptationSettings.minItems = 3;
			testLevel.settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 1);
			testLevel.adaptationSettings.itemCountMultiplier = 2;
			testLevel.settings.adaptationSettings.trialCount = 6;

			ApplyFeedbackTestSettings(testLevel);

			return testLevel;
		}

		protected override void Awake()
		{
			base.Awake();

			SelectTheme();
			// Scales the avatar by block width so a unit-sized avatar matches one block, then
			// lifts it by half a block height; e.g. 2 by 2 blocks double its scale and raise it by
			// 1.
			avatarScript.transform.localScale = avatarScript.gameObject.transform.localScale * blocks.Grid.BlockSize.x;
			avatarScript.transform.Translate(0, blocks.Grid.BlockSize.y / 2, 0);
			avatarScript.TrialItemFactory = trialItemFactory;
			blocks.Avatar = avatarScript;
		}

		protected override void Start()
		{
			base.Start();
			// The center starts one row above row 0, so the opening dig in WaitAtBeginning enters
			// row 0 from above.
			blocks.Center = new BlockGrid.Coordinate(-1, 0);
			StartCoroutine(WaitAtBeginning(1));
		}

		IEnumerator WaitAtBeginning(float seconds)
		{
			yield return new WaitForSeconds(seconds);

			var blockGroup = blocks.Grid.GetBlockGroup(blocks.Center.row + 1, blocks.Center.column);
			blocks.CreateForegroundBlock(blockGroup);

			// The opening dig is waited for in full before the instructions play and the first
			// trial starts.
			yield return StartCoroutine(digger.MoveThrough(blockGroup, DigStep.Down, true));
			PlayLevelInstructionsAndStartTrial(0.2f);
		}

		private void SelectTheme()
		{
			var timesPassed = PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed();
			// Cycles through themes by the number of times passed; with 3 themes and 4 passes the
			// index is 1.
			blocks.SelectedThemeIndex = timesPassed % blocks.Themes.Length;
		}

		/// <summary>
		/// Item blocks of the current trial, kept so the next GenerateTrial can recycle them.
		/// </summary>
		List<ItemBlock> currentTrialBlocks = new List<ItemBlock>(5);
		/// <summary>
		/// Trial objects of target items, exposed through TargetObjects so the item behaviour can
		/// change their text grey-out.
		/// </summary>
		List<BlockTrialObject> targetObjects = new List<BlockTrialObject>(5);

		/// <summary>
		/// Candidate positions relative to the center, in priority order: straight below, then the
		/// side neighbours, the diagonals below, two columns out on the same row and the next row,
		/// and finally the row two below from the middle outwards.
		/// </summary>
		private static readonly BlockGrid.Coordinate[] blockOffsets = new BlockGrid.Coordinate[] {
			new BlockGrid.Coordinate(1, 0),
			new BlockGrid.Coordinate(0, -1),
			new BlockGrid.Coordinate(0, 1),
			new BlockGrid.Coordinate(1, -1),
			new BlockGrid.Coordinate(1, 1),
			new BlockGrid.Coordinate(0, -2),
			new BlockGrid.Coordinate(0, 2),
			new BlockGrid.Coordinate(1, -2),
			new BlockGrid.Coordinate(1, 2),
			new BlockGrid.Coordinate(2, 0),
			new BlockGrid.Coordinate(2, -1),
			new BlockGrid.Coordinate(2, 1),
			new BlockGrid.Coordinate(2, -2),
			new BlockGrid.Coordinate(2, 2)
		};

		/// <summary>
		/// Walks blockOffsets in order and keeps positions that exist and whose background block is
		/// not yet dug, stopping at count; with everything undug and count 3 it returns the blocks
		/// below, left and right of the center. Throws InvalidOperationException when fewer than
		/// count qualify; at most 14 can.
		/// </summary>
		private List<Transform> GetSurroundingBlockGroups(int count, BlockGrid.Coordinate center)
		{
			List<Transform> surroundingBlockGroups = new List<Transform>(count);

			for (int i = 0; i < blockOffsets.Length; i++)
			{
				Transform blockGroup = blocks.Grid.GetBlockGroup(center.row + blockOffsets[i].row, center.column + blockOffsets[i].column);
				if (blockGroup != null)
				{
					BackgroundBlock backgroundBlock = blocks.GetBlock<BackgroundBlock>(blockGroup);
					if (backgroundBlock != null && !backgroundBlock.IsDigged)
					{
						surroundingBlockGroups.Add(blockGroup);
						if (surroundingBlockGroups.Count == count)
							break;
					}
				}
			}

			if (count > surroundingBlockGroups.Count)
				throw new InvalidOperationException
					($"Unable to fetch {count} blocks since only {surroundingBlockGroups.Count} are available!");

			return surroundingBlockGroups;
		}

		protected internal override List<TrialItem> GenerateTrial()
		{
			// Previous trial blocks are recycled and both lists cleared before new blocks are
			// created, so blocks from earlier trials do not pile up.
			foreach (var block in currentTrialBlocks)
			{
				block.Recycle();
			}

			currentTrialBlocks.Clear();
			targetObjects.Clear();

			trialItemFactory.ResetTrialItems();

			List<TrialItem> trialItems = activeTrial.Items;

			SetTrialInstruction();

			List<Transform> blockGroups = GetSurroundingBlockGroups(trialItems.Count, blocks.Center);
			List<TextMeshPro> itemTexts = new List<TextMeshPro>(trialItems.Count);
			for (int i = 0; i < trialItems.Count; i++)
			{
				Transform blockGroup = blockGroups[i];
				var item = trialItems[i];
				// Items and block groups are paired by index, so the first item goes into the
				// highest-priority free position, directly below the center when it is undug.
				BlockTrialObject trialObject = trialItemFactory.CreateItem(item) as BlockTrialObject;

				if (item.isTarget)
				{
					targetObjects.Add(trialObject);
				}

				ItemBlock itemBlock = blocks.CreateItemBlock(blockGroup);
				currentTrialBlocks.Add(itemBlock);
				trialObject.Block = itemBlock;

				var trialObjectText = trialObject.gameObject.GetComponentInChildren<TextMeshPro>();
				itemTexts.Add(trialObjectText);

				trialObject.transform.position = itemBlock.transform.position + Vector3.back; // move forward
				trialObject.transform.localScale = itemBlock.transform.localScale;
				// The collider is turned on so clicks can reach the MouseClickedEvent listener.
				trialObject.GetComponent<Collider2D>().enabled = true;

				// Removing before adding keeps a single ItemClicked listener when the same object
				// was registered earlier.
				trialObject.gameObject.RemoveEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
				trialObject.gameObject.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
			}

			// Runs after all texts are collected, so sizes are normalized across the whole trial
			// at once.
			ItemTextResizer.NormalizeTextSize(itemTexts);

			PlayTrialInstruction(0);

			return trialItems;
		}

		internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay)
		{
			// Items disappear no later than 0.3 s before digging ends and never later than delay;
			// e.g. DiggingDuration 1.2 and delay 2 give 0.9, doubled to 1.8 when the answer was
			// not correct on the first try and wrong feedback is on.
			float removeTime = Mathf.Min(digger.DiggingDuration - 0.3f, delay);
			if (trialResult != TrialResult.CorrectOnFirst && trialBehaviour.feedback.HasWrongTrialFeedback)
				removeTime *= 2;

			if (trialItemFactory != null)
			{
				List<BaseTrialObject> delayedTrialObjects = new List<BaseTrialObject>();

				for (int i = 0; i < trialItemFactory.activeTrialObjects.Count; i++)
				{
					var itemObject = trialItemFactory.activeTrialObjects[i];
					if (itemObject.gameObject.activeSelf)
					{
						// Inactive objects and POSTVIEW items are skipped; other items that are
						// not held back fade over 0.6 s at once.
						if (itemObject.Item == null || itemObject.Item.itemType != ItemType.POSTVIEW)
						{
							if (showCorrect && itemObject.Item != null && itemObject.Item.isTarget)
							{
								// give other items time to fade out before showing correct answer
								delayedTrialObjects.Add(itemObject);
							}
							else
							{
								FadeAndResetTrialItem(itemObject.gameObject, false, 0.6f, 0);
							}
						}
					}
				}

				if (delayedTrialObjects.Count > 0)
				{
					var ib = itemBehaviour as DiggingGameItemBehaviour;
					// Correct items stay until the digger stops or starts its final step onto the
					// clicked block, then fade over 0.3 s after removeTime.
					while (digger.IsActive && !ib.IsDiggingLastBlock)
						yield return null;

					foreach (var itemObject in delayedTrialObjects)
						FadeAndResetTrialItem(itemObject.gameObject, false, 0.3f, removeTime);
				}
			}

			// The caller is held for removeTime in either branch, after any wait for the digger.
			yield return new WaitForSeconds(removeTime);
		}

		protected override IEnumerator PlayEndingAnimationRoutine()
		{
			// levelAnimPlaying includes the digger, so the ending cinematic starts only after
			// digging stops.
			while (trialBehaviour.trialAnimPlaying || levelAnimPlaying)
				yield return null;

			yield return StartCoroutine(GetComponent<DiggingGameCinematic>().EndCinematic(this));
		}

		internal override bool levelAnimPlaying
		{
			get
			{
				// Reads true while the digger is active even if the stored flag was cleared;
				// setting it only changes the stored base flag.
				return base.levelAnimPlaying || digger.IsActive;
			}

			set
			{
				base.levelAnimPlaying = value;
			}
		}

		public IList<BlockTrialObject> TargetObjects
		{
			get { return targetObjects; }
		}
	}
}
