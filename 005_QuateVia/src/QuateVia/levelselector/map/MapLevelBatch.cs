/*
 * Owns one strip of map columns, from firstColumn to lastColumn, and the pawns placed in it. Level
 * pawns, decorators and miscellaneous pawns each live in their own container, and a PathCreator
 * holds the footstep paths between them. Initialize must run first because it creates these
 * children; CreateFrom rebuilds a strip from saved progress and GetProgress writes it back.
 * Selection events from the level and misc containers are forwarded to LevelSelectedListeners with
 * this batch attached. Paths are searched on the active A* grid graph and turned back into grid
 * coordinates.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuateVia.levelselector.map {

    public class MapLevelBatch : MonoBehaviour {

        public delegate void LevelSelectedHandler(MapPawn levelPawn, MapLevelBatch levelBatch);

        public event LevelSelectedHandler LevelSelectedListeners;

        public MapPawnContainer levelPawnContainerPrefab;
        public MapPawnContainer decoratorPawnContainerPrefab;
        public MapPawnContainer miscPawnContainerPrefab;
        public PathCreator pathCreatorPrefab;

        public int index;

        public int firstColumn;
        public int lastColumn;

        public bool isFinished;

        public MapPawn selectedLevel;

        [System.NonSerialized]
        public MapPawnContainer decorators;

        [System.NonSerialized]
        public MapPawnContainer levels;

        [System.NonSerialized]
        public MapPawnContainer misc;

        [System.NonSerialized]
        public PathCreator pathCreator;

        public MapLevelCreator creator;

        /// <summary>
        /// Static, so every batch shares the first Seeker found in the scene.
        /// </summary>
        private static Seeker _pathSeeker;

        private Seeker PathSeeker {
            get {
                if (_pathSeeker == null) {
                    _pathSeeker = FindObjectOfType<Seeker>();
                }
                return _pathSeeker;
            }
        }

        private void HandleMapPawnSelected(MapPawn pawn) {
            if (LevelSelectedListeners != null) {
                LevelSelectedListeners(pawn, this);
            }
        }

        /// <summary>
        /// Appends the index to the object name and parents the batch under the creator before
        /// building its child containers.
        /// </summary>
        public void Initialize(int index, MapLevelCreator creator) {
            name += " " + index;
            transform.parent = creator.transform;
            this.creator = creator;
            this.index = index;

            decorators = Instantiate(decoratorPawnContainerPrefab);
            decorators.transform.parent = this.transform;

            pathCreator = Instantiate(pathCreatorPrefab);
            pathCreator.transform.parent = this.transform;

            levels = Instantiate(levelPawnContainerPrefab);
            levels.transform.parent = this.transform;
            // Only level and misc pawns raise selection; the decorator container is not
            // subscribed.
            levels.MapPawnSelectedListeners += HandleMapPawnSelected;

            misc = Instantiate(miscPawnContainerPrefab);
            misc.transform.parent = this.transform;
            misc.MapPawnSelectedListeners += HandleMapPawnSelected;
        }

        /// <summary>
        /// Gathers every level pawn position other than from, searches a path to each one, and
        /// passes each path found, with the grid, to pathAdder. Unreachable targets are left out,
        /// so the result can hold fewer paths than there are pawns.
        /// </summary>
        private IList<StepPath> AddPathsToAllLevelPawns(MapScreenGrid.Coordinate from,
            System.Func<IList<MapScreenGrid.Coordinate>, MapScreenGrid, StepPath> pathAdder) {

            var grid = creator.grid;

            var to = new List<MapScreenGrid.Coordinate>();
            for (int i = 0; i < levels.Pawns.Count; i++) {
                var levelCoordinate = levels.Pawns[i].PlayersPosition;
                if (levelCoordinate != from) {
                    to.Add(levelCoordinate);
                }
            }
            if (to.Count == 0) {
                return new List<StepPath>();
            }
            var paths = new List<StepPath>(to.Count);
            for (int i = 0; i < to.Count; i++) {
                IList<MapScreenGrid.Coordinate> path = FindPathPoints(from, to[i]);
                if (path != null && path.Count > 0) {
                    var stepPath = pathAdder(path, grid);
                    paths.Add(stepPath);
                }
            }
            return paths;
        }

        public IList<MapScreenGrid.Coordinate> FindPathPoints(MapScreenGrid.Coordinate from, MapScreenGrid.Coordinate to) {
            var grid = creator.grid;

            var fromWorld = grid.GetWorldPositionOnCoordinates(from);
            var toWorld = grid.GetWorldPositionOnCoordinates(to);
            // A target on an unwalkable node is rejected before any search starts.
            var node = AstarPath.active.astarData.gridGraph.GetNearest(toWorld);
            if (!node.node.Walkable) {
                return null;
            }
            var result = PathSeeker.StartPath(fromWorld, toWorld);
            // WaitForPath blocks until the search finishes, so the result can be read straight
            // after it.
            AstarPath.WaitForPath(result);

            // The path counts only when its last node lies within 0.01 world units of the target
            // position; any other ending, or an empty path, returns null.
            if (result.path.Count > 0) {
                Vector3 resultEnd = (Vector3)result.path[result.path.Count - 1].position;
                float epsilon = 0.01f;
                if (Vector3.Distance(resultEnd, toWorld) < epsilon) {
                    List<MapScreenGrid.Coordinate> path = new List<MapScreenGrid.Coordinate>();
                    // Each point of vectorPath is converted to its grid coordinate, in order from
                    // start to target.
                    for (int i = 0; i < result.vectorPath.Count; i++) {
                        path.Add(grid.GetCoordinatesOnWorldPosition(result.vectorPath[i]));
                    }
                    return path;
                }
            }
            return null;
        }

        /// <summary>
        /// Restores a saved batch: first the child containers, then the column range and finished
        /// flag, then pawns for all three containers from the same progress record.
        /// </summary>
        public void CreateFrom(MapLevelProgress level, MapLevelCreator levelCreator) {
            Initialize(level.index, levelCreator);

            firstColumn = level.areaFirstColumn;
            lastColumn = level.areaLastColumn;
            isFinished = level.IsFinished;

            decorators.AddPawns(level, creator.grid);
            levels.AddPawns(level, creator.grid);
            misc.AddPawns(level, creator.grid);

            // The selected level is found by comparing the saved pawn id with pawn names. The
            // first match wins, and no match leaves selectedLevel unchanged.
            if (level.SelectedLevelPawn != null) {
                string levelName = level.SelectedLevelPawn.Value.id;
                for (int i = 0; i < levels.Pawns.Count; i++) {
                    if (levels.Pawns[i].name == levelName) {
                        selectedLevel = levels.Pawns[i];
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the footstep paths whose last coordinate equals the pawn's PlayersPosition,
        /// which are the paths that end at that level.
        /// </summary>
        public IList<StepPath> GetPathsLeadinToLevel(MapPawn levelPawn) {
            var paths = pathCreator.Paths;
            IList<StepPath> levelPaths = new List<StepPath>();
            var levelCoord = levelPawn.PlayersPosition;
            foreach (var path in paths) {
                if (path.PathCoordinates[path.PathCoordinates.Count - 1] == levelCoord) {
                    levelPaths.Add(path);
                }
            }
            return levelPaths;
        }

        public MapPath AddFootstepPath(IList<MapScreenGrid.Coordinate> pathCoordinates) {
            return pathCreator.AddFootstepPath(pathCoordinates, creator.grid);
        }

        /// <summary>
        /// Builds a two-point path that runs straight from from to to.
        /// </summary>
        public MapPath AddFootstepPath(MapScreenGrid.Coordinate from, MapScreenGrid.Coordinate to) {
            var coordList = new List<MapScreenGrid.Coordinate>() { from, to };
            return AddFootstepPath(coordList);
        }

        public IList<MapPawn> AddDecorators(int count) {
            // The randomizer belongs to the creator and is shared, so each Add method resets its
            // column bounds before placing pawns. Decorators may use the whole strip.
            var coordRandomizer = creator.positionRandomizer;
            coordRandomizer.firstColumn = this.firstColumn;
            coordRandomizer.lastColumn = this.lastColumn;

            var ids = decorators.GetIds();

            var pawns = new List<MapPawn>(count);
            for (int i = 0; i < count; i++) {
                pawns.Add(decorators.AddRandomPawn(ids, coordRandomizer));
            }
            return pawns;
        }

        public IList<MapPawn> AddMiscPawns<T>(IList<T> identifiers) {
            var coordRandomizer = creator.positionRandomizer;
            // Misc pawns keep to an inner band that skips 15% of the width on the left and 35% on
            // the right, and the int casts truncate. For columns 12 to 21, width 9 gives bounds
            // 12+1=13 to 21-3=18.
            int width = this.lastColumn - this.firstColumn;
            coordRandomizer.firstColumn = this.firstColumn + (int)(width * 0.15f);
            coordRandomizer.lastColumn = this.lastColumn - (int)(width * 0.35f);

            var pawns = new List<MapPawn>(identifiers.Count);
            foreach (T id in identifiers) {
                pawns.Add(misc.AddPawn(id, coordRandomizer));
            }
            return pawns;
        }

        public IList<MapPawn> AddLevels<T>(IList<T> identifiers) {
            var coordRandomizer = creator.positionRandomizer;
            // Levels use a narrower band that cuts 35% from both sides, so columns 12 to 21 give
            // 12+3=15 to 21-3=18.
            int width = this.lastColumn - this.firstColumn;
            coordRandomizer.firstColumn = this.firstColumn + (int)(width * 0.35f);
            coordRandomizer.lastColumn = this.lastColumn - (int)(width * 0.35f);

            var pawns = new List<MapPawn>(identifiers.Count);
            foreach (T id in identifiers) {
                pawns.Add(levels.AddPawn(id, coordRandomizer));
            }
            return pawns;
        }

        public MapLevelProgress GetProgress() {
            var result = new MapLevelProgress();
            result.index = index;
            result.isSelectedLevelFinished = isFinished;
            result.areaFirstColumn = firstColumn;
            result.areaLastColumn = lastColumn;

            // All misc pawns are saved first into the decoratorPawns array, followed only by the
            // decorators whose ShouldSave is set.
            var decoratorObjects = new List<MapPawn>();
            decoratorObjects.AddRange(misc.Pawns);
            for (int i = 0; i < decorators.Pawns.Count; i++) {
                if (decorators.Pawns[i].ShouldSave) {
                    decoratorObjects.Add(decorators.Pawns[i]);
                }
            }
            result.decoratorPawns = new MapLevelProgress.Pawn[decoratorObjects.Count];
            for (int i = 0; i < decoratorObjects.Count; i++) {
                result.decoratorPawns[i] = decoratorObjects[i].GetProgressData();
            }

            result.levelPawns = new MapLevelProgress.Pawn[levels.Pawns.Count];
            for (int i = 0; i < levels.Pawns.Count; i++) {
                result.levelPawns[i] = levels.Pawns[i].GetProgressData();
            }
            // The selection is stored as its index among the level pawns, or -1 when nothing is
            // selected.
            result.selectedLevelPawnIndex = selectedLevel != null ? levels.Pawns.IndexOf(selectedLevel) : -1;
            return result;
        }

        internal bool ContainsTreasure() {
            // True when any misc pawn name contains "treasure", ignoring case. A missing or empty
            // misc container gives false.
            if (this.misc == null || this.misc.Count <= 0) return false;

            foreach (MapPawn pawn in this.misc.Pawns) {
                if (pawn.name.ToLowerInvariant().Contains("treasure")) return true;
            }

            return false;
        }
    }
}
