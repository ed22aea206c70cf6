/*
 * Runs a picture-matching round in which every loaded item appears in every trial: one item is the
 * target and the rest are distractors. A target leaves the pool once it has been answered
 * correctly on the first try the required number of times. SetupAdaptation reads that requirement
 * and the player's letter case, and SetContent then parses the items and sets the trial count to
 * items times the requirement. If SetContent ran first, the default of 3 and the default case
 * would be used.
 */
using System.Collections.Generic;
using QuateVia.player;
using JetBrains.Annotations;

// ReSharper disable once CheckNamespace
namespace QuateVia.adaptation {
    
    public class PictureMatchingAdaptation : AdaptationBase {
        protected List<TrialItem> items = new List<TrialItem>();
        protected Dictionary<string, int> correctCounts = new Dictionary<string, int>();
        protected int correctPerItemNeeded = 3;

        private TrialItem target;
        private ItemCase trialItemCase;
        
        private TargetSelector targetSelector = new TargetSelector();

        private System.Random rand = new MersenneTwister();
        private int trialsLeft;

        public enum AdaptationParams {
            [TemplateAttribute(typeof(int))]
            correctPerItemNeeded
        }
        
        /// <summary>
        /// Iterating backwards lets items be removed without skipping the next one; when every item
        /// has met its count, null ends the round.
        /// </summary>
        public override Trial GetNextTrialInternal() {
            var activeitems = new List<TrialItem>(items);
            for (var i=activeitems.Count-1; i >= 0; --i) {
                var item = activeitems[i];
                if (correctCounts[item.name] < correctPerItemNeeded) continue;
                activeitems.RemoveAt(i);
            }

            if (activeitems.Count <= 0) return null;

            var trial = new Trial();
            // The target and the distractors are clones, so flags set on them never reach the
            // shared item list.
            target = targetSelector.GetTarget(activeitems, rand).Clone();
            target.InitItemSound(true);
            target.isTarget = true;
            trial.AddItem(target);
            for (var i = 0; i < items.Count; i++) {
                if (items[i].name.Equals(target.name)) continue;

                var distractorItem = items[i].Clone();
                trial.AddItem(distractorItem);
            }

            trial.Items.Shuffle();
            return trial;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true) {
            return trialsLeft;
        }

        public override void SetContent(IList<string> content) {
            correctCounts.Clear();
            items.Clear();
            if (content!=null)
            items = (List<TrialItem>) ParseItemList(content);

            foreach (var item in items) {
                correctCounts[item.name] = 0;
            }
            
            trialsLeft = items.Count*correctPerItemNeeded;
        }

        public override void SetupAdaptation() {
            correctPerItemNeeded = levelSettings.adaptationSettings.GetAdaptationParam(
                AdaptationParams.correctPerItemNeeded, correctPerItemNeeded);
            trialItemCase = PlayerHandler.CurrentPlayer.progress.GetLetterCase();
        }

        /// <summary>
        /// Only first-try correct answers count toward the item's total and lower the trials left;
        /// any other result repeats the item later.
        /// </summary>
        public override void TrialFinished(ingame.TrialResult trialResult, int answerClickedTimes) {
            if (trialResult == ingame.TrialResult.CorrectOnFirst) {
                correctCounts[target.name]++;
                trialsLeft--;
            }
        }
        protected internal override IList<TrialItem> ParseItemList(IList<string> content) {
            if (content == null) return null;
            var items = new List<TrialItem>(content.Count);
            var itemCase = trialItemCase;
            
            for (var i = 0; i < content.Count; i++) {
                var item = ParsePictureMatchingItem(content[i], itemCase, levelSettings.trialSettings.soundFolder);
                if (item != null)
                    items.Add(item);
            }
            
            return items;
        }

        /// <summary>
        /// The word is the quoted text, or else the text up to the first space or tab, so "\"ice
        /// cream\" image=x" gives "ice cream". Lines that are blank or start with ; or // are
        /// skipped.
        /// </summary>
        private TrialItem ParsePictureMatchingItem(string s, ItemCase itemCase, string soundFolder) {
            s = s.Trim();
            if (s.StartsWith(";") || s.StartsWith("//") || s.Length == 0) return null;
            var startIndex = 0;
            var endIndex = -1;
            if (s.StartsWith("\"")) {
                startIndex = 1;
                endIndex = s.IndexOf('"', 1);
            } else {
                endIndex = s.IndexOf(' ');
                var tI = s.IndexOf('\t');
                if (endIndex < 0) endIndex = tI;
                if (tI <endIndex && tI >=0) 
                    endIndex = tI;
            }
            if (endIndex < 0) endIndex = s.Length;

            var caseFormattedLetterUnit = s.Substring(startIndex, endIndex - startIndex);
            // Only Lower and Upper change the text; the other cases keep it as written.
            switch (itemCase) {
                case ItemCase.Lower:
                    caseFormattedLetterUnit = caseFormattedLetterUnit.ToLower();
                    break;
                case ItemCase.Upper:
                    caseFormattedLetterUnit = caseFormattedLetterUnit.ToUpper();
                    break;
                case ItemCase.Mixed:
                    break;
                case ItemCase.Combined:
                    break;
                case ItemCase.Random:
                    break;
                default:
                    break;
            }
            
            var type = levelSettings.moduleSettings.GetModuleParam(
                ingame.PictureMatchingGame.ModuleParams.ItemType,
                ingame.PictureMatchingGame.MatchingItemType.TextAndImage
            );

            var imageFolder = GetFolder(levelSettings.trialSettings.imageFolder);
            soundFolder = GetFolder(levelSettings.trialSettings.soundFolder);
            // The plain sound folder is narrowed to its picturematching subfolder, compared
            // without regard to case.
            if (soundFolder.EqualsIgnoreCase("sound/"))
                soundFolder += "picturematching/";

            string imageName;
            // An image= tag sets the image name; otherwise the image is named after the word, or
            // left null for text-only items.
            if (s.Contains("image="))
                imageName = imageFolder + GetTag("image", ref s, 0);
            else {
                imageName = (type!=ingame.PictureMatchingGame.MatchingItemType.Text) ? imageFolder + caseFormattedLetterUnit : null;
            };

            var soundName = soundFolder + caseFormattedLetterUnit;
            
            var trialItem =
                new TrialItem(caseFormattedLetterUnit, caseFormattedLetterUnit, imageName) {
                    SoundFolder = soundFolder, presetSoundName = soundName
                };
            return trialItem;
        }
        
        /// <summary>
        /// Adds a trailing slash so that file names can be joined to the folder directly.
        /// </summary>
        private static string GetFolder(string folder) {
            if (!folder.EndsWith("/"))
                folder += "/";
            return folder;
        }
    }
}
