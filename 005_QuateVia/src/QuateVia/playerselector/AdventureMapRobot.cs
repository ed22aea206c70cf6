/*
 * Drives an automated avatar around the adventure map with one endless coroutine that uses
 * realtime waits. Each pass takes a single action, in priority order: the inventory, the coin
 * banner, treasure cards, conversations, the radial level menu, the nearest visible map object,
 * and finally walking along the paths toward the end portal or in a random direction. After a map
 * object is clicked, the loop idles until that object's onClick fires or a timeout expires. Static
 * visit records persist beyond this component and stop the same object from being chosen again too
 * soon, with the delay growing on each visit.
 */
using QuateVia.adventuremap;
using QuateVia.adventuremap.conversation;
using QuateVia.adventuremap.serialization;
using QuateVia.treasure;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.playerselector
{
    public partial class AdventureMapRobot : Robot
    {
        public static string selectPlayerName = null;

        Coroutine robotRoutine = null;

        /// <summary>
        /// One record that stops a map object, identified by its mapObjectID, from being picked
        /// again until removeTime, measured in realtimeSinceStartup seconds.
        /// </summary>
        private class Visit
        {
            public float removeTime;
            public int id;
        }
        /// <summary>
        /// Static, so the records outlive this component and carry over between enable cycles and
        /// robot instances.
        /// </summary>
        static List<Visit> recentVisits = new List<Visit>();
        /// <summary>
        /// Click count per mapObjectID. It is only ever incremented here, so the blocking time for
        /// an object keeps growing over the session.
        /// </summary>
        static Dictionary<int, int> visitedTimes = new Dictionary<int, int>();

        AdventureMapLevelSelector module = null;
        MapPortalNode endPortal = null;
        int terrainLayer;
        /// <summary>
        /// While this is non-null, each pass only advances waitingToClickTimer; it is cleared by
        /// WaitClickListener or by the timeout.
        /// </summary>
        MapObjectClickable waitingToClick = null;
        float waitingToClickTimer = 0;

        public override void Awake()
        {
            base.Awake();
            // Converts the layer index into the bit mask that Physics.Raycast expects, so the path
            // raycasts below hit terrain only.
            terrainLayer = 1 << LayerMask.NameToLayer("Terrain");
            if( module == null )
            {
                module = Game.FindModule<AdventureMapLevelSelector>();
            }
        }

        /// <summary>
        /// Every wait uses realtime, so the robot keeps running even when the time scale is
        /// changed.
        /// </summary>
        IEnumerator RunRobot(float delay = 0)
        {
            if (delay > 0)
            {
                yield return new WaitForSecondsRealtime(delay);
            }

            AvatarNavigator avatarNav = null;
            // Polls four times a second until a navigator exists; the AvatarLocomotion is read
            // once from that first instance and reused for the rest of the loop.
            while ( avatarNav == null )
            {
                avatarNav = AvatarNavigator.Instance;
                yield return new WaitForSecondsRealtime(0.25f);
            }
            var locomotion = avatarNav.GetComponent<AvatarLocomotion>();
            
            while (true)
            {
                // If the navigator disappears, the loop just waits half a second and checks again.
                if( AvatarNavigator.Instance == null )
                {
                    yield return new WaitForSecondsRealtime(0.5f);
                    continue;
                }
                var avatarPosition = AvatarNavigator.Instance.transform.position;

                if(waitingToClick != null)
                {
                    // Skip the click if taking too long
                    float checkInterval = 0.15f;
                    // The timeout grows faster while the avatar stands still: each idle check adds
                    // 0.15, so the wait is dropped after 7 checks (about 1.05 s). While moving,
                    // each check adds only 0.0225, which takes 45 checks (about 6.75 s).
                    if (locomotion.IsMoving == false )
                    {
                        waitingToClickTimer += checkInterval;
                    } else {
                        waitingToClickTimer += checkInterval * 0.15f;
                    }
                    if(waitingToClickTimer > 1)
                    {
                        ClearWaitingToClick();
                    }
                    yield return new WaitForSecondsRealtime(checkInterval);
                    continue;
                }

                var map = AdventureMap.Instance;

                var bannerCoinReward = FindObjectOfType<AnimatedBannerPopup>();
                var treasures = FindObjectOfType<TreasureCardsMenu>();

                // The else-if chain means only one kind of interaction happens per pass, with open
                // UI taking precedence over walking around the map.
                if ( AdventureMapLevelSelector.Instance.inventoryActivator.IsInventoryOpen )
                {
                    ClickRandomClickable();
                }
                else if ( bannerCoinReward != null && bannerCoinReward.gameObject.activeInHierarchy )
                {
                    ClickSomeButtonUnder(bannerCoinReward.transform);
                }
                else if ( treasures != null && treasures.gameObject.activeInHierarchy )
                {
                    ClickSomeButtonUnder(treasures.transform);
                }
                else if ( ConversationSystem.HasInstance && ConversationSystem.Instance.gameObject.activeInHierarchy && ConversationSystem.Instance.enabled )
                {
                    // Click on conversations
                    ClickSomeButtonUnder(ConversationSystem.Instance.transform);
                }
                else if( AdventureMapLevelSelector.Instance.EnableInputs )
                {
                    // Map navigation runs only while the level selector accepts input; the radial
                    // menu, when open, gets a random button click.
                    if( AdventureMapLevelSelector.Instance.radialLevelMenu.gameObject.activeInHierarchy )
                    {
                        // Click some radial menu button
                        var buttons = AdventureMapLevelSelector.Instance.radialLevelMenu.transform.GetComponentsInChildren<Button>();
                        buttons.Shuffle();
                        buttons[0].OnPointerClick(new PointerEventData(EventSystem.current));
                    }
                    else if ( locomotion.IsMoving == false)
                    {
                        // Get all available clickable things
                        List<MapObjectClickable> allClickables = new List<MapObjectClickable>(FindObjectsOfType<MapObjectClickable>());
                        bool foundSomethingToClick = false;

                        // Try to click them (not back portals)
                        if (allClickables.Count > 0)
                        {
                            // Sort by nearest to us
                            if (allClickables.Count > 1)
                            {
                                // Sorts by squared distance to the avatar, which gives the same
                                // order as true distance without square roots; the nearest object
                                // comes first.
                                allClickables.Sort(delegate (MapObjectClickable a, MapObjectClickable b) {
                                    float distA = (a.transform.position - avatarPosition).sqrMagnitude;
                                    float distB = (b.transform.position - avatarPosition).sqrMagnitude;
                                    if (distA < distB) return -1;
                                    if (distA > distB) return 1;
                                    return 0;
                                });
                            }

                            // Try to click the first visible one
                            foreach (var clickable in allClickables)
                            {
                                // A candidate must report CanClick, be active, lie inside the map
                                // camera's view, not be blocked by a recent visit, and not be the
                                // start portal.
                                if(clickable.CanClick() && clickable.gameObject.activeInHierarchy && CameraFrustumPlanes.IsPointVisibleInViewPort(AdventureMap.Instance.MapCamera, clickable.transform.position ) && !VisitedRecently(clickable) && !IsBackPortal(clickable) )
                                {
                                    clickable.OnPointerClick(new PointerEventData(EventSystem.current));
                                    clickable.onClick.AddListener(WaitClickListener);
                                    foundSomethingToClick = true;
                                    this.waitingToClick = clickable;
                                    this.waitingToClickTimer = 0;
                                    RememberVisit(clickable);
                                    Debug.Log("Going to click " + clickable.name);
                                    // Only the first qualifying object is clicked, after which
                                    // this pass ends.
                                    yield return new WaitForSecondsRealtime(0.25f);
                                    break;
                                }
                            }
                        }
                        
                        if(foundSomethingToClick == false )
                        {
                            // No path under the avatar: it takes a random step of -10 to 9 units
                            // on X and Z, because integer Random.Range excludes its maximum.
                            var path = AdventureMap.Instance.PathManager.GetPathAtPoint(avatarPosition);
                            if ( path == null )
                            {
                                // Try to walk random direction
                                AvatarNavigator.Instance.NavigateTo(AvatarNavigator.Instance.transform.position + new Vector3(Random.Range(-10, 10), 0, Random.Range(-10, 10)), null);
                                yield return new WaitForSecondsRealtime(0.25f);
                            } else
                            {
                                // We're on a path with no clickables -> try to walk to the end

                                var endPortalID = map.endPortalID;
                                var endPortal = map.FindMapObjectByID(endPortalID);

                                // Going straight to the end portal is tried first; the path lists
                                // are built only when NavigateTo refuses that target.
                                if (AvatarNavigator.Instance.NavigateTo(endPortal.transform.position, null) == false)
                                {
                                    // IsNodeReachable fills two path lists toward the end portal,
                                    // one starting from this path's from-node and one from its
                                    // to-node.
                                    var belowOneWentThroughPaths = new List<MapPath>();
                                    map.PathManager.IsNodeReachable(path.fromID, endPortalID, null, belowOneWentThroughPaths);

                                    var aboveOneWentThroughPaths = new List<MapPath>();
                                    map.PathManager.IsNodeReachable(path.toID, endPortalID, null, aboveOneWentThroughPaths);

                                    var pathToFollow = belowOneWentThroughPaths;

                                    // The longer list wins. On a tie, a list whose first entry is
                                    // the current path is preferred, and if both start with it the
                                    // below list wins because it is checked last.
                                    if (aboveOneWentThroughPaths.Count > belowOneWentThroughPaths.Count)
                                    {
                                        pathToFollow = aboveOneWentThroughPaths;
                                    } else
                                    {
                                        // Prefer the path list that starts from the path we are standing on
                                        if(aboveOneWentThroughPaths.Count == belowOneWentThroughPaths.Count && aboveOneWentThroughPaths.Count > 0)
                                        {
                                            if (aboveOneWentThroughPaths[0] == path)
                                            {
                                                pathToFollow = aboveOneWentThroughPaths;
                                            }
                                            if (belowOneWentThroughPaths[0] == path)
                                            {
                                                pathToFollow = belowOneWentThroughPaths;
                                            }
                                        }
                                    }
                                    
                                    bool navigateStarted = false;

                                    // Aims first at the second path in the list, falling back to
                                    // the first when no point on the second one is accepted.
                                    if (pathToFollow.Count > 1)
                                    {
                                        navigateStarted = TryToFollowPath(pathToFollow, 1);
                                    }

                                    if( !navigateStarted && pathToFollow.Count > 0)
                                    {
                                        navigateStarted = TryToFollowPath(pathToFollow, 0);
                                    }
                                    
                                    // A successful start gives the walk a one-second head start
                                    // before the loop looks for new things to click.
                                    if ( navigateStarted)
                                    {
                                        // Sleep a second before checking for new things while walking
                                        yield return new WaitForSecondsRealtime(1.0f);
                                    }
                                }
                            }
                        }
                    }
                }
                // Base pace of the loop, about eight passes per second, when nothing above waited
                // longer.
                yield return new WaitForSecondsRealtime(0.125f);
            }
        }

        /// <summary>
        /// Only the start portal counts as a back portal. The object must carry an
        /// IdentifiableMapObject, or GetComponent returns null and reading mapObjectID throws.
        /// </summary>
        private bool IsBackPortal( MapObjectClickable o )
        {
            var id = o.GetComponent<IdentifiableMapObject>().mapObjectID;
            return AdventureMap.Instance.startPortalID == id;
        }

        private void ClearWaitingToClick()
        {
            waitingToClick.onClick.RemoveListener(WaitClickListener);
            waitingToClick = null;
        }

        /// <summary>
        /// Invoked by the pending object's onClick, which ends the wait so the next pass can act
        /// again.
        /// </summary>
        private void WaitClickListener()
        {
            Debug.Log("Clicked " + waitingToClick.name);
            ClearWaitingToClick();
        }

        /// <summary>
        /// Random.Range(0, 3) yields 0, 1 or 2, so a button named "NextButton", when present, is
        /// pressed two times in three. Otherwise a random button is pressed, which may also be that
        /// one. Nothing happens if there are no buttons.
        /// </summary>
        private static void ClickSomeButtonUnder( Transform transform )
        {
            var buttons = transform.GetComponentsInChildren<Button>();
            if (buttons.Length == 0)
            {
                return;
            }

            Button nextButton = null;
            for (int i = 0; i < buttons.Length; i++)
            {
                var button = buttons[i];
                if(button.name == "NextButton")
                {
                    nextButton = button;
                    break;
                }
            }

            // Click next button with high probability - otherwise click a random button
            if ( Random.Range( 0, 3 ) != 0 && nextButton != null )
            {
                nextButton.OnPointerClick(new PointerEventData(EventSystem.current));
                return;
            }

            buttons.Shuffle();
            buttons[0].OnPointerClick(new PointerEventData(EventSystem.current));
        }

        /// <summary>
        /// Returns true once NavigateTo accepts a point on pathToFollow[pathIndex]. A candidate
        /// point must be above terrain (checked by a ray cast from 20 units up, reaching 50 units
        /// down) and be inside the camera view.
        /// </summary>
        private bool TryToFollowPath(List<MapPath> pathToFollow, int pathIndex)
        {
            if (pathToFollow.Count == 1)
            {
                // A simple path between nodes -> select random location in it

                float ratio = Random.Range(0f, 1f);
                var targetPos = pathToFollow[pathIndex].GetPathPoint(ratio);

                if (Physics.Raycast(targetPos + Vector3.up * 20, Vector3.down, out RaycastHit hit, 50, terrainLayer))
                {
                    Debug.DrawLine(AvatarNavigator.Instance.transform.position, targetPos, Color.green, 1);
                    // Requires camera rendering because of the smoothed positioning
                    if (CameraFrustumPlanes.IsPointVisibleInViewPort(AdventureMap.Instance.MapCamera, targetPos) && AvatarNavigator.Instance.NavigateTo(targetPos, null))
                    {
                        return true;
                    }
                }
            } else
            {
                // The default is to start sampling at the to-end (ratio 1). This flips to the
                // from-end when that end joins the next path or, for the last path in the list,
                // when the to-end joins the previous path.
                bool backwards = true;
                // Does the next path go back or forward?
                if( pathToFollow.Count > pathIndex + 1)
                {
                    // Check if the start of this path is attached to the next path
                    if (pathToFollow[pathIndex].fromID == pathToFollow[pathIndex+1].toID || pathToFollow[pathIndex].fromID == pathToFollow[pathIndex + 1].fromID)
                    {
                        backwards = false;
                    }
                } else
                {
                    if( pathIndex > 0)
                    {
                        if (pathToFollow[pathIndex].toID == pathToFollow[pathIndex - 1].toID || pathToFollow[pathIndex].toID == pathToFollow[pathIndex - 1].fromID)
                        {
                            // Ends in same position
                            backwards = false;
                        }
                    }
                }

                // First find a position from the path list that is closest to the next / previous node
                float start = 1;
                float end = 1;
                if ( !backwards )
                {
                    start = -1;
                    end = 0;
                }
                // Try with little steps towards the end
                for (int i = 0; i <= 10; i++)
                {
                    // With backwards true the ratio runs 1.0, 0.9 … 0.0; with backwards false it
                    // runs 0.0, 0.1 … 1.0. For example, step i = 3 gives 0.7 in the first case and
                    // 0.3 in the second.
                    float ratio = end - (i * 0.1f) * start;

                    var targetPos = pathToFollow[pathIndex].GetPathPoint(ratio);

                    if (Physics.Raycast(targetPos + Vector3.up * 20, Vector3.down, out RaycastHit hit, 50, terrainLayer))
                    {
                        Debug.DrawLine(AvatarNavigator.Instance.transform.position, targetPos, Color.green, 1);
                        // Requires camera rendering because of the smoothed positioning
                        if (CameraFrustumPlanes.IsPointVisibleInViewPort(AdventureMap.Instance.MapCamera, targetPos) && AvatarNavigator.Instance.NavigateTo(targetPos, null))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Expired records are pruned first, and the i-- keeps the index correct after RemoveAt; a
        /// linear search by mapObjectID then decides the result.
        /// </summary>
        private static bool VisitedRecently( MapObjectClickable o )
        {
            var time = Time.realtimeSinceStartup;
            for (int i = 0; i < recentVisits.Count; i++)
            {
                if( recentVisits[i].removeTime < time )
                {
                    recentVisits.RemoveAt(i);
                    i--;
                }
            }

            var id = o.GetComponent<IdentifiableMapObject>().mapObjectID;
            foreach (var v in recentVisits)
            {
                if(v.id == id )
                {
                    return true;
                }
            }
            return false;
        }

        private static void RememberVisit( MapObjectClickable o )
        {
            var id = o.GetComponent<IdentifiableMapObject>().mapObjectID;

            int visited = 0;
            visitedTimes.TryGetValue(id, out visited);
            visited++;
            visitedTimes[id] = visited;

            var visit = new Visit();
            visit.id = id;
            // Blocking time is 5 seconds times the click count: 5 s after the first click and 15 s
            // after the third.
            visit.removeTime = Time.realtimeSinceStartup + 5 * visited;   // increase wait time with multiple clicks

            // Shop & sticker book are cleared off after a fixed time
            if( o.GetComponent<MapShopNode>() != null || o.GetComponent<MapStickerBookNode>() != null)
            {
                // Shop and sticker book nodes are always blocked for a fixed 60 s, though their
                // click count still increases.
                visit.removeTime = Time.realtimeSinceStartup + 60; 
            }

            recentVisits.Add(visit);
        }

        private void OnDisable()
        {
            if (robotRoutine != null)
            {
                StopCoroutine(robotRoutine);
            }
            robotRoutine = null;
            if (waitingToClick != null)
            {
                ClearWaitingToClick();
            }
        }

        private void OnEnable()
        {
            if (robotRoutine != null)
            {
                StopCoroutine(robotRoutine);
            }
            // Stopping any previous run keeps a single loop; the new one starts after a one-second
            // realtime delay.
            robotRoutine = StartCoroutine(RunRobot(1));
        }
    }
}
