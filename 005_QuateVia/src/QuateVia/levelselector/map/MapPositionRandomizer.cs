/*
 * Finds a free grid cell for a new pawn within a column range. Each call lists every cell in all
 * grid rows for columns firstColumn through lastColumn. It then picks random remaining cells and
 * rejects one when any existing pawn sits on the same cell or has grid bounds that intersect the
 * new pawn's bounds there. The first accepted cell is returned and the pawn added to m_allPawns;
 * when every cell is rejected the result is false.
 */
using UnityEngine;
using System.Collections.Generic;
using QuateVia.levelselector.map;
using System;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// This class is responsible for drawing pawns to places where
    /// there isn't other pawns.
    /// </summary>
    public class MapPositionRandomizer : MonoBehaviour
    {
        private IList<MapPawn> m_allPawns;
        private List<MapScreenGrid.Coordinate> m_availableCells;

        public MapLevelCreator levelCreator;

        /// <summary>
        /// Inclusive column range, set by the caller; columns 3 to 4 on a five-row grid give ten
        /// candidate cells.
        /// </summary>
        [NonSerialized]
        public int firstColumn;
        [NonSerialized]
        public int lastColumn;

        public MapScreenGrid Grid
        {
            get { return levelCreator == null ? null : levelCreator.grid; }
        }

        private void OnEnable()
        {
            ResetRandomizer();
        }

        public void ResetRandomizer()
        {
            // Makes sure both lists exist; OnEnable calls this, and RandomizePosition needs
            // m_availableCells allocated.
            if (m_allPawns == null)
            {
                m_allPawns = new List<MapPawn>(30);
            }

            if (m_availableCells == null)
            {
                m_availableCells = new List<MapScreenGrid.Coordinate>(100);
            }

            if (levelCreator != null)
            {
                m_allPawns = levelCreator.GetAllPawns();
            }
        }

        public bool RandomizePosition(MapPawn pawn, out MapScreenGrid.Coordinate position)
        {
            // Get all pawns
            m_allPawns = levelCreator.GetAllPawns();
            // The candidate list is reused across calls and rebuilt each time.
            m_availableCells.Clear();

            // Go through all the grid cells within the specified columns and add
            // them to the available grid cells
            for (int column = firstColumn; column <= lastColumn; ++column)
            {
                for (int row = 0, nRows = Grid.rows; row < nRows; ++row)
                {
                    m_availableCells.Add(new MapScreenGrid.Coordinate(row, column));
                }
            }
            // Try to find a position by randomizing from the available cells
            while (m_availableCells.Count > 0)
            {
                // Rejected cells are removed, so each cell is tried at most once; ten candidates
                // mean at most ten tries.
                int cIndex = RandRange.RandInt(0, m_availableCells.Count);
                MapScreenGrid.Coordinate cell = m_availableCells[cIndex];

                // Calculate the bounds of the pawn on the selected cell
                Bounds pawnBoundsAtCell = pawn.GetPawnBoundsOnGrid(levelCreator.grid, cell);

                // Iterate through all pawns and look for an intersection or position match
                bool foundPositionForPawn = true;
                foreach (MapPawn currentPawn in m_allPawns)
                {
                    Bounds currentPawnBounds = currentPawn.GetPawnBoundsOnGrid(levelCreator.grid);
                    // Sharing the same cell rejects it even when the bounds do not touch.
                    if (currentPawn.Positioner.GetPosition() == cell || currentPawnBounds.Intersects(pawnBoundsAtCell))
                    {
                        // The position doesn't suit, remove it from the available cells
                        m_availableCells.RemoveAt(cIndex);
                        foundPositionForPawn = false;
                        break;
                    }
                }

                if (foundPositionForPawn)
                {
                    // Add the pawn to all pawns, the addition must happen within the loop to avoid wrong intersections calculations
                    m_allPawns.Add(pawn);
                    position = cell;
                    return true;
                }
            }

            // Didn't find a matching position, return false
            position = default(MapScreenGrid.Coordinate);
            return false;
        }
    }
}
