// Part 005, the rule of the demos (JoinDemo, BlendingDemo, MinimalPairDemo, AnimationCutsceneDemo:
// what each shows and plays in which order, and when it lets the level go on), through the game's
// own components on the engine stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using QuateVia.adaptation;
using QuateVia.adventuremap.conversation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.demo;
using QuateVia.levels;
using QuateVia.sound;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
	public partial class Part005MiniGameTests
	{
		// Sound files the stand-in reads as one second long, in a resource list of their own read
		// before the game's; gives the folder to put back afterwards.
		private static string DemosSounds(string name, params string[] sounds)
		{
			string dir = Path.Combine(Path.GetTempPath(), "quatevia-" + name + "-" + Environment.ProcessId);
			Directory.CreateDirectory(Path.Combine(dir, "sound"));
			File.WriteAllLines(Path.Combine(dir, "resources.txt"), sounds.Select(s => "sound/" + s + ".wav"));
			foreach (string sound in sounds)
				File.WriteAllBytes(Path.Combine(dir, "sound", sound + ".wav"), new byte[0]);
			string resources = Environment.GetEnvironmentVariable("UNITY_STANDIN_RESOURCES");
			Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", dir + Path.PathSeparator + resources);
			ResourceList.ForceInit();
			return resources;
		}

		// The sounds the engine starts, each once, by name: a source that starts playing, or plays
		// another clip or the same one from the start again.
		private static void DemosHeard(BaseSoundEngine engine, List<string> heard, Dictionary<AudioSource, (AudioClip, float)> playing)
		{
			foreach (AudioSource source in engine.GetComponents<AudioSource>())
			{
				bool known = playing.TryGetValue(source, out var before);
				if (source.isPlaying && (!known || before.Item1 != source.clip || before.Item2 > source.time))
					heard.Add(Path.GetFileNameWithoutExtension(source.clip.name));
				if (source.isPlaying)
					playing[source] = (source.clip, source.time);
				else
					playing.Remove(source);
			}
		}

		[Fact]
		public void JoinDemo_ThePartsAppearAndSoundOneByOne_ThenJoinIntoTheWord_ReplayShowsItAgain_NextGoesOnToTheBalloonDemo()
		{
			string resources = DemosSounds("joindemo", "ka", "la", "kala");
			try
			{
				// One word of two parts; the scene's buttons start hidden, the effect is a plain object.
				GameObject buttons = null;
				GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<JoinDemo>(SceneName.TrialScene_Demo, game =>
				{
					Part005IngameTests.SetItemPrefab(game.gameObject.AddComponent<SpriteItemFactory>(), Resources.Load<SpriteTrialObject>("ItemObject"));
					game.appearEffect = new GameObject("Effect");
					game.buttons = buttons = new GameObject("Buttons");
					buttons.SetActive(false);
				}), "#Join:1\ntemplate: JoinDemo\nsoundFolder: sound\ncontent:\nka,la\n", "Join:1");
				Assert.True(GameHandler.Instance.StartLevel(level));

				// Each time the buttons show: first Replay, then Next.
				var heard = new List<string>();
				var seen = new Dictionary<AudioSource, (AudioClip, float)>();
				var active = new Dictionary<BaseTrialObject, bool>();
				int clicks = 0;
				for (int frame = 0; frame < 5000 && SceneManager.GetActiveScene().name != SceneName.DemoBalloonGameScene1.ToString(); frame++)
				{
					EngineLoop.Step();
					JoinDemo game = UnityEngine.Object.FindObjectOfType<JoinDemo>();
					if (game == null || game.trialSoundEngine == null)
						continue;
					DemosHeard(game.trialSoundEngine, heard, seen);
					// Each item as it comes into sight.
					foreach (BaseTrialObject item in game.trialItemFactory.activeTrialObjects)
					{
						if (item.gameObject.activeSelf && !active.GetValueOrDefault(item))
							heard.Add("+" + item.Item.name);
						active[item] = item.gameObject.activeSelf;
					}
					if (buttons.activeSelf)
					{
						heard.Add("buttons");
						if (clicks++ == 0)
							game.ReplayTrial();
						else
							game.NextTrial();
					}
				}

				// The parts come into sight and sound one at a time, then sound again as they move in;
				// the word grows out of them and sounds twice before the buttons show. Replay is the
				// same join again.
				string[] join = { "+ka", "ka", "+la", "la", "ka", "la", "+kala", "kala", "kala", "buttons" };
				Assert.Equal(join.Concat(join), heard);
				// Next ends the level, which goes on to the balloon demo.
				Assert.Equal(2, clicks);
				Assert.Equal(SceneName.DemoBalloonGameScene1.ToString(), SceneManager.GetActiveScene().name);
			}
			finally
			{
				Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", resources);
				ResourceList.ForceInit();
			}
		}

		[Fact]
		public void BlendingDemo_TheWordSoundsFirst_EachPartIsMarkedInItsPlaceAndBlendedIn_NextEndsTheLevel()
		{
			// Sounds for the parts, the first blend and the word; none for "sus".
			string resources = DemosSounds("blendingdemo", "s", "u", "i", "su", "susi");
			try
			{
				// The scene: the word, the blend so far and the new part, in a row, and the buttons.
				TMP_Text modelText = null, blend = null;
				GameObject buttons = null;
				GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<BlendingDemo>(SceneName.TrialScene_BlendingDemo, game =>
				{
					Part005IngameTests.SetItemPrefab(game.gameObject.AddComponent<SpriteItemFactory>(), Resources.Load<SpriteTrialObject>("ItemObject"));
					var row = new GameObject("Row", typeof(RectTransform)).AddComponent<HorizontalLayoutGroup>();
					GameObject Part(string name, out TMP_Text text)
					{
						var part = new GameObject(name, typeof(RectTransform), typeof(Image));
						part.transform.SetParent(row.transform, false);
						text = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
						text.transform.SetParent(part.transform, false);
						return part;
					}
					var fields = new Dictionary<string, object> { ["itemLayout"] = row, ["buttons"] = buttons = new GameObject("Buttons") };
					fields["model"] = Part("Model", out modelText);
					fields["wordPart1"] = Part("WordPart1", out blend);
					fields["wordPart2"] = Part("WordPart2", out TMP_Text part);
					(fields["modelText"], fields["wordText1"], fields["wordText2"]) = (modelText, blend, part);
					foreach (var field in fields)
						typeof(BlendingDemo).GetField(field.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, field.Value);
				}), "#Blend:1\ntemplate: BlendingDemo\nsoundFolder: sound\ncontent:\ns,u,s,i = susi\n", "Blend:1");

				// What sounds, where the word is marked, and when the buttons show, to press Next.
				var heard = new List<string>();
				var seen = new Dictionary<AudioSource, (AudioClip, float)>();
				string marked = null, blended = null;
				Part005IngameTests.PlayLevel<BlendingDemo>(level, SceneName.TrialScene_BlendingDemo, game => null, () =>
				{
					BlendingDemo game = UnityEngine.Object.FindObjectOfType<BlendingDemo>();
					if (game == null || game.trialSoundEngine == null)
						return;
					DemosHeard(game.trialSoundEngine, heard, seen);
					if (modelText.text.Contains("<mark") && modelText.text != marked)
						heard.Add("[" + modelText.text.IndexOf("<mark") + "]");
					marked = modelText.text;
					if (buttons.activeSelf && game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active)
					{
						heard.Add("buttons");
						blended = blend.text;
						game.NextButtonClicked();
					}
				});

				// The word sounds, then each part is marked where it stands in the word (the second s
				// after the first) and sounds; from the second on, the blend so far and the part
				// sound in turn, then the new blend where it has a sound, the last time the word.
				Assert.Equal(new[] { "susi", "[0]", "s", "[1]", "u", "s", "u", "su", "[2]", "s", "su", "s", "[3]", "i", "i", "susi", "buttons" }, heard);
				Assert.Equal("susi", blended);
			}
			finally
			{
				Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", resources);
				ResourceList.ForceInit();
			}
		}

		[Fact]
		public void MinimalPairDemo_EachWordAloneThenBothWithTheSilentOneDimmed_ThenForwardEndsTheTrial()
		{
			string resources = DemosSounds("minimalpairdemo", "tuli", "tulli");
			try
			{
				// The scene: a UI item factory making word buttons with a text and a picture, and
				// the forward button.
				GameObject forward = null;
				GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<MinimalPairDemo>(SceneName.TrialScene_MinimalPairDemo, game =>
				{
					var word = new GameObject("Word", typeof(RectTransform));
					word.SetActive(false);
					UITrialObject wordObject = word.AddComponent<UITrialObject>();
					wordObject.text = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
					wordObject.itemImage = new GameObject("Image", typeof(RectTransform)).AddComponent<Image>();
					wordObject.text.transform.SetParent(word.transform, false);
					wordObject.itemImage.transform.SetParent(word.transform, false);
					UIItemFactory factory = game.gameObject.AddComponent<UIItemFactory>();
					Part005IngameTests.SetItemPrefab(factory, wordObject);
					typeof(UIItemFactory).GetField("itemsGroup", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(factory, new GameObject("Words", typeof(RectTransform)).AddComponent<CanvasGroup>());
					game.forwardButton = forward = new GameObject("Forward");
					forward.SetActive(false);
				}), "#Pair:1\ntemplate: MinimalPairDemo\nsoundFolder: sound\ncontent:\ntuli tulli\n", "Pair:1");

				// Each sound and the forward button, with how the two words look then: lit, dimmed or
				// hidden (text and picture alike).
				var shown = new List<string>();
				var seen = new Dictionary<AudioSource, (AudioClip, float)>();
				Part005IngameTests.PlayLevel<MinimalPairDemo>(level, SceneName.TrialScene_MinimalPairDemo, game => null, () =>
				{
					MinimalPairDemo game = UnityEngine.Object.FindObjectOfType<MinimalPairDemo>();
					if (game == null || game.trialSoundEngine == null)
						return;
					string Look(UITrialObject word) => word.text.color.a != (word.itemImage.enabled ? word.itemImage.color.a : 0f) ? "?"
						: word.text.color.a == 1f ? "lit" : word.text.color.a == 0f ? "hidden" : "dimmed";
					string Looks() => string.Join(" ", game.trialItemFactory.activeTrialObjects.Cast<UITrialObject>().Select(w => w.Item.name + ":" + Look(w)));
					var heard = new List<string>();
					DemosHeard(game.trialSoundEngine, heard, seen);
					shown.AddRange(heard.Select(sound => sound + " with " + Looks()));
					if (forward.activeSelf)
					{
						shown.Add("forward with " + Looks());
						game.ForwardClick();
					}
				});

				// The one pair's trial, and with it the level, ends at the forward button.
				Assert.Equal(new[]
				{
					"tuli with tuli:lit tulli:hidden",
					"tulli with tuli:hidden tulli:lit",
					"tuli with tuli:lit tulli:dimmed",
					"tulli with tuli:dimmed tulli:lit",
					"forward with tuli:lit tulli:lit",
				}, shown);
			}
			finally
			{
				Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", resources);
				ResourceList.ForceInit();
			}
		}

		[Fact]
		public void AnimationCutsceneDemo_TheFirstSegmentsBackgroundLoadsBeside_EachClipStartsStepsOrClosesTheConversation_TheTimelinesEndEndsTheLevel()
		{
			// The conversation of two segments, and the map's conversation view with portraits.
			string resources = DemosSounds("cutscenedemo");
			try
			{
				string dir = Environment.GetEnvironmentVariable("UNITY_STANDIN_RESOURCES").Split(Path.PathSeparator)[0];
				File.WriteAllText(Path.Combine(dir, "cutscene.txt"), "@forest\n[R]The forest is dark.\n[L]Let us go on.\n.\n@lake\n[R]The lake is still.\n.\n");
				string view = (string)typeof(Part005LevelChoiceTests).GetField("ConversationView", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
				File.WriteAllText(Path.Combine(dir, "CutsceneConversationView.prefab"), view.Replace("LeftPortrait/\nRightPortrait/\n", "LeftPortrait/RawImage\nRightPortrait/RawImage\n"));
				// The cutscene scene: the controller with its backgrounds by segment and the view;
				// each background scene holds the timeline, which plays as it wakes, 2 s long.
				PlayableDirector director = null;
				float played = 0f, ended = 0f;
				ConversationSystem conversation = null;
				Action<Scene> cutscene = Part005IngameTests.TrialScene<AnimationCutsceneDemo>(SceneName.TrialScene_AnimationCutsceneDemo, game =>
				{
					game.name = "AnimationCutsceneController";
					conversation = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("CutsceneConversationView")).GetComponent<ConversationSystem>();
					conversation.name = "ConversationView";
					var fields = new Dictionary<string, object> { ["conversationSystem"] = conversation, ["conversationFile"] = "cutscene", ["backgrounds"] = new[]
					{
						new GarravoAnimationBackgroundScene { segment = "forest", sceneName = "CutsceneForest" },
						new GarravoAnimationBackgroundScene { segment = "lake", sceneName = "CutsceneLake" },
					} };
					foreach (var field in fields)
						typeof(AnimationCutsceneDemo).GetField(field.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, field.Value);
				});
				var loaded = new List<string>();
				GameLevel level = Part005IngameTests.BootWithLevel(scene =>
				{
					if (!scene.name.StartsWith("Cutscene"))
					{
						cutscene(scene);
						return;
					}
					loaded.Add(scene.name + (SceneManager.sceneCount > 1 ? " beside" : ""));
					var timeline = new GameObject("Timeline");
					timeline.SetActive(false);
					director = timeline.AddComponent<PlayableDirector>();
					director.playableAsset = ScriptableObject.CreateInstance<TimelineAsset>();
					((TimelineAsset)director.playableAsset).fixedDuration = 2.0;
					director.extrapolationMode = DirectorWrapMode.None;
					timeline.AddComponent<GarravoTimeLineController>();
					timeline.SetActive(true);
					director.Play();
					played = Time.time;
				}, "#Cutscene:1\ntemplate: AnimationCutsceneDemo\ncontent:\nforest\nlake\n", "Cutscene:1");

				// A continue clip of the timeline starts every 0.25 s; after each, what the view shows.
				var shown = new List<string>();
				var clip = ScriptableObject.CreateInstance<TimeLineContinueConversationControl>();
				Part005IngameTests.PlayLevel<AnimationCutsceneDemo>(level, SceneName.TrialScene_AnimationCutsceneDemo, game => null, () =>
				{
					if (ended == 0f && UnityEngine.Object.FindObjectOfType<AnimationCutsceneDemo>()?.levelEnded == true)
						ended = Time.time;
					if (director == null || Time.frameCount % 15 != 0 || shown.Count == 5)
						return;
					var started = (ScriptPlayable<TimeLineContinueConversationControlBehaviour>)clip.CreatePlayable(director.playableGraph, director.gameObject);
					started.GetBehaviour().OnBehaviourPlay(started, default);
					shown.Add(conversation.enabled ? conversation.GetComponentInChildren<TextWithImages>(true).text : "closed");
				});

				// The first segment's background came beside the cutscene. The first clip opens the
				// conversation at the first segment, the next steps on, the one at its end closes
				// it, the next opens the second segment.
				Assert.Equal(new[] { "CutsceneForest beside" }, loaded);
				Assert.Equal(new[] { "The forest is dark.", "Let us go on.", "closed", "The lake is still.", "closed" }, shown);
				// The level ended as the timeline did, and went on to the level selector.
				Assert.InRange(ended - played, 1.99f, 2.05f);
			}
			finally
			{
				Environment.SetEnvironmentVariable("UNITY_STANDIN_RESOURCES", resources);
				ResourceList.ForceInit();
			}
		}
	}
}
