/*
 * Fills one row of a per-item mistake table from the stat row's 'item' parameter: the item's text,
 * its attempt count, its wrong percentage, and one badge for each thing it was mistaken for. The
 * first four confusions each get a badge colored by how often they happened. Any further ones are
 * merged into one grey "…" badge whose tooltip lists them and whose count is their sum. Badges are
 * cloned from a template object that is destroyed at the end, so a row is filled only once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuateVia.player;
using QuateVia.player.stats;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class ItemMistakeRowBehaviour : CustomStatRowBehaviour
{
    [SerializeField]
    private TMP_Text itemText;

    [SerializeField]
    private TMP_Text itemAttempts;

    [SerializeField]
    private TMP_Text itemPercentage;

    [SerializeField]
    private TouchTooltipTrigger itemTooltip;

    [Space]
    [SerializeField]
    private GameObject mistakeModel;

    [SerializeField]
    private Transform mistakesHolder;

    [SerializeField]
    private Color32 mistakeHighColor = Color.red;

    [SerializeField]
    private Color32 mistakeLowColor = Color.red;

    /// <summary>
    /// Number of confusions shown one by one. With more, the rest collapse into one extra entry: 6
    /// confusions give 4 badges plus a fifth summing the last 2.
    /// </summary>
    private const int GROUP_MISTAKES_AFTER = 4;

    public override void PopulateWithData(PlayerManagerExpandedElement.CustomStatRow statRow)
    {
        if (statRow == null) throw new ArgumentNullException("statRow");
        object itemParam = statRow.GetCustomParam("item");
        // The type check also fails on null, so a missing or wrongly typed param always throws.
        if (itemParam == null || !(itemParam is GraphoLearnPlayerStatsProvider.ItemInfo))
        {
            throw new InvalidOperationException("Stat row should have 'item' param that is of ItemInfo type!");
        }

        GraphoLearnPlayerStatsProvider.ItemInfo itemInfo = (GraphoLearnPlayerStatsProvider.ItemInfo)itemParam;
        int attemptCount = itemInfo.wrongCount + itemInfo.correctCount;

        // Fill data
        itemText.text = itemInfo.target;
        itemTooltip.tooltipText = itemInfo.target;
        itemAttempts.SetText("x{0}", attemptCount);
        // WrongPercentage is scaled by 100 and shown with no decimals, so 0.25 shows as "25 %".
        itemPercentage.SetText("{0:0} %", itemInfo.WrongPercentage * 100);

        var mistakes = itemInfo.mistakesSorted;

        // Group the mistakes
        StringBuilder unGroupedStringBuilder = null;
        if (itemInfo.mistakesSorted.Count > GROUP_MISTAKES_AFTER)
        {
            unGroupedStringBuilder = new StringBuilder();
            // Works on a copy so that trimming and appending the summary entry leave the item's
            // own sorted list untouched.
            mistakes = new List<QuateVia.Tuple<string, int>>(mistakes);
            int wrongs = 0;
            for (int i = GROUP_MISTAKES_AFTER; i < mistakes.Count; i++)
            {
                unGroupedStringBuilder.Append(mistakes[i].First);
                // No separator after the last name.
                if (i < mistakes.Count - 1)
                {
                    unGroupedStringBuilder.Append(", ");
                }
                wrongs += mistakes[i].Second;
            }

            while (mistakes.Count > GROUP_MISTAKES_AFTER) mistakes.RemoveAt(mistakes.Count - 1);
            mistakes.Add(new QuateVia.Tuple<string, int>("…", wrongs));
        }

        int counter = 0;
        foreach (QuateVia.Tuple<string, int> mistake in mistakes)
        {
            counter++;

            GameObject modelInstance = Object.Instantiate(mistakeModel);
            TMP_Text targetText = modelInstance.transform.GetChild(0).GetComponent<TMP_Text>();
            TMP_Text countText = modelInstance.transform.GetChild(1).GetComponent<TMP_Text> ();

            targetText.text = mistake.First;
            countText.SetText("x{0}", mistake.Second);

            // The counter goes past four only for the appended summary entry, which exists only
            // when grouping ran, so the builder is non-null in the else branch.
            if (counter <= GROUP_MISTAKES_AFTER)
            {
                // Interpolate from low to high color based on mistake count
                float percentage = Mathf.Clamp01(mistake.Second / 6.0f);
                // The count is divided by 6 and clamped: 3 mistakes give 0.5, halfway between the
                // low and high colors, and 6 or more give the high color.
                Color color = Color.Lerp(mistakeLowColor, mistakeHighColor, percentage);
                modelInstance.GetComponent<Image>().color = color;
                modelInstance.GetComponentInChildren<TouchTooltipTrigger>().tooltipText = targetText.text;
            }
            else
            {
                modelInstance.GetComponent<Image>().color = new Color(0.85f, 0.85f, 0.85f);
                modelInstance.GetComponentInChildren<TouchTooltipTrigger>().tooltipText = unGroupedStringBuilder.ToString();
            }

            // Passing false keeps the clone's local layout values instead of its world position.
            modelInstance.transform.SetParent(this.mistakesHolder, false);
        }

        Object.Destroy(mistakeModel);
    }
}
