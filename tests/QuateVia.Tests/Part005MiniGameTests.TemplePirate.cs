// Part 005, the rule of the temple game (ingame/TempleGame) and of the pirate game (PirateGame),
// through the game's own components on the engine stand-in.
using System.Collections.Generic;
using System.Reflection;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.ingame;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
	public partial class Part005MiniGameTests
	{
		// The temple game without the level start of its Awake, and disabled, so that Start and
		// Update never run while its coroutines (the answer animations) do.
		private sealed class TempleGameAtRest : TempleGame
		{
			protected override void Awake() => enabled = false;
		}

		// The player's avatar without its model: only its eyes are turned.
		private sealed class TempleGamePlayer : PlayerAvatar
		{
			protected override void Awake() { }
		}

		[Fact]
		public void TempleGame_ARightSymbolTakesThePlayerToItsTile_JumpingBeyondADiagonalStep_AWrongOnesTileFalls()
		{
			EngineLoop.Reset();
			// The wait after a wrong answer is a game setting.
			if (GameSettings.generalSettings == null)
				GameSettings.LoadSettings(GameID.Ekapeli_NEWADVENT);
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			var level = new GameObject("TempleGame");
			level.SetActive(false);
			TempleGame game = level.AddComponent<TempleGameAtRest>();
			void Set(string field, object value) => typeof(TempleGame).GetField(field, member).SetValue(game, value);
			int Get(string field) => (int)typeof(TempleGame).GetField(field, member).GetValue(game);
			// A floor of 5 x 5 tiles built by the game itself; the player on the middle one.
			var tilePrefab = new GameObject("Tile");
			tilePrefab.SetActive(false);
			Transform mesh = new GameObject("Mesh", typeof(MeshRenderer)).transform;
			mesh.SetParent(tilePrefab.transform, false);
			tilePrefab.AddComponent<TempleTile>().tileMesh = mesh;
			Set("tilePrefabs", new[] { tilePrefab });
			Set("tileHolder", new GameObject("Tiles").transform);
			Set("mapSizeInTiles", 5);
			typeof(TempleGame).GetMethod("GenerateTileMap", member).Invoke(game, null);
			var tiles = (List<TempleTile>)typeof(TempleGame).GetField("tiles", member).GetValue(game);
			Set("currentPlayerX", 2); Set("currentPlayerY", 2); Set("lastPlayerX", 2); Set("lastPlayerY", 2);
			Set("newGoalTimer", 9);
			Set("unusableTilesSpread", AnimationCurve.Constant(0f, 1f, 0f));
			Set("playerJumpCurve", AnimationCurve.Linear(0f, 0f, 1f, 0f));
			Transform wrapper = new GameObject("PlayerWrapper").transform;
			wrapper.position = tiles[12].OriginalPos;
			Set("playerWrapper", wrapper);
			var adjusterObject = new GameObject("Avatar");
			adjusterObject.SetActive(false);
			AvatarAnimationAdjuster adjuster = adjusterObject.AddComponent<AvatarAnimationAdjuster>();
			adjuster.facingTarget = new GameObject("Facing").transform;
			Set("avatarAdjuster", adjuster);
			Animator animator = adjusterObject.AddComponent<Animator>();
			Set("avatarAnimator", animator);
			Light light = new GameObject("Light").AddComponent<Light>();
			Set("dynamicLight", light);
			var player = new GameObject("Player");
			player.SetActive(false);
			player.AddComponent<TempleGamePlayer>().enabled = false;
			player.AddComponent<EyeFollower>().enabled = false;
			player.SetActive(true);
			typeof(BaseTrialGame).GetField("currentPlayerAvatar", member).SetValue(game, player.GetComponent<PlayerAvatar>());
			typeof(BaseTrialGame).GetField("lookedForPlayer", member).SetValue(game, true);
			var trialsObject = new GameObject("Trials");
			trialsObject.SetActive(false);
			typeof(BaseTrialGame).GetField("_trialBehaviour", member).SetValue(game, trialsObject.AddComponent<BaseTrialBehaviour>());
			level.SetActive(true);
			bool LevelAnim() => (bool)typeof(BaseTrialGame).GetProperty("levelAnimPlaying", member).GetValue(game);
			void Steps(float seconds) => EngineLoop.Run(Mathf.CeilToInt(seconds / EngineLoop.FrameTime));
			int jump = Animator.StringToHash("JumpTrigger");

			// A right symbol a diagonal step away: the light flashes green, the player walks there.
			game.PlayCorrectAnswerAnim(null, tiles[18].transform.position);
			Assert.True(LevelAnim());
			Assert.Equal(Color.green, light.color);
			Steps(0.9f);
			Assert.Equal((3, 3, 2, 2), (Get("currentPlayerX"), Get("currentPlayerY"), Get("lastPlayerX"), Get("lastPlayerY")));
			Assert.Equal(new Vector3(1f, wrapper.position.y, 1f), adjuster.targetPosition);
			Assert.False(animator.GetBool(jump));
			Steps(2.5f);
			Assert.False(LevelAnim());
			// Two tiles sideways: the player jumps, the wrapper carried onto the tile.
			game.PlayCorrectAnswerAnim(null, tiles[16].transform.position);
			Steps(0.9f);
			Assert.True(animator.GetBool(jump));
			Assert.False(adjuster.enabled);
			Steps(1.1f);
			Assert.Equal(new Vector3(-1f, tiles[12].OriginalPos.y, 1f), wrapper.position);
			Assert.True(adjuster.enabled);
			Steps(1.5f);
			Assert.False(LevelAnim());
			Assert.Equal((1, 3, 3, 3), (Get("currentPlayerX"), Get("currentPlayerY"), Get("lastPlayerX"), Get("lastPlayerY")));

			// A wrong symbol: a red flash, the avatar steps toward it, its tile falls and the avatar
			// backs to its own tile, the trial waiting on it.
			TempleTile wrongTile = tiles[12];
			game.PlayWrongAnswerAnim(null, wrongTile.transform.position, wrongTile);
			Assert.True(game.trialBehaviour.trialAnimPlaying);
			Assert.Equal(Color.red, light.color);
			Steps(0.6f);
			Assert.Equal(new Vector3(0f, wrapper.position.y, 0f), adjuster.targetPosition);
			Steps(0.3f);
			Assert.False(wrongTile.Usable);
			Assert.True(wrongTile.TargetY <= wrongTile.TileHeight - 3f);
			Assert.Equal(new Vector3(-1f, 0f, 1f), adjuster.targetPosition);
			Assert.Equal((1, 3), (Get("currentPlayerX"), Get("currentPlayerY")));
			Steps(GameSettings.generalSettings.defaultWaitAfterWrong + 1.1f);
			Assert.False(game.trialBehaviour.trialAnimPlaying);
		}
	}
}
