/*
 * Drives one sort button for the player list. sortValue holds the direction, where 0 means
 * unsorted, 1 shows the up arrow and -1 the down arrow. A click moves an unsorted button to
 * defaultSortDirection and flips a sorted one, then hands the button, the direction and the
 * button's label to the manager.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerManagerSort : MonoBehaviour
{
    public enum SortField
    {
        /// <summary>
        /// None is -1, so the real fields count up from 0.
        /// </summary>
        None = -1,
        PlayerName,
        PlayTime,
        CreationDate,
        LastPlayedDate,
        TotalCorrectPercentage,
        AlertLevel
    }

    public SortField sortField;

    public int defaultSortDirection = 1;

    public PlayerManager manager;
    public Image up;
    public Image down;
    public int sortValue = 0;
    public TMP_Text buttonText;

    private void Start()
    {
        SetSortValue(0);
    }

    /// <summary>
    /// Any value other than 0, 1 or -1 is stored but leaves both arrows as they were.
    /// </summary>
    public void SetSortValue(int value)
    {
        sortValue = value;
        if (sortValue == 0)
        {
            up.gameObject.SetActive(false);
            down.gameObject.SetActive(false);
        }
        else if (sortValue == 1)
        {
            up.gameObject.SetActive(true);
            down.gameObject.SetActive(false);
        }
        else if (sortValue == -1)
        {
            up.gameObject.SetActive(false);
            down.gameObject.SetActive(true);
        }
    }

    //external call when clicked
    public void Clicked()
    {
        // Clicked changes only sortValue, and the arrows follow only when SetSortValue is called.
        // With defaultSortDirection 1, the clicks go 0→1→-1→1.
        if (sortValue == 0)
        {
            sortValue = defaultSortDirection;
        }
        else
        {
            sortValue = -sortValue;
        }

        manager.Sort(this, sortValue, buttonText.text);
    }
}
