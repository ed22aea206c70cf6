/*
 * Abstract base for factories that make pawns. Subclasses implement CreatePawn(id) to instantiate
 * the prefab for an id, and CreatePawns for saved progress. The two concrete overloads here then
 * place the new pawn, either on a free random cell from a MapPositionRandomizer or on a given
 * cell. They also call CreateJoint and attach the click listener. A pawn that cannot be placed is
 * destroyed and null is returned.
 */
using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// Base class for demo and history factories. Common functions are in
    /// this base class.
    /// </summary>
    public abstract class MapPawnFactory : MonoBehaviour
    {
        public MapPawn pawnPrefab;

        public abstract System.Collections.Generic.List<string> GetIds();

        /// <summary>
        /// Creates the pawns of the level progress on the specified grid.
        /// </summary>
        /// <returns> Returns the created pawns. </returns>
        public abstract System.Collections.Generic.List<MapPawn> CreatePawns(MapLevelProgress level, MapScreenGrid grid, 
                                                                             GameEventListener<QuateVia.game.MouseClickedEvent> clickHandler);
        /// <summary>
        /// Creates a pawn with the specified id.
        /// NOTE: Does not set other parameters, only used to create the wanted instance of a pawn.
        /// </summary>
        /// <param name="id"> Gets the id of the created pawn. </param>
        /// <returns> Returns the instance of the created pawn. </returns>
        public abstract MapPawn CreatePawn<T>(T id);

        /// <summary>
        /// Creates a pawn with the specified id to a random position.
        /// </summary>
        /// <param name="id"> Sets the id of the created pawn. </param>
        /// <returns> Created pawn. </returns>
        public MapPawn CreatePawn<T>(T id, MapPositionRandomizer positionRandomizer, 
                                     GameEventListener<QuateVia.game.MouseClickedEvent> clickHandler)
        {
            // Null from the subclass, for an unknown id, passes through as null.
            MapPawn pawn = CreatePawn<T>(id);
            if (pawn != null)
            {
                // Set the grid to positionRandomizer's grid
                pawn.Positioner.grid = positionRandomizer.Grid;

                // Assign a listener 
                if (clickHandler != null)
                {
                    // The listener is attached before placement, so a pawn that finds no cell is
                    // destroyed with it.
                    pawn.gameObject.AddEventListener(clickHandler);
                }

                MapScreenGrid.Coordinate position;
                // Get a position from the position randomiser
                if (positionRandomizer.RandomizePosition(pawn, out position))
                {
                    pawn.Positioner.SetPosition(position);
                }
                else // No spot found
                {
                    Debug.LogWarning("Unable to find position for pawn " + pawn.name);
                    // Destroys the whole object; the caller gets null and adds nothing.
                    Destroy(pawn.gameObject);
                    pawn = null;
                }
            }

            // CreateJoint runs only after a successful placement.
            if (pawn)
            {
                pawn.CreateJoint();
            }

            return pawn;
        }

        /// <summary>
        /// Creates a pawn to a specified position. Also assigns an "click listener" to the pawn.
        /// </summary>
        /// <param name="id"> Id of the created pawn. </param>
        /// <param name="grid"> Grid that the created pawn uses. </param>
        /// <param name="gridPosition"> Coordinates of the created pawn. </param>
        /// <returns> Created pawn. </returns>
        public MapPawn CreatePawn<T>(T id, MapScreenGrid grid, MapScreenGrid.Coordinate gridPosition, 
                                    GameEventListener<QuateVia.game.MouseClickedEvent> clickHandler)
        {
            MapPawn pawn = CreatePawn<T>(id);
            if (pawn != null)
            {
                pawn.Positioner.grid = grid;
                // The cell is set before CreateJoint; no overlap check is made on this path.
                pawn.Positioner.SetPosition(gridPosition);
                pawn.CreateJoint();
                if (clickHandler != null)
                {
                    pawn.gameObject.AddEventListener(clickHandler);
                }
            }
            return pawn;
        }
    }
}
