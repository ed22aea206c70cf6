/*
 * Carries how levels are picked for a player: the selector type, the learning and assessment
 * stream names, how often an assessment level comes, whether streams loop, and the chooser that
 * orders them.
 */
using QuateVia;
using QuateVia.levelchooser;
using QuateVia.game;
using QuateVia.levelselector;

namespace Graphogame.levels {

	/// <summary>
	/// Settings for picking levels for the player
	/// </summary>
	public class LevelSelectionSettings {

		/// <summary>
		/// Type of level selector
		/// </summary>
		public LevelSelectorType levelSelector;

		/// <summary>
		/// Stream of learning levels (name)
		/// </summary>
		public string levelStreamName;

		/// <summary>
		/// Stream of assessment levels (name)
		/// </summary>
		public string assessmentStreamName;

		/// <summary>
		/// The number of stream levels after which an assessment level will be present
		/// </summary>
		public int repeatAssessmentAfterLevels;

		/// <summary>
		/// Should the streams be looped when played?
		/// </summary>
		public bool loopLevels;

		/// <summary>
		/// Level chooser instance, determines how would the streams be played
		/// </summary>
		public LevelChooser levelChooser;

		/// <summary>
		/// How many levels in total, play frequency must be over before stream advancing is allowed
		/// </summary>
		public int streamAdvanceRequirement { get; internal set; }

		/// <summary>
		/// Is set use enable?
		/// </summary>
		public bool UseLevelSets { get; internal set; }
		
		/// <summary>
		/// Leaves every field at its default, so levelChooser stays null here, unlike with the
		/// other constructor.
		/// </summary>
		public LevelSelectionSettings()
		{}

		public LevelSelectionSettings(LevelSelectorType levelSelectorType, string levelStream = null, string assessmentStream = null, int repeatAssessmentAfterLevels = -1, bool loopLevels = false,
									  LevelChooser levelChooser=null)
		{
			this.levelSelector = levelSelectorType;
			this.levelStreamName = levelStream;
			this.assessmentStreamName = assessmentStream;
			this.repeatAssessmentAfterLevels = repeatAssessmentAfterLevels;
			this.loopLevels = loopLevels;
			// UseLevelSets is not set here and so stays false.
			this.streamAdvanceRequirement = 0;
			this.levelChooser = levelChooser;
			// A null chooser falls back to DefaultLevelChooser, so settings made by this
			// constructor always have one. The cheat buttons cast it to specific chooser types and
			// do nothing for any other type.
			if (this.levelChooser == null) {
				this.levelChooser = new DefaultLevelChooser();
			}
		}
	}
}
