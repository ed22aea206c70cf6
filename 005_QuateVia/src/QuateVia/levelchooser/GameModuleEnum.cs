/*
 * Names of game modules that have a special meaning to the level choosers: a level whose module
 * is GENERIC_MODULE leaves its mini-game open, to be picked by an IGenericModuleChooser.
 */
using QuateVia.ingame;

namespace QuateVia.levelchooser
{
    public static class GameModuleEnum
    {
        public const IngameModule GENERIC_MODULE = IngameModule.Generic;
    }
}
