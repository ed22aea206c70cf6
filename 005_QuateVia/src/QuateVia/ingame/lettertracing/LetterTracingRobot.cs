/*
 * Plays trials automatically while the test robot flag is on. Each pass finds which traceable
 * letter holds the target and usually clicks the first untraced point of that letter. About one
 * pass in forty clicks the other letter instead, which ends the trial as wrong. Each pass then
 * waits a random 0 to 0.5 seconds.
 */
using System.Collections;
using QuateVia.ingame.sectionpicking;
using UnityEngine;


namespace QuateVia.ingame.lettertracing {
    public class LetterTracingRobot : TestRobot {
        private LetterTracingGame tracingGame;

        protected override void Start() {
            base.Start();

            // This is null when the module is not a LetterTracingGame, and the loop then only
            // waits.
            tracingGame = Module as LetterTracingGame;
        }

        protected override IEnumerator TryToFindTargetAnswer() {
            var mainCam = Camera.main;

            while (Ekapeli.EkapeliInstance.testRobotActive) {
                
                if (this.trialBehaviour != null && tracingGame != null && tracingGame.LeftTraceObj != null && tracingGame.RightTraceObj != null) {
                    TraceableObject tracedObj = null;

                    // Either letter's item is enough to tell which letter is the target, since the
                    // other one is then the non-target.
                    if (tracingGame.LeftTraceObj.Item != null) {
                        tracedObj = tracingGame.LeftTraceObj.Item.isTarget ? tracingGame.LeftTraceObj : tracingGame.RightTraceObj;
                    }
                    else if (tracingGame.RightTraceObj.Item != null) {
                        tracedObj = tracingGame.RightTraceObj.Item.isTarget ? tracingGame.RightTraceObj : tracingGame.LeftTraceObj;
                    }

                    // wait a bit

                    if (tracedObj == null) {
                        yield return new WaitForSeconds(0.1f);
                    }
                    else {
                        // find non-target and just draw across, don't cheat

                        if (Random.value < 0.025f) {
                            // Draw other letter

                            var otherLetter = tracedObj == tracingGame.LeftTraceObj
                                ? tracingGame.RightTraceObj
                                : tracingGame.LeftTraceObj;

                            // Clicking the non-target letter completes it at once, because its
                            // point list is empty.
                            var otherPos = mainCam.WorldToScreenPoint(otherLetter.transform.position);

                            TextClickingRobot.ClickUIObjectAtPosition(otherLetter.gameObject, otherPos);
                        }
                        else {
                            // cheat
                            foreach (var point in tracedObj.Points) {
                                // Each click marks every point within one world unit of it, so
                                // repeated passes cover the letter point by point.
                                if (point.Traced == false) {
                                    var pos = mainCam.WorldToScreenPoint(point.transform.position);
                                    TextClickingRobot.ClickUIObjectAtPosition(tracedObj.gameObject, pos);
                                    break;
                                }
                            }
                        }
                    }
                }

                yield return new WaitForSeconds(Random.Range(0, 0.5f));
            }
        }
    }
}
