/*
 * Builds the letters screen. Every configured letter becomes a button that shows one of three
 * things: that the player knows it, a warning sized by how often it is answered wrongly, or a
 * delayed learned-letter animation if it was newly introduced. Show reads the trial logs into
 * per-letter performance, lays the letters out in a grid fitted to LettersList, and disables input
 * while animations play. Clicking a letter highlights it and tints every other letter by how often
 * the two are confused; clicking the background undoes that. The letter case in use and the list
 * of new letters are static, so they outlive one screen instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using QuateVia;
using System;
using QuateVia.adaptation;
using UnityEngine.UI;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using QuateVia.ingame;
using QuateVia.game;

public class LearnedLettersScreen : GameModule
{
    public GameObject letterPrefab; //The letter prefab
    public GameObject learnedLetterEffectPrefab; //The effect shown on a newly learned letter
    public GameObject LettersList; //Where the letters are shown
    public GameObject backgroundButton; //Make active to enable view-going-back
    public Canvas letterCanvas;

    /// <summary>
    /// Only the letter objects created by the latest Show; the button toggles and the click
    /// handlers iterate this list.
    /// </summary>
    List<GameObject> letters = new List<GameObject>(); //The letter objects that are shown

    public const float LETTER_KNOWN_THRESHOLD = 4.0f; //After this knowledge value (or more) we say we know the letter, defined in AdaptiveEngine too

    public const float WORST_PERFORMANCE = 0.1f;

	/// <summary>
	/// Filled elsewhere with letters in the active case, since Show matches them against
	/// case-converted letters; cleared at the end of every Show.
	/// </summary>
	public static List<string> newLetters = new List<string>(); //Letters that are new so they should be highlighted

    public static ItemCase letterCaseSetting = ItemCase.NONE; //Letter case setting

    private LearnedLetter highlighted;

    /// <summary>
    /// Every displayed letter's counts, keyed by the letter in its displayed case. Rebuilt on each
    /// Show and read later by GetPerformance when a letter is clicked.
    /// </summary>
    Dictionary<string, LetterPerformance> letterPerformance;

    public void ChangeCase()
    {
        // Clears any highlight and distractor tint before the letters are rebuilt in the other
        // case.
        BackgroundClicked();
        if(letterCaseSetting == ItemCase.LOWERCASE)
        {
            letterCaseSetting = ItemCase.UPPERCASE;
        } else
        {
            letterCaseSetting = ItemCase.LOWERCASE;
        }
        Show();
    }

    private void Start()
    {
        // Keeps a case chosen earlier with ChangeCase only when the player's setting is BOTH;
        // otherwise the player's setting always wins.
        if (letterCaseSetting == ItemCase.NONE || PlayerHandler.CurrentPlayer.progress.GetLetterCase() != ItemCase.BOTH)
        {
            letterCaseSetting = PlayerHandler.CurrentPlayer.progress.GetLetterCase();
        }
        // BOTH is not shown as such; the screen starts in uppercase and the player can toggle it.
        if(letterCaseSetting == ItemCase.BOTH)
        {
            letterCaseSetting = ItemCase.UPPERCASE;
        }

        Show();
    }
 
    internal static int GetLettersKnownInAnyCase()
    {
        string[] letterScreenLetters = GameSettings.generalSettings.letterScreenLetters;
        int knownCount = 0;
        for (int i = 0; i < letterScreenLetters.Length; i++)
        {
            // A letter counts if either its uppercase or its lowercase form has knowledge at or
            // above the threshold, whatever case is on screen.
            if (PlayerKnowledge.GetItemKnowledge(letterScreenLetters[i].ToUpperInvariant()) >= LETTER_KNOWN_THRESHOLD || PlayerKnowledge.GetItemKnowledge(letterScreenLetters[i].ToLowerInvariant()) >= LETTER_KNOWN_THRESHOLD)
            {
                ++knownCount;
            }
        }
        return knownCount;
    }

    private bool testMode = false;

    /// <summary>
    /// Creates the letter objects using the prefab, and positions them to fit the LettersList
    /// </summary>
    private void Show()
    {
        if(testMode) {
            newLetters.Add(HandleLetterCase("s"));
            newLetters.Add(HandleLetterCase("k"));
        }
        
        if(testMode) {
            UnityEngine.Random.InitState(4123123);
        }

        List<ProtoMiniLog> logs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
        string[] letters = GameSettings.generalSettings.letterScreenLetters;

        for (int i = 0; i < letters.Length; i++)
        {
            // Converts every configured letter to the active case before it is used for
            // performance keys, labels and new-letter matching.
            letters[i] = HandleLetterCase(letters[i]);
        }

        ComputeLetterPerformance(logs, letters);
        
        // Starts at 0.1, so potion sizes are never scaled up by a small maximum. A letter with
        // zero trials gives 0/0 = NaN, which fails the comparison and never raises maxPerf.
        float maxPerf = WORST_PERFORMANCE;
        foreach (KeyValuePair<string, LetterPerformance> kvp in letterPerformance)
        {
            float performance = kvp.Value.wrongCount / (float)kvp.Value.trialCount;
            
            if(performance > maxPerf) {
                maxPerf = performance;
            }
        }
    
        //Remove all previous content
        for (int i = LettersList.transform.childCount - 1; i >= 0; i--)
        {
            // Children are destroyed from the last index down so indices stay valid while the loop
            // runs.
            Destroy(LettersList.transform.GetChild(i).gameObject);
        }

        // Each new letter's animation starts one second after the previous one. After the loop
        // this holds one plus the number of new letters, which is when the buttons come back.
        float efxDelay = 1.0f;

        bool noAnimation = true;

        this.letters.Clear();

        foreach (string item in letters)
        {
            //Create a new letter object and init with the attributes
            LetterPerformance performance = letterPerformance[item];

            float knowledge;
						//Check if we know the letter with any case
            if (letterCaseSetting == ItemCase.UPPERCASE)
            {
                knowledge = PlayerKnowledge.GetItemKnowledge(item.ToUpperInvariant());
            }
            else if (letterCaseSetting == ItemCase.LOWERCASE)
            {
                knowledge = PlayerKnowledge.GetItemKnowledge(item.ToLowerInvariant());
            }
            else
            {
                // Reached only when the setting is neither upper nor lower; the better of the two
                // cases' knowledge is used.
                knowledge = Mathf.Max(PlayerKnowledge.GetItemKnowledge(item.ToLowerInvariant()), PlayerKnowledge.GetItemKnowledge(item.ToUpperInvariant()));
            }

            if(testMode) {
                knowledge = UnityEngine.Random.Range(0,10);
            }

            GameObject o = Instantiate(letterPrefab);
            o.GetComponentInChildren<TextMeshProUGUI>().text = item;
            LearnedLetter letter = o.GetComponent<LearnedLetter>();
            letter.init(item, "sound/kirjainaanet", "sound", this); //iOS has a missing sound-file problem so two folders checked
            letter.ResumeDistractor();
            // A new letter takes the animation path even if it is already known; its known look is
            // applied when the effect ends.
            if (newLetters.Contains(item))
            {
                //This is a letter that we showed between trials since the main menu was last shown
                noAnimation = false;
                StartCoroutine(learnedLetterEffect(o, efxDelay));
                efxDelay = efxDelay + 1.0f;
            }
            else if (knowledge >= LETTER_KNOWN_THRESHOLD)
            {
                letter.MarkAsKnown(true);
            }
            else
            {
                // The potion amount only sizes the warning sign through MarkAsProblematic, which
                // hides the sign below 0.1.
                float potionAmount = 0.0f; //No potion shown for letters with no data, e.g. uppercase and lowercase not active at the same time

                //If the letter has performance data, make a potion
                if (performance.trialCount > 0 && maxPerf > 0.05f)
                {
                    float perf = performance.wrongCount / (float) performance.trialCount;
                    
                    // Trial count scales confidence up to full at 10 trials, and the error rate is
                    // relative to the worst letter. E.g. 5 trials with 2 wrong gives 0.4; with
                    // maxPerf 0.5 that is min(1, 0.5) * 0.8 = 0.4.
                    potionAmount = Mathf.Min(1.0f, performance.trialCount * WORST_PERFORMANCE) * (perf / maxPerf);
                }
                
                letter.MarkAsProblematic(potionAmount);
                
                letter.MarkAsKnown(false);
            }

            o.transform.SetParent(LettersList.transform, false); //This adds the letter to our list
            this.letters.Add(o);
        }

        //Position the letters

        RectTransform rt = LettersList.GetComponent<RectTransform>();
        float length = rt.rect.width;
        float height = rt.rect.height;
        // Picks a column count so the cells come out roughly square. E.g. 30 letters in a 600 by
        // 400 rect gives sqrt(30/240000)*600 ≈ 6.71 columns and 30/6.71 ≈ 4.47 rows.
        float side = Mathf.Sqrt(this.letters.Count / (length*height)) * length;


        float side2 = this.letters.Count / side;
        // Rounds up whichever of columns or rows is closer to the next integer, then derives the
        // other from it. In the example, 6.71 is 0.29 from 7 and 4.47 is 0.53 from 5, so the grid
        // is 7 columns by ceil(30/7) = 5 rows.
        if(Mathf.Abs(Mathf.CeilToInt(side) - side) < Mathf.Abs(Mathf.CeilToInt(side2) - side2)) {
            side = Mathf.CeilToInt(side);
            side2 = Mathf.CeilToInt(this.letters.Count / side);
        } else {
            side2 = Mathf.CeilToInt(side2);
            side = Mathf.CeilToInt(this.letters.Count / side2);
        }

        int across = 0;
        int down = 0;

        // Cell size from the rounded grid; in the example that is about 85.7 by 80.
        float realLetterWidth = (length) / side;
        float realLetterHeight = (height) / side2;
        foreach (GameObject go in this.letters)
        {

           
            RectTransform trans = go.GetComponent<RectTransform>();

            trans.localScale = new Vector3(1,1,1);

            // Cells fill row by row from the rect's top-left, and each letter is centred in its
            // cell.
            trans.localPosition = new Vector3(rt.rect.position.x + (across + 0.5f) * realLetterWidth, rt.rect.yMax - (down + 0.5f) * realLetterHeight, 0);
   

            // Shrinks or grows the letter to 90% of the tighter cell dimension, leaving a margin
            // between neighbours.
            float scale = 0.9f * Mathf.Min(realLetterHeight / trans.rect.height, realLetterWidth / trans.rect.width);

            trans.localScale = new Vector3(scale, scale, scale);
        
        
            //Update position to be shown next time
            across++;
            if (across >= side)
            {
                down++;
                across = 0;
            }
        }

       

        // E.g. two new letters animate at 1 s and 2 s, and their effects end by 2.3 s; the buttons
        // return at 3 s.
        if (!noAnimation)
        {
            //Disable the buttons while the new letters are shown
            EnableButtons(false);
            //Enable after the animation
            StartCoroutine(EnableButtons(efxDelay));
        }

        // Cleared so a later Show, such as after a case change, does not replay the animations.
        newLetters.Clear();
    }

    private void ComputeLetterPerformance(List<ProtoMiniLog> logs, string[] letters)
    {
        // Both dictionaries hold the same LetterPerformance objects. AnalyzeLogs removes saturated
        // letters from the temporary one so it can stop early, while letterPerformance keeps every
        // letter's counts.
        letterPerformance = new Dictionary<string, LetterPerformance>();
        
        Dictionary<string, LetterPerformance> letterPerformanceTemp = new Dictionary<string, LetterPerformance>();

        foreach (string letter in letters)
        {
            LetterPerformance p = new LetterPerformance();
        
            letterPerformance[letter] = p;
            
            letterPerformanceTemp[letter] = p;
        }

        AnalyzeLogs(logs, letterPerformanceTemp);
    }
     private string HandleLetterCase(string letter)
     {
         if (letterCaseSetting == ItemCase.LOWERCASE)
         {
             return letter.ToLowerInvariant();
         } 
         
         if (letterCaseSetting == ItemCase.UPPERCASE || letterCaseSetting == ItemCase.BOTH)
         {
             return letter.ToUpperInvariant();
         }

         return letter;
     }

     private string FilterLetterCase(string letter)
     {
         // Upper- or lowercase mode matches logged items as they are; any other mode folds them to
         // uppercase so both cases count together.
         if (letterCaseSetting == ItemCase.LOWERCASE || letterCaseSetting == ItemCase.UPPERCASE)
         {
             return letter;
         }
         
         return letter.ToUpperInvariant();
     }
   
    private void AnalyzeLogs(List<ProtoMiniLog> logs, Dictionary<string, LetterPerformance> letterPerformanceTemp)
    {
        // Go through the logs
        foreach (ProtoMiniLog log in logs)
        {
            // Each log's trials are read from the last entry backwards, so when a letter hits the
            // cap, the trials near the end of each log are the ones counted.
            for (int i = log.trials.Count - 1; i >= 0; i--)
            {

                var trial = log.trials[i];

                if (trial.answer == null)
                {
                    continue;
                }

                // The target is put into the same case form as the dictionary keys before lookup;
                // trials for letters not on screen are ignored.
                string target = FilterLetterCase(trial.target);

                LetterPerformance performance;

                if (letterPerformanceTemp.TryGetValue(target, out performance))
                {
                    // Counting stops after 51 trials per letter. The next trial for that letter
                    // removes it, and once every letter is removed the scan ends.
                    if (performance.trialCount > 50)
                    {
                        letterPerformanceTemp.Remove(target);;
                        //Optimization: one stops took 160 milliseconds total when the mini logs were huge. Now it takes max 17 ms.
                        if (letterPerformanceTemp.Count == 0)
                        {
                            return;
                        }
                        continue;
                    }

                    // Every answered trial is counted. A wrong answer equal to the target raises
                    // trialCount but neither correctCount nor wrongCount.
                    if (trial.answerWasCorrect)
                    {
                        performance.AddCorrect();
                    }
                    else if (target != trial.answer)
                    {
                        performance.AddInCorrect(FilterLetterCase(trial.answer));
                    }

                    performance.trialCount++;
                }
            }
        }
    }

    public class LetterPerformance
    {
        public int trialCount = 0;
        public int correctCount = 0;
        public int wrongCount = 0;

        /// <summary>
        /// How many times each wrong answer was given for this target, in filtered case;
        /// GetPerformance reads it as the confusion between two letters.
        /// </summary>
        public Dictionary<string, int> wrongAnswers = new Dictionary<string, int>();
        
        internal void AddCorrect()
        {
            correctCount++;
        }

        internal void AddInCorrect(string mistakenAnswer)
        {
            wrongCount++;
            int count = 0;
            // TryGetValue leaves count at zero for an answer not seen before, so the first mistake
            // stores 1.
            wrongAnswers.TryGetValue(mistakenAnswer, out count);
            count++;
            wrongAnswers[mistakenAnswer] = count;
        }
    }

    /// <summary>
    /// Changes the buttons to be enabled or disabled. Called from EnableButtons(float waitTime)
    /// </summary>
    /// <param name="value">Should be true or false, used to enable or disable the buttons</param>
    private void EnableButtons(bool value)
    {
        foreach (GameObject go in letters)
        {
            // Only the Button component is switched, so the letters stay visible and animating
            // while input is blocked.
            go.GetComponent<Button>().enabled = value; //Disables or enables the buttons on the letters
        }
        backgroundButton.GetComponent<Button>().enabled = value; //Disables or enables the background button behind the letter buttons
    }

    /// <summary>
    /// Waits for waitTime and then enables the buttons
    /// </summary>
    /// <param name="waitTime">Time to wait in seconds until the buttons are enabled</param>
    public IEnumerator EnableButtons(float waitTime)
    {
        // Runs as a coroutine started by Show with the total animation delay.
        yield return new WaitForSeconds(waitTime);
        EnableButtons(true);
    }

    public IEnumerator learnedLetterEffect(GameObject letterObject, float waitTime)
    {
        LearnedLetter l = letterObject.GetComponent<LearnedLetter>();
        // The letter first appears unknown, and the learned look arrives only when the effect
        // plays.
        l.MarkAsKnown(false);

        yield return new WaitForSeconds(waitTime);

        //The letter might have already disappeared if we have left the menu.
        if (letterObject == null) yield break;

        //Instantiate the effect as a child of the letterObject.
        GameObject fxObject = Instantiate(learnedLetterEffectPrefab);
        // The effect is parented to the letter without keeping world position, so it sits on and
        // scales with the letter.
        fxObject.transform.SetParent(letterObject.transform, false);

        yield return new WaitForSeconds(0.3f);

        //The letter might have already disappeared if we have left the menu.
        if (letterObject == null) yield break;

        // The known state is applied 0.3 s after the effect starts.
        l.MarkAsKnown(true);
    }

    public void OnDestroy()
    {
        // Replacing the static list drops any pending new letters, so they are not animated by a
        // later screen.
        newLetters = new List<string>();
    }

    public override bool ExitModule()
    {
        // Leaving this screen hands control to the game handler's next module.
        GameHandler.Instance.StartNextModule();
        return true;
    }

    public void BackgroundClicked()
    {
        if (highlighted != null)
        {
            highlighted.ReturnToNormal();
            highlighted = null;
        }

        foreach (GameObject g in letters)
        {
            // Restores each letter's own colour and the full known-highlight alpha, undoing
            // distractor tints.
            g.GetComponent<LearnedLetter>().ResumeDistractor();
        }
    }

    public void LetterClicked(LearnedLetter o)
    {
        // Clicking the letter that is already highlighted leaves the tints as they are.
        if(highlighted == o) {
            return;
        }

        if (highlighted != null)
        {
            highlighted.ReturnToNormal();
        }
        o.Highlight();
        // The highlighted letter is skipped by the tinting loop and keeps its highlight colour.
        highlighted = o; //Also make it the not-changing one

        if(testMode) {
            UnityEngine.Random.InitState(o.gameObject.GetInstanceID());
        }

        //Now change the distractor values!
        foreach (GameObject g in letters)
        {
            if (g == o.gameObject) continue;

            float strength = 0;

            LearnedLetter d = g.GetComponent<LearnedLetter>();
            
            float perf1 = GetPerformance(FilterLetterCase(o.item.RichText), FilterLetterCase(d.item.RichText));

            float perf2 = GetPerformance(FilterLetterCase(d.item.RichText), FilterLetterCase(o.item.RichText));

            // Takes the confusion in either direction and divides by 0.1, so a 10% confusion rate
            // means full strength.
            strength = Mathf.Max(perf1, perf2) / WORST_PERFORMANCE;

            if(testMode && UnityEngine.Random.Range(0, 3) == 0) {
                strength = UnityEngine.Random.Range(0.0f, 1.0f);
            }

            // Values below 0.3 mean no tint; the rest are boosted by 1.5 and capped. E.g. a 2%
            // rate gives 0.2 and no tint, 4% gives 0.4 and then 0.6, and 20% gives 2 and is capped
            // at 1.
            if(strength < 0.3f) {
                strength = 0;
            } else {
                strength = Mathf.Min(1.0f, 1.5f * strength);
            }

            d.SetDistractorMode(strength);
        }
    }

    /// <summary>
    /// Returns how often distractor was given as the answer when target was asked, as a share of
    /// that target's correct plus wrong trials; it is 0 when there is no data.
    /// </summary>
    private float GetPerformance(string target, string distractor)
    {
        LetterPerformance p = null;
        letterPerformance.TryGetValue(target, out p);

        if(p != null) {
            int count = 0;
            if(p.wrongAnswers.TryGetValue(distractor, out count)) {
                // The denominator leaves out trials whose wrong answer equalled the target. E.g. 3
                // confusions with 10 correct and 5 wrong gives 3/15 = 0.2.
                return count / (float)(p.wrongCount + p.correctCount);
            }
        }

        return 0;
    }




    private int CountDistractorRequiredTries(QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge idk, string item)
    {

        QuateVia.Protobuf.Analysis.ProtoDistractorData d;
        if (idk.distractorData.TryGetValue(item, out d))
        {
            int times = d.timesAppearedInAllTrials - d.timesWronglySelected;
            int timesNeeded = d.timesWronglySelected*2 + 1;

            if(times < timesNeeded) {
                return timesNeeded - times;
            }
        }
        return 0;
    }





}
