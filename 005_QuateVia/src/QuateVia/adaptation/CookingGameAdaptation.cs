/*
 * Runs a cooking game where each trial is one step of a recipe read from a text content file.
 * SetupAdaptation reads the file twice: the first pass builds the named ingredients, tools and
 * item sets, and the second builds recipes whose steps refer to those names, so every name is
 * known before any step is parsed. SetContent ignores its argument, picks a random recipe and
 * splits all defined tools into the recipe's own tools and distractor tools. Each trial shows the
 * current step's ingredients followed by a bench of tools, and every non-canceled answer moves to
 * the next step. The required order is SetupAdaptation, then SetContent, then trials.
 */
using QuateVia.stringutils;
using System.Collections.Generic;
using System.IO;
using QuateVia;
using UnityEngine;
using QuateVia.ingame;

namespace QuateVia.adaptation {
    public class CookingGameAdaptation : AdaptationBase {

        /// <summary>
        /// Text of each INTRO: line in file order; stays null when the file has none.
        /// </summary>
        public List<string> IntroTexts { get; private set; }

        public enum AdaptationParams {
            [Template(typeof(string))]
            contentFile
        }

        /// <summary>
        /// Default path, passed as the fallback when SetupAdaptation reads the level's contentFile
        /// parameter.
        /// </summary>
        private string contentFile = "levels/CookingGameContent.txt";

        public enum RecipeItemType {
            Ingredient,
            Tool,
            ItemSet
        }

        /// <summary>
        /// One named ingredient, tool or item set. Steps and tool lists hold the same instances
        /// that sit in the items dictionary, and since RecipeItem keeps default equality, the list
        /// Contains checks below compare these references.
        /// </summary>
        public class RecipeItem {
            public string name;
            public RecipeItemType type;

            //Image file name of the item
            public string image;

            public string color;

            //What tool is used for prepping this item?
            public string toolID;

            /// <summary>
            /// Returns a unique representation of this RecipeItem?
            /// </summary>
            /// <returns></returns>
            public override string ToString() {
                // Gives text such as [knife:Tool].
                return string.Format("[{0}:{1}]", name, type);
            }
        }

        /// <summary>
        /// Targets come from targets= entries and from tool=, optional targets from '|' groups
        /// inside a comma list, and distractors from dist=.
        /// </summary>
        public class RecipeStep {
            //Full text for the recipe step
            public string text;
            //Target RecipeItems
            public List<RecipeItem> targets = new List<RecipeItem>();

            //Optional targets
            public List<RecipeItem> optionalTargets = new List<RecipeItem>();

            //Distractor RecipeItems
            public List<RecipeItem> distractors = new List<RecipeItem>();
        }

        /// <summary>
        /// Ingredients and tools by name; a later definition with the same name replaces the
        /// earlier one. Set items are not stored here.
        /// </summary>
        private Dictionary<string, RecipeItem> items = new Dictionary<string, RecipeItem>();
        /// <summary>
        /// Item sets by set name, each expanded to its member items; when steps are parsed, a name
        /// found here wins over the same name in items.
        /// </summary>
        private Dictionary<string, List<RecipeItem>> itemSets = new Dictionary<string, List<RecipeItem>>();

        public class Recipe {
            //Name of the recipe
            public string name;
            //Name of the recipe in partitive case
            public string partitiveName;
            //All steps of the recipe
            public List<RecipeStep> steps;

            //Maximum number of tools for this recipe. Default is 4.
            public int maxTools = 4;

            /// <summary>
            /// Parses a header such as [A/B] or [A/B|maxtools="3"]: the first character is dropped
            /// as the bracket, and the name part runs up to '|' or, without '|', up to the last
            /// character. The second example gives name A, partitive B and maxTools 3.
            /// </summary>
            public Recipe(string line) {
                if (line.Contains('|')) {
                    this.ParseName(line.Substring(1, line.IndexOf('|') - 1));
                    string maxToolsValue = CookingGameAdaptation.GetParameterValue("maxtools=", line);
                    if (!string.IsNullOrEmpty(maxToolsValue)) {
                        int parsed;
                        if (int.TryParse(maxToolsValue, out parsed)) {
                            maxTools = parsed;
                        }
                    }
                }
                else {
                    this.ParseName(line.Substring(1, line.Length - 2));
                }

                UnityEngine.Debug.LogWarning("NAME IS: '" + this.name + "'\n PARTITIVE NAME IS: '" + this.partitiveName + "'");

                steps = new List<RecipeStep>();
            }

            private void ParseName(string input) {
                // Text before the first '/' is the name and the rest is the partitive form;
                // without '/' both are the same. Both are trimmed, so A / B gives A and B.
                if (input.Contains('/')) {
                    name = input.Substring(0, input.IndexOf('/'));

                    partitiveName = input.Substring(input.IndexOf('/') + 1);
                }
                else {
                    name = partitiveName = input;
                }
                name = name.Trim();
                partitiveName = partitiveName.Trim();
            }

            //Returns a list of RecipeItems for all tools used in this recipe, without duplicates.
            public List<RecipeItem> GetToolsNeeded() {
                // Walks the targets and optional targets of every step in step order, keeping each
                // tool instance once.
                List<RecipeItem> tools = new List<RecipeItem>();

                foreach (RecipeStep step in steps) {
                    foreach (RecipeItem target in step.targets) {
                        if (target.type == RecipeItemType.Tool &&
                            !tools.Contains(target)) {
                            tools.Add(target);
                        }
                    }
                    foreach (RecipeItem target in step.optionalTargets) {
                        if (target.type == RecipeItemType.Tool &&
                            !tools.Contains(target)) {
                            tools.Add(target);
                        }
                    }
                }

                return tools;
            }

            public override string ToString() {
                return string.Format("Recipe '{0}' with {1} steps", name, steps.Count);
            }
        }

        //Game state
        private int trialsLeft;

        private List<Recipe> recipes = new List<Recipe>();

        //Current recipe
        public Recipe CurrentRecipe { get; private set; }

        /// <summary>
        /// recipeTools are the current recipe's tools and distractorTools every other defined tool;
        /// both are shuffled once in SetContent and kept for the whole recipe.
        /// </summary>
        private List<RecipeItem> recipeTools, distractorTools;

        /// <summary>
        /// Picked once in SetupAdaptation and passed to every tool shuffle, so each step's tools
        /// are shuffled with the same seed.
        /// </summary>
        private int constantSeed;

        /// <summary>
        /// Index into CurrentRecipe.steps, advanced by TrialFinished and read by
        /// GetNextTrialInternal and the step properties.
        /// </summary>
        private int currentRecipeStep;
        public RecipeStep CurrentRecipeStep {
            get { return this.CurrentRecipe.steps[currentRecipeStep]; }
        }
        public int CurrentRecipeStepIndex {
            get { return currentRecipeStep; }
        }

        public override Trial GetNextTrialInternal() {
            // Ingredients are added first: targets and optional targets as targets, then
            // distractors, leaving out any tool entries in those lists.
            RecipeStep s = CurrentRecipe.steps[currentRecipeStep];

            Trial trial = new Trial();

            trial.IsMultipleChoice = true;

            trial.TextInstruction = s.text;

            foreach (RecipeItem item in s.targets) {
                if (item.type == RecipeItemType.Ingredient) {
                    AddRecipeItemToTrial(trial, item, true);
                }
            }

            foreach (RecipeItem item in s.optionalTargets) {
                if (item.type == RecipeItemType.Ingredient) {
                    AddRecipeItemToTrial(trial, item, true);
                }
            }

            foreach (RecipeItem item in s.distractors) {
                if (item.type == RecipeItemType.Ingredient) {
                    AddRecipeItemToTrial(trial, item, false);
                }
            }

            // Caps the ingredient choices at nine by trimming from the end while the last item is
            // not a target; distractors were added last, so they go first. Example: 3 targets and
            // 8 distractors make 11 items, and two distractors are removed to leave 9. Trimming
            // stops at the first target from the end, so more than nine targets all stay.
            while (trial.Items.Count > 9) {
                var last = trial.Items[trial.Items.Count - 1];
                if (last.isTarget) {
                    break;
                } else {
                    trial.Items.RemoveAt(trial.Items.Count - 1);
                }
            }

            // Ingredients are shuffled before the tools are appended, so in Items the tools always
            // follow the ingredients.
            trial.Items.Shuffle();

            // tempList is a reused field: it is cleared here, and AddRange copies its elements
            // into the trial, so clearing it on the next call leaves this trial's items in place.
            tempList.Clear();
            foreach (RecipeItem tool in recipeTools) {
                // Every recipe tool appears on every step, marked as a target only when this step
                // lists it as a target or optional target.
                TrialItem ti = RecipeItemToTrialItem(tool, s.targets.Contains(tool) || s.optionalTargets.Contains(tool));
                tempList.Add(ti);
            }

            // The bench aims for min(4, maxTools) tools, but recipe tools beyond that number are
            // all still shown.
            int toolsToShow = Mathf.Min(4, CurrentRecipe.maxTools);

            //Add more tools to achieve the tool count, while there are tools to add
            for (int i = 0; i < toolsToShow - recipeTools.Count && i < distractorTools.Count; i++) {
                // Fills the bench from the front of the shuffled distractor list. Example:
                // maxTools 4 and 2 recipe tools allow 2 distractor tools; 4 or more recipe tools
                // allow none.
                if (!recipeTools.Contains(distractorTools[i])) {
                    TrialItem ti = RecipeItemToTrialItem(distractorTools[i], false);
                    tempList.Add(ti);
                }
            }

            // Uses the same seed on every step of the recipe.
            tempList.Shuffle(constantSeed);
            trial.Items.AddRange(tempList);

            return trial;
        }

        private List<TrialItem> tempList = new List<TrialItem>();

        /// <summary>
        /// The item name becomes the text and the image comes from the item; ingredients become
        /// TEXT items and all other types MODEL items, as CookingGame builds their buttons.
        /// </summary>
        private TrialItem RecipeItemToTrialItem(RecipeItem item, bool isTarget) {
            TrialItem ti = new TrialItem(item.name, null, item.image);
            ti.presetSoundName = null;
            ti.FindImage(this.levelSettings.trialSettings.imageFolder);
            ti.isTarget = isTarget;
            ti.itemType = (item.type == RecipeItemType.Ingredient ? ItemType.TEXT : ItemType.MODEL);

            return ti;
        }

        private void AddRecipeItemToTrial(Trial trial, RecipeItem item, bool isTarget) {
            trial.AddItem(RecipeItemToTrialItem(item, isTarget));
        }

        /// <summary>
        /// Any answer other than canceled moves to the next step and lowers trialsLeft, which
        /// starts at the step count and so reaches zero after the last step; a canceled step stays
        /// current.
        /// </summary>
        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {
            //Eh, done or not we've done the trial
            if (trialResult != TrialResult.Canceled) {
                //Reduce
                trialsLeft--;
                currentRecipeStep++;
            }
        }

        public override void SetupAdaptation() {
            // When the level sets contentFile, it replaces the default path.
            contentFile = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.contentFile, contentFile);

            string content = QuateVia.ResourceList.Instance.GetText(contentFile);

            // With a missing or empty file no recipes are parsed, so the later SetContent call
            // throws.
            if (string.IsNullOrEmpty(content)) {
                Debug.LogError("Failed to load CookingGame text content from " + this.contentFile + "!");
                return;
            }


            constantSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

            //First read all item tags
            using (StringReader sr = new StringReader(content)) {
                string line;
                RecipeItem current = null;

                // First pass: reads item definitions and the parameter lines that follow each one.
                while ((line = sr.ReadLine()) != null) {
                    line = line.Trim();


                    // A blank line ends the current item, so its parameter lines must follow it
                    // with no gap.
                    if (line.Length == 0) {
                        current = null;
                        continue;
                    }

                    if (line.StartsWith(";") || line.StartsWith("#")) {
                        continue;
                    }

                    // An I:, T: or S: line starts a new item, and the non-blank lines after it are
                    // read as its parameters.
                    if (line.StartsWith("I:") ||
                        line.StartsWith("T:") ||
                        line.StartsWith("S:")) {
                        ParseItemLine(line, out current);
                        continue;
                    }
                    else if (current != null) {
                        ParseItemParameterLine(line, current);
                    }
                }
            }

            //Then read all recipe tags
            using (StringReader sr = new StringReader(content)) {
                string line;
                Recipe current = null;

                // Second pass: a blank line or a new header closes the current recipe; lines
                // matching none of the cases below are ignored.
                while ((line = sr.ReadLine()) != null) {
                    line = line.Trim();
                    if (line.Length == 0) {
                        if (current != null) {
                            recipes.Add(current);
                            current = null;
                        }

                        continue;
                    }

                    if (line.StartsWith(";") || line.StartsWith("#")) {
                        continue;
                    }

                    if (line.StartsWith("INTRO:")) {
                        if (IntroTexts == null) {
                            IntroTexts = new List<string>();
                        }
                        IntroTexts.Add(line.Substring("INTRO:".Length).Trim());
                    }
                    else if (line.IndexOf('[') >= 0 && line.IndexOf(']') == line.Length - 1) {
                        // A header is any line containing '[' and ending with ']'; the previous
                        // recipe, if any, is stored before the new one starts.
                        if (current != null) {
                            recipes.Add(current);
                        }
                        current = new Recipe(line);
                    }
                    else if (line.StartsWith("-") && current != null) {
                        // Step lines start with '-' and count only inside a recipe; the dash is
                        // stripped before parsing.
                        ParseRecipeStepLine(line.Substring(1).Trim(), current);
                    }
                }

                // Stores the last recipe even when the file does not end with a blank line.
                if (current != null) {
                    recipes.Add(current);
                }
            }

            UnityEngine.Debug.Log("Parsed " + this.items.Count + " items.");
            UnityEngine.Debug.Log("Parsed " + this.recipes.Count + " recipes.");
        }

        public override void SetContent(IList<string> content) {

            // Fails when SetupAdaptation could not load the file or found no recipes in it.
            if (recipes == null || recipes.Count <= 0) {
                throw new System.InvalidOperationException("No recipes available!");
            }

            //Pick a random recipe, since there's no way to choose them
            CurrentRecipe = recipes[Random.Range(0, recipes.Count)];
            // One trial per step.
            trialsLeft = CurrentRecipe.steps.Count;

            recipeTools = CurrentRecipe.GetToolsNeeded();
            distractorTools = new List<RecipeItem>();
            // Distractor tools are every defined tool the recipe does not use, so when built they
            // do not overlap with recipeTools.
            foreach (var kvp in items) {
                if (kvp.Value.type == RecipeItemType.Tool && !recipeTools.Contains(kvp.Value)) {
                    distractorTools.Add(kvp.Value);
                }
            }

            recipeTools.Shuffle();
            distractorTools.Shuffle();
        }

        //Parses the item line, doesn't do parameters
        private void ParseItemLine(string line, out RecipeItem item) {

            /*
             Item lines are of the form:
                 I: name  #An ingredient, acceptable as distractor or a target
                 T: name  #A tool to be used
                 S: name  #List of other items, to be used as distractors or targets
             */
            item = new RecipeItem();

            // All three prefixes are two characters long, so cutting the length of I: strips any
            // of them.
            item.name = line.Substring("I:".Length).Trim();

            if (line.StartsWith("I:")) {
                item.type = RecipeItemType.Ingredient;
                this.items[item.name] = item;
            }
            else if (line.StartsWith("T:")) {
                item.type = RecipeItemType.Tool;
                this.items[item.name] = item;
            }
            else if (line.StartsWith("S:")) {
                // A set is not stored under its own name here; it reaches itemSets only when a
                // set= parameter line follows.
                item.type = RecipeItemType.ItemSet;
                //Items sets are handled a bit differently
            }
        }

        //Parses a single parameter line for a single item
        private void ParseItemParameterLine(string line, RecipeItem item) {
            if (item == null) {
                return;
            }

            /*
            Item or Tool lines can have the following parameters for the item:
                pic=name of image
                color=color to paint image with (not used in this prototype?)
                tool=reference to a T:item to use as the main tool for this item
            */
            int index = line.IndexOf('=');
            // Lines without '=', or starting with it, are ignored; the parameter name is matched
            // case-insensitively, and an unknown name is logged.
            if (index > 0) {
                string param = line.Substring(0, index).Trim();
                string value = line.Substring(index + 1).Trim();

                switch (param.ToLowerInvariant()) {
                    case "pic":
                        item.image = value;
                        break;
                    case "tool":
                        item.toolID = value;
                        break;
                    case "color":
                        item.color = value;
                        break;
                    case "set":
                        // set= resolves member names against items right away, so members must be
                        // defined earlier in the file than the set.
                        this.ParseItemSet(item, value);
                        break;
                    default:
                        UnityEngine.Debug.LogWarning("Unknown item parameter: " + param + "=" + value + ", in item: " + item.name);
                        break;
                }
            }
        }

        //Parse item set, which is a set of items
        //The items in them can be used as distractors or targets, but no difference.
        private void ParseItemSet(RecipeItem itemSet, string values) {
            //Split along comma
            string[] valueArray = QuateVia.stringutils.StringParser.SplitString(values);

            // Unknown or empty names are left out; a set with no resolvable member is not stored,
            // and a set stored under an existing name replaces it.
            List<RecipeItem> list = new List<RecipeItem>();
            RecipeItem temp = null;

            foreach (string value in valueArray) {
                if (string.IsNullOrEmpty(value)) {
                    continue;
                }
                if (this.items.TryGetValue(value, out temp)) {
                    list.Add(temp);
                }
                else {
                    UnityEngine.Debug.LogError("Didn't find item named '" + value + "', can't add to item set '" + itemSet.name + "'");
                }
            }

            if (list.Count > 0) {
                //Save the item set
                this.itemSets[itemSet.name] = list;
            }
        }

        //Parses recipe step lines
        private void ParseRecipeStepLine(string line, Recipe recipe) {
            /*
             This is the tricky one it seems.
             Recipe step lines have the following parameters:
                targets="none or more items from the items defined above, separated by comma"
                dist="none or more items, or item sets, from above, separated by comma"  
                tool="optional, one tool from above, which will be the target (and will be on the bench)"
             */

            RecipeStep step = new RecipeStep();

            // The step text is everything before targets=, so each step line must contain that
            // parameter.
            int index = line.IndexOf("targets=");
            //The line itself is the text for the recipe step
            step.text = line.Substring(0, index).Trim();

            Debug.Log(" - '" + step.text + "'");

            //Find the targets
            {
                RecipeItem temp = null;
                //Value after targets=
                string recipeTargets = GetParameterValue("targets=", line);

                List<RecipeItem> tempList;
                // A comma after position 0 marks a list, and any entry containing '|' is a group
                // of alternatives whose members all go into optionalTargets. Without a comma the
                // whole value is looked up as one item or set name.
                if (recipeTargets.IndexOf(',') > 0) {
                    foreach (string target in QuateVia.stringutils.StringParser.SplitString(recipeTargets)) {

                        if (target.IndexOf('|') > 0) {
                            var optionalTargets = target.Split('|');

                            AddItemsThatExist(step.optionalTargets, optionalTargets);
                        }
                        else {
                            tempList = null;
                            // A set name expands to all its items as targets before the items
                            // dictionary is checked.
                            if (this.itemSets.TryGetValue(target, out tempList)) {
                                step.targets.AddRange(tempList);
                                continue;
                            }
                            if (this.items.TryGetValue(target, out temp)) {
                                step.targets.Add(temp);
                                continue;
                            }
                            Debug.LogError("Didn't find item named '" + target + "'!");
                        }
                    }
                }
                else {
                    AddItemsThatExist(step.targets, recipeTargets);
                }
            }

            //Find the distractors
            {
                // Distractors may name items or sets; unknown names are logged and skipped.
                string recipeDistractors = GetParameterValue("dist=", line);
                AddItemsThatExist(step.distractors, QuateVia.stringutils.StringParser.SplitString(recipeDistractors));
            }


            //Find the tool
            {
                // A tool= value is appended as one more target after the targets= entries.
                string recipeTool = GetParameterValue("tool=", line);
                if (!string.IsNullOrEmpty(recipeTool)) {
                    AddItemsThatExist(step.targets, recipeTool);
                }
            }

            recipe.steps.Add(step);
        }

        /// <summary>
        /// Resolves each trimmed name to a set first and then to a single item, appending the
        /// matches to list; unknown names are logged and skipped.
        /// </summary>
        private void AddItemsThatExist(List<RecipeItem> list, params string[] names) {
            RecipeItem target = null;

            for (int i = 0; i < names.Length; i++) {
                string name = names[i].Trim();
                List<RecipeItem> tempList = null;
                if (this.itemSets.TryGetValue(name, out tempList)) {
                    list.AddRange(tempList);
                    continue;
                }
                if (this.items.TryGetValue(name, out target)) {
                    list.Add(target);
                    continue;
                }
                Debug.LogError("Didn't find item named '" + name + "'!");
            }
        }

        //Gets a value for a param in a line using the param=" or param=' params=:Value"
        //The param name must end in =
        private static string GetParameterValue(string param, string input) {
            // Example: for targets="egg,milk", valueStart skips targets= and the opening quote,
            // and the value ends at the next double quote, giving egg,milk. The character after
            // '=' is skipped whatever it is. Returns null when the parameter is missing, and empty
            // when nothing lies between the quotes or no closing quote follows.
            if (!param.EndsWith("=")) {
                param = param + "=";
            }
            int index = input.IndexOf(param);

            if (index < 0) {
                return null;
            }

            int valueStart = index + param.Length + 1;
            int valueEnd = input.IndexOf('"', valueStart);

            if (valueEnd - valueStart <= 0) {
                return string.Empty;
            }
            return input.Substring(valueStart, valueEnd - valueStart);
        }

        #region IGameAdaptation implementation
        public override int GetTrialsLeft(bool includePracticeTrials = true) {
            return this.trialsLeft;
        }
        #endregion

        public RecipeItem GetRecipeItem(string name) {
            RecipeItem item;
            // Returns null after logging when the name is unknown, since TryGetValue leaves item
            // at its default.
            if (!items.TryGetValue(name, out item)) {
                Debug.LogError("Didn't find item '" + name + "'!");
            }
            return item;
        }
    }
}
