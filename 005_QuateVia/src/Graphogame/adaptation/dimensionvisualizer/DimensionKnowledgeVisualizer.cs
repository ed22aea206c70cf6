/*
 * Builds a menu of the player's knowledge of letters, syllables and words. Start loads the three
 * content tables and writes each tab's overall percentage into its header. It then creates one
 * numbered group per difficulty level, with a row per item showing its PlayerKnowledge value;
 * letters form a single group. SetActiveTab shows one tab and highlights its button.
 */
using QuateVia;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.adaptation.generaldimension;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace graphogame.adaptation.dimensionvisualizer
{
	public class DimensionKnowledgeVisualizer : BaseMenu
	{
		/// <summary>
		/// Sampled by each ContentItem at its clamped known fraction to colour its bar.
		/// </summary>
		public Gradient knowledgeGradient;

		[SerializeField] private DimensionTab lettersTab = null;
		[SerializeField] private DimensionTab syllablesTab = null;
		[SerializeField] private DimensionTab wordsTab = null;

		private LetterContents letterContents;
		private SyllableContents syllableContents;
		private WordContents wordContents;

		public Color activeTabColor = Color.cyan;
		public Color inactiveTabColor = Color.gray;
		public Image lettersButton;
		public Image syllablesButton;
		public Image wordsButton;

		/// <summary>
		/// Accepts 1 for letters, 2 for syllables and 3 for words; any other value changes nothing.
		/// </summary>
		public void SetActiveTab(int tab) {
			switch(tab) {
				case 1:
					lettersTab.gameObject.SetActive(true);
					syllablesTab.gameObject.SetActive(false);
					wordsTab.gameObject.SetActive(false);
					lettersButton.color = activeTabColor;
					syllablesButton.color = inactiveTabColor;
					wordsButton.color = inactiveTabColor;
					break;
				case 2:
					lettersTab.gameObject.SetActive(false);
					syllablesTab.gameObject.SetActive(true);
					wordsTab.gameObject.SetActive(false);
					lettersButton.color = inactiveTabColor;
					syllablesButton.color = activeTabColor;
					wordsButton.color = inactiveTabColor;
					break;
				case 3:
					lettersTab.gameObject.SetActive(false);
					syllablesTab.gameObject.SetActive(false);
					wordsTab.gameObject.SetActive(true);
					lettersButton.color = inactiveTabColor;
					syllablesButton.color = inactiveTabColor;
					wordsButton.color = activeTabColor;
					break;
				default:
					return;
			}
		}

		void Start()
		{
			string key = "levels/letter_contents";
			string text = ResourceList.Instance.GetText(key);
			letterContents = new LetterContents(text, key, 8, 0, new TargetSelector());
			key = "levels/syllable_contents";
			text = ResourceList.Instance.GetText(key);
			// Syllable and word contents are built on the letter contents, so letters must be
			// loaded first.
			syllableContents = new SyllableContents(text, key, letterContents, new TargetSelector());
			key = "levels/word_contents";
			text = ResourceList.Instance.GetText(key);
			wordContents = new WordContents(text, key, letterContents, new TargetSelector());
			// Letter knowledge is divided by this limit, so a letter at the limit shows a full
			// bar; e.g. with a limit of 0.8, knowledge 0.4 shows half. Syllable and word values
			// below are passed unscaled.
			float know = GeneralDimension.ItemKnowledgeLimit;

			// Takes the first TMP_Text under the tab as its header label.
			lettersTab.GetComponentInChildren<TMP_Text>().SetText("Letters {0}%", Mathf.RoundToInt(letterContents.GetPercentageKnown() * 100));

			string contentName;
			float itemKnowledge;

			var letters = letterContents.getContentData();
			DimensionInfo lettersDim = lettersTab.AddDimension(1, letterContents.GetPercentageKnown());
			foreach (var letter in letters) {
				contentName = letter.content;
				itemKnowledge = PlayerKnowledge.GetItemKnowledge(contentName);
				lettersDim.AddItem(contentName, itemKnowledge / know);
			}

			// Groups are numbered from 1 in the order of difficultyAdjustedContent, each showing
			// the share of its content that is known.
			int groupNumber = 0;
			syllablesTab.GetComponentInChildren<TMP_Text>().SetText("Syllables {0}%", Mathf.RoundToInt(syllableContents.GetPercentageKnown() * 100));
			foreach (var content in syllableContents.syllableDimension.difficultyAdjustedContent) {
				DimensionInfo syllablesDim = syllablesTab.AddDimension(++groupNumber, syllableContents.syllableDimension.getContentPercentageKnown(content));
				foreach (string syllable in content.instances) {
					syllablesDim.AddItem(syllable, PlayerKnowledge.GetItemKnowledge(syllable));
				}
			}

			int j = 0;
			wordsTab.GetComponentInChildren<TMP_Text>().SetText("Words {0}%", Mathf.RoundToInt(wordContents.GetPercentageKnown() * 100));
			// Same layout as the syllables, with its own counter.
			foreach (var content in wordContents.wordDimension.difficultyAdjustedContent) {
				DimensionInfo wordsDim = wordsTab.AddDimension(++j, wordContents.wordDimension.getContentPercentageKnown(content));
				foreach (string word in content.instances) {
					wordsDim.AddItem(word, PlayerKnowledge.GetItemKnowledge(word));
				}
			}
		}
	}
}
