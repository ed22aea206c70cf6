/*
 * Orders player manager card transforms by one chosen field and serves as the comparer when a list
 * of transforms is sorted. Each value comes from the transform's PlayerManagerElement. Every
 * result is multiplied by the direction, so 1 gives ascending order and -1 reverses it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class PlayerManagerComparison : IComparer<Transform> {
    private PlayerManagerSort.SortField field;
    private int direction;

    public PlayerManagerComparison(PlayerManagerSort.SortField field, int direction) {
        this.field = field;
        this.direction = direction;
    }

    public int Compare(Transform item1, Transform item2) {
        PlayerManagerElement element1 = item1.GetComponent<PlayerManagerElement>();
        PlayerManagerElement element2 = item2.GetComponent<PlayerManagerElement>();
        // A transform without an element compares equal to everything, so it has no defined place
        // in the sorted order.
        if (element1 == null || element2 == null)
            return 0;

        switch (this.field) {
        case PlayerManagerSort.SortField.None:
            // No sorting
            break;
        case PlayerManagerSort.SortField.PlayerName:
            // String.CompareTo compares by the current culture, so name order follows the device
            // language rules.
            return element1.playerName.CompareTo(element2.playerName) * this.direction;
        case PlayerManagerSort.SortField.PlayTime:
            return element1.levelTimeValue.CompareTo(element2.levelTimeValue) * this.direction;
        case PlayerManagerSort.SortField.CreationDate:
            return element1.createdTimeValue.CompareTo(element2.createdTimeValue) * this.direction;
        case PlayerManagerSort.SortField.LastPlayedDate:
            return element1.lastPlayedTimeValue.CompareTo(element2.lastPlayedTimeValue) * this.direction;
        case PlayerManagerSort.SortField.TotalCorrectPercentage:
            return element1.totalCorrectPercentage.CompareTo(element2.totalCorrectPercentage) * this.direction;
        case PlayerManagerSort.SortField.AlertLevel:
            // Sort first by alert level, then by alert count, then by detailed level.

            // If alert levels are equal, sort by alert count
            if (element1.AlertLevel == element2.AlertLevel) {
                // If alert counts are equal, sort by detailed level
                if (element1.AlertCount == element2.AlertCount) {
                    // Only the sign of this difference matters. For example, detailed levels 3 and
                    // 1 with direction -1 give -2, so the first item sorts before the second.
                    return (element1.AlertLevelDetailed - element2.AlertLevelDetailed) * this.direction;
                }
                return element1.AlertCount.CompareTo(element2.AlertCount) * this.direction;
            }

            // Otherwise, sort by alert level
            return element1.AlertLevel.CompareTo(element2.AlertLevel) * this.direction;
        }

        // The None case ends here, so every pair compares equal and no field decides the order.
        return 0;
    }
}
