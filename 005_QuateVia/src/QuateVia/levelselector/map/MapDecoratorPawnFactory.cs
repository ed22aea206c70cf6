/*
 * Creates decorative map pawns from a pool that joins inspector-assigned objects with everything
 * loaded from the listed Resources folders. Both pools are built lazily on first access and then
 * cached, and NonSerialized keeps them out of serialization so each run builds them anew. Each
 * source object becomes either a sprite pawn or a 3D pawn wrapped in an instance of pawnPrefab,
 * named after its source object. An empty id picks a random pool entry, while a named id rebuilds
 * that exact decoration.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuateVia.levelselector.map {

    public class MapDecoratorPawnFactory : MapPawnFactory {

        [SerializeField]
        public Object[] decoratorObjects;

        [SerializeField]
        public string[] decoratorResourcePaths;

        [System.NonSerialized]
        private List<Object> _resourcePathObjects;

        /// <summary>
        /// Loads GameObjects from every path in decoratorResourcePaths once; paths that yield
        /// nothing are skipped.
        /// </summary>
        private List<Object> ResourcePathObjects {
            get {
                if (_resourcePathObjects == null) {
                    _resourcePathObjects = new List<Object>();
                    if (decoratorResourcePaths != null) {
                        foreach (var path in decoratorResourcePaths) {
                            var objects = Resources.LoadAll(path, typeof(GameObject));
                            if (objects != null && objects.Length > 0) {
                                _resourcePathObjects.AddRange(objects);
                            }
                        }
                    }
                }
                return _resourcePathObjects;
            }
        }

        [System.NonSerialized]
        private List<Object> _allDecoratorObjects;

        /// <summary>
        /// Inspector objects come first, then resource objects, so GetIds and the random picks
        /// follow that sequence.
        /// </summary>
        public List<Object> AllDecoratorObjects {
            get {
                if (_allDecoratorObjects == null) {
                    _allDecoratorObjects = new List<Object>(decoratorObjects.Length + ResourcePathObjects.Count);
                    _allDecoratorObjects.AddRange(decoratorObjects);
                    _allDecoratorObjects.AddRange(ResourcePathObjects);
                }
                return _allDecoratorObjects;
            }
        }

        /// <summary>
        /// Clears both caches so that the first property access builds them.
        /// </summary>
        private MapDecoratorPawnFactory() {
            _resourcePathObjects = null;
            _allDecoratorObjects = null;
        }

        public override List<MapPawn> CreatePawns(MapLevelProgress level,
            MapScreenGrid grid, GameEventListener<QuateVia.game.MouseClickedEvent> clickHandler) {
            // An empty pool logs an error and returns null instead of a list, so the caller
            // receives no pawns at all.
            if (AllDecoratorObjects.Count == 0) {
                Debug.LogError("No decorator objects set for the map screen.");
                return null;
            }

            var pawns = new List<MapPawn>(level.decoratorPawns.Length);

            // Every saved decorator entry yields one pawn at its saved row and column, in saved
            // order.
            foreach (var pawnProgress in level.decoratorPawns) {
                var pawn = CreatePawn(pawnProgress.id, grid, new MapScreenGrid.Coordinate(pawnProgress.row, pawnProgress.column), clickHandler);
                pawns.Add(pawn);
            }
            return pawns;
        }

        public override MapPawn CreatePawn<T>(T id) {
            if (id.GetType() == typeof(string)) {
                return CreateDecoratorPawn(id as string);
            }
            return null;
        }

        public override List<string> GetIds() {
            if (AllDecoratorObjects == null) {
                return null;
            }
            return AllDecoratorObjects.Select(x => x.name).ToList();
        }

        private MapPawn CreateDecoratorPawn(string id) {
            if (id == null) {
                throw new System.ArgumentNullException("id");
            }
            Object decoratorObject = null;
            if (AllDecoratorObjects.Count > 0) {
                // An empty id chooses a random pool entry through RandRange.RandInt; any other id
                // takes the first object with exactly that name.
                if (id == "") {
                    decoratorObject = AllDecoratorObjects[RandRange.RandInt(0, AllDecoratorObjects.Count)];
                }
                else {
                    decoratorObject = AllDecoratorObjects.FirstOrDefault(x => x.name == id);
                }
            }
            // An unknown id, or an empty pool, returns null instead of throwing.
            if (decoratorObject == null) {
                return null;
            }
            MapPawn pawn = null;
            // Sprites and GameObjects are the only kinds handled. Any other object, or a
            // pawnPrefab without the matching pawn component, ends in the exception below.
            if (decoratorObject is Sprite) {
                var picture = decoratorObject as Sprite;
                pawn = CreateDecoratorSpritePawn(picture);
            }
            else if (decoratorObject is GameObject) {
                var prefabObject = decoratorObject as GameObject;
                pawn = Create3DPawn(prefabObject);
            }
            if (pawn != null) {
                pawn.name = decoratorObject.name;
            }
            else {
                throw new System.Exception("Unable to create decorator pawn from object: " + decoratorObject);
            }
            return pawn;
        }

        /// <summary>
        /// Makes a fresh copy of the prefab the content of a new pawnPrefab instance and turns off
        /// its FaceCamera component when one is present.
        /// </summary>
        private Map3DPawn Create3DPawn(GameObject prefabObject) {
            var pawn = Object.Instantiate(pawnPrefab).GetComponent<Map3DPawn>();
            if (pawn != null) {
                pawn.Content = Object.Instantiate(prefabObject);
                var faceCamera = pawn.GetComponent<FaceCamera>();
                if (faceCamera) {
                    faceCamera.enabled = false;
                }
            }
            return pawn;
        }

        private MapSpritePawn CreateDecoratorSpritePawn(Sprite picture) {
            var pawn = Object.Instantiate(pawnPrefab).GetComponent<MapSpritePawn>();
            if (pawn != null) {
                pawn.Picture = picture;
            }
            return pawn;
        }
    }
}
