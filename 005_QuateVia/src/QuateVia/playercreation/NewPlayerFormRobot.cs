/*
 * Test robot that fills in the new-player form and presses its create button. It names the player
 * from the current time and hands that name to PlayerSelectorRobot, so the selector robot can pick
 * the same player later. It also marks the player as excluded from analysis and fills in a
 * research code. A coroutine, started each time the component is enabled, waits until the create
 * button is interactable and then sends it a synthetic click.
 */
using System;
using System.Collections;
using QuateVia.playerselector;
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.playercreation
{
    public class NewPlayerFormRobot : Robot
    {
        [SerializeField] private BasePlayerCreationForm module;
        [SerializeField] private TMP_InputField researchCodeField;
        
        public override void Awake()
        {
            // The module is looked up only when none is assigned. The form on the
            // GameController-tagged object then takes its place, and its research code field is
            // used if none was assigned.
            base.Awake();
            
            // Support for both old and new forms
            if (module == null)
            {
                GameObject game = GameObject.FindGameObjectWithTag("GameController");
                if (game != null)
                {
                    module = game.GetComponent<BasePlayerCreationForm>();
                    
                    // If research code field is not assigned, try to find it
                    if (researchCodeField == null)
                    {
                        researchCodeField = module.researchCodeField;
                    }
                }
            }
        }
        
        private void OnEnable()
        {
           StartCoroutine(RunRobot());
        }
        
        /// <summary>
        /// Timestamp name with second resolution: four-digit year, two-digit month and day, an
        /// underscore, then hours, minutes and seconds. Two runs within the same second get the
        /// same name.
        /// </summary>
        private static string GetRobotName()
        {
            DateTime t = DateTime.Now;
            return $"robot_{t.Year:D4}{t.Month:D2}{t.Day:D2}_{t.Hour:D2}{t.Minute:D2}{t.Second:D2}";
        }
        
        private IEnumerator RunRobot()
        {
            string robotName = GetRobotName();
            module.playerNameField.text = robotName;
            PlayerSelectorRobot.selectPlayerName = robotName;
            
            module.excludeFromAnalysisToggle.isOn = true;
            
            // Set research code if field is available
            if (researchCodeField != null)
            {
                // For robot tests, we can set a default test value
                // or empty "" if validation is disabled in game settings
                researchCodeField.text = "robot";
            }
            
            // wait for UI to catch up
            float timeoutTime = Time.time + 1.0f;
            // Waits at most one second of game time for the form to enable the button. On timeout,
            // a fresh run with a new name starts and this one ends.
            while (!module.createButton.interactable)
            {
                if (Time.time > timeoutTime)
                {
                    // can't click if UI isn't ready start over
                    StartCoroutine(RunRobot());
                    yield break;
                }
                
                yield return null;
            }
            
            // simulate click on create button to open player settings
            PointerEventData pointer = new PointerEventData(EventSystem.current);
            // The click goes through the button's pointer click handler, as a tap would, so it
            // runs whatever the button is wired to.
            ExecuteEvents.Execute(module.createButton.gameObject, pointer, ExecuteEvents.pointerClickHandler);
        }

    }
}
