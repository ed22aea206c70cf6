/*
 * Builds and runs a picture-placement game from two text resources. One is an items file of
 * categorised objects with word forms and distractor sentences; the other is a backgrounds file of
 * places with hint lines. SetupAdaptation fixes the trial count from the progress index, then
 * SetContent loads both files and CreateTrials picks the item targets and a pool of hinted
 * backgrounds. Each GetNextTrialInternal call picks a background for the next item and writes a
 * hint that names the item in the grammatical form the hint line asks for. EndAdaptation raises or
 * lowers progress after a completed level, and higher progress brings more trials, no easy hints
 * and more distractor sentences.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using JetBrains.Annotations;
using UnityEngine;
using Debug=UnityEngine.Debug;
// ReSharper disable MemberHidesStaticFromOuterClass

namespace QuateVia.adaptation {

    public class PictureLocationGameAdaptation : AdaptationBase {

        /// <summary>
        /// A fixedProgress above zero replaces the saved progress index when it is read, and makes
        /// every write to it do nothing.
        /// </summary>
        public enum AdaptationParams {
            [TemplateAttribute(typeof(float))]
            fixedProgress
        }

        /// <summary>
        /// Keyed by the whole trimmed tag line that starts a category in the items file.
        /// </summary>
        private Dictionary<string, LocationItemCategory> categories = new Dictionary<string, LocationItemCategory>();
        private List<LocationBackground> backgrounds = new List<LocationBackground>();
        private List<LocationItem> availableItems = new List<LocationItem>();
        private List<Trial> trials = new List<Trial>();
        /// <summary>
        /// Stays -1 until SetupAdaptation sets it; CreateTrials sizes its trials from this value,
        /// so with -1 it would build none.
        /// </summary>
        private int trialsLeft=-1;
        private Trial trial;
        /// <summary>
        /// The background named START is kept out of the backgrounds list and is used only for the
        /// intro text.
        /// </summary>
        private LocationBackground start;
        private List<LocationItem> usedItems;
        /// <summary>
        /// Filled in CreateTrials; this is the pool that every trial chooses its background from.
        /// </summary>
        private List<LocationBackground> usedBackgrounds;
        /// <summary>
        /// -1 means no fixed value, so the saved progress is used.
        /// </summary>
        private float fixedProgressValue = -1;
        /// <summary>
        /// Index of the next prepared trial; it advances even when that trial cannot get a hint.
        /// </summary>
        private int trialIndex;

        public LocationItem CurrentItem;
        public LocationBackground CurrentBack;

        public float ProgressIndex {
            get {
                if (fixedProgressValue>0) return fixedProgressValue;
                return QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting(
                    QuateVia.player.ProgressID.PictureLocationGameIndex, 0f);
            }
            set {
                if (fixedProgressValue > 0) {
                    return;
                }
                QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting(
                    QuateVia.player.ProgressID.PictureLocationGameIndex, value, QuateVia.player.DataChangeImportance.Normal);
                Debug.Log("Progress at "+ value);
            }
        }

        /// <summary>
        /// Hands out the prepared trials in order and completes each one with a background target
        /// and a written hint. It returns null after the last trial, or when no usable background
        /// or matching hint line is found.
        /// </summary>
        public override Trial GetNextTrialInternal() {
            if (trialIndex>=trials.Count)  return null;

            trial = trials[trialIndex];
            trialIndex++;

            // The trial's first target is the item added in CreateTrials; the matching
            // LocationItem is looked up by name among all loaded items.
            var item = trial.firstTarget.name;

            CurrentItem = null;
            foreach (var it in availableItems) {
                if (it.name != item) continue;
                CurrentItem = it;
                break;
            }
            // After shuffling, backgrounds that are used up or already hold this item are skipped.
            // The first free one is taken; if every candidate is occupied, the last occupied
            // candidate seen is kept.
            usedBackgrounds.Shuffle();
            LocationBackground possibleBack = null;
            foreach (var b in usedBackgrounds) {
                if (b.usedUp || b.name==CurrentItem.CurrentlyOnBackground.name) continue;
                possibleBack = b;
                if (b.itemOnSlot != null) continue;
                break;
            }

            if (possibleBack!=null) {

                // At progress 1 or below, unless the item is marked DONT_ALLOW_EASY, a random easy
                // hint is used with OBJECT replaced by the item's nominative text.
                if (ProgressIndex<=1 && !CurrentItem.dontAllowEasy && possibleBack.easyhints.Count > 0) {
                    possibleBack.easyhints.Shuffle();
                    var hintStrippedIt = ProcessItemText(CurrentItem, possibleBack.easyhints[0], "OBJECT");
                    var hintText = possibleBack.easyhints[0].Replace("OBJECT", hintStrippedIt);
                    CurrentBack = possibleBack;
                    return AddHint(possibleBack, hintText);
                }

                // The hint lines are shuffled so the first line whose category tag equals the
                // item's category is a random choice among the suitable ones.
                possibleBack.hintLines.Shuffle();
                for (var i = 0; i < possibleBack.hintLines.Count; i++)
                {
                    // etsi hintriviltä kategoriatunniste
                    var line = possibleBack.hintLines[i];
                    // For a line such as "Put CATEGORY_FRUIT on the shelf.", the scan starts one
                    // character past "CATEGORY_" and stops at the space, giving cat =
                    // "CATEGORY_FRUIT".
                    var catIx = line.IndexOf("CATEGORY_");
                    var catEnd = line.Length;
                    for (var rIx = catIx + 10; rIx < line.Length; rIx++) {
                        if (!Char.IsLetterOrDigit(line[rIx])) {
                            catEnd = rIx;
                            break;
                        }
                    }
                    var cat = line.Substring(catIx, catEnd - catIx);
                    if (CurrentItem.category != cat)  continue;

                    // A single-letter prefix with a colon right before the tag, as in
                    // "P:CATEGORY_FRUIT", picks the word form; the prefix is then cut from the
                    // line so it never shows in the hint.
                    var form = WordForm.Nominative;
                    if (catIx>=2)
                        if (line[catIx - 1] == ':') {
                            form = TempleGameAdaptation.ParseWordForm(line[catIx - 2]);
                            if (form == WordForm.Unknown)
                            {
                                Debug.LogWarning("Unknown word form in " + line);
                                form = WordForm.Nominative;
                            }
                            line = line.Substring(0, catIx - 2) + line.Substring(catIx);
                        }

                    // The tag is replaced by the item's text in the chosen form, and the first
                    // letter of the whole hint is then capitalised.
                    var text = ProcessItemText(CurrentItem, line, cat, form);

                    var hint = line.Replace(cat, text);
                    hint = hint[0].ToString().ToUpperInvariant()+hint.Substring(1);

                    // Counts sentence-ending marks; a hint of a single sentence may get a
                    // distractor sentence added, and longer hints are left as written.
                    var sentenceCount = 0;
                    foreach (var c in hint) {
                        if (c == '.' || c == '!' || c=='?') sentenceCount++;
                    }

                    if (sentenceCount < 2) {
                        hint = AddDistractor(CurrentItem, possibleBack, hint);
                    }

                    CurrentBack = possibleBack;
                    return AddHint(possibleBack, hint);
                }
            }
            // Reached when no background qualifies or none of its hint lines carries the item's
            // category; the trial index has already moved on.
            Debug.LogError("Couldn't find a suitable place to locate "+item);
            return null;
        }

        /// <summary>
        /// Returns the item's text in the requested form, which falls back to form 0 when that form
        /// is missing, so a match with the nominative means the form was not given.
        /// </summary>
        private static string ProcessItemText(LocationItem item, string hintline, string category_, WordForm form=WordForm.Nominative) {
            var text = item[form];
            if (form!= WordForm.Nominative && text.Equals(item[WordForm.Nominative])) {
                Debug.LogWarning("Word form "+form+" requested but item "+text+" doesn't have it!");
            }
            // Capitalises the item text when the character two places before the tag ends a
            // sentence, for example ". CATEGORY_FRUIT" gives "Apple"; the tag must sit at index 4
            // or later for this check.
            var catCharIx = hintline.IndexOf(category_)-1;
            if (catCharIx > 2) {
                var prechar = hintline[catCharIx - 1];
                if (prechar == '.' || prechar == '!' || prechar == '?')
                    text = text[0].ToString().ToUpperInvariant()+text.Substring(1);
            }
            return text;
        }

        /// <summary>
        /// Upper-cases the hint for players who read in upper case, then adds the background as a
        /// target. The trial therefore ends up with two targets: the item and the place to put it.
        /// </summary>
        private Trial AddHint(LocationBackground possibleBack, string hint) {
            if (QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetLetterCase() ==
                ItemCase.Upper) {
                hint = hint.ToUpperInvariant();
            }
            trial.TextInstruction = hint;
            var trialItem = new TrialItem(possibleBack.name, possibleBack.name, null) {
                isTarget = true
            };
            trial.AddItem(trialItem);
            return trial;
        }

        /// <summary>
        /// At progress 0 the first START hint line is always shown; after that a random line from
        /// index 1 to the last one is used.
        /// </summary>
        internal string GetIntroText() {
            string hint;
            if (ProgressIndex == 0 || start.hintLines.Count < 2) {
                hint = start.hintLines[0];
            } else {
                hint = start.hintLines[UnityEngine.Random.Range(1, start.hintLines.Count)];
            }
            if (QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetLetterCase() ==
                ItemCase.Upper) {
                hint = hint.ToUpperInvariant();
            }
            return hint;
        }

        private string AddDistractor(LocationItem item, LocationBackground possibleBack, string hint) {
            // add distractor hint:
            var distractorChance = (ProgressIndex - 6) / 16;
            if (UnityEngine.Random.value < distractorChance) {
                // Range with integer bounds excludes the maximum, so dtype is 0 or 1. Each type is
                // then placed before or after the hint with equal odds, and an empty list leaves
                // the hint unchanged.
                var dtype = UnityEngine.Random.Range(0, 2);
                if (dtype == 0) {
                    if (UnityEngine.Random.Range(0, 2) == 0) {
                        if (possibleBack.postDistractors.Count > 0) {
                            hint = hint + " " + possibleBack.postDistractors[
                                UnityEngine.Random.Range(0, possibleBack.postDistractors.Count)];
                        }
                    } else if (possibleBack.preDistractors.Count > 0) {
                        hint = possibleBack.preDistractors[
                                   UnityEngine.Random.Range(0, possibleBack.preDistractors.Count)] + " " + hint;
                    }
                } else if (dtype == 1 && item.distractors.Count > 0) {
                    if (UnityEngine.Random.Range(0, 2) == 0) {
                        hint = hint + " " + item.distractors[
                                   UnityEngine.Random.Range(0, item.distractors.Count)];
                    } else {
                        hint = item.distractors[
                                   UnityEngine.Random.Range(0, item.distractors.Count)] + " " + hint;
                    }
                }
            }
            return hint;
        }

        internal List<LocationBackground> GetBackgrounds() {
            return usedBackgrounds;
        }

        internal List<LocationItem> GetLocationItems() {
            return usedItems;
        }

        /// <summary>
        /// The count is set in SetupAdaptation and lowered in TrialFinished.
        /// </summary>
        public override int GetTrialsLeft(bool includePracticeTrials = true) {
            return trialsLeft;
        }

        /// <summary>
        /// Must run before SetContent, because CreateTrials uses the trial count set here.
        /// </summary>
        public override void SetupAdaptation() {
            fixedProgressValue = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedProgress,
                fixedProgressValue);
            if (fixedProgressValue > 0 && QuateVia.Game.IsDebugBuild) {
                Debug.Log("Using fixed progress value: "+ProgressIndex);   
            }
            if (!QuateVia.player.PlayerHandler.IsPlayerSelected) {
                // Without a selected player, a random progress from 0 to 24 is written.
                ProgressIndex = UnityEngine.Random.Range(0, 25);
            }
            var maxTurns = 10;
            // For example, progress 5 gives 2 + 2 = 4 trials, and progress 16 or more reaches the
            // cap of 10.
            trialsLeft = Mathf.Min(maxTurns, 2+(int)(ProgressIndex/2));
        }

        /// <summary>
        /// Only completed levels change progress. The first completion moves it from 0 to 1, so
        /// easy hints remain available next time.
        /// </summary>
        public override void EndAdaptation(QuateVia.Protobuf.Logging.ProtoMiniLog log, ingame.LevelResult result) {
            if (result == ingame.LevelResult.Completed) {
                if (ProgressIndex == 0) {
                    ProgressIndex = 1;
                    return;
                }
                float totalTrialTime = log.GetTotalTrialTime();
                float correctness = 0f;
                if (log.trials.Count > 0) {
                    correctness = log.GetCorrectTrialCount() / (float) log.trials.Count;
                }
                // With a desired time of 60 s, finishing under 48 s with more than 75% correct
                // adds one, while taking over 84 s or getting under 30% correct subtracts one;
                // anything in between leaves progress unchanged.
                if (totalTrialTime < levelSettings.passSettings.desiredContentTime * 0.8f && correctness > 0.75f) {
                    ProgressIndex += 1f;
                } else if (totalTrialTime > levelSettings.passSettings.desiredContentTime * 1.4f || correctness < 0.3f) {
                    ProgressIndex -= 1f;
                }
            }
        }

        /// <summary>
        /// Canceled trials do not count, and the count never drops below zero.
        /// </summary>
        public override void TrialFinished(ingame.TrialResult trialResult, int answerClickedTimes) {
            if (trialResult == ingame.TrialResult.Canceled) return;
            if (trialsLeft>0)
                trialsLeft--;
        }

        /// <summary>
        /// Entries have the form key=resource. All items files are loaded in a first pass and all
        /// backgrounds files in a second, whatever their order in the content list, and the trials
        /// are then built.
        /// </summary>
        public override void SetContent(IList<string> contentIn) {
            for (var i = 0; i < contentIn.Count; i++) {
                var item = contentIn[i].Split('=');
                if (item[0].Equals("items")) {
                    LoadItems(item[1]);
                }
            }
            for (var i = 0; i < contentIn.Count; i++) {
                var item = contentIn[i].Split('=');
                if (item[0].Equals("backgrounds")) {
                    LoadBackgrounds(item[1]);
                }
            }
            CreateTrials();
        }

        /// <summary>
        /// Returns the first hinted background not yet in the pool and adds it to the pool. When
        /// every hinted one is taken, it returns a random background with no hint lines, or null if
        /// there is none.
        /// </summary>
        internal LocationBackground GetRandomBackground() {
            foreach (var location in backgrounds) {
                if (location.hintLines.Count>0 && !usedBackgrounds.Contains(location)) {
                    usedBackgrounds.Add(location);
                    return location;
                }
            }
            backgrounds.Shuffle();
            foreach (var location in backgrounds) {
                if (location.hintLines.Count == 0) return location;
            }
            Debug.LogError("Out of backgrounds");
            return null;
        }

        /// <summary>
        /// The local start is an index into backgrounds, separate from the START background field.
        /// </summary>
        private void CreateTrials() {
            backgrounds.Shuffle();
            
            availableItems.Shuffle();
            usedItems = new List<LocationItem>();
            usedBackgrounds = new List<LocationBackground>();
            var start = 0;
            
            // Reserves half again as many hinted backgrounds as trials, plus one, capped at 15: 4
            // trials reserve 7 and 10 trials reserve 15. Each is taken at most once by scanning
            // forward from start.
            var maxBacksNeeded = Mathf.Min(15, (int) (trialsLeft * 1.5f) + 1);
            for (var i = 0; i < maxBacksNeeded; i++) {
                LocationBackground back=null;
                for (var j = start; j < backgrounds.Count; j++) {
                    back = backgrounds[j];
                    if (back.hintLines.Count>0) {
                        start = j + 1;
                        usedBackgrounds.Add(back);
                        break;
                    }
                }
            }
            // Needs at least as many loaded items as trials; the first shuffled items become the
            // targets, one per trial.
            for (var i = 0; i < trialsLeft; i++) {
                usedItems.Add(availableItems[i]);

                var trial = new Trial();
                var instruction = new TrialItem(availableItems[i].name,
                    availableItems[i].name, null) {
                        isTarget = true
                    };
                trial.AddItem(instruction);
                trials.Add(trial);
            }
        }
        /// <summary>
        /// Reads the items file line by line, where each line adds to the latest category or item
        /// above it. A CATEGORY_ line must come before its items, and a "-" item line must come
        /// before its DONT_ALLOW_EASY, Pic:, P: and D: lines; other lines are ignored.
        /// </summary>
        private void LoadItems(string filename) {
            LocationItem item=null;
            
            LocationItemCategory cat = null;
            string catgory=null;
            using (var reader =
                new System.IO.StringReader(QuateVia.ResourceList.Instance.GetText(filename))) {
                string line;
                while ((line = reader.ReadLine()) != null) {
                    var trimmed = line.Trim();
                    if (trimmed.Length == 0 || trimmed.StartsWith("#")) continue;
                    // Middle dots are removed from every line before it is read.
                    trimmed = trimmed.Replace("·", "");
                    if (trimmed.StartsWith("CATEGORY_")) {
                        cat = new LocationItemCategory(trimmed);
                        catgory = trimmed;
                        categories[trimmed] = cat;
                    } else {
                        if (trimmed.StartsWith("DONT_ALLOW_EASY")) {
                            item.dontAllowEasy = true;
                        } else if (trimmed.StartsWith("-")) {
                            item = new LocationItem(trimmed.Substring(1));
                            cat.items.Add(item);
                            availableItems.Add(item);
                            item.category = catgory;
                        } else if (trimmed.StartsWith("Pic:")) {
                            item.pictures.Add(trimmed.Substring(4).Trim());
                        } else if (trimmed.StartsWith("P:")) {
                            item.pictures.Add(trimmed.Substring(2).Trim());
                        } else if (trimmed.StartsWith("D:")) {
                            item.distractors.Add(trimmed.Substring(2).Trim());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the backgrounds file: a "-" line starts a background and the following lines add
        /// distractors, easy hints and pictures to it. Every other line becomes a hint line.
        /// </summary>
        private void LoadBackgrounds(string filename) {
            LocationBackground location=null;
            using (var reader =
                new System.IO.StringReader(QuateVia.ResourceList.Instance.GetText(filename))) {
                string line;
                while ((line = reader.ReadLine()) != null) {
                    var trimmed = line.Trim();
                    if (trimmed.Length == 0 || trimmed.StartsWith("#")) continue;
                    trimmed = trimmed.Replace("·", "");
                    if (trimmed.StartsWith("-")) {
                        var name = trimmed.Substring(1);
                        location = new LocationBackground(name);
                        // START holds the intro lines and is never offered as a placement
                        // background.
                        if (name == "START") {
                            start = location;
                        } else
                            backgrounds.Add(location);
                    } else if (trimmed.StartsWith("DPre:")) {
                        location.preDistractors.Add(trimmed.Substring("DPre:".Length).Trim());
                    } else if (trimmed.StartsWith("DPost:")) {
                        location.postDistractors.Add(trimmed.Substring("DPost:".Length).Trim());
                    }  else if (trimmed.StartsWith("Easy:")) {
                        location.easyhints.Add(trimmed.Substring("Easy:".Length).Trim());
                    } else if (trimmed.StartsWith("Pic:")) {
                        location.pictures.Add(trimmed.Substring(4).Trim());
                    } else if (trimmed.StartsWith("P:")
                               && !trimmed.Contains("CATEGORY_")) {
                        location.pictures.Add(trimmed.Substring(2).Trim());
                    } else
                        location.hintLines.Add(trimmed);
                }
            }
        }

        /// <summary>
        /// Calls to this method are compiled only in editor builds. Because GetForm falls back to
        /// form 0, a form equal to the nominative is treated as missing.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        private void VerifyItemWordForms(LocationItem item) {
            if (item == null) return;
            if (item[WordForm.Genitive] == item[WordForm.Nominative]) {
                Debug.LogWarning("Item "+item.name+" is missing genitive (G:) form!");
            }
            if (item[WordForm.Partitive] == item[WordForm.Nominative]) {
                Debug.LogWarning("Item "+item.name+" is missing partitive (P:) form!");
            }
            if (item[WordForm.Elative] == item[WordForm.Nominative]) {
                Debug.LogWarning("Item "+item.name+" is missing elative (E:) form!");
            }
            if (item[WordForm.Accusative] == item[WordForm.Nominative]) {
                Debug.LogWarning("Item "+item.name+" is missing A: form!");
            }
        }

        /// <summary>
        /// Logs every category tag that appears in none of a hinted background's lines; START and
        /// hint-less backgrounds are not checked.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        private void VerifyContainsAllCategories(LocationBackground current) {
            if (current == start) return;
            if (current.hintLines.Count == 0) return;
            foreach (var category in categories.Keys) {
                var missing = true;
                for (int i=0; i<current.hintLines.Count; i++) {
                    if (!current.hintLines[i].Contains(category)) continue;
                    missing = false;
                    break;
                }
                if (missing) {
                    Debug.LogError(current.name + " doesn't contain hint for category "+category);
                }
            }
        }

        public override bool IsTrialDifficultySupported() {
            return false;
        }

        /// <summary>
        /// An object the child places; it stores its word forms by WordForm index and the
        /// background it currently sits on.
        /// </summary>
        public class LocationItem {
            public string name;
            public string category;
            private string[] wordForms;

            public LocationBackground CurrentlyOnBackground {
                get { return currentlyOnBackground; }
                // Frees the old background's slot and claims the new one, so itemOnSlot and
                // CurrentlyOnBackground always point at each other.
                set {
                    if (currentlyOnBackground!=null) {
                        currentlyOnBackground.itemOnSlot = null;
                    }
                    currentlyOnBackground = value;
                    currentlyOnBackground.itemOnSlot = this;
                }
            }

            internal List<string> pictures = new List<string>();
            public List<string> distractors = new List<string>();
            private LocationBackground currentlyOnBackground;
            internal bool dontAllowEasy;

            /// <summary>
            /// The line is split on commas with TempleGameAdaptation.SplitWithQuotes. A piece with
            /// a letter and a colon sets the form that letter selects; any other piece sets the
            /// form equal to its position, and parsing stops at NUM_FORMS.
            /// </summary>
            public LocationItem(string itemLine) {
                var splits = TempleGameAdaptation.SplitWithQuotes(TempleGameAdaptation.COMMA_SEPARATED,  itemLine);
                wordForms = new string[8];
                for (int i = 0; i < splits.Length; i++) {
                    var split = splits[i];
                    var collonIx = split.IndexOf(':');
                    if (collonIx > 0) {
                        var prefix = split[collonIx - 1];
                        var wordForm = split.Substring(collonIx+1);
                        var form = TempleGameAdaptation.ParseWordForm(prefix);
                        if (form==WordForm.Unknown) {
                            Debug.LogError("Unknown item prefix "+prefix+" in "+
                                           split+"!");
                        } else
                            this[form] = wordForm;
                    } else {
                        var form = (WordForm) i;
                        if (form == WordForm.NUM_FORMS) {
                            Debug.LogWarning("Too many word forms given in line "+itemLine+", word: "+split);
                            break;
                        }
                        this[form] = split;
                    }
                }
                // The name is the form-0 text, which the hint code also uses for lookups.
                name = wordForms[0];
            }

            /// <summary>
            /// A missing plural elative falls back to the elative, and any empty form falls back to
            /// form 0.
            /// </summary>
            public string GetForm(WordForm form) {
                if (form==WordForm.ElativePlural &&
                    string.IsNullOrEmpty(wordForms[(int)form])) {
                    form = WordForm.Elative;
                }
                if (wordForms.Length < (int)form || string.IsNullOrEmpty(wordForms[(int)form])) return wordForms[0];
                return wordForms[(int)form];
            }

            public void SetForm(WordForm form, string text) {
                wordForms[(int)form] = text;
            }

            public string this[WordForm form] {
                get { return GetForm(form); }
                set { SetForm(form, value); }
            }
        }
        /// <summary>
        /// A place an item can be put on, with its hint lines, distractors, pictures and the item
        /// currently on its slot.
        /// </summary>
        public class LocationBackground {
            public string name;
            /// <summary>
            /// Kept in step by LocationItem.CurrentlyOnBackground; a background holding an item is
            /// only chosen when no free one qualifies.
            /// </summary>
            public LocationItem itemOnSlot;
            internal bool usedUp;
            public List<string> preDistractors = new List<string>();
            public List<string> postDistractors = new List<string>();
            public List<string> hintLines = new List<string>();
            internal List<string> pictures = new List<string>();
            internal List<string> easyhints = new List<string>();

            public LocationBackground(string name) {
                this.name = name;
            }
        }

        /// <summary>
        /// The name is not stored; only the list of items in the category is kept.
        /// </summary>
        private class LocationItemCategory {
            internal List<LocationItem> items = new List<LocationItem>();

            public LocationItemCategory(string name)
            {
            }
        }
        
    }
}
