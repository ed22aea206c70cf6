/*
 * Plain data holders for letter items: each wraps a TrialItem with a queue of distractor letters
 * and their probabilities, a knowledge value, an index and training flags.
 */
using System.Collections.Generic;
using QuateVia;
using UnityEngine;



namespace QuateVia.adaptation
{
	public class LetterAdaptationItemDistractor
	{
		public string letter;
		public float probability;
	}

	public class LetterAdaptationItem
	{
		public TrialItem item;

		public List<LetterAdaptationItemDistractor> distractorQueue = new List<LetterAdaptationItemDistractor>();

		public bool isInExtraTraining;

		public float knowledge;
		public int index;
		public bool initiallyKnown;

		public override string ToString()
		{
			return item.RichText;
		}
	}
}
