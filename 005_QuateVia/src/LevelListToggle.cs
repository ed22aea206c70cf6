/*
 * Click handler that tells the active level selector module to process its level cheat.
 */
using UnityEngine;	

public class LevelListToggle : MonoBehaviour
{
    public void OnClick() {
        GameModule.FindModule<QuateVia.levelselector.BaseLevelSelector>().ProcessLevelCheat();
    }
}
