/*
 * The same phonology test as its base class, differing only in the level it builds for testing.
 */
using QuateVia.game;
using QuateVia.levels;

namespace QuateVia.ingame
{
    public class PhonologyTestLarge : PhonologyTest
    {
        /// <summary>
        /// Builds two groups of four choices, one target in each; unlike the base class's test
        /// level, the model lines carry no sound attribute, and the feedback test settings are
        /// applied in the same way.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            var level = new GameLevel("PhonologyTestLarge");
            level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
            level.contentRawData.Add("group:");
            level.contentRawData.Add("model");
            level.contentRawData.Add("n sound=\"n\"");
            level.contentRawData.Add("n sound=\"n\"");
            level.contentRawData.Add("k sound=\"k\" target=\"true\"\n");
            level.contentRawData.Add("n sound=\"n\"");

            level.contentRawData.Add("group:");
            level.contentRawData.Add("model");
            level.contentRawData.Add("a sound=\"a\"");
            level.contentRawData.Add("t sound=\"t\" target=\"true\"\n");
            level.contentRawData.Add("a sound=\"a\"");
            level.contentRawData.Add("a sound=\"a\"");

            ApplyFeedbackTestSettings(level);

            return level;
        }
    }
}
