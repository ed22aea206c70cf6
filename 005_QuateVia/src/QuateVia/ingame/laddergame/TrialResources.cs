/*
 * Spawns the tower's building pieces (floors, four kinds of wall, and ladders) from the prefabs in
 * floorResources through the object pool, under a given parent. Free returns a piece to the pool.
 */
using QuateVia.adaptation;
using QuateVia.ingame.laddergame;
using UnityEngine;

namespace QuateVia.ingame.laddergame
{
    /// <summary>
    /// Resource container for ladder game
    /// </summary>
    public class TrialResources : MonoBehaviour
    {
        /// <summary>
        /// Chooses which wall prefab CreateWall spawns.
        /// </summary>
        public enum WallType
        {
            WallTopLeft,
            WallTopRight,
            WallLeft,
            WallRight,
            TOP_LEFT = WallTopLeft,
            TOP_RIGHT = WallTopRight,
            MIDDLE_LEFT = WallLeft,
            MIDDLE_RIGHT = WallRight,
        }

        public FloorResources floorResources;


        // destroy this after one trial
        public Transform floorParent;

        public GameObject CreateFloor(Transform parent)
        {
            return ObjectPool.Spawn(floorResources.floorResource, parent);
        }

        public GameObject CreateWall(WallType type, Transform parent)
        {
            // A value outside the four named walls returns null without spawning anything.
            switch (type)
            {
                case WallType.WallLeft:
                    return ObjectPool.Spawn(floorResources.wallLeftResource, parent);
                case WallType.WallRight:
                    return ObjectPool.Spawn(floorResources.wallRightResource, parent);
                case WallType.WallTopLeft:
                    return ObjectPool.Spawn(floorResources.wallTopLeftResource, parent);
                case WallType.WallTopRight:
                    return ObjectPool.Spawn(floorResources.wallTopRightResource, parent);
                default:
                    return null;
            }

        }

        public GameObject CreateLadder(Transform parent)
        {
            return ObjectPool.Spawn(floorResources.ladderResource, parent);
        }

        /// <summary>
        /// A null piece is ignored, so freeing something already missing does nothing.
        /// </summary>
        public void Free(GameObject resource)
        {
            if (resource != null)
                ObjectPool.Recycle(resource);
        }
    }
}
