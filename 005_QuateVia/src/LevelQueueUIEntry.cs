/*
 * Holds one level-queue row's name, icon, move-up, move-down and remove buttons, and level.
 */
using UnityEngine;
using QuateVia.levels;
using TMPro;
using UnityEngine.UI;

public class LevelQueueUIEntry : MonoBehaviour
{
	public TMP_Text levelName;
	public Image levelIcon;
	public Button upButton;
	public Button downButton;
	public Button removeButton;

	public GameLevel level;
	
}
