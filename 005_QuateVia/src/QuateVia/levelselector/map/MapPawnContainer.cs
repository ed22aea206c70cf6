/*
 * Holds the pawns on the map and passes clicks on them to MapPawnSelectedListeners. Pawns come
 * from an ordered array of factories. Bulk creation gathers every factory's pawns for an area's
 * progress, while single creation asks each factory in turn and keeps the first non-null pawn.
 * Every created pawn gets HandlePawnClicked as its click listener, which finds the MapPawn on the
 * clicked object and raises the event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Prime31.GoKitLite;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// Contains MapPawns
    /// </summary>
    public class MapPawnContainer : MapObjectContainer<MapPawn>
    {
        public delegate void MapPawnSelectedHandler(MapPawn pawn);
        public event MapPawnSelectedHandler MapPawnSelectedListeners;

        public MapPawnFactory[] factories;

        public List<MapPawn> Pawns
        {
            get { return containerObjects; }
            set
            {
                // Assigning destroys all current pawns before adding the new ones.
                Clear();
                foreach (MapPawn pawn in value)
                {
                    AddObject(pawn);
                }
            }
        }

        protected override float GetAlpha(MapPawn containerObject)
        {
            return containerObject.Alpha;
        }

        protected override void SetAlpha(MapPawn containerObject, float alpha)
        {
            containerObject.Alpha = alpha;
        }

        /// <summary>
        /// Creates pawns
        /// </summary>
        /// <param name="level"> Contains information about pawns. </param>
        /// <param name="grid"> Grid that the created pawns use. </param>
        /// <returns> Returns a list containing the pawns. </returns>
        public IList<MapPawn> AddPawns(MapLevelProgress level, MapScreenGrid grid)
        {
            // Without factories nothing is made and null is returned; otherwise pawns follow
            // factory order.
            if (factories != null)
            {
                List<MapPawn> pawns = new List<MapPawn>();
                foreach (MapPawnFactory factory in factories)
                {
                    List<MapPawn> factoryPawns = factory.CreatePawns(level, grid, HandlePawnClicked);
                    pawns.AddRange(factoryPawns);
                }

                // Add the created pawns but do not update the list twice by not using the Pawns property
                foreach (MapPawn pawn in pawns)
                {
                    AddObject(pawn);
                }

                return pawns;
            }
            return null;
        }

        /// <summary>
        /// Gets pawns ids
        /// </summary>
        /// <returns> Returns list of pawns ids. </returns>
        public List<string> GetIds()
        {
            List<string> retVal = new List<string>();
            // Factories must be set, and a factory whose GetIds throws, as the level factory does,
            // aborts the whole call.
            for (int i = 0; i < this.factories.Length; ++i)
            {
                retVal.AddRange(this.factories[i].GetIds());
            }
            return retVal;
        }

        public MapPawn AddRandomPawn(List<string> ids, MapPositionRandomizer positionRandomizer)
        {
            // The ids list must not be empty.
            string chosenId = ids[RandRange.RandInt(0, ids.Count)];
            return AddPawn<string>(chosenId, positionRandomizer);
        }

        public MapPawn AddPawn<T>(T id, MapPositionRandomizer positionRandomizer)
        {
            MapPawn mapPawn = null;
            // The first factory returning a pawn wins and later ones are not asked; null means no
            // factory knew the id or none could place it.
            foreach (MapPawnFactory factory in factories)
            {
                mapPawn = factory.CreatePawn<T>(id, positionRandomizer, HandlePawnClicked);
                if (mapPawn != null)
                {
                    AddObject(mapPawn);
                    break;
                }
            }
            return mapPawn;
        }

        public MapPawn AddPawn<T>(T id, MapScreenGrid grid, MapScreenGrid.Coordinate position)
        {
            MapPawn mapPawn = null;
            foreach (MapPawnFactory factory in factories)
            {
                mapPawn = factory.CreatePawn<T>(id, grid, position, HandlePawnClicked);
                if (mapPawn != null)
                {
                    AddObject(mapPawn);
                    break;
                }
            }
            return mapPawn;
        }

        /// <summary>
        /// Event handler that is invoked when a pawn is clicked
        /// </summary>
        /// <param name="e">The event</param>
        private void HandlePawnClicked(QuateVia.game.MouseClickedEvent e)
        {
            // Clicks on objects without a MapPawn, or with no listeners attached, are ignored.
            MapPawn pawn = e.sender.GetComponent<MapPawn>();
            if(pawn != null && MapPawnSelectedListeners != null)
                MapPawnSelectedListeners.Invoke(pawn);
        }
    }
}
