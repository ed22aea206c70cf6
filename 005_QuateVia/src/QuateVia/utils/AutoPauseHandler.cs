/*
 * Pauses the game after a stretch with no input and lifts that pause on the next key or mouse
 * button. One instance is added to the game's persistent object. Each time a scene starts, it
 * finds the current module again and resets the idle counter. Counting is skipped when the game
 * has exited, no player is selected, the game is already paused or the module disallows
 * auto-pause. Input, or an active test robot, resets the counter and ends only an inactivity
 * pause, destroying its overlay.
 */
using QuateVia.player;
using UnityEngine;
using TMPro;
using QuateVia.utils;
using QuateVia.game;

namespace QuateVia.utils
{
    [DisallowMultipleComponent]
    public class AutoPauseHandler : MonoBehaviour
    {
        private float elapsedIdleTime;
        
        
        GameObject pauseCanvas;
        GameModule module;
        void Start()
        {
            Game.Instance.SceneStartedEvent += OnSceneStarted;
            // Called once directly with null, so the module and counter are set for the scene
            // active at start.
            OnSceneStarted(null);
        }
        
        void OnSceneStarted(string moduleName)
        {
            module = GameModule.FindModule();
            elapsedIdleTime = 0;
        }
        
        void Update()
        {
            if(Game.Exited || !Ekapeli.EkapeliInstance || PlayerHandler.CurrentPlayer == null)
            {
                return;
            }
            
            // Clicking mouse or typing does reset the idle time counter
            if (Input.anyKey || Ekapeli.EkapeliInstance.testRobotActive)
            {
                elapsedIdleTime = 0;
                
                // A pause with any other cause is left in place.
                if (Game.Paused && Game.Instance.pauseCause == PauseCause.Inactivity)
                {
                    Game.SetPaused(false, PauseCause.Inactivity);
                    if (pauseCanvas)
                    {
                        Destroy(pauseCanvas);
                        pauseCanvas = null;
                    }
                }
                return;
            }
            
            // The early return also stops counting during other pauses, so idle time does not
            // build up while paused.
            if (Game.Paused || !module || module.CanAutoPause == false)
            {
                return;
            }
            
            // Unscaled time keeps the count independent of Time.timeScale.
            elapsedIdleTime += Time.unscaledDeltaTime;

            // Auto pause the game?
            if (elapsedIdleTime > game.GameSettings.generalSettings.autoPauseSeconds)
            {
                // With autoPauseSeconds at 120, for example, the pause comes on the first frame
                // after more than 120 idle seconds. The canvas reference is kept so the input
                // branch can destroy it.
                Game.SetPaused(true, PauseCause.Inactivity);
                pauseCanvas = Instantiate(Resources.Load("GUI/PauseCanvas")) as GameObject;
                TMP_Text pauseText = pauseCanvas.GetComponentInChildren<TMP_Text>();
                if (pauseText)
                {
                    pauseText.alignment = TextAlignmentOptions.Center;
                }
            }
        }
        public static void CreateInstance()
        {
            Game.PersistentObject.AddComponent<AutoPauseHandler>();
        }
    }
}
