/*
 * Runs sound-assembly rounds in which each trial is one preset group of items. The target's sound
 * is played as a whole word, as syllables, or as single letters joined by silences. Progress
 * (phase, streaks and pause length) is loaded from the current player in SetupAdaptation and
 * advanced by TrialFinished after each answer. PrepareSound reads it when a sound is built, and
 * EndAdaptation writes it back. The skipAdaptation parameter bypasses all of this and always plays
 * the whole sound.
 */
using System;
using System.Collections.Generic;
using QuateVia.player;
using QuateVia.ingame;
using QuateVia.ingame.soundassembly;
using QuateVia.sound;
using UnityEngine;
using Random = System.Random;

namespace QuateVia.adaptation
{
public class SoundAssemblyAdaptation : AdaptationBase
{
    /// <summary>
    /// Starting pause for the syllable phase, and also the step by which every pause grows.
    /// </summary>
    public const int SYLLABLE_MIN_PAUSE_MS = 100;
    public const int PHONEME_MIN_PAUSE_MS = 50;
    /// <summary>
    /// Cap on the pause; reaching it is required before syllables can give way to phonemes.
    /// </summary>
    public const int MAX_PAUSE_MS = 1000;

    private List<List<TrialItem>> groupedSets;
    /// <summary>
    /// A MersenneTwister, used as System.Random for both shuffling and target picks.
    /// </summary>
    private Random rand = new MersenneTwister();
    private TargetSelector targetSelector = new TargetSelector();

    private SoundAssemblyProgress progress = new SoundAssemblyProgress();

    private bool skipAdaptation;

    public override Trial GetNextTrialInternal() {
        if (groupedSets.Count <= 0)
        {
            return null;
        }
        var trial = new Trial();
        trial.ItemCase = GetItemCase();
        var level0 = groupedSets[0];
        groupedSets.RemoveAt(0);
        // An item already flagged as target is kept; otherwise the selector picks one while
        // avoiding the same name three times in a row.
        TrialItem target = level0.Find(i => i.isTarget);
        if (target == null)
        {
            target = this.targetSelector.GetTarget(level0, this.rand);
        }
        level0.Shuffle(this.rand);
        for (int i = 0; i < level0.Count; i++)
        {
            // Resetting every flag by reference leaves exactly one target per trial.
            level0[i].isTarget = (level0[i] == target);
        }
        trial.trialName = target.name;
        trial.AddItems(level0);
        return trial;
    }

    internal AudioClip PrepareSound(string soundName) {
        AudioClip clip = null;
        if (skipAdaptation) {
            return BaseSoundEngine.LoadClip(TrialItem.FindItemSound(soundName, this.levelSettings.trialSettings.soundFolder));
        }
        string soundFile;
        string label;
        // A "file|label" name splits at the first '|' into sound file and label. A name without
        // '|', or starting with it, is used whole as the label and, with hyphens stripped, as the
        // file, so "ka-la" loads "kala".
        int hyphenIndex = soundName.IndexOf('|');
        if (hyphenIndex > 0) {
            soundFile = soundName.Substring(0, hyphenIndex);
            label = soundName.Substring(hyphenIndex + 1);
        } else {
            soundFile = soundName.Replace("-", string.Empty);
            label = soundName;
        }

        switch (progress.currentPhase) {
            case AdaptationPhase.WholeWords:
                clip = BaseSoundEngine.LoadClip(TrialItem.FindItemSound(soundFile, levelSettings.trialSettings.soundFolder));
                break;
            case AdaptationPhase.Syllables:
                // Hyphens mark syllables: "ka-la" gives the parts "ka" and "la", and empty entries
                // from doubled hyphens are dropped.
                var syllables = label.Split(SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                clip = LoadClips(syllables, progress.pauseMilliseconds);
                break;
            case AdaptationPhase.Phonemes:
                // Each remaining character becomes its own part, so "ka-la" gives "k", "a", "l",
                // "a".
                var characters0 = label.Replace("-", string.Empty).ToCharArray();
                string[] characters = new string[characters0.Length];
                for(int i=0; i< characters0.Length; i++) {
                    characters[i] = characters0[i].ToString();
                }

                clip = LoadClips(characters, progress.pauseMilliseconds);
                break;
        }

        return clip;
    }

    public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {
        if (skipAdaptation) {
            return;
        }

        const int CORRECT_ANSWER_STREAK_WORDS = 5;
        const int CORRECT_ANSWER_STREAK_SYLLABLES = 3;

        if (trialResult == TrialResult.Wrong) {
            progress.correctAnswersInRow = 0;
            progress.PrintState();
            return;
        }
        // Only Wrong breaks the streak; other results that are not CorrectOnFirst leave both
        // counters unchanged.
        if (trialResult != TrialResult.CorrectOnFirst) {
            progress.PrintState();
            return;
        }

        progress.correctAnswersInRow++;
        progress.correctAnswersInPhase++;

        bool switchPhase = false;

        // Captured before the pause step can reset the streak, so the phase check below still sees
        // the streak as it stood after this answer.
        int correctAnswersInRow = progress.correctAnswersInRow;

        var phase = progress.currentPhase;

        // Increase silence when past the whole word phase
        if (progress.pauseMilliseconds < MAX_PAUSE_MS && phase != AdaptationPhase.WholeWords && correctAnswersInRow >= CORRECT_ANSWER_STREAK_SYLLABLES) {
            // Every third first-try success in a row adds 100 ms, up to 1000, and restarts the
            // streak. Starting from 100 ms, it takes 27 such successes to reach 1000 ms.
            progress.pauseMilliseconds = Mathf.Min(MAX_PAUSE_MS, progress.pauseMilliseconds + SYLLABLE_MIN_PAUSE_MS);
            progress.correctAnswersInRow = 0;
        }

        // Whole words need five successes in a row. Syllables need the pause at the cap and then
        // five more in a row, because below the cap the pause step resets the streak at three.
        // Without a wrong answer, that is 27 + 5 = 32 first-try successes in the syllable phase.
        if (phase == AdaptationPhase.WholeWords && correctAnswersInRow >= CORRECT_ANSWER_STREAK_WORDS) {
            switchPhase = true;
        } else if (phase == AdaptationPhase.Syllables && progress.pauseMilliseconds >= MAX_PAUSE_MS && correctAnswersInRow >= CORRECT_ANSWER_STREAK_WORDS) {
            switchPhase = true;
        }

        if (switchPhase) {
            AdaptationPhase oldPhase = progress.currentPhase;
            // Phonemes has no case, and no condition above switches away from it, so it is the
            // last phase. Its pause starts at 50 ms and climbs to 150, 250 and so on until capped
            // at 1000.
            switch (progress.currentPhase) {
                case AdaptationPhase.WholeWords:
                    progress.currentPhase = AdaptationPhase.Syllables;
                    progress.pauseMilliseconds = SYLLABLE_MIN_PAUSE_MS;
                    break;
                case AdaptationPhase.Syllables:
                    progress.currentPhase = AdaptationPhase.Phonemes;
                    progress.pauseMilliseconds = PHONEME_MIN_PAUSE_MS;
                    break;
            }

            Debug.Log("<color=lime>Advance phase from " + oldPhase + " to " + progress.currentPhase);
            // Both counters restart so the new phase begins from a zero streak.
            progress.correctAnswersInPhase = 0;
            progress.correctAnswersInRow = 0;
        }

        progress.PrintState();
    }

    public override int GetTrialsLeft(bool includePracticeTrials = true) {
        return groupedSets.Count;
    }

    public override void SetupAdaptation() {
        // When skipped, no saved progress is loaded, and TrialFinished and EndAdaptation return
        // without touching it.
        skipAdaptation = level.adaptationSettings.GetAdaptationParam(AdaptationParams.skipAdaptation, false);
        if (skipAdaptation) {
            return;
        }
        byte[] savedData = null;
        // savedData starts null and is passed as the fallback value to GetSetting.
        savedData = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.SoundAssemblyProgress, savedData);
        progress.DeserializeFromBytes(savedData);
        progress.PrintState();
    }

    public override void EndAdaptation(Protobuf.Logging.ProtoMiniLog log, LevelResult result) {
        if (skipAdaptation) {
            return;
        }

        progress.PrintState();
        // Stores the serialized progress on the current player with DoesNotTriggerSaveToServer, so
        // the next SetupAdaptation resumes from this phase and pause.
        PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.SoundAssemblyProgress, progress.SerializeToBytes(), DataChangeImportance.DoesNotTriggerSaveToServer);
    }

    private static readonly char[] SEPARATOR = new char[]{'-'};

    public override void SetContent(IList<string> content) {
        groupedSets = ParseGroupedSets(content);

        foreach (var group in groupedSets) {
            string wordStr = "";
            foreach(var word in group) {
                wordStr += word.name + "=" + word.presetSoundName + "(target:" + word.isTarget + ") , ";
            }
            Debug.Log(" - set: " + wordStr);
        }
        foreach (var set in groupedSets)
        {
            foreach (TrialItem item in set)
            {
                item.RichText = null;
            }
        }

        // itemOccurs 3 with 4 sets gives 12 entries. The copies are the same list objects, so the
        // shuffle and isTarget flags applied when one copy is played carry over to its later
        // copies.
        int itemOccurs = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.itemOccurs, 1);
        if (itemOccurs > 1)
        {
            var originalSets = new List<List<TrialItem>>(groupedSets);
            for (int i = 1; i < itemOccurs; i++)
            {
                groupedSets.AddRange(originalSets);
            }
        }

        // shuffle if this is not fixed order
        if (!levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedOrder, false))
        {
            groupedSets.Shuffle(this.rand);
        }
    }

    /// <summary>
    /// Loads one clip per part and names each found clip after its part. It then joins the clips
    /// with the pause converted to seconds, so 100 ms becomes 0.1.
    /// </summary>
    private AudioClip LoadClips(string[] soundParts, int pauseInMilliseconds) {
        AudioClip[] clips = new AudioClip[soundParts.Length];
        for(int i=0; i<soundParts.Length; i++) {
            RandomSound sound = TrialItem.FindItemSound(soundParts[i], levelSettings.trialSettings.soundFolder);
            clips[i] = BaseSoundEngine.LoadClip(sound);

            if (clips[i] != null) {
                clips[i].name = soundParts[i];
            }
        }
        return AssembleAudioClip.AssembleAudioClipFromParts(clips, pauseInMilliseconds/1000f);
    }

    public enum AdaptationParams
    {
        [TemplateAttribute(typeof(bool))] fixedOrder,
        [TemplateAttribute(typeof(int))] itemOccurs,
        [TemplateAttribute(typeof(bool))] skipAdaptation,
    }

    public enum AdaptationPhase {
        WholeWords,
        Syllables,
        Phonemes
    }
}

}
