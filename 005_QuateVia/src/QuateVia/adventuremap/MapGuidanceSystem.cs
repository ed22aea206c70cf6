/*
 * Finds the main route between the map's start and end portals and marks its paths as the main
 * route. It gives those paths a scrolling guide material and places one animated arrow on each
 * path that is long enough. HighlightMainRoute resolves the portals and asks the path manager for
 * a route. PointArrowsTo builds the arrows after FixRoutePathDirections works out which paths are
 * walked against their stored direction. LateUpdate slides every arrow along its path in a shared
 * loop, fading it by distance to the avatar and by progress along the path. The whole object
 * follows the player's guide arrow setting and neither animates nor shows while inactive.
 */
using System;
using System.Collections.Generic;
using QuateVia.adventuremap.serialization;
using QuateVia.player;
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap
{
    public class MapGuidanceSystem : MonoBehaviour 
    {
        private static MapGuidanceSystem _instance;

        public List<MapPath> MainRoutePaths { get; private set; }

        [SerializeField]
        private GameObject guideArrowPrefab;

        [SerializeField]
        private Material guidedPathMat;
        /// <summary>
        /// A copy, so scrolling its UV offset leaves the shared material asset unchanged; destroyed
        /// in OnDestroy.
        /// </summary>
        private Material guidedPathMatInstance;
        
        private List<GuideArrow> arrows;
        /// <summary>
        /// Shared 0 to 1 loop position for all arrows; with guideArrowSpeed 0.25 one loop takes 4
        /// seconds.
        /// </summary>
        private float arrowAnimationTime;
        private bool arrowsActive;
        /// <summary>
        /// Seconds since animation began, clamped to 1 and multiplied into arrow alpha for a
        /// one-second fade-in.
        /// </summary>
        private float fadeIn;
        /// <summary>
        /// Compared by reference, so only a different list instance triggers a rebuild.
        /// </summary>
        private List<MapPath> currentlyPointedPath;
        private IdentifiableMapObject arrowsPointToNode;
        private Vector3 arrowsPointToNodeLastPosition;
        private Vector3 playerLastPosition;
        
        // Unity animation curve
        [SerializeField] 
        private AnimationCurve arrowAlphaCurve = AnimationCurve.Linear(0, 1, 1, 0);
        [SerializeField] 
        private AnimationCurve arrowAlphaCurvePath = AnimationCurve.Linear(0, 1, 1, 0);
        
        [SerializeField]
        private float guideArrowSpeed = 0.25f;

        public static bool HasInstance => _instance != null;
        public static MapGuidanceSystem Instance => _instance;

        private void Awake()
        {
            _instance = this;

            if (guidedPathMat != null)
                guidedPathMatInstance = Instantiate(guidedPathMat);
        }

        private void OnDestroy()
        {
            _instance = null;

            if (guidedPathMatInstance != null) 
            { 
                Destroy(guidedPathMatInstance);
                guidedPathMatInstance = null;
            }
        }

        // NOTE: Assumption is that the guided route's start and end can be somewhere around the starting and end portals?
        // It's all approximate at the moment.
        public void HighlightMainRoute(AdventureMap map)
        {
            try
            {
                // An ID of 0 means unset here. A missing start portal aborts, while a missing end
                // falls back to the first End-type portal, whose ID is written back into
                // map.endPortalID.
                if (map.startPortalID == 0)
                    throw new InvalidOperationException("Start portal should be set!");
                
                // If no end portal set, try to set the main route automatically to go the ultimate end of the map.
                if (map.endPortalID == 0)
                {
                    var portals = map.NodeManager.FindPortalNodes();
                    var endPortal = portals.Find(p => p.portalType == MapPortalNode.PortalType.End);
                    if (endPortal == null)
                        throw new NullReferenceException("No end portal found!");

                    map.endPortalID = endPortal.GetComponent<IdentifiableMapObject>().mapObjectID;
                }

                List<MapPath> pathToFollow = new List<MapPath>();
                // The path manager fills pathToFollow when a route exists; without one nothing is
                // marked and no arrows are built.
                if (!map.PathManager.IsNodeReachable(map.startPortalID, map.endPortalID, null, pathToFollow))
                {
                    Debug.LogWarning("Cannot highlight main route through map!");
                    return;
                }
                
                for (int i = 0; i < pathToFollow.Count; i++)
                {
                    pathToFollow[i].SetIsMainRoute(true);
                }

                MainRoutePaths = pathToFollow;

                PointArrowsTo(pathToFollow, map.startPortalID, map.endPortalID);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers never receive an exception from
                // here.
                Debug.LogWarning("Exception while highlighting main route on the map!");
                Debug.LogException(ex);
            }
        }

        private void PointArrowsTo(List<MapPath> pathToFollow, int startNode, int endNode)
        {
            // Naive but fine.
            try
            {
                // HighlightMainRoute always passes a new list, so calls from there always rebuild
                // the arrows.
                if (currentlyPointedPath != pathToFollow)
                {
                    currentlyPointedPath = pathToFollow;

                    var map = AdventureMap.Instance;

                    HashSet<MapPath> reversedPaths;
                    if (arrows != null)
                    {
                        // Previous arrow objects are destroyed before the arrow list is replaced.
                        foreach (var arrow in arrows)
                            Destroy(arrow.arrow);
                    }

                    reversedPaths = new HashSet<MapPath>();
                    FixRoutePathDirections(pathToFollow, startNode, endNode, reversedPaths);

                    if (guideArrowPrefab != null)
                    {
                        arrows = new List<GuideArrow>();

                        for (int i = 0; i < pathToFollow.Count; i++)
                        {
                            if (guidedPathMatInstance != null)
                                pathToFollow[i].pathLineRenderer.sharedMaterial = guidedPathMatInstance;

                            // Paths shorter than 12 units still get the guided material but no
                            // arrow.
                            if (pathToFollow[i].ApproximateLength() < 12f)
                                continue;

                            // Compare everything on the same points.
                            bool reversedPath = reversedPaths.Contains(pathToFollow[i]);

                            float spawnArcLen = 0.5f;
                            float[] pathLenBuffer = null;
                            float arc;

                            // The spawn point is provisional; AnimateArrows repositions every
                            // arrow once it runs.
                            Vector3 arrowPos = pathToFollow[i].ComputePathPointEvenly(spawnArcLen, ref pathLenBuffer,
                                pathToFollow[i].ApproximateLength(), out arc);
                            Vector3 arrowDir = pathToFollow[i].GetPathDirection(arc);

                            if (reversedPath)
                                arrowDir = -arrowDir;

                            GameObject arrow = Instantiate(guideArrowPrefab, arrowPos, Quaternion.LookRotation(arrowDir), transform);
                            // Spawned hidden; AnimateArrows activates them all together on its
                            // next pass.
                            arrow.SetActive(false);

                            arrows.Add(new GuideArrow(arrow, pathToFollow[i], reversedPath));
                        }

                        arrowsActive = false;
                    }

                    if (PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.progress != null)
                    {
                        // Applies the player's guide-arrow setting, defaulting to shown.
                        gameObject.SetActive(PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.showAdventureMapGuideArrowsSetting, true)); 
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Exception while highlighting main route on the map!");
                Debug.LogException(ex);
            }
        }
        
        private void FixRoutePathDirections(List<MapPath> route, int startNodeID, int endNodeID, HashSet<MapPath> reversedPaths)
        {
            if (route == null || route.Count < 1)
                return;

            var map = AdventureMap.Instance;
            var start = map.FindMapObjectByID(startNodeID);
            var end = map.FindMapObjectByID(endNodeID);

            if (start == null || end == null)
            {
                Debug.LogError("Didn't find route start and/or end nodes, with IDs: " + startNodeID + ", " + endNodeID);
                return;
            }

            int currentNodeID = startNodeID;

            // Approx at best.
            for (int i = 0; i < route.Count; i++)
            {
                var path = route[i];
                bool reverse = false;
                // Walks the chain from the start node, treating a path whose fromID is not the
                // current node as run backwards, so the walk moves on to its fromID. For example,
                // with start 5, a path 5 to 8 is forward and leaves 8 current; a next path with
                // fromID 12 and toID 8 is reversed and leaves 12 current. The toID of a reversed
                // path is not checked against the current node.
                if (path.fromID != currentNodeID)
                {
                    reverse = true;
                    reversedPaths.Add(path);
                }

                currentNodeID = reverse ? path.fromID : path.toID;

                // A mismatch at the end is only logged, and arrows are still built from the route.
                if (i == route.Count - 1 && currentNodeID != endNodeID)
                {
                    Debug.LogWarning("Route final path " + path + " does not connect to the given end node " + endNodeID);
                }
            }
        }

        private void LateUpdate()
        {
            AnimateArrows();
        }

        private void AnimateArrows()
        {
            if (arrows != null && arrows.Count > 0)
            {
                // Animate arrows.
                arrowAnimationTime += Time.deltaTime * guideArrowSpeed;
                // Subtracting 1 instead of resetting to 0 keeps the loop timing even when a frame
                // overshoots.
                if (arrowAnimationTime > 1)
                    arrowAnimationTime -= 1;

                fadeIn += Time.deltaTime;
                fadeIn = Mathf.Clamp01(fadeIn);

                // Reached only while fadeIn is still zero, since it never decreases, e.g. when the
                // first frames have zero delta time.
                if (fadeIn <= 0)
                {
                    if (arrowsActive)
                    {
                        arrowsActive = false;
                        
                        foreach (var arrow in arrows)
                        {
                            arrow.arrow.SetActive(false);
                            arrow.spriteRenderer.enabled = false;
                        }
                    }

                    return;
                }
                
                if (!arrowsActive)
                {
                    arrowsActive = true;
                    
                    foreach (var arrow in arrows)
                    {
                        arrow.arrow.SetActive(true);
                        // Renderers stay off until the distance pass enables them, so arrows never
                        // flash at their spawn point.
                        arrow.spriteRenderer.enabled = false;
                    }
                }

                // Positions and alpha refresh only on even frames, halving the cost; on odd frames
                // the arrows keep their last pose.
                if (Time.frameCount % 2 == 0)
                {
                    Vector3 playerPos = AvatarNavigator.Instance.transform.position;

                    // A squared 20-unit radius, compared with squared distances to avoid a square
                    // root.
                    float distFade = 20 * 20;
                    
                    foreach (var arrow in arrows)
                    {
                        // Reversed paths run the loop from 1 down to 0 and flip the tangent, so
                        // the arrow travels and faces from toID toward fromID.
                        float usedArcTime = arrow.reversedPath ? (1 - arrowAnimationTime) : arrowAnimationTime;
                        
                        arrow.path.GetPathPointAndDirection(usedArcTime, out Vector3 ap, out Vector3 dir);
                        if (arrow.reversedPath)
                            dir = -dir;
                        
                        arrow.arrow.transform.SetPositionAndRotation(ap, Quaternion.LookRotation(dir));

                        var spr = arrow.spriteRenderer;
                        // Distance fade to not confuse people.
                        float dist = (arrow.arrow.transform.position - playerPos).sqrMagnitude;
                        if (dist >= distFade)
                            spr.enabled = false;
                        else
                        {
                            spr.enabled = true;
                            // Important to have curves.
                            float pathFade = arrowAlphaCurvePath.Evaluate(usedArcTime);
                            // A ratio of squared distances: an arrow 10 units away gives 100 / 400
                            // = 0.25, which the default linear arrowAlphaCurve maps to 0.75 alpha.
                            // The path factor, by default 1 at the path's start and 0 at its end,
                            // and fadeIn then scale that alpha.
                            float playerFade = dist / distFade;
                            
                            var col = spr.color;
                            col.a = arrowAlphaCurve.Evaluate(playerFade) * pathFade * fadeIn;
                            spr.color = col;
                        }
                    }
                }

                // The UV scroll runs every frame, not only on even ones, using negative Time.time.
                if (guidedPathMatInstance != null)
                    guidedPathMatInstance.SetFloat("_UVScrollX", -Time.time);
            }
        }

        public void OnGuideArrowsToggled(bool enabled)
        {
            // Hiding this object also hides the arrows, which are its children, and stops
            // LateUpdate, so the animation pauses.
            if(gameObject != null)
                gameObject.SetActive(enabled);
        }
        
        private class GuideArrow
        {
            public GameObject arrow;
            public SpriteRenderer spriteRenderer;
            public MapPath path;
            public bool reversedPath;

            public GuideArrow(GameObject arrow, MapPath path, bool reversedPath)
            {
                this.arrow = arrow;
                this.path = path;
                this.reversedPath = reversedPath;
                
                // The first SpriteRenderer in the arrow's hierarchy is the only one AnimateArrows
                // fades.
                spriteRenderer = arrow.GetComponentInChildren<SpriteRenderer>(true);
            }
        }
    }
}
