/*
 * A map pawn for a playable level: activating it logs the level and starts it through GameHandler,
 * and its saved progress data also records the level's game module.
 */
using QuateVia.ingame;
using QuateVia.levels;
using UnityEngine;

namespace QuateVia.levelselector.map {
    public class MapLevelPawn : MapSpritePawn {

        public GameLevel gameLevel;

        public override void Activate() {
            ErrorLog.LogInfo("Starting level " + gameLevel.FullName);
            GameHandler.Instance.StartLevel(gameLevel);
        }

        public override MapLevelProgress.Pawn GetProgressData() {
            var data = base.GetProgressData();
            data.module = gameLevel.settings.moduleSettings.gameModule;
            return data;
        }
    }
}
