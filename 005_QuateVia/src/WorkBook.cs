/*
 * Click handler that starts the first level the assigned selector returns from
 * FindNextPlayLevels(1).
 */
using UnityEngine;
using QuateVia.levelselector;

public class WorkBook : MonoBehaviour
{
	public BaseLevelSelector levelSelector;

	void OnClick()
	{
		levelSelector.StartLevel(levelSelector.FindNextPlayLevels(1)[0]);
	}
}
