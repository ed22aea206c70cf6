/*
 * Supplies map pawns from two prefab sources: an inspector list of id and prefab pairs, and every
 * MapPawn found under a Resources path, matched by object name. Saved level pawns are rebuilt only
 * for unfinished levels, and only when their id exists in one of the sources. A custom entry wins
 * over a resource prefab of the same name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuateVia.levelselector.map {

    public class MapCustomPawnFactory : MapPawnFactory {

        [System.Serializable]
        public class CustomPawn {
            public string id;
            public MapPawn prefab;
        }

        private List<MapPawn> resourcePawns;

        public List<CustomPawn> customPawns;
        public string customPawnResoucePath;

        /// <summary>
        /// Loads every MapPawn under customPawnResoucePath on each call and keeps the latest list
        /// in resourcePawns. An empty path gives an empty list without touching Resources.
        /// </summary>
        private List<MapPawn> GetResourcePawns() {
            if (string.IsNullOrEmpty(customPawnResoucePath)) {
                return new List<MapPawn>(0);
            }
            var objects = Resources.LoadAll(customPawnResoucePath, typeof(MapPawn));
            resourcePawns = new List<MapPawn>(objects.Length);
            foreach (var com in objects) {
                var pawn = com as MapPawn;
                if (pawn != null) {
                    resourcePawns.Add(pawn);
                }
            }
            return resourcePawns;
        }

        public override List<MapPawn> CreatePawns(MapLevelProgress level,
            MapScreenGrid grid, GameEventListener<QuateVia.game.MouseClickedEvent> clickHandler) {
            var pawns = new List<MapPawn>();
            // Finished levels get no custom pawns back, and saved ids with no matching prefab are
            // skipped rather than failing.
            if (!level.IsFinished) {
                var resourcePawns = GetResourcePawns();
                if ((customPawns != null && customPawns.Count > 0) || (resourcePawns != null && resourcePawns.Count > 0)) {
                    foreach (var levelPawn in level.levelPawns) {
                        if (customPawns.Where(x => x.id == levelPawn.id).Count() > 0
                            || resourcePawns.Where(x => x.name == levelPawn.id).Count() > 0) {
                            // Each kept pawn is rebuilt by the base factory overload at its saved
                            // row and column, with the click handler passed on.
                            var pawn = CreatePawn(levelPawn.id, grid, new MapScreenGrid.Coordinate(levelPawn.row, levelPawn.column), clickHandler);
                            pawns.Add(pawn);
                        }
                    }
                }
            }
            return pawns;
        }

        /// <summary>
        /// Only string ids are handled; an id of any other type returns null.
        /// </summary>
        public override MapPawn CreatePawn<T>(T id) {
            if (id.GetType() == typeof(string)) {
                return CreateCustomPawn(id as string);
            }
            return null;
        }

        public override List<string> GetIds() {
            var ids = customPawns.Select(x => x.id);
            var resourceIds = GetResourcePawns().Select(x => x.name);
            // Union drops duplicates and keeps first-seen order, so custom ids a, b and resource
            // names b, c give a, b, c.
            return ids.Union(resourceIds).ToList();
        }

        private MapPawn CreateCustomPawn(string id) {
            var customPawn = customPawns.FirstOrDefault(x => x.id == id);
            var prefab = customPawn != null ? customPawn.prefab : GetResourcePawns().FirstOrDefault(x => x.name == id);
            if (prefab != null) {
                var pawn = Object.Instantiate(prefab);
                // The instance takes the id as its name, replacing the clone name Instantiate
                // gives it.
                pawn.name = id;
                return pawn;
            }
            return null;
        }
    }
}
