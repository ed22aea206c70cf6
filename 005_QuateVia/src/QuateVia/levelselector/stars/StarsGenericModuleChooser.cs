/*
 * Gives game modes to levels that have none fixed. Levels are walked from last to first. A fixed
 * module is added to the shared modules list. A level set to None gets a shuffled copy of its
 * possible modules, which SetRandomModule picks from. If that call returns false, the list is
 * cleared and the call is tried once more.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.levels;
using TMPro;
using UnityEngine;

namespace QuateVia.levelselector.stars {
	public class StarsGenericModuleChooser : DefaultGenericModuleChooser {
		public override void ChooseGenericModules(List<GameLevel> availableLevels, System.Random random = null) {
			List<IngameModule> modules = new List<IngameModule>();
			for (int i = availableLevels.Count - 1; i >= 0; i--) {
				GameLevel level = availableLevels[i];
				IngameModule module = level.settings.moduleSettings.gameModule;
				if (module == IngameModule.None) {
					List<IngameModule> chosenModuleOrder =
						new List<IngameModule>(level.settings.moduleSettings.possibleGameModules);
					chosenModuleOrder.Shuffle(random);
					if (!SetRandomModule(level, chosenModuleOrder, ref modules)) {
						modules.Clear();
						SetRandomModule(level, chosenModuleOrder, ref modules);
					}
				}
				else {
					modules.Add(module);
				}
			}
		}
	}
}
