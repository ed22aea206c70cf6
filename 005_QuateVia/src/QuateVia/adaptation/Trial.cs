/*
 * One trial as an adaptation hands it to a game: its items in showing order, the sound
 * instructions played before the answer, and how it is to be played and logged (practice,
 * multiple choice, try count, case, content type, a demo to run first).
 */
using System.Collections.Generic;
using System.Text;
using QuateVia.sound;

namespace QuateVia.adaptation
{
	public class Trial
	{
		public List<TrialItem> Items { get; private set; }
		public string trialName;
		public ContentType contentType;
		public ItemCase ItemCase;
		public bool practiceTrial;
		public bool IsMultipleChoice;
		public int tryCount;
		public string TextInstruction;
		public string OverrideFont;
		/// <summary>
		/// A trial shown as a demo before this one; null for none.
		/// </summary>
		public Trial demo;
		public bool highlightCorrect;

		private List<RandomSound> soundInstructions = new List<RandomSound>();

		public Trial()
		{
			Items = new List<TrialItem>();
		}

		/// <summary>
		/// The first target in showing order, or null.
		/// </summary>
		public TrialItem firstTarget
		{
			get { return Items.Find(i => i.isTarget); }
		}

		/// <summary>
		/// True when there are targets and all show the same text.
		/// </summary>
		public bool IdenticalTargetTexts
		{
			get
			{
				List<TrialItem> targets = GetTargets();
				return targets.Count > 0 && targets.TrueForAll(t => t.PlainText == targets[0].PlainText);
			}
		}

		public void AddItem(TrialItem item)
		{
			Items.Add(item);
		}

		public void AddItems(IEnumerable<TrialItem> items)
		{
			Items.AddRange(items);
		}

		public List<TrialItem> GetTargets()
		{
			return Items.FindAll(i => i.isTarget);
		}

		/// <summary>
		/// The selectable items that are not targets; instructions, models and previews are not
		/// distractors.
		/// </summary>
		public List<TrialItem> GetDistractors()
		{
			return Items.FindAll(i => !i.isTarget && (i.itemType == ItemType.SELECTION || i.itemType == ItemType.DISTRACTOR));
		}

		public bool Contains(string itemName)
		{
			return Items.Exists(i => i.name == itemName);
		}

		/// <summary>
		/// The items' texts joined in showing order, as a reader sees them side by side.
		/// </summary>
		public string getTexts()
		{
			StringBuilder sb = new StringBuilder();
			foreach (TrialItem item in Items)
			{
				sb.Append(item.PlainText);
			}
			return sb.ToString();
		}

		public void AddSoundInstruction(RandomSound sound)
		{
			if (sound != null)
			{
				soundInstructions.Add(sound);
			}
		}

		public void AddSoundInstruction(IList<RandomSound> sounds)
		{
			if (sounds != null)
			{
				foreach (RandomSound sound in sounds)
				{
					AddSoundInstruction(sound);
				}
			}
		}

		public void RemoveSoundInstructions()
		{
			soundInstructions.Clear();
		}

		public bool HasInstructions()
		{
			return soundInstructions.Count > 0;
		}

		public int GetInstructionCount()
		{
			return soundInstructions.Count;
		}

		public List<RandomSound> GetInstructions()
		{
			return soundInstructions;
		}

		public void SetHighlightCorrect(bool highlight)
		{
			highlightCorrect = highlight;
		}

		/// <summary>
		/// A copy with copies of the items, so that the copy can be shuffled and played without
		/// touching this trial.
		/// </summary>
		public Trial Clone()
		{
			Trial clone = (Trial)MemberwiseClone();
			clone.Items = Items.ConvertAll(i => i.Clone());
			clone.soundInstructions = new List<RandomSound>(soundInstructions);
			return clone;
		}
	}
}
