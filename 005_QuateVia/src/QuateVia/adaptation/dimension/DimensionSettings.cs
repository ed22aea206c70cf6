/*
 * Holds per-level settings for the general dimension adaptation: a content requirement, a display
 * flag, two chance values, and lists of limits and triggers that are created by the first Add
 * call. GetLatestAllowedDimension reduces the limits for one content type to a single index.
 * ApplyTriggers applies each trigger that is reached and not yet recorded in the player's
 * progress. IsActive stays false until Activate is called.
 */
using System.Collections.Generic;
using QuateVia.adaptation.generaldimension;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.adaptation.dimension
{
    public class DimensionSettings
    {
        public bool IsActive { get; private set; }
        public RequirementType generalDimensionContentRequirement;
        public bool generalDimensionShowLearnedLetters;
        private List<DimensionTrigger> dimensionTriggers;
        private List<DimensionLimit> dimensionLimits;
        public float generalDimensionLettersOnlyLimit = 0.4f;
        public float minSyllableContentsChance = 0f;

        public void Activate()
        {
            IsActive = true;
        }

        public List<DimensionLimit> GetLimitsForContent(ContentType contentType)
        {
            // Returns null when no limits were ever added, but an empty list when limits exist and
            // none target this content type; callers must handle both.
            if (dimensionLimits == null || dimensionLimits.Count <= 0) return null;

            List<DimensionLimit> limitList = new List<DimensionLimit>();
            foreach (var limit in dimensionLimits)
            {
                if (limit.targetContent == contentType)
                {
                    limitList.Add(limit);
                }
            }
            return limitList;
        }

        /// <summary>
        /// Picks the smallest index among the active limits for the type: active limits at 4 and 2
        /// give 2. With no active limit, or no limits at all, the result is -1.
        /// </summary>
        public int GetLatestAllowedDimension(ContentType contentType)
        {
            List<DimensionLimit> limits = GetLimitsForContent(contentType);
            int index = -1;
            if (limits != null && limits.Count > 0)
            {
                foreach (var limit in limits)
                {
                    if (limit.isActive())
                    {
                        if (index < 0 || limit.dimensionLimitIndex < index)
                        {
                            index = limit.dimensionLimitIndex;
                        }
                    }
                }
            }

            return index;
        }

        public void ApplyTriggers(GeneralDimensionAdaptation gda)
        {
            if (dimensionTriggers == null || dimensionTriggers.Count <= 0) return;

            foreach (DimensionTrigger dt in dimensionTriggers)
            {
                PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
                // TriggerReached is evaluated only when CheckAdaptationTriggers returns false for
                // the trigger's name, and only then can ApplyTrigger run.
                if (!progress.CheckAdaptationTriggers(new string[] { dt.name }) && dt.TriggerReached(gda))
                {
                    dt.ApplyTrigger(progress);
                }
            }
        }

        public void AddDimensionLimit(DimensionLimit limit)
        {
            if (dimensionLimits == null)
            {
                dimensionLimits = new List<DimensionLimit>();
            }
            dimensionLimits.Add(limit);

        }
        public void AddDimensionTrigger(DimensionTrigger trigger)
        {
            if (dimensionTriggers == null)
            {
                dimensionTriggers = new List<DimensionTrigger>();
            }
            dimensionTriggers.Add(trigger);
        }

        /// <summary>
        /// Only syllable content has a minimum-chance field; any other content type throws
        /// NotImplementedException.
        /// </summary>
        public void SetMinContentChance(ContentType contentType, float minChance)
        {
            if (contentType == ContentType.Syllables)
            {
                minSyllableContentsChance = minChance;
            }
            else
                throw new System.NotImplementedException();
        }

    }
}
