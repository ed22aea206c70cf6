// Part 005, the rule of the rocket game (the boost a first-try answer pumps in, draining while a
// trial runs) and of the shooting range game (the throw at a clicked item), through the game's own
// components on the engine stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.rocketgame;
using QuateVia.ingame.shootingrangegame;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
	public partial class Part005MiniGameTests
	{
		// The running game whose state the trial games' Update reads first.
		private sealed class RocketGameHost : Game
		{
			public override void ActivateModule(SceneName moduleType, bool force = false) { }
			void Awake() { _instance = this; }
		}

		[Fact]
		public void RocketGame_AFirstTryAnswerStopsTheDrainAndPumpsInAFifth_UpToTwoBars_OtherAnswersLeaveItDraining()
		{
			EngineLoop.Reset();
			new GameObject("Game").AddComponent<RocketGameHost>();
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			// The game with its two boost bars and their patterns, kept inactive, its level marked as
			// ending so that only the game's own frame work runs, the pump animation left out; the
			// boost as Start sets it, a fifth a right answer and 0.3 to begin with, and a drain rate
			// (Start's comes from the trials left) of 0.1 a second.
			var level = new GameObject("RocketGame");
			level.SetActive(false);
			RocketGame game = level.AddComponent<RocketGame>();
			FieldInfo levelState = typeof(BaseTrialGame).GetField("_levelState", member);
			levelState.SetValue(game, Enum.Parse(levelState.FieldType, "Ending"));
			typeof(RocketGame).GetField("isPumping", member).SetValue(game, false);
			Image main = level.AddComponent<Image>(), extra = new GameObject("Extra").AddComponent<Image>();
			typeof(RocketGame).GetField("boostMeterFill", member).SetValue(game, main);
			typeof(RocketGame).GetField("boostMeterFillExtra", member).SetValue(game, extra);
			foreach (string pattern in new[] { "fillPattern", "fillPattern2", "fillPatternExtra", "fillPatternExtra2" })
				typeof(RocketGame).GetField(pattern, member).SetValue(game, new GameObject(pattern).AddComponent<RawImage>());
			typeof(RocketGame).GetField("boostPerCorrectAnswer", member).SetValue(game, 0.2f);
			typeof(RocketGame).GetField("boostDecaySpeed", member).SetValue(game, 0.1f);
			game.SetBoostValue(0.3f);
			void Seconds(float seconds)
			{
				for (int frame = 0; frame < Mathf.RoundToInt(seconds / EngineLoop.FrameTime); frame++)
				{
					EngineLoop.Step();
					Call(game, "Update");
				}
			}
			float Boost() => (float)typeof(RocketGame).GetField("boostAmount", member).GetValue(game);
			void TrialEnds(TrialResult result)
			{
				game.trialResult = result;
				Call(game, "OnTrialEnding");
			}

			// While a trial is active the boost drains.
			Call(game, "OnTrialActive");
			Seconds(0.5f);
			Assert.Equal(0.25f, Boost(), 4);
			// A wrong trial adds nothing and the drain goes on.
			TrialEnds(TrialResult.Wrong);
			Seconds(0.5f);
			Assert.Equal(0.2f, Boost(), 4);
			// Right on the first try: a fifth more, and the drain stops until the next trial.
			TrialEnds(TrialResult.CorrectOnFirst);
			Seconds(0.5f);
			Assert.Equal(0.4f, Boost(), 4);
			Assert.Equal(0.4f, main.fillAmount, 4);
			Assert.Equal(0f, extra.fillAmount);
			// Above one bar the extra bar fills; the boost stops at two full bars.
			game.SetBoostValue(1.9f);
			TrialEnds(TrialResult.CorrectOnFirst);
			Seconds(0.1f);
			Assert.Equal(2f, Boost(), 4);
			Assert.Equal(1f, main.fillAmount);
			Assert.Equal(1f, extra.fillAmount);
			// The next trial drains it again, down to nothing and no further.
			Call(game, "OnTrialActive");
			game.SetBoostValue(0.05f);
			Seconds(1f);
			Assert.Equal(0f, Boost());
		}
		// The game with no level to set up on waking: only its own throw and fade rules run.
		private sealed class ShootingRangeGameWithoutLevel : ShootingRangeGame
		{
			protected override void Awake() { }
		}

		[Fact]
		public void ShootingRange_TheThrowAtAClickedWordMissesADistractor_ThenItsPlateTurnsAwayBeforeTheNextTrial_ATargetIsHit()
		{
			EngineLoop.Reset();
			const BindingFlags member = BindingFlags.Instance | BindingFlags.NonPublic;
			// The avatar, kept inactive, with its hand, animator and pool of balls, each ball's model
			// with its collider.
			var avatarObject = new GameObject("Avatar");
			avatarObject.SetActive(false);
			PlayerAvatar avatar = avatarObject.AddComponent<PlayerAvatar>();
			typeof(BaseAvatar).GetField("rightHandBone", member).SetValue(avatar, new GameObject("Hand"));
			ShootingAvatar thrower = avatarObject.AddComponent<ShootingAvatar>();
			typeof(ShootingAvatar).GetField("avatar", member).SetValue(thrower, avatar);
			typeof(ShootingAvatar).GetField("animator", member).SetValue(thrower, avatarObject.AddComponent<Animator>());
			var ball = new GameObject("Ball");
			ball.SetActive(false);
			ball.AddComponent<Rigidbody>();
			ball.AddComponent<ThrownObject>().hitParticles = new GameObject("Sparks");
			new GameObject("Model", typeof(SphereCollider), typeof(MeshRenderer)).transform.SetParent(ball.transform);
			thrower.throwedItemPrefab = ball;
			ObjectPool.CreatePool(ball, 4);
			// The game, disabled so that no level starts, its item factory and behaviours kept
			// inactive; the level gives wrong-answer feedback.
			var items = new GameObject("Items");
			items.SetActive(false);
			var level = new GameObject("ShootingRangeGame");
			level.SetActive(false);
			ShootingRangeGame game = level.AddComponent<ShootingRangeGameWithoutLevel>();
			game.enabled = false;
			game.shootingAvatar = thrower;
			game.trialItemFactory = items.AddComponent<ShootingRangeItemFactory>();
			typeof(ItemFactory).GetProperty("activeTrialObjects").SetValue(game.trialItemFactory, new List<BaseTrialObject>());
			ShootingRangeItemBehaviour clicks = items.AddComponent<ShootingRangeItemBehaviour>();
			BaseTrialBehaviour trials = items.AddComponent<BaseTrialBehaviour>();
			typeof(BaseTrialBehaviour).GetProperty("feedback").SetValue(trials, new BaseTrialBehaviour.Feedback { wrong = TrialWrongFeedback.DisableAnswer, correct = TrialCorrectFeedback.None });
			typeof(BaseTrialGame).GetField("_trialBehaviour", member).SetValue(game, trials);
			typeof(BaseTrialGame).GetField("_itemBehaviour", member).SetValue(game, clicks);
			level.SetActive(true);
			// Two words on plates turned into view.
			ShootingTrialObject Plate(string word, bool target)
			{
				var plateObject = new GameObject(word);
				plateObject.SetActive(false);
				RotatingItem rotating = plateObject.AddComponent<RotatingItem>();
				rotating.plate = new GameObject("Plate", typeof(Rigidbody));
				rotating.plate.transform.SetParent(plateObject.transform);
				new GameObject("Target", typeof(WispTarget)).transform.SetParent(plateObject.transform);
				ShootingTrialObject trialObject = rotating.trialObject = plateObject.AddComponent<ShootingTrialObject>();
				trialObject.rotatingItem = rotating;
				trialObject.Item = new TrialItem(word, word) { isTarget = target };
				game.trialItemFactory.SetTrialItemParent(plateObject.transform, true, true);
				plateObject.SetActive(true);
				plateObject.transform.rotation = Quaternion.identity;
				return trialObject;
			}
			ShootingTrialObject talo = Plate("talo", true), auto = Plate("auto", false);
			PropertyInfo levelAnimPlaying = typeof(BaseTrialGame).GetProperty("levelAnimPlaying", member);
			void Seconds(float seconds)
			{
				for (int frame = 0; frame < Mathf.RoundToInt(seconds / EngineLoop.FrameTime); frame++)
					EngineLoop.Step();
			}
			// A click on a word: the game fades the clicked item, throwing a ball at it first.
			ThrownObject Click(ShootingTrialObject plate)
			{
				List<GameObject> before = ball.GetSpawned();
				typeof(ShootingRangeItemBehaviour).GetProperty("LastClickedTrialObject").SetValue(clicks, plate);
				Call(game, "FadeAndResetTrialItem", plate.gameObject, false, 0.6f, 0f);
				typeof(ShootingRangeItemBehaviour).GetProperty("LastClickedTrialObject").SetValue(clicks, null);
				Seconds(0.3f);
				return ball.GetSpawned().Except(before).Single().GetComponent<ThrownObject>();
			}

			// The ball thrown at the distractor is let go unable to hit.
			levelAnimPlaying.SetValue(game, true);
			ThrownObject miss = Click(auto);
			Assert.False(miss.expectingHit);
			Assert.False(miss.transform.Find("Model").GetComponent<Collider>().enabled);
			// No new trial while the throw and the plate's turn last.
			var refused = Assert.Throws<TargetInvocationException>(() => Call(game, "GenerateTrial"));
			Assert.IsType<InvalidOperationException>(refused.InnerException);
			// Then the plate turns away and goes back to the pool, and the level goes on.
			Seconds(1.5f);
			Assert.Equal(RotatingItem.RotationPosition.HIDDEN, auto.rotatingItem.CurrentRotation);
			Assert.Equal(((ItemFactory)game.trialItemFactory).ItemsPoolHolder, auto.transform.parent);
			Assert.Equal(new BaseTrialObject[] { talo }, game.trialItemFactory.activeTrialObjects);
			Assert.False((bool)levelAnimPlaying.GetValue(game));
			// The ball thrown at the target is let go to hit it.
			ThrownObject hit = Click(talo);
			Assert.True(hit.expectingHit);
			Assert.True(hit.transform.Find("Model").GetComponent<Collider>().enabled);
		}
	}
}
