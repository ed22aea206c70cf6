/*
 * Switches between the game module and the inventory screen by activating and deactivating the
 * configured object lists, the inventory and module roots, and the scale-revert button. Opening
 * passes the module avatar's settings to the inventory avatar and stops TimedAvatarScaler
 * transitions. It also remembers the active scene and makes this object's scene the active one.
 * Closing undoes these steps, restores the remembered scene, turns transitions back on and passes
 * the settings back. Listeners are told after the inventory is shown or hidden.
 */
using QuateVia.avatar.items;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia.avatar
{
    /// <summary>
    /// Simple script that is attached to the sceneloader prefab in PlayerInventory scene.
    /// Contains all references to game objects needed to open / close the inventory.
    /// </summary>
    public class InventoryActivator : MonoBehaviour {
        public InventoryHandler inventory;
        public GameObject module;
        public GameObject exitButton;
        public GameObject revertAvatarScaleButton;
        public List<GameObject> enableOnActivation;
        public List<GameObject> enableOnDeactivation;
        public List<GameObject> disableOnActivation;
        public List<GameObject> disableOnDeactivation;

        [SerializeField]
        private PlayerAvatar inventoryAvatar;
        [SerializeField]
        private PlayerAvatar moduleAvatar;

    	/// <summary>
    	/// Created on first use and cached by GetExitButtonRobot.
    	/// </summary>
    	private TestRobotClickable exitButtonRobot;

        /// <summary>
        /// Click probability used while the inventory is closed; opening sets it to 1.
        /// </summary>
        public float robotExitButtonRestoreProbability;

        private Scene activeScene;

        public event InventoryActivationHandler InventoryOpenedListeners;
        public event InventoryActivationHandler InventoryClosedListeners;

        /// <summary>
        /// The inventory counts as open exactly when its game object is active.
        /// </summary>
        public bool IsInventoryOpen => inventory.gameObject.activeSelf;

        public BaseInventory.InventoryTab CurrentTab { get => inventory.CurrentTab; }

        public delegate void InventoryActivationHandler();

    	void Awake()
    	{
            // Requires an ExitInventoryNotifier on the exit button; the exit click leads to
            // CloseInventory.
            exitButton.GetComponent<ExitInventoryNotifier>().ClickedListeners += HandleInventoryExitButtonClicked;	    
    		GetExitButtonRobot().ClickProbability = robotExitButtonRestoreProbability;
    	}

    	private TestRobotClickable GetExitButtonRobot()
    	{
    		if (this.exitButtonRobot == null)
    			this.exitButtonRobot = exitButton.AddOrGetComponent<TestRobotClickable>();
    		return this.exitButtonRobot;
    	}

    	// Use this for initialization
    	void Start () {

            // We need to have an inventory avatar.
            if (inventoryAvatar == null)
            {
                Debug.LogWarning("No inventory avatar");
            }
    	}

        void HandleInventoryExitButtonClicked()
        {
            CloseInventory();
        }

        public void CloseInventory()
        {
    		// The order matters: the remembered scene becomes active again before the module is
    		// shown and listeners run.
    		GetExitButtonRobot().ClickProbability = robotExitButtonRestoreProbability;
            // Deactivate inventory.
            this.inventory.gameObject.SetActive(false);

            // Activate global avatar.
            SetObjectsActive(enableOnDeactivation, true);

            // Disable locked avatar.
            SetObjectsActive(disableOnDeactivation, false);

            // Restore the active scene
            SceneManager.SetActiveScene(activeScene);

            var scaler = FindObjectOfType<TimedAvatarScaler>();
            // The bool cast uses Unity's own null test, which also treats destroyed objects as
            // missing.
            if ((bool)scaler)
            {
                scaler.DoTransitions = true;
                if (revertAvatarScaleButton != null)
                {
                    revertAvatarScaleButton.SetActive(true);
                }
            }
            // Activate module.
            module.SetActive(true);

            // Notify those who need to handle the change on handling done in inventory.
            if (this.InventoryClosedListeners != null)
                this.InventoryClosedListeners();

            if (moduleAvatar != null && inventoryAvatar != null)
            {
                // The module avatar takes whatever settings the inventory avatar holds at closing
                // time.
                moduleAvatar.playerAvatarSettings = inventoryAvatar.playerAvatarSettings;
            }
        }

        public void OpenInventory(string tabName)
        {
            // Matching ignores case; an unknown tab name throws from Enum.Parse.
            OpenInventory((BaseInventory.InventoryTab)Enum.Parse(typeof(BaseInventory.InventoryTab), tabName, true));
        }

        /// <summary>
        /// A null list or null entries are skipped.
        /// </summary>
        private static void SetObjectsActive(IList<GameObject> objects, bool active)
        {
            if (objects != null)
            {
                foreach (var obj in objects)
                {
                    if (obj != null)
                    {
                        obj.SetActive(active);
                    }
                }
            }
        }

        public void OpenInventory(BaseInventory.InventoryTab tab)
        {
            // We may need to select another tab.
            if (IsInventoryOpen)
            {
                inventory.CurrentTab = tab;
                return;
            }

            // When this returns true the inventory does not open.
            if (LimitExtraActivitiesHandler.HandleRestriction())
                return;

            GetExitButtonRobot().ClickProbability = 1;
            // Deactivate global avatar.
            SetObjectsActive(enableOnActivation, true);

            // Activate locked avatar.
            SetObjectsActive(disableOnActivation, false);

            if (revertAvatarScaleButton != null)
            {
                revertAvatarScaleButton.SetActive(false);
            }
            // We refresh the module avatar all the time since the visual movements
            // on the module avatar can ruin the data on the avatar. In the beginning
            // of the program the avatar won't be found.
            if (moduleAvatar == null)
                this.FindModuleAvatar();

            if (moduleAvatar != null && inventoryAvatar != null)
            {
                // Settings flow from the module avatar into the inventory avatar here and back in
                // CloseInventory.
                inventoryAvatar.playerAvatarSettings = moduleAvatar.playerAvatarSettings;
            }

            // Cancel avatar scaling before moving to the inventory scene. Disable scaling transitions.
            var scaler = FindObjectOfType<TimedAvatarScaler>();
            if ((bool)scaler)
            {
                // Turning transitions off before cancelling makes the scaler set sizes at once
                // while the inventory is open; the cancel snaps any running transition to its end.
                scaler.DoTransitions = false;
                scaler.CancelTransitions();
            }

            // Store topmost opened scene
            this.activeScene = SceneManager.GetActiveScene();
            // Our trick to force unity to load the ObjectPool from this scene and not to move to another scene.
            SceneManager.SetActiveScene(gameObject.scene);

            // Activate inventory.
            this.inventory.gameObject.SetActive(true);

            this.inventory.CurrentTab = tab;

            // Notify those who need to handle the change on handling done in inventory.
            if (this.InventoryOpenedListeners != null)
                this.InventoryOpenedListeners();

            // Disable module.
            module.SetActive(false);
        }

        /// <summary>
        /// Searches only for an object named PlayerMapAvatar. If none exists, any earlier reference
        /// is kept. Returns whether a module avatar reference is now set.
        /// </summary>
        public bool FindModuleAvatar()
        {
            var moduleAvatarObject = GameObject.Find("PlayerMapAvatar");
            if (moduleAvatarObject != null)
            {
                this.moduleAvatar = moduleAvatarObject.GetComponent<PlayerAvatar>();
            }
            if (this.moduleAvatar == null)
            {
                Debug.LogWarning("No module avatar");
                return false;
            }
            return true;
        }
    }
}
