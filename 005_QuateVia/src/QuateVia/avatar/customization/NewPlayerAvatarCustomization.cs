/*
 * Drives the hair and face step of player creation. Each of four item tabs holds buttons for
 * MannequinItems. Clicking one records its child index, moves one shared selection frame onto it
 * and writes the choice into the avatar settings. Awake wires the buttons, hands the avatar and
 * the new player's data to the colour choosers, and works out each tab's starting selection from
 * the stored settings before opening the Hair tab. SwitchTab shows one tab and its highlight and
 * puts the frame back on that tab's remembered item. Apply asks for confirmation before running
 * the base apply.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using QuateVia.sound;
using QuateVia.player;
using QuateVia.playercreation;
using QuateVia;
using QuateVia.avatar.items;

namespace QuateVia.avatar.customization
{
	public class NewPlayerAvatarCustomization : PlayerAvatarCustomization
	{
		/// <summary>
		/// Values double as indices into selectedItems and, for the first four, into contents;
		/// NUM_TABS sizes selectedItems, and Colors has no item list.
		/// </summary>
		public enum CustomizationTab {
			Hair = 0,
			EyeBrows = 1,
			Eyes = 2,
			Ears = 3,
			Colors = 4,
			NUM_TABS = 5
		}
		/// <summary>
		/// Starts as Colors rather than Hair, so the SwitchTab("Hair") call at the end of Awake
		/// passes the same-tab check and runs HandleTabs.
		/// </summary>
		CustomizationTab currentTab = CustomizationTab.Colors;
        /// <summary>
        /// Child index of the selected item per tab, e.g. selectedItems[2] = 1 means the second
        /// child of the Eyes content.
        /// </summary>
        int[] selectedItems = new int[(int)CustomizationTab.NUM_TABS];


		[Header("NewPlayerAvatarCustomization")]
		[SerializeField]
		GameObject selectionPrefab;

		[Space]
		[SerializeField]
		GameObject hairTab;
        [SerializeField]
        Button hairButton;
        GameObject hairButtonHilight;
		
		[SerializeField]
		GameObject eyeBrowsTab;
        [SerializeField]
        Button eyeBrowsButton;
        GameObject eyeBrowsButtonHilight;

		[SerializeField]
		GameObject eyesTab;
        [SerializeField]
        Button eyesButton;
        GameObject eyesButtonHilight;
				
		[SerializeField]
		GameObject earsTab;
        [SerializeField]
        Button earsButton;
        GameObject earsButtonHilight;

		[SerializeField]
		GameObject colorsTab;
        [SerializeField]
        Button colorsButton;
        GameObject colorsButtonHilight;

		/// <summary>
		/// A single instance, reparented under whichever item is selected, so at most one item
		/// shows it.
		/// </summary>
		GameObject selectionRect;
		Transform hairContent;
		Transform eyeBrowsContent;
		Transform eyesContent;
		Transform earsContent;

		/// <summary>
		/// Ordered like the enum so contents[(int)currentTab] finds the open tab's list; there is
		/// no entry for Colors.
		/// </summary>
		Transform[] contents;

        protected override void Awake()
        {
            base.Awake();

            hairButtonHilight = hairButton.transform.GetChild(0).gameObject;
            eyeBrowsButtonHilight = eyeBrowsButton.transform.GetChild(0).gameObject;
            eyesButtonHilight = eyesButton.transform.GetChild(0).gameObject;
            earsButtonHilight = earsButton.transform.GetChild(0).gameObject;
            colorsButtonHilight = colorsButton.transform.GetChild(0).gameObject;

            hairContent = hairTab.transform.FindTransformInChildren("Content");
            eyeBrowsContent = eyeBrowsTab.transform.FindTransformInChildren("Content");
            eyesContent = eyesTab.transform.FindTransformInChildren("Content");
            earsContent = earsTab.transform.FindTransformInChildren("Content");
            contents = new Transform[4] { hairContent, eyeBrowsContent, eyesContent, earsContent };

			selectionRect = Instantiate(selectionPrefab);
			selectionRect.SetActive(false);
			
			PrepareButtons(hairTab);
            PrepareButtons(eyeBrowsTab);
            PrepareButtons(eyesTab);
            PrepareButtons(earsTab);

            // Colour choosers get no click listeners; each is given this avatar and the player
            // data being created to work on.
            foreach (BaseColorChooser colorChooser in colorsTab.GetComponentsInChildren<BaseColorChooser>())
            {
                colorChooser.avatar = this.playerAvatar;
                colorChooser.playerData = BasePlayerCreationForm.newPlayer;
            }

            // Select the current default hair style
            int defaultHairItemPrefabID = playerAvatar.playerAvatarSettings.DefaultHairPrefabID;
            // An ID of 0 selects the first hair item without searching.
            if (defaultHairItemPrefabID == 0)
            {
                selectedItems[0] = 0;
            }
            else
            {
                // Inactive items are included, and the index found is later used as a child index
                // of the hair content, so these items must be its direct children in the same
                // order.
                MannequinItem[] parts = hairTab.GetComponentsInChildren<MannequinItem>(true);
                selectedItems[0] = 0; // fallback to first one if default is not found

                for (int i = 0; i < parts.Length; i++)
                {
                    // Only the first worn item is compared; e.g. if the third hair button wears
                    // the default prefab, selectedItems[0] becomes 2.
                    if (parts[i].itemsToWear[0].prefabID == defaultHairItemPrefabID)
                    {
                        selectedItems[0] = i;
                        break;
                    }
                }
            }

            // Face enums are stored as child indices, so each enum value must equal the position
            // of its button in that tab's content.
            selectedItems[1] = (int)playerAvatar.playerAvatarSettings.EyeBrowsModel;
            selectedItems[2] = (int)playerAvatar.playerAvatarSettings.HeadModel;
            selectedItems[3] = (int)playerAvatar.playerAvatarSettings.EarsModel;

            SwitchTab("Hair");
        }

        /// <summary>
        /// Refreshes the face models after every Awake has run, applying the stored eyebrow, head
        /// and ear models.
        /// </summary>
        private void Start()
        {
            playerAvatar.UpdateFaceModels();
        }
        
		public void ItemClicked(GameObject item)
		{
			SoundEngine.Instance.PlayClickEffect();

			// Need to resolve this first to use the same logic for scaling both
			selectedItems[(int)currentTab] = item.transform.GetSiblingIndex();

			// Move selection rect to selected item
			selectionRect.transform.SetParent(item.transform, false);
			// SetParent with worldPositionStays false keeps the frame's local layout, so it sits
			// the same way on any item.
			selectionRect.SetActive(true);
			
			// Reset angle for all items in the content
			for (int i = 0; i < contents[(int)currentTab].childCount; ++i)
			{
				// Clears the tilt on every item before the clicked one gets a random tilt of -3 to
				// 3 degrees around Z.
				contents[(int)currentTab].GetChild(i).localEulerAngles = Vector3.zero;
			}
			
			// Rotate clicked item randomly
			item.transform.localEulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(-3f, 3f));
			
			switch (currentTab)
			{
				case CustomizationTab.Hair:
                    // Hair is worn as an item and remembered by prefab ID, which is what Awake
                    // searches for next time.
                    WearableItem selectedHairItem = item.GetComponent<MannequinItem>().itemsToWear[0];
                    playerAvatar.WearItem(selectedHairItem.gameObject, false, true);
					playerAvatar.playerAvatarSettings.DefaultHairPrefabID = selectedHairItem.prefabID;
					break;
				case CustomizationTab.EyeBrows:
					// The child index becomes the enum value, e.g. the third eyebrow button sets
					// model 2; UpdateFaceModels then shows it.
					playerAvatar.playerAvatarSettings.EyeBrowsModel = (EyeBrowModel)item.transform.GetSiblingIndex();
					playerAvatar.UpdateFaceModels();
					break;
				case CustomizationTab.Eyes:
					playerAvatar.playerAvatarSettings.HeadModel = (HeadModel)item.transform.GetSiblingIndex();
					playerAvatar.UpdateFaceModels();
					break;
				case CustomizationTab.Ears:
					playerAvatar.playerAvatarSettings.EarsModel = (EarModel)item.transform.GetSiblingIndex();
					playerAvatar.UpdateFaceModels();
					break;
			}

            // About three clicks in four make the avatar show a random happy expression.
            if (UnityEngine.Random.value < .75f)
                playerAvatar.GetComponent<NewAvatarExpressions>().SetRandomHappyExpression(1);
		}
        
        /// <summary>
        /// tab must be an enum member name such as "Hair" or "Eyes"; an unknown name makes
        /// Enum.Parse throw, which is caught and logged, leaving the tab unchanged.
        /// </summary>
        public void SwitchTab(string tab)
		{
            try
			{
				CustomizationTab newTab = (CustomizationTab)Enum.Parse(typeof(CustomizationTab), tab);
				
				// Dont do anything if already open
                if (newTab == currentTab)
					return;
				
				currentTab = newTab;
				
				HandleTabs();
				
				// If item is and valid selected, show it
				if ((int)currentTab < (int)CustomizationTab.Colors && selectedItems[(int)currentTab] >= 0)
				{
					// Item tabs move the frame to their remembered item; on Colors the frame stays
					// under its last item, which is hidden with its now inactive tab.
					Transform selectedItem = contents[(int)currentTab].GetChild(selectedItems[(int)currentTab]);
					selectionRect.transform.SetParent(selectedItem, false);
					selectionRect.SetActive(true);
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Cannot change tab: " + tab + "\n" + ex);
            }
        }
		
		void PrepareButtons(GameObject tab)
		{
			MannequinItem[] parts = tab.GetComponentsInChildren<MannequinItem>(true);
			
			for (int i = 0; i < parts.Length; ++i)
			{
				// Copied to a local so each lambda captures its own item instead of the shared
				// loop index.
				GameObject clickedObject = parts[i].gameObject;
				parts[i].GetComponent<Button>().onClick.AddListener( () => { ItemClicked(clickedObject); } );
			}
		}
		
		/// <summary>
		/// Exactly one tab and one button highlight end up active: those matching currentTab.
		/// </summary>
		void HandleTabs()
		{
			hairTab.SetActive(currentTab == CustomizationTab.Hair);
			{
				hairButtonHilight.SetActive(currentTab == CustomizationTab.Hair);
			}

			eyeBrowsTab.SetActive(currentTab == CustomizationTab.EyeBrows);
			eyeBrowsButtonHilight.SetActive(currentTab == CustomizationTab.EyeBrows);

			eyesTab.SetActive(currentTab == CustomizationTab.Eyes);
			eyesButtonHilight.SetActive(currentTab == CustomizationTab.Eyes);
			
			earsTab.SetActive(currentTab == CustomizationTab.Ears);
			earsButtonHilight.SetActive(currentTab == CustomizationTab.Ears);

			colorsTab.SetActive(currentTab == CustomizationTab.Colors);
			colorsButtonHilight.SetActive(currentTab == CustomizationTab.Colors);
		}

        public override void Apply()
        {
            // base.Apply runs only when the player answers yes; a no leaves everything unchanged.
            MenuManager.Instance.ShowConfirmDialog("Oletko valmis?", 
                "Oletko tyytyväinen hahmoosi ja valmis aloittamaan pelin?", 
                (ready) =>
                {
                    if (ready)
                    {                       
                        base.Apply();
                    }
                });
        }
    }
}
