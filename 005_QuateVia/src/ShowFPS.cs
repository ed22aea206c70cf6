/*
 * On Start, finds DebugCommands under the game's persistent object and toggles its FPS meter, so
 * each started instance flips the meter's state.
 */
using UnityEngine;
using Graphogame.debug;

/**
 * This script is used in game object that exists in all game scenes for showing fps meter
 */
public class ShowFPS : MonoBehaviour
{
    void Start() {
        var commands = QuateVia.Game.PersistentObject.GetComponentInChildrenRecursive<DebugCommands>();
        if (commands != null) {
            commands.ToggleFPSMeter();
        }
    }
}
