/*
 * Fixes which minigame a GENERIC level will run by drawing from its list of possible modules.
 * ChooseGenericModule sets one level and uses either Unity's random generator or a caller-supplied
 * System.Random, which lets a seeded generator give repeatable choices. ChooseGenericModules
 * filters a candidate list in place so each remaining level has a different module. It uses
 * SetRandomModule to give each generic level the first unused module from a shuffled copy of its
 * options.
 */
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector
{
    public class DefaultGenericModuleChooser : IGenericModuleChooser
    {
        /// <summary>
        /// Levels that are not GENERIC are left unchanged; the upper bound of both random calls is
        /// exclusive, so every listed module can be picked.
        /// </summary>
        public virtual void ChooseGenericModule(GameLevel level, System.Random random = null)
        {
            if (level.settings.moduleSettings.gameModule == IngameModule.GENERIC)
            {
                IngameModule[] genericModules = level.settings.moduleSettings.possibleGameModules;
                IngameModule minigame;

                if (random == null)
                {
                    minigame = genericModules[UnityEngine.Random.Range(0, genericModules.Length)];
                }
                else
                {
                    minigame = genericModules[random.Next(genericModules.Length)];
                }

                level.SetModule(minigame);
            }
        }


        /// <summary>
        /// Walks the list from the end, recording modules already taken. A fixed-module level whose
        /// module is taken is removed, as is a generic level with no unused option left. For
        /// example, [X(M1), Y(GENERIC: M1,M2), Z(M1)] keeps Z with M1, sets Y to M2 and removes X.
        /// </summary>
        public virtual void ChooseGenericModules(List<GameLevel> availableLevels, System.Random random = null)
        {
            List<IngameModule> usedModules = new List<IngameModule>();

            //Iterate in reverse order so that list can be removed while iterating (not using for-each).
            for (int i = availableLevels.Count - 1; i >= 0; i--)
            {
                GameLevel level = availableLevels[i];
                IngameModule levelModule = level.settings.moduleSettings.gameModule;

                if (levelModule == IngameModule.GENERIC)
                {
                    // The shuffle works on a copy, so the level's own option list keeps its order.
                    List<IngameModule> possibleModules = new List<IngameModule>(level.settings.moduleSettings.possibleGameModules);
                    possibleModules.Shuffle();

                    if (!SetRandomModule(level, possibleModules, ref usedModules))
                    {
                        availableLevels.RemoveAt(i);
                    }
                }
                else
                {
                    if (usedModules.Contains(levelModule))
                    {
                        availableLevels.RemoveAt(i);
                    }
                    else
                    {
                        usedModules.Add(levelModule);
                    }
                }
            }
        }


        /// <summary>
        /// Tries the modules from the end of the list and takes the first one not yet used. It
        /// records that module as used and sets the level's base settings for it. Returns false
        /// when every option is taken or the assignment throws; the exception is logged, not
        /// rethrown.
        /// </summary>
        public bool SetRandomModule(GameLevel level, List<IngameModule> modules, ref List<IngameModule> usedModules)
        {
            try
            {
                for (int i = modules.Count - 1; i >= 0; i--)
                {
                    IngameModule module = modules[i];

                    if (!usedModules.Contains(module))
                    {
                        usedModules.Add(module);
                        // The level's raw override data, when present, is applied after the base
                        // settings for the chosen module.
                        level.SetModule(module);
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log("Exception while assigning random module for level " + level.FullName);
                Debug.LogException(e);
            }

            return false;
        }
    }
}
