// Part 005, the rule each mini-game adds (005_QuateVia/src/QuateVia/ingame/*), through the game's
// own components on the engine stand-in.
using System.Collections.Generic;
using System.Reflection;
using QuateVia.ingame.segmentation;
using TMPro;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
	[Collection("Engine")]
	public class Part005MiniGameTests
	{
		[Fact]
		public void Segmentation_PinsInTheGapsSplitTheSentence_APinInAWordSplitsTheWord()
		{
			EngineLoop.Reset();
			// The task and its text as the scene holds them, kept inactive: only the pin rules run.
			var holder = new GameObject("SegmentationTask");
			holder.SetActive(false);
			SegmentationTask task = holder.AddComponent<SegmentationTask>();
			task.trialText = new GameObject("TrialText").AddComponent<TextMeshProUGUI>();
			task.trialText.text = "Kissa istuu puussa";
			typeof(SegmentationTask).GetField("pins", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(task, new List<Pin>());
			var pins = (List<Pin>)typeof(SegmentationTask).GetField("pins", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(task);
			MethodInfo formed = typeof(SegmentationTask).GetMethod("GetFormedSentence", BindingFlags.Instance | BindingFlags.NonPublic);

			// A pin dropped at the left edge of a gap snaps into it: the index of the character before the gap.
			TMP_TextInfo info = task.trialText.textInfo;
			float lineMiddle = (info.lineInfo[0].lineExtents.min.y + info.lineInfo[0].lineExtents.max.y) * 0.5f;
			int PinAt(int gap)
			{
				Assert.True(task.HandlePinPosition(new Vector3(info.characterInfo[gap].bottomLeft.x + 0.01f, lineMiddle), -1, out int index, out _));
				var pin = new GameObject("Pin");
				pin.SetActive(false);
				Pin p = pin.AddComponent<Pin>();
				p.pinIndex = index;
				task.AddUsedPin(p);
				return index;
			}
			string Formed()
			{
				pins.Sort();
				return (string)formed.Invoke(task, null);
			}

			Assert.Equal(11, PinAt(11));
			Assert.Equal("Kissaistuu puussa", Formed());
			// Both gaps pinned: the sentence as written.
			Assert.Equal(5, PinAt(5));
			Assert.Equal("Kissa istuu puussa", Formed());
			// A taken gap takes no second pin.
			Assert.False(task.HandlePinPosition(new Vector3(info.characterInfo[5].bottomLeft.x + 0.01f, lineMiddle), -1, out _, out _));
			// A pin between two letters splits the word there.
			task.RemoveUsedPin(pins.Find(p => p.pinIndex == 11));
			Assert.Equal(2, PinAt(3));
			Assert.Equal("Kis sa istuupuussa", Formed());
		}
	}
}
