/*
 * Declares the contract for distractor generators, with one overload that also takes a percentage,
 * and the requirement levels a dimension can state.
 */
using System.Collections.Generic;
using QuateVia.ingame;

namespace QuateVia.adaptation.dimension
{
    public interface DistractorGenerator
    {
        IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content, float percentage);
        IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content);
        void TrialFinished(string target, TrialResult trialResult);
        int GetMaxDistractors();
    }

    public enum RequirementType
    {
        knowsNothing = 0,
        none = knowsNothing,
        knowsCharacters = 1,
        knowsAlphabetAndSyllableStructure = 2,
    }
}
