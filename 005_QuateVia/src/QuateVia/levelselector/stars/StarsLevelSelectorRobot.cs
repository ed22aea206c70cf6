/*
 * Plays the level selector on its own: after a one-second start delay it opens any openable
 * chests, goes back from a passed path, presses the suggested path button, and then, one frame at
 * a time, either clicks something at random or, on a coin flip, presses the suggested level button
 * and switches itself off. The coroutine is started in OnEnable and stopped in OnDisable, so
 * enabling the component is what starts a run.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using QuateVia.ui;

namespace QuateVia.levelselector.stars
{ 
    public class StarsLevelSelectorRobot : Robot
    {
        [SerializeField] StarsLevelSelector module = null;
        /// <summary>
        /// Held so a second enable or a disable stops the running loop before anything else
        /// happens.
        /// </summary>
        Coroutine robotRoutine = null;
        
        /// <summary>
        /// Clicked to leave a passed path; it is set on this component, not read from the selector.
        /// </summary>
        public Button exitButton = null;
        public GameObject shopPanel = null;
        
        public bool editingAvatar = false;

        void OnDisable()
        {
            if (robotRoutine != null)
            {
                StopCoroutine(robotRoutine);
            }
            robotRoutine = null;
        }

        /// <summary>
        /// Any earlier run is stopped so only one loop ever drives the screen.
        /// </summary>
        void OnEnable()
        {
            if (robotRoutine != null)
            {
                StopCoroutine(robotRoutine);
            }
            robotRoutine = StartCoroutine(RunRobot(1));
        }

        IEnumerator RunRobot(float delay = 0)
        {
            // Start robot
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            else
            {
                yield return null;
            }
            
            // Read once at start; the chest and leave-path branch only runs when the run began in
            // the level screen.
            StarsLevelSelector.StarsLevelSelectorState originalState = module.State;
            PointerEventData pointer = new PointerEventData(EventSystem.current);

            while (enabled)
            {
                // Nothing on the screen is clicked while a modal object is open.
                if (GUIHandler.CurrentModalObject == null)
                {
                    if (originalState == StarsLevelSelector.StarsLevelSelectorState.LevelView && module.currentStreamPassed)
                    {
                        if (module.HasOpenableChests())
                        {
                            // Clicks at random while an openable chest remains, then starts the
                            // loop again.
                            ClickRandomClickable();
                            yield return new WaitForSeconds(0.5f);
                            continue;
                        }
                        else
                        {
                            Debug.Log("Return to stream selection");
                            ExecuteEvents.Execute(exitButton.gameObject, pointer, ExecuteEvents.pointerClickHandler);
                            yield return new WaitForSeconds(0.5f);
                        }
                    }
                    if (module.State == StarsLevelSelector.StarsLevelSelectorState.StreamView)
                    {
                        Debug.Log("Click stream button");
                        ExecuteEvents.Execute(module.latestStreamButton.gameObject, pointer, ExecuteEvents.pointerClickHandler);
                        yield return new WaitForSeconds(0.5f);
                    }
                }
                yield return null;

                // The suggested level must exist, be active and be interactable; if so, a coin
                // flip decides between a random click and choosing it.
                bool isLevelButtonActive = module.latestLevelButton != null && module.latestLevelButton.isActiveAndEnabled && module.latestLevelButton.IsInteractable();
                if (!isLevelButtonActive || Random.value <= 0.5f)
                {
                    ClickRandomClickable();
                    yield return new WaitForSeconds(0.5f);
                }
                else if (isLevelButtonActive)
                {
                    Debug.Log("Choose level");
                    ExecuteEvents.Execute(module.latestLevelButton.gameObject, pointer, ExecuteEvents.pointerClickHandler);
                    // Disabling the component stops the coroutine through OnDisable and ends the
                    // while loop, so the chosen level is clicked only once.
                    enabled = false;
                    robotRoutine = null;
                }
            }
        }
    }
}
