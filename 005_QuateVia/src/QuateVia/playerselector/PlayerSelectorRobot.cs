/*
 * Waits for the player list to finish loading, then either logs in as the profile whose name
 * equals the static selectPlayerName or, if none is found, prunes old robot profiles and presses
 * the new-player button. The PlayerSelector module and the NewPlayerButton come from serialized
 * fields, or from a scene lookup in Awake when those are unassigned. OnEnable starts the single
 * RunRobot coroutine with a one-second delay, and OnDisable stops it. robotRoutine holds that
 * coroutine so that no two runs overlap.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.playerselector
{
    public class PlayerSelectorRobot : Robot
    {
        /// <summary>
        /// When this is null or empty, no search is made and the robot always goes on to create a
        /// new player.
        /// </summary>
        public static string selectPlayerName = null;
        Coroutine robotRoutine = null;
        
        [SerializeField]
        PlayerSelector module = null;
        [SerializeField]
        NewPlayerButton newPlayerButton = null;
        public override void Awake()
        {
            base.Awake();
            // Serialized references take priority, and the scene lookups run only for fields left
            // unassigned in the inspector.
            if( module == null )
            {
                module = Game.FindModule<PlayerSelector>();
            }
            if( newPlayerButton == null )
            {
                newPlayerButton = FindObjectOfType<NewPlayerButton>(); 
            }
        }
        IEnumerator RunRobot(float delay = 0)
        {
            if(delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            // Polls once per frame, because visibleSelectablePlayers must be fully populated
            // before the name search and the profile count below mean anything.
            while(PlayerSelector.loadingStatus != LoadingStatus.Loaded)
            {
                yield return null;
            }

            int selectedPlayerIndex = -1;
            SelectablePlayer selectedPlayer = null;

            // Look for the player with the right name
            if( !string.IsNullOrEmpty(selectPlayerName) )
            {
                // Exact, case-sensitive comparison on the player name, where the first match in
                // list order wins and sets both the index for scrolling and the entry to select.
                for (int index = 0; index < module.visibleSelectablePlayers.Count; index++)
                {
                    SelectablePlayer p = module.visibleSelectablePlayers[index];
                    if (p.PlayerData.playerName == selectPlayerName)
                    {
                        selectedPlayerIndex = index;
                        selectedPlayer = p;
                        break;
                    }
                }
            }

            if (selectedPlayerIndex < 0)
            {
                // Create new player
                // Delete old robot players if too many
                if( module.visibleSelectablePlayers.Count > 50)
                {
                    // Deletes the excess over 50, but never fewer than 5: with 53 profiles this
                    // gives Max(3, 5) = 5, and with 60 profiles it gives Max(10, 5) = 10.
                    int deleteCount = Math.Max(module.visibleSelectablePlayers.Count - 50, 5);
                    Debug.LogWarning("Too many profiles created! Deleting old ones (" + deleteCount + ")");
                    DeleteOldRobotProfiles(deleteCount);
                }

                // Click new player button
                newPlayerButton.OnClick();
            }
            else
            {
                // Click player to login
                module.autoScroll.ScrollToTarget(selectedPlayerIndex);

                // Wait for the scrolling to end
                WaitForSeconds wait = new(0.1f);
                // Checks every 0.1 s until the auto-scroll reports it has stopped, then waits one
                // more interval before selecting the player at the scrolled-to index.
                while(! module.autoScroll.Stopped)
                {
                    yield return wait;
                }
                yield return wait;
                module.PlayerSelected(selectedPlayer);
            }


            // Cleared so that OnEnable and OnDisable see that no coroutine is running any more.
            robotRoutine = null;
        }

        private void DeleteOldRobotProfiles(int deleteCount)
        {
            // Map with a sort key built from the name because they are robot profiles and have Robot_timestamp for names
            System.Collections.Generic.Dictionary<long, SelectablePlayer> robotPlayers = new();

            // Only entries whose GameObject name matches the robot pattern are candidates, so
            // profiles with any other name are never deleted here.
            foreach (SelectablePlayer selectable in module.visibleSelectablePlayers)
            {
                // Three alternatives split the digits after the year: month 11 or 12 followed by a
                // 1–2 digit day; a single-digit month followed by a 1–2 digit day; or a two-digit
                // month and a two-digit day. The time digits come after an underscore. The match
                // is case-insensitive and not anchored, so it may occur anywhere in the name.
                System.Text.RegularExpressions.Match match = new Regex(@"Robot_(?<year>\d{4})(?:(?:(?<month>1[12])(?<day>\d{1,2}))|(?:(?<month>\d)(?<day>\d{1,2}))|(?:(?<month>\d{2})(?<day>\d{2})))_(?<time>\d+)", RegexOptions.IgnoreCase).Match(selectable.name);

                if (match.Success)
                {
                    long sortKey;
                    try
                    {
                        var year = long.Parse(match.Groups["year"].Value);
                        var month = long.Parse(match.Groups["month"].Value);
                        var day = long.Parse(match.Groups["day"].Value);
                        var time = long.Parse(match.Groups["time"].Value);

                        // Works out to year·10^10 + month·10^8 + day·10^6 + time, so the keys sort
                        // chronologically as long as the time part stays below one million.
                        sortKey = (((((year*100) + month)*100) + day) * 1000000) + time;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"Failed to parse robot name: {match.Groups[0]} - {e}");
                        string output = "Groups:";
                        for (int i = 0; i < match.Groups.Count; i++)
                        {
                            output += $"\n- {i} - {match.Groups[i].Value}";
                        }
                        Debug.Log(output);
                        // A match whose digits fail to parse is logged together with every capture
                        // group and skipped, so it is never deleted.
                        continue;
                    }
                    
                    robotPlayers[sortKey] = selectable;
                } 
            }

            Debug.Log("Found " + robotPlayers.Count + " robot players for deleting.");

            // Ascending keys put the oldest profiles first. At most deleteCount are deleted, and
            // fewer when fewer robot profiles were recognised.
            var timestampsInOldestOrder = robotPlayers.Keys.OrderBy(x => x).ToList();
            for (int i = 0; i < Mathf.Min(deleteCount, timestampsInOldestOrder.Count); i++)
            {
                PlayerHandler.DeletePlayer(robotPlayers[timestampsInOldestOrder[i]].PlayerData);
            }
        }

        private void OnDisable()
        {
            if (robotRoutine != null)
            {
                StopCoroutine(robotRoutine);
            }
            robotRoutine = null;
        }

        private void OnEnable()
        {
            if (robotRoutine != null)
            {
                StopCoroutine(robotRoutine);
            }
            // Stopping any previous run first guarantees that only one robot loop exists, and the
            // new run waits one scaled second before it starts.
            robotRoutine = StartCoroutine(RunRobot(1));
        }
    }
}
