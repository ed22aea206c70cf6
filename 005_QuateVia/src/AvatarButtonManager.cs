using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuateVia;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.game;
using QuateVia.avatar;
using QuateVia.adventuremap;

/// <summary>
/// Plcaed in MainScene. Manages inventory and wearable buttons
/// </summary>
public class AvatarButtonManager : MonoBehaviour {
	public GameObject exitButton;
	public GameObject menuButton;
	public GameObject inventoryButton;
	public GameObject avatarButton;
	public GameObject colorsButton;
	public GameObject petsButton;

	private bool showMenuAndExit;
	bool wasMenuButtonEnabled;

	public InventoryActivator InventoryActivatorNew;

	[SerializeField] private GameObject inventoryButtonHilight;
	[SerializeField] private GameObject avatarButtonHilight;
	[SerializeField] private GameObject petsButtonHilight;
	[SerializeField] private GameObject colorsButtonHilight;

	private static AvatarButtonManager _instance;

	public static AvatarButtonManager Instance { get { return _instance; } }
	public static bool HasInstance { get { return _instance != null; } }

	void Awake() {
		_instance = this;
	}

	void Start() {
		showMenuAndExit = !(GameModule.FindModule() is BaseLevelSelector);

		if (inventoryButton == null) {
			inventoryButton = GameObject.Find("InventoryButton");
			if (inventoryButton != null) {
				inventoryButtonHilight = inventoryButton.transform.Find("Highlight").gameObject;
				if (inventoryButtonHilight != null)
					inventoryButtonHilight.SetActive(false);
			}
		}

		if (avatarButton == null) {
			avatarButton = GameObject.Find("AvatarButton");
			if (avatarButton != null) {
				avatarButtonHilight = avatarButton.transform.Find("Highlight").gameObject;
				if (avatarButtonHilight != null)
					avatarButtonHilight.SetActive(false);
			}
		}

		if (colorsButton == null) {
			colorsButton = GameObject.Find("ColorsButton");
			if (colorsButton != null) {
				colorsButtonHilight = colorsButton.transform.Find("Highlight").gameObject;
				if (colorsButtonHilight != null)
					colorsButtonHilight.SetActive(false);
			}
		}

		if ((GameSettings.cardSettings.availableCardCategories & CardCategory.PETS) == 0)
		{
			if (petsButton != null)
			{
				Destroy(petsButton);
				petsButton = null;
#if UNITY_EDITOR
				if (Game.IsDebugBuild)
					Debug.Log("pets are disabled in card settings - hiding the pets button");
#endif
			}
		}
		else if (petsButton == null)
		{
			petsButton = GameObject.Find("PetsButton");
			if (petsButton != null)
			{
				petsButtonHilight = petsButton.transform.Find("Highlight").gameObject;
				if (petsButtonHilight != null)
					petsButtonHilight.SetActive(false);
			}
		}

		UpdateButtonAvailability(checkMenuButtonStatus: true);

		if (InventoryActivatorNew)
		{
			InventoryActivatorNew.InventoryOpenedListeners += InventoryOpened;
			InventoryActivatorNew.InventoryClosedListeners += InventoryClosed;
		}

		MapQuest.OnQuestStarted += OnQuestStarted;
		MapQuest.OnQuestEnded += OnQuestEnded;
	}

	private void OnDestroy()
	{
		if (InventoryActivatorNew)
		{
			InventoryActivatorNew.InventoryOpenedListeners -= InventoryOpened;
			InventoryActivatorNew.InventoryClosedListeners -= InventoryClosed;
		}

		MapQuest.OnQuestStarted -= OnQuestStarted;
		MapQuest.OnQuestEnded -= OnQuestEnded;

		if (_instance == this)
			_instance = null;
	}

	private void InventoryOpened()
	{
		// inventory buttons are disabled in level selector, so re-check after inventory is opened
		UpdateButtonAvailability(checkMenuButtonStatus: true);
	}

	private void InventoryClosed()
	{
		SwitchTab(BaseInventory.InventoryTab.None);
		// inventory buttons are disabled in level selector, so re-check after inventory is closed
		UpdateButtonAvailability(checkMenuButtonStatus: false);
	}

	private void OnQuestStarted(bool isCutscene)
	{
		SetButtonInteractability(false);
	}

	private void OnQuestEnded(bool isCutscene)
	{
		SetButtonInteractability(true);
	}

	// avatar buttons are shown/hidden depending on availability of cards. Call this function after card info is changed
	public static void UpdateButtonsAvailability()
	{
		if (HasInstance) Instance.UpdateButtonAvailability(false);
	}

	public void UpdateButtonAvailability(bool checkMenuButtonStatus)
	{
		if (checkMenuButtonStatus && menuButton != null)
			wasMenuButtonEnabled = menuButton.activeSelf;

		bool doMenuButton = wasMenuButtonEnabled;
		bool doExitButton = !doMenuButton || showMenuAndExit;
		bool doInventoryButton = false, doWearableButton = false, doColorsButton = false, doPetsButton = false;

		var playerInventory = PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());
		var cardsList = new List<CardInfo>();
		var wearablesList = new List<CardInfo>();
		var petsList = new List<CardInfo>();
		var colorsList = new List<CardInfo>();

		var allCards = playerInventory.GetCardList();
		var playingAdventureMap = AdventureMapLevelSelector.IsPlayingAdventureMap();
		for (var i = 0; i < allCards.Count; i++)
		{
			var cardInfo = allCards[i];
			if (playingAdventureMap && AdventureMapLevelSelector.IsCardBlacklisted(cardInfo.prefabID))
				continue;

			if (cardInfo.cardCategory == CardCategory.WEARABLE)
			{
				wearablesList.Add(cardInfo);
			}
			else if (cardInfo.cardCategory == CardCategory.PETS)
			{
				petsList.Add(cardInfo);
			}
			else if (cardInfo.cardCategory == CardCategory.COLORS)
			{
				colorsList.Add(cardInfo);
			}
			else if (cardInfo.cardPermanentType != CardPermanentType.PERMANENT_HIDDEN)
			{
				cardsList.Add(cardInfo);
			}
		}

		doInventoryButton = cardsList.Count > 0 && inventoryButton != null;
		doWearableButton = wearablesList.Count > 0 && avatarButton != null;
		doColorsButton = colorsList.Count > 0 && colorsButton != null;
		doPetsButton = petsList.Count > 0 && petsButton != null;

		if (InventoryActivatorNew && InventoryActivatorNew.IsInventoryOpen) {
			doExitButton = true;
			doMenuButton = false;
		}

		if (menuButton != null)
		{
			menuButton.SetActive(doMenuButton);

			if (exitButton != null)
				exitButton.SetActive(doExitButton);
		}
		else if (exitButton != null) 	// If a menu button can't be found, then default to always showing the exit button
			exitButton.SetActive(true);

		if (inventoryButton != null)
			inventoryButton.SetActive(doInventoryButton);
		if (avatarButton != null)
			avatarButton.SetActive(doWearableButton);
		if (petsButton != null)
			petsButton.SetActive(doPetsButton);
		if (colorsButton != null)
			colorsButton.SetActive(doColorsButton);
	}

	internal void SwitchTab(BaseInventory.InventoryTab tab)
	{
		if (inventoryButton == null || avatarButton == null || colorsButton == null)
			return;
		
		switch(tab) {
			case BaseInventory.InventoryTab.Cards:
				inventoryButtonHilight.SetActive(true);
				avatarButtonHilight.SetActive(false);
				colorsButtonHilight.SetActive(false);
				if (petsButtonHilight != null)
					petsButtonHilight.SetActive(false);
				break;
			case BaseInventory.InventoryTab.Wearables:
				inventoryButtonHilight.SetActive(false);
				avatarButtonHilight.SetActive(true);
				colorsButtonHilight.SetActive(false);
				if (petsButtonHilight != null)
					petsButtonHilight.SetActive(false);
				break;
			case BaseInventory.InventoryTab.Pets:
				inventoryButtonHilight.SetActive(false);
				avatarButtonHilight.SetActive(false);
				colorsButtonHilight.SetActive(false);
				if (petsButtonHilight != null)
					petsButtonHilight.SetActive(true);
				if (petsButton != null)
				{
					TutorialButton button = petsButton.GetComponent<TutorialButton>();
					if (button != null)
					{
						button.OnButtonClick();
						return;
					}
				}
				break;
			case BaseInventory.InventoryTab.Colors:
				inventoryButtonHilight.SetActive(false);
				avatarButtonHilight.SetActive(false);
				colorsButtonHilight.SetActive(true);
				if (petsButtonHilight != null)
					petsButtonHilight.SetActive(false);
				break;
			default:
				inventoryButtonHilight.SetActive(false);
				avatarButtonHilight.SetActive(false);
				colorsButtonHilight.SetActive(false);
				if (petsButtonHilight != null)
					petsButtonHilight.SetActive(false);
				break;
		}
	}

	private void SetButtonInteractability(bool interactable)
	{
		if (inventoryButton != null)
			inventoryButton.GetComponent<Button>().interactable = interactable;
		if (avatarButton != null)
			avatarButton.GetComponent<Button>().interactable = interactable;
		if (colorsButton != null)
			colorsButton.GetComponent<Button>().interactable = interactable;
		if (petsButton != null)
			petsButton.GetComponent<Button>().interactable = interactable;
	}
}
