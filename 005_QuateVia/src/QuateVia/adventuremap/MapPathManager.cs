/*
 * Holds the adventure map's path network: the serialized MapPaths between map nodes. It resolves
 * each path's end nodes as the nodes register, answers which paths meet a node, whether one node
 * can be reached from another, and which path lies under a point. Opening a node (CreateLevelNodes)
 * makes its paths walkable, drawn in the open colour and remembered in the map's LevelPathState;
 * a level path that is opened the first time gets a level node at its middle, which blocks it until
 * the level is played. Baking the nav mesh raises OnNavMeshCollectSurfaces(true) before and (false)
 * after, so objects can show extra walkable surfaces only while the mesh is built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adventuremap.serialization;
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class MapPathManager : MonoBehaviour
    {
        public static event Action<bool> OnNavMeshCollectSurfaces;

        public List<MapPath> paths = new List<MapPath>();

        [SerializeField]
        private NavMeshSurface navMeshSurface;

        /// <summary>
        /// How far from a path's curve (on the ground plane) a point still counts as on the path.
        /// </summary>
        [SerializeField]
        private float pathWidth = 1f;

        private bool navMeshBaked;
        private Coroutine delayedBake;

        public bool NavMeshBaked()
        {
            return navMeshBaked;
        }

        public void BakeNavMesh(bool asyncBake)
        {
            if (delayedBake != null)
            {
                StopCoroutine(delayedBake);
                delayedBake = null;
            }
            if (asyncBake && isActiveAndEnabled)
            {
                delayedBake = StartCoroutine(BakeRoutine(null));
                return;
            }
            if (navMeshSurface == null)
            {
                navMeshSurface = FindObjectOfType<NavMeshSurface>();
            }
            if (OnNavMeshCollectSurfaces != null) OnNavMeshCollectSurfaces(true);
            if (navMeshSurface != null)
            {
                navMeshSurface.BuildNavMesh();
            }
            if (OnNavMeshCollectSurfaces != null) OnNavMeshCollectSurfaces(false);
            navMeshBaked = true;
        }

        /// <summary>
        /// Bakes after the delay; asking again before then moves the bake to the new time, so
        /// several changes in a row bake once.
        /// </summary>
        public void BakeNavMesh(float delay)
        {
            if (delayedBake != null)
            {
                StopCoroutine(delayedBake);
            }
            delayedBake = StartCoroutine(BakeRoutine(new WaitForSeconds(delay)));
        }

        private IEnumerator BakeRoutine(object wait)
        {
            yield return wait;
            delayedBake = null;
            BakeNavMesh(false);
        }

        /// <summary>
        /// Either direction: a path from 3 to 7 is also the path between 7 and 3.
        /// </summary>
        public MapPath GetPathBetween(int nodeA, int nodeB)
        {
            return paths.Find(p => (p.fromID == nodeA && p.toID == nodeB) || (p.fromID == nodeB && p.toID == nodeA));
        }

        public void GetAllPathsForNode(int nodeID, ref List<MapPath> result)
        {
            if (result == null)
            {
                result = new List<MapPath>();
            }
            result.AddRange(paths.FindAll(p => p.fromID == nodeID || p.toID == nodeID));
        }

        public int CountAllPathsForNode(int nodeID)
        {
            return paths.FindAll(p => p.fromID == nodeID || p.toID == nodeID).Count;
        }

        /// <summary>
        /// Waypoint paths are the invisible ones that only route the avatar; with waypointsOnly
        /// the drawn paths of the node stay.
        /// </summary>
        public void RemoveAllPathsForNode(int nodeID, bool waypointsOnly = false)
        {
            for (int i = paths.Count - 1; i >= 0; i--)
            {
                MapPath path = paths[i];
                if ((path.fromID == nodeID || path.toID == nodeID) && (!waypointsOnly || path.type == MapPathType.InvisiblePath))
                {
                    if (path.pathLineRenderer != null)
                    {
                        Destroy(path.pathLineRenderer.gameObject);
                    }
                    paths.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Gives the paths of a newly registered node their node reference.
        /// </summary>
        public void RefreshPathsForNode(MapNode node)
        {
            foreach (MapPath path in paths)
            {
                if (path.fromID == node.mapObjectID) path.from = node;
                if (path.toID == node.mapObjectID) path.to = node;
            }
        }

        /// <summary>
        /// Searches the network breadth first. Every node reached is added to nodesFound (if given);
        /// when the end is reached, pathToFollow (if given) gets the paths from start to end in
        /// walking order.
        /// </summary>
        public bool IsNodeReachable(int startNodeID, int endNodeID, HashSet<int> nodesFound, List<MapPath> pathToFollow = null)
        {
            Dictionary<int, MapPath> cameBy = new Dictionary<int, MapPath>();
            HashSet<int> visited = new HashSet<int> { startNodeID };
            Queue<int> open = new Queue<int>();
            open.Enqueue(startNodeID);
            bool found = startNodeID == endNodeID;
            while (open.Count > 0 && !found)
            {
                int current = open.Dequeue();
                foreach (MapPath path in paths)
                {
                    int next = path.fromID == current ? path.toID : path.toID == current ? path.fromID : 0;
                    if (next == 0 || !visited.Add(next))
                    {
                        continue;
                    }
                    cameBy[next] = path;
                    open.Enqueue(next);
                    if (next == endNodeID)
                    {
                        found = true;
                        break;
                    }
                }
            }
            if (nodesFound != null)
            {
                nodesFound.UnionWith(visited);
            }
            if (found && pathToFollow != null)
            {
                List<MapPath> route = new List<MapPath>();
                for (int node = endNodeID; node != startNodeID;)
                {
                    MapPath path = cameBy[node];
                    route.Add(path);
                    node = path.fromID == node ? path.toID : path.fromID;
                }
                route.Reverse();
                pathToFollow.AddRange(route);
            }
            return found;
        }

        public bool IsNextToAClosedPath(IdentifiableMapObject mapObject)
        {
            return paths.Exists(p => (p.fromID == mapObject.mapObjectID || p.toID == mapObject.mapObjectID) && !IsOpen(p));
        }

        public bool IsNextToAnOpenPath(IdentifiableMapObject mapObject)
        {
            return paths.Exists(p => (p.fromID == mapObject.mapObjectID || p.toID == mapObject.mapObjectID) && IsOpen(p));
        }

        private bool IsOpen(MapPath path)
        {
            LevelPathState state = GetComponent<LevelPathState>();
            return path.IsNavMeshWalkable() || (state != null && state.HasFinishedPath(path));
        }

        /// <summary>
        /// Opens every closed path of the node; delay (seconds) lets the avatar's step finish
        /// before the new level nodes appear.
        /// </summary>
        public void CreateLevelNodes(int nodeID, float delay = 0f)
        {
            if (delay > 0f && isActiveAndEnabled)
            {
                StartCoroutine(CreateLevelNodesRoutine(nodeID, delay));
            }
            else
            {
                OpenPaths(nodeID);
            }
        }

        private IEnumerator CreateLevelNodesRoutine(int nodeID, float delay)
        {
            yield return new WaitForSeconds(delay);
            OpenPaths(nodeID);
        }

        private void OpenPaths(int nodeID)
        {
            AdventureMap map = GetComponent<AdventureMap>();
            LevelPathState state = GetComponent<LevelPathState>();
            List<MapPath> nodePaths = new List<MapPath>();
            GetAllPathsForNode(nodeID, ref nodePaths);
            foreach (MapPath path in nodePaths)
            {
                if (state != null && state.HasFinishedPath(path))
                {
                    continue;
                }
                if (path.type == MapPathType.LevelPath && map != null && map.levelNodePrefab != null && path.from != null && path.to != null)
                {
                    float[] lengths = null;
                    float t;
                    Vector3 position = path.ComputePathPointEvenly(0.5f, ref lengths, path.ApproximateLength(), out t);
                    Transform parent = map.levelNodesHolder != null ? map.levelNodesHolder.transform : transform;
                    GameObject levelNode = Instantiate(map.levelNodePrefab, position, Quaternion.identity, parent);
                    levelNode.GetComponent<MapLevelNode>().OwnerPath = path;
                }
                path.SetNavMeshWalkable();
                path.SetRuntimePathColor(MapPath.OPEN_PATH_COLOR);
                if (state != null)
                {
                    state.AddFinishedPath(path);
                }
            }
        }

        public void SetPathsActive(bool active)
        {
            foreach (MapPath path in paths)
            {
                if (path.pathLineRenderer != null)
                {
                    path.pathLineRenderer.gameObject.SetActive(active);
                }
            }
        }

        /// <summary>
        /// The path whose curve passes nearest the point on the ground plane, within pathWidth;
        /// null when none does.
        /// </summary>
        public MapPath GetPathAtPoint(Vector3 point)
        {
            MapPath nearest = null;
            float nearestDistance = pathWidth * pathWidth;
            foreach (MapPath path in paths)
            {
                if (path.from == null || path.to == null)
                {
                    continue;
                }
                for (int i = 0; i <= 32; i++)
                {
                    Vector3 offset = path.GetPathPoint(i / 32f) - point;
                    offset.y = 0f;
                    if (offset.sqrMagnitude <= nearestDistance)
                    {
                        nearestDistance = offset.sqrMagnitude;
                        nearest = path;
                    }
                }
            }
            return nearest;
        }
    }
}
