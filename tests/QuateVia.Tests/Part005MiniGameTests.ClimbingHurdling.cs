// Part 005, the rule of the climbing game (ingame/climbinggame) and of the hurdle race
// (ingame/hurdling), through the game's own components on the engine stand-in.
using System.Collections.Generic;
using System.Reflection;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.ingame;
using QuateVia.ingame.climbinggame;
using QuateVia.ingame.hurdling;
using QuateVia.levels;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
	public partial class Part005MiniGameTests
	{
		// The climbing game without the level start of its Awake, and disabled, so that Start and
		// Update never run while its coroutines (the climb) do.
		private sealed class ClimbingGameAtRest : ClimbingGame
		{
			protected override void Awake() => enabled = false;
		}

		[Fact]
		public void ClimbingGame_AWrongStoneIsLetGoAfterAFifthOfASecond_OnlyARightFirstTryMakesTheRobotClimb()
		{
			EngineLoop.Reset();
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			void Set(object target, string field, object value) => target.GetType().GetField(field, member).SetValue(target, value);
			var level = new GameObject("ClimbingGame");
			ClimbingGame game = level.AddComponent<ClimbingGameAtRest>();
			var avatar = new GameObject("Player");
			avatar.SetActive(false);
			typeof(BaseAvatar).GetField("animator", member).SetValue(avatar.AddComponent<PlayerAvatar>(), avatar.AddComponent<Animator>());
			avatar.AddComponent<EyeFollower>();
			typeof(BaseTrialGame).GetField("currentPlayerAvatar", member).SetValue(game, avatar.GetComponent<PlayerAvatar>());
			typeof(BaseTrialGame).GetField("lookedForPlayer", member).SetValue(game, true);
			var factory = new GameObject("Factory");
			factory.SetActive(false);
			game.trialItemFactory = factory.AddComponent<SpriteItemFactory>();
			typeof(ItemFactory).GetProperty("activeTrialObjects").SetValue(game.trialItemFactory, new List<BaseTrialObject>());
			// The robot at the origin with its four limbs and wires; rocks around it.
			var robotObject = new GameObject("Robot");
			robotObject.SetActive(false);
			Climber robot = robotObject.AddComponent<Climber>();
			robotObject.AddComponent<Rigidbody>();
			Set(robot, "body", new GameObject("Body").transform);
			foreach (string limb in new[] { "monkeyLeftHand", "monkeyRightHand", "monkeyLeftLeg", "monkeyRightLeg" })
				Set(robot, limb, new GameObject(limb).transform);
			Set(robot, "wireModel", new GameObject("Wire", typeof(LineRenderer)));
			Set(robot, "shadowWireModel", new GameObject("Shadow", typeof(LineRenderer)));
			robot.GameModule = game;
			game.monkeyRobot = robot;
			robotObject.SetActive(true);
			var rocks = new List<GameObject>();
			typeof(ClimbingGame).GetField("rocks", member).SetValue(game, rocks);
			Transform Rock(float x, float y)
			{
				rocks.Add(new GameObject("Rock1") { transform = { position = new Vector3(x, y, 0f) } });
				return rocks[rocks.Count - 1].transform;
			}
			Transform held = Rock(-1f, 2f);
			Call(robot, "GrabClimbTarget", held, -1);
			Transform Hand(int quadrant) => (Transform)Call(robot, "GetLimbTarget", quadrant);
			ClimbTrialObject Stone(Transform rock, bool target)
			{
				// A stone of the trial on its rock, with the pieces it breaks into; with no game running
				// and no event dispatcher it counts as not clickable, so each target is the last left.
				var stoneObject = new GameObject("Stone");
				stoneObject.SetActive(false);
				stoneObject.transform.position = rock.position;
				ClimbTrialObject stone = stoneObject.AddComponent<ClimbTrialObject>();
				stone.m_backSpriteRenderer = stoneObject.GetComponent<SpriteRenderer>();
				Set(stone, "hilighter", stoneObject.AddComponent<SpriteItemHighlighter>());
				foreach (string part in new[] { "crackedPart1", "crackedPart2" })
					Set(stone, part, new GameObject(part, typeof(Rigidbody2D)).AddComponent<SpriteRenderer>());
				Set(stone, "breakEffect", new GameObject("Break").AddComponent<ParticleSystem>());
				stone.Item = new TrialItem("a", "a") { isTarget = target };
				stone.GameModule = game;
				stoneObject.AddComponent<ClimbTarget>().AttachedRock = rock;
				game.trialItemFactory.activeTrialObjects.Add(stone);
				return stone;
			}
			void Steps(float seconds) => EngineLoop.Run(Mathf.CeilToInt(seconds / EngineLoop.FrameTime));

			// A wrong stone: the hand reaches for its rock, the stone breaks, and a fifth of a second
			// later the hand is back on the rock it held.
			game.trialResult = TrialResult.Wrong;
			ClimbTrialObject wrong = Stone(Rock(-2f, 4f), false);
			game.ItemSelected(wrong, false);
			Assert.Equal(wrong.GetComponent<ClimbTarget>().AttachedRock, Hand(0));
			Assert.True(wrong.Falling);
			Steps(0.25f);
			Assert.Same(held, Hand(0));
			// The right stone after it is kept, but the robot climbs no higher.
			Transform right = Rock(2f, 3f);
			game.ItemSelected(Stone(right, true), true);
			Steps(0.25f);
			Assert.Same(right, Hand(1));
			Assert.False(robot.IsClimbing());
			// Right at the first try: the robot climbs three steps, the level waiting on it; the left
			// hand moves up from its rock.
			game.trialResult = TrialResult.CorrectOnFirst;
			game.ItemSelected(Stone(Rock(-2f, -1f), true), true);
			Assert.True(robot.IsClimbing());
			Assert.True((bool)typeof(BaseTrialGame).GetProperty("levelAnimPlaying", member).GetValue(game));
			Steps(5f);
			Assert.False((bool)typeof(BaseTrialGame).GetProperty("levelAnimPlaying", member).GetValue(game));
			Assert.True(Hand(0).position.y > held.position.y);
		}

		[Fact]
		public void HurdlingGame_AfterAWrongAnswerTheRunnerKnocksTheHurdleDown_AfterARightFirstTryItJumps()
		{
			EngineLoop.Reset();
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			// The race, its player runner in lane 0 and two hurdles of that lane, kept inactive: the
			// runner is moved frame by frame as the race moves it.
			var level = new GameObject("HurdlingGame");
			level.SetActive(false);
			HurdlingGame game = level.AddComponent<HurdlingGame>();
			typeof(HurdlingGame).GetField("raceState", member).SetValue(game, HurdlingGame.RaceState.Running);
			var runnerObject = new GameObject("Runner");
			runnerObject.SetActive(false);
			Runner runner = runnerObject.AddComponent<Runner>();
			typeof(Runner).GetProperty("Animator").SetValue(runner, runnerObject.AddComponent<Animator>());
			typeof(Runner).GetField("facialExpressions", member).SetValue(runner, runnerObject.AddComponent<NewAvatarExpressions>());
			typeof(Runner).GetField("shadowTransform", member).SetValue(runner, new GameObject("Shadow").transform);
			runner.GameModule = game;
			runner.Index = 0;
			runner.Speed = 1f;
			runner.SpeedMul = 1.8f;
			runner.State = Runner.RunnerState.Running;
			Hurdle Hurdle(float x)
			{
				var hurdleObject = new GameObject("Hurdle");
				hurdleObject.SetActive(false);
				hurdleObject.transform.position = new Vector3(x, 0f, 0f);
				Hurdle hurdle = hurdleObject.AddComponent<Hurdle>();
				Rigidbody body = hurdleObject.AddComponent<Rigidbody>();
				body.isKinematic = true;
				typeof(Hurdle).GetField("body", member).SetValue(hurdle, body);
				typeof(Hurdle).GetField("ownCollider", member).SetValue(hurdle, hurdleObject.AddComponent<BoxCollider>());
				typeof(Hurdle).GetField("hitParticles", member).SetValue(hurdle, hurdleObject.AddComponent<ParticleSystem>());
				return hurdle;
			}
			Hurdle first = Hurdle(1f), second = Hurdle(6f);
			var hurdles = new List<Hurdle> { first, second };
			float RunWhile(Runner.RunnerState state)
			{
				for (int frame = 0; frame < 500 && runner.State == state; frame++)
					runner.UpdateRunner(0.02f, hurdles, 1f);
				return runner.transform.position.x;
			}

			// A wrong answer: no jump; 0.4 ahead the hurdle falls and the runner stumbles.
			game.trialResult = TrialResult.Wrong;
			Assert.InRange(1f - RunWhile(Runner.RunnerState.Running), 0f, 0.4f + 0.036f);
			Assert.Equal(Runner.RunnerState.HittingHurdle, runner.State);
			Assert.True(first.FallenDown);
			Assert.False(first.GetComponent<Rigidbody>().isKinematic);
			RunWhile(Runner.RunnerState.HittingHurdle);
			Assert.Equal(1f, runner.Speed);
			// Right at the first try: the runner jumps between 1.25 and 0.6 before the hurdle, which
			// stays standing.
			game.trialResult = TrialResult.CorrectOnFirst;
			Assert.InRange(6f - RunWhile(Runner.RunnerState.Running), 0.6f, 1.25f + 0.036f);
			Assert.Equal(Runner.RunnerState.Jumping, runner.State);
			Assert.True(second.Ignore);
			Assert.False(second.FallenDown);
		}
	}
}
