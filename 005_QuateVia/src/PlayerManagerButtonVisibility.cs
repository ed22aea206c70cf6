/*
 * Keeps the player-management button non-interactable while a PlayerSelector reports that a player
 * load must be waited for. The selector is looked up once on enable, and the button state is set
 * then and again every frame while the button is active.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.playerselector;

    public class PlayerManagerButtonVisibility : MonoBehaviour
    {      
        [SerializeField]
        private Button playerManagerButton;

        private PlayerSelector playerSelector;

        void OnEnable()
        {
            playerSelector = FindObjectOfType<PlayerSelector>();
            if (playerManagerButton != null)
                playerManagerButton.interactable = CanShowPlayerManager();
        }

        private bool CanShowPlayerManager()
        {
            // With no PlayerSelector in the scene, the button stays interactable.
            return (playerSelector == null || !playerSelector.MustWaitForPlayerLoad());
        }
        
        void Update()
        {
            if (playerManagerButton != null && playerManagerButton.gameObject.activeInHierarchy)
                playerManagerButton.interactable = CanShowPlayerManager();
        }
    }
