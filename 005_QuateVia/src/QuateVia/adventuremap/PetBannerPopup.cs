/*
 * A banner popup showing a pet sprite and a localized count of found pets out of the total. Open
 * uses the existing instance, or else loads the prefab from Resources asynchronously and opens
 * once that instance exists. The banner's button closes it and, half a second later, opens the
 * inventory on the Pets tab. Closing always refreshes the avatar buttons.
 */
namespace QuateVia.adventuremap
{
  using UnityEngine;
  using UnityEngine.UI;

  public class PetBannerPopup : AnimatedBannerPopup
  {
    [Header("Pet banner")]
    [SerializeField] private Image petButtonImage;
    [SerializeField] private TMPro.TMP_Text detailsText;

    private static PetBannerPopup _instance;

    protected override void Awake()
    {
      base.Awake();
      _instance = this;
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      _instance = null;
    }

    public static void Open(float bannerDelay, Sprite petSprite, int foundPets, int totalPets)
    {
      if(_instance == null)
      {
        // Instantiating the prefab runs its Awake, which sets _instance. If _instance is still
        // null afterwards, the load is reported as failed.
        Resources.LoadAsync<GameObject>("PetBannerPopup").completed += (prefab) =>
        {
          var go = Instantiate(((ResourceRequest)prefab).asset as GameObject);
          if (go == null || _instance == null)
          {
            Debug.LogError("Failed to load pet banner!");
            return;
          }

          go.SetActive(false); // We should be the event handler, dont want to do anything unwanted for the AnimatedPopup's Awake().
          _instance.OpenInternal(bannerDelay, petSprite, foundPets, totalPets);
        };

        return;
      }

      _instance.OpenInternal(bannerDelay, petSprite, foundPets, totalPets);
    }

    private void OpenInternal(float bannerDelay, Sprite petSprite, int foundPets, int totalPets)
    {
      this.petButtonImage.sprite = petSprite;
      // The localized format gets found pets as {0} and the total as {1}. For example, 3 and 10
      // fill a text such as "3/10".
      this.detailsText.text = string.Format(Language.Get("pets_FoundPetsCounter", "Quests"), foundPets, totalPets);
      this.Open(bannerDelay);
    }

    public void OpenPetsInventory()
    {
      // While the test robot runs, the button does nothing and the banner stays open.
      if (Ekapeli.EkapeliInstance.testRobotActive)
        return;

      Close();

      if(AdventureMapLevelSelector.HasInstance)
      {
        // Needs slight delay since otherwise closing confuses reactivation of the button reactionAllowed.
        EventScheduler.Instance.ScheduleEvent(() =>
        {
          AdventureMapLevelSelector.Instance.inventoryActivator.OpenInventory(BaseInventory.InventoryTab.Pets);
        }, 0.5f);
      }
    }

    public override void Close()
    {
      AvatarButtonManager.UpdateButtonsAvailability();
      base.Close();
    }
  }
}
