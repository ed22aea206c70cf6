/*
 * Builds the level pawns for one map area from its saved progress. CreatePawns shows only the
 * selected pawn when the area is finished, and otherwise every level pawn. Each saved entry is
 * looked up as a GameLevel, copied, and given its saved module when the level is generic. The base
 * class's positioned CreatePawn then places it on the grid, calling back into the single-argument
 * CreatePawn here to instantiate the prefab and its icons. Pawns of a finished area come back
 * hidden and unclickable.
 */
using QuateVia.levels;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// This class is responsible for creating a pawn for every level in the map level progress.
    /// </summary>
    public class MapLevelPawnFactory : MapPawnFactory
    {
        [SerializeField]
        private Sprite defaultLevelIcon;

        /// <summary>
        /// Instantiates every level pawn in the level progress.
        /// </summary>
        /// <param name="level"> Contains all the saved pawns. </param>
        /// <param name="grid"> Grid that the created pawns use. </param>
        /// <param name="clickHandler"> Listener for clicks on the pawns. </param>
        /// <returns> Returns all the pawns as a MapPawn list. </returns>
        public override System.Collections.Generic.List<MapPawn> CreatePawns(MapLevelProgress level, MapScreenGrid grid, GameEventListener<QuateVia.game.MouseClickedEvent> clickHandler)
        {
            // Only a finished area that also has a valid selected pawn is narrowed to that one
            // pawn; a finished area whose selected index is out of range falls back to every level
            // pawn.
            MapLevelProgress.Pawn[] pawns;
            if (level.IsFinished && level.SelectedLevelPawn != null)
            {
                pawns = new MapLevelProgress.Pawn[] { level.SelectedLevelPawn.Value };
            }
            else
            {
                pawns = level.levelPawns;
            }

            System.Collections.Generic.List<MapPawn> retVal = new System.Collections.Generic.List<MapPawn>();

            foreach (MapLevelProgress.Pawn pawn in pawns)
            {
                MapPawn mapPawn = null;
                // A found level is deep-copied before its settings change, so the module written
                // into it stays with this pawn; when the lookup misses, the raw id string goes to
                // the string overload, which looks the level up again and yields null if it is
                // still missing.
                GameLevel gameLevel = GameLevels.Instance.GetLevel(pawn.id, false);
                if (gameLevel != null)
                {
                    gameLevel = gameLevel.DeepCopy();
                    // Only a generic level takes the module saved with the pawn; levels with their
                    // own module keep it.
                    if (gameLevel.settings.moduleSettings.gameModule == QuateVia.ingame.IngameModule.Generic)
                    {
                        gameLevel.SetModule(pawn.module);
                    }

                    mapPawn = CreatePawn(gameLevel, grid, new MapScreenGrid.Coordinate(pawn.row, pawn.column), clickHandler);
                }
                else
                {
                    mapPawn = CreatePawn(pawn.id, grid, new MapScreenGrid.Coordinate(pawn.row, pawn.column), clickHandler);
                }

                // Pawns that could not be made (unknown level, or no picture and no default icon)
                // are dropped, so the list can be shorter than the saved pawns.
                if (mapPawn != null)
                {
                    // Pawns of a finished area are still returned and added to the container, just
                    // inactive and not clickable.
                    if (level.IsFinished)
                    {
                        mapPawn.gameObject.SetActive(false);
                        mapPawn.gameObject.SetClickable(false);
                    }
                    retVal.Add(mapPawn);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Instantiates a pawn with an id.
        /// </summary>
        /// <param name="id"> Level name or GameLevel of the pawn. </param>
        /// <returns> Returns the created pawn, or null. </returns>
        public override MapPawn CreatePawn<T>(T id)
        {
            // Dispatches on the exact runtime type of id, so a subclass of GameLevel does not
            // match; any other type gives null, which lets the container try its next factory.
            if(id.GetType() == typeof(string))
                return CreateLevelPawn(id as string);
            if(id.GetType() == typeof(GameLevel))
                return CreateLevelPawn(id as GameLevel);
            return null;
        }
        /// <summary>
        /// Instantiates a MapLevelPawn
        /// </summary>
        /// <param name="gameLevel">GameLevel for pawn</param>
        /// <returns>Returns the MapLevelPawn</returns>
        private MapPawn CreateLevelPawn(GameLevel level)
        {
            // The first sprite becomes the pawn picture; a level with no picture uses the default
            // icon, and without that no pawn is made.
            Sprite[] icons = level.GetLevelPicture(MapScreen.Instance.levelIcons);
            if (icons == null)
            {
                if (defaultLevelIcon == null)
                {
                    return null;
                }
                
                icons = new Sprite[] { defaultLevelIcon };
            }

            MapLevelPawn retVal = Instantiate(pawnPrefab) as MapLevelPawn;
            retVal.name = level.FullName;
            retVal.gameLevel = level;
            retVal.Picture = icons[0];

            // If a second icon is defined, create a separate sprite for it
            if (icons.Length > 1)
            {
                GameObject overlayObject = new GameObject("OverlayIcon");
                SpriteRenderer renderer = overlayObject.AddComponent<SpriteRenderer>();
                renderer.sprite = icons[1];
                renderer.sortingLayerName = "Items";
                // Parenting with worldPositionStays false makes the following local position
                // relative to the pawn: its origin, shifted by -0.45 on z.
                overlayObject.transform.SetParent(retVal.gameObject.transform, false);
                overlayObject.transform.localPosition = new Vector3(0f, 0f, -0.45f);
            }

            return retVal;
        }

        private MapPawn CreateLevelPawn(string ekapeliLevelName)
        {
            // The level is deep-copied so the pawn does not share settings with the instance held
            // by GameLevels.
            GameLevel level = GameLevels.Instance.GetLevel(ekapeliLevelName, false);
            if (level != null)
            {
                return CreateLevelPawn(level.DeepCopy());
            }
            return null;
        }

        /// <summary>
        /// Always throws, so MapPawnContainer.GetIds aborts if this factory is in its list.
        /// </summary>
        public override System.Collections.Generic.List<string> GetIds()
        {
            throw new System.NotSupportedException("Level pawn factory does not provide ids.");
        }
    }
}
