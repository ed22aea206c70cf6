// Part 005, the rule of the temple game (ingame/TempleGame) and of the pirate game (PirateGame),
// through the game's own components on the engine stand-in.
using System.Collections.Generic;
using System.Reflection;
using QuateVia.adaptation;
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

		// The pirate game without the level start of its Awake, and disabled, so that Start and
		// Update never run while its coroutines (the cinematics) do.
		private sealed class PirateGameAtRest : PirateGame
		{
			protected override void Awake() => enabled = false;
		}

		[Fact]
		public void PirateGame_ARightBalloonIsShotDown_AtAWrongOneTheCannonMisfiresAndTheBalloonShootsBack()
		{
			EngineLoop.Reset();
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			Transform Part(Transform parent, string name, params System.Type[] components)
			{
				var part = new GameObject(name, components);
				part.transform.SetParent(parent, false);
				return part.transform;
			}
			var level = new GameObject("PirateGame");
			level.SetActive(false);
			PirateGame game = level.AddComponent<PirateGameAtRest>();
			game.activeTrial = new Trial();
			var parts = new GameObject("Parts");
			parts.SetActive(false);
			BaseTrialBehaviour trials = parts.AddComponent<BaseTrialBehaviour>();
			typeof(BaseTrialBehaviour).GetProperty("feedback").SetValue(trials, new BaseTrialBehaviour.Feedback { wrong = TrialWrongFeedback.DisableAnswer });
			typeof(BaseTrialGame).GetField("_trialBehaviour", member).SetValue(game, trials);
			game.trialItemFactory = parts.AddComponent<PirateGameItemFactory>();
			typeof(ItemFactory).GetProperty("activeTrialObjects").SetValue(game.trialItemFactory, new List<BaseTrialObject>());
			PirateGameItemBehaviour items = parts.AddComponent<PirateGameItemBehaviour>();
			typeof(BaseBehaviour).GetField("baseModule", member).SetValue(items, game);
			typeof(BaseTrialGame).GetField("_itemBehaviour", member).SetValue(game, items);

			// The cannon with its carriage, tube, wheels and effects, its rope in the avatar's hand,
			// shooting cannonballs that land in half a second.
			var cannonObject = new GameObject("Cannon", typeof(Animation));
			cannonObject.SetActive(false);
			Transform cannonParts = cannonObject.transform;
			Transform tube = Part(Part(cannonParts, "Carriage"), "Cannon Tube");
			foreach (string effect in new[] { "Smoke Ring Effect", "Fire Effect" })
				Part(tube, effect, typeof(ParticleSystem));
			foreach (string effect in new[] { "Drag Effect Right Wheel", "Drag Effect Left Wheel", "Dust Puff Effect", "Fail Effect" })
				Part(cannonParts, effect, typeof(ParticleSystem));
			Part(Part(cannonParts, "Drag Effect Tail", typeof(ParticleSystem)), "Drag Dust Cloud", typeof(ParticleSystem));
			Part(cannonParts, "Right Wheel");
			Part(cannonParts, "Left Wheel");
			Shooter gun = Part(cannonParts, "Gun", typeof(Shooter)).GetComponent<Shooter>();
			gun.projectile = new GameObject("Cannonball", typeof(ExplodingProjectile));
			typeof(Shooter).GetField("projectileFlightDuration", member).SetValue(gun, 0.5f);
			game.cannon = cannonObject.AddComponent<Cannon>();
			game.cannon.firingFailParticleEffect = cannonParts.Find("Fail Effect").GetComponent<ParticleSystem>();
			game.cannon.rope = parts.AddComponent<CannonFiringRope>();
			Animator avatar = parts.AddComponent<Animator>();
			typeof(CannonFiringRope).GetField("avatarAnimator", member).SetValue(game.cannon.rope, avatar);
			cannonObject.SetActive(true);

			// A balloon up in the sky with its word, the part that explodes, and a bow that shoots
			// arrows back at the cannon.
			var arrow = new GameObject("Arrow", typeof(Animation));
			Part(arrow.transform, "Fire Effect", typeof(ParticleSystem));
			arrow.AddComponent<Arrow>();
			HotAirBalloon Balloon(float x, bool target)
			{
				var balloonObject = new GameObject("HotAirBalloon", typeof(BoxCollider));
				balloonObject.SetActive(false);
				balloonObject.transform.position = new Vector3(x, 10f, 20f);
				Part(balloonObject.transform, "Text", typeof(TMPro.TextMeshPro));
				BalloonExploder exploder = Part(balloonObject.transform, "Balloon", typeof(MeshRenderer), typeof(BalloonExploder)).GetComponent<BalloonExploder>();
				exploder.balloonRenderer = exploder.GetComponent<MeshRenderer>();
				exploder.explosionEffectPrefab = new GameObject("Explosion").AddComponent<ParticleSystem>();
				Shooter bow = Part(balloonObject.transform, "Bow", typeof(Shooter)).GetComponent<Shooter>();
				bow.projectile = arrow;
				bow.targetAreas = new[] { new Shooter.ShootingArea(Vector3.zero, 0f, 0f) };
				HotAirBalloon balloon = balloonObject.AddComponent<HotAirBalloon>();
				balloon.exploder = exploder;
				balloonObject.AddComponent<PirateTrialObject>();
				balloonObject.SetActive(true);
				balloon.Item = new TrialItem("kala", "kala") { isTarget = target };
				game.trialItemFactory.activeTrialObjects.Add(balloonObject.GetComponent<TrialObject>());
				return balloon;
			}
			HotAirBalloon right = Balloon(-3f, true), wrong = Balloon(3f, false);
			level.SetActive(true);
			bool LevelAnim() => (bool)typeof(BaseTrialGame).GetProperty("levelAnimPlaying", member).GetValue(game);
			void Click(HotAirBalloon balloon, bool correct) => typeof(PirateGame).GetMethod("HandleBalloonClicked", member).Invoke(game, new object[] { balloon, correct });
			void Steps(float seconds) => EngineLoop.Run(Mathf.CeilToInt(seconds / EngineLoop.FrameTime));

			// A wrong balloon in the running trial: the avatar pulls the rope but the cannon
			// misfires; after the taunt an arrow flies from the balloon to the cannon.
			void TrialState(BaseTrialBehaviour.TrialState state) => typeof(BaseTrialBehaviour).GetField("_trialState", member).SetValue(trials, state);
			TrialState(BaseTrialBehaviour.TrialState.Active);
			Click(wrong, false);
			Assert.True(LevelAnim());
			Steps(0.9f);
			Assert.True(avatar.GetBool(Animator.StringToHash("Fire")));
			Assert.True(game.cannon.firingFailParticleEffect.isPlaying);
			Steps(1.2f);
			Assert.False(LevelAnim());
			Arrow shot = Assert.Single(Object.FindObjectsOfType<Arrow>(), a => a.IsFlying);
			Steps(3.2f);
			Assert.False(shot.IsFlying);
			Assert.Equal(Vector3.zero, shot.transform.position);
			Assert.False(wrong.isHit);
			Assert.Contains(wrong.GetComponent<TrialObject>(), game.trialItemFactory.activeTrialObjects);

			// The right balloon, which ended the trial: the other balloons leave it at once, the
			// cannon fires and its ball brings the balloon down.
			TrialState(BaseTrialBehaviour.TrialState.Ending);
			Click(right, true);
			Assert.True(LevelAnim());
			Assert.DoesNotContain(wrong.GetComponent<TrialObject>(), game.trialItemFactory.activeTrialObjects);
			Steps(1.5f);
			Assert.True(tube.Find("Fire Effect").GetComponent<ParticleSystem>().isPlaying);
			Assert.True(right.isHit);
			Steps(0.3f);
			Assert.False(LevelAnim());
			Assert.True(right.transform.position.y < 0f);
		}
	}
}
