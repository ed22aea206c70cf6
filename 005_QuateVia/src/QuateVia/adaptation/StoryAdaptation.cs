/*
 * Plays a story as trials, one preset group per trial, in content order with no shuffling.
 * SetContent gives every item without an image a sound path built from its group and position, and
 * marks image items as POSTVIEW without a sound.
 */
using System.Collections.Generic;
using QuateVia.ingame;

namespace QuateVia.adaptation
{

public class StoryAdaptation : AdaptationBase
{
    private List<List<TrialItem>> groupedSets = new List<List<TrialItem>>();

    public override Trial GetNextTrialInternal() {
        if (groupedSets.Count == 0)
        {
            return null;
        }
        var trial = new Trial();
        IList<TrialItem> level0 = groupedSets[0];
        groupedSets.RemoveAt(0);
        trial.AddItems(level0);
        return trial;
    }

    /// <summary>
    /// Always 0, so progress is not reported through this method; GetNextTrialInternal returns null
    /// once every group has been used.
    /// </summary>
    public override int GetTrialsLeft(bool includePracticeTrials = true) {
        return 0;
    }

    public override void SetupAdaptation() {
    }

    public override IngameModule GetLevelModule() {
        return IngameModule.StoryGame;
    }

    public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
    {
    }

    public override void SetContent(IList<string> content) {
        groupedSets = ParseGroupedSets(content);

        int wordIndex = 0;
        foreach (var set in groupedSets)
        {
            int sentenceIndex = 0;
            foreach (TrialItem item in set)
            {
                if (item.Image == null)
                {
                    // The group number is 1-based and the position 0-based, and image items also
                    // advance the position: the first item of the second group gets "Lause2/0".
                    var path = "Lause" + (wordIndex + 1) + "/" + sentenceIndex;
                    item.presetSoundName = path;
                    item.InitItemSound(true);
                    if (!item.HasItemSound) {
                        UnityEngine.Debug.LogError("Sound not found for "+item.name+" in path " + item.SoundFolder + "/" + path);
                    }
                }
                else
                {
                    item.itemType = ItemType.POSTVIEW;
                }
                sentenceIndex++;
            }
            wordIndex++;
        }
    }
}
}
