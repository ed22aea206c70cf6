/*
 * Holds one selectable player-group row: its toggle, name and info texts, the group, and a
 * selection-changed flag.
 */
using QuateVia.player;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

public class PlayerGroupUIEntry : MonoBehaviour
{
	public CustomCheckmarkToggle toggle;

	public TMP_Text groupName;
	public TMP_Text infoText;

	public PlayerGroup Group { get; set; } = null;

	public bool SelectionChanged { get; set; } = false;
}
