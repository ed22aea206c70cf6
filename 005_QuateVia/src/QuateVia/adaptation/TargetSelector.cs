/*
 * Picks a random target from a list while keeping a short history of recent target names, so the
 * same name is not chosen three times in a row. Callers can add targets chosen elsewhere to that
 * history through FeedTarget. Each overload turns items into strings through ToString, the name
 * field, or a method the caller supplies.
 */
using System;
using System.Collections.Generic;

namespace QuateVia.adaptation
{

public class TargetSelector
{
    private const int WORD_REPEATS_IN_HISTORY_LIMIT = 2;

    /// <summary>
    /// Trimmed to two entries before each add, so it holds at most three.
    /// </summary>
    private readonly IList<string> previousTrialTargets = new List<string>();

    public delegate string GetTargetStringMethod<T>(T target);

    public virtual T GetTarget<T>(IList<T> instances, Random rand) {
        return GetTargetInternal(instances, rand, (T target) => target.ToString());
    }

    public virtual T GetTarget<T>(IList<T> instances, Random rand, GetTargetStringMethod<T> getTargetString) {
        return GetTargetInternal(instances, rand, getTargetString);
    }

    public virtual TrialItem GetTarget(IList<TrialItem> instances, Random rand) {
        return GetTargetInternal(instances, rand, (target) => target.name);
    }

    private T GetTargetInternal<T>(IList<T> instances, Random rand, GetTargetStringMethod<T> getTargetString) {
        if (instances.Count <= 0)
        {
            return default(T);
        }
        // A single item is returned without being recorded, and an empty list gives default(T).
        if (instances.Count <= 1) {
            return instances[0];
        }

        T target = instances[rand.Next(instances.Count)];

        // With two or more entries recorded, the first random pick is always redrawn. A candidate
        // is rejected if it matches both of the last two entries: count starts at 1, so two
        // matches make it 3, above the limit of 2.
        if (previousTrialTargets.Count >= WORD_REPEATS_IN_HISTORY_LIMIT)
        {
            bool repeat = true;

            // Capped at 100 draws. If every item shares the last two names, as with "cat" and
            // "cat" after two "cat" picks, the last draw is used anyway.
            for (int i = 0; repeat && i < 100; i++)
            {
                target = instances[rand.Next(instances.Count)];
                repeat = false;
                int count = 1;
                for (int j = previousTrialTargets.Count - WORD_REPEATS_IN_HISTORY_LIMIT; j < previousTrialTargets.Count; j++)
                {
                    if (previousTrialTargets[j].EqualsIgnoreCase(getTargetString(target)))
                    {
                        count++;
                    }
                }
                if (count > WORD_REPEATS_IN_HISTORY_LIMIT)
                {
                    repeat = true;
                }
            }
        }

        TrimHistory();

        previousTrialTargets.Add(getTargetString(target));

        return target;
    }

    private void TrimHistory() {
        while (previousTrialTargets.Count > WORD_REPEATS_IN_HISTORY_LIMIT) {
            previousTrialTargets.RemoveAt(0);
        }
    }

    public void FeedTarget(string target) {
        TrimHistory();
        previousTrialTargets.Add(target);
    }

    public void FeedTarget<T>(T target) {
        FeedTarget(target.ToString());
    }

    public void FeedTarget(TrialItem target) {
        FeedTarget(target.name);
    }
}

}
