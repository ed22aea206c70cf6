/*
 * A scripted avatar for story scenes that plays animations, carries objects on a point on its
 * chest, stops navigation and hands out starter cards. Start caches the animator and builds the
 * carry point, so it must run before the carry or animation methods are called. GiveStartingPets
 * adds two fixed cards only if they are missing, saves the inventory, then uses one of the newly
 * added cards at random.
 */
namespace QuateVia.adventuremap
{
  using game;
  using pets;
  using player;
  using UnityEngine;

  public class StoryAvatar : MonoBehaviour
  {
    private Animator animator;
    private Transform carryPoint;
    private GameObject carriedObject;

    void Start()
    {
      animator = GetComponentInChildren<Animator>();

      // The carry point is made a child of the chest bone so that carried objects move with the
      // animation.
      Transform chest = animator.transform.FindTransformInChildren("chest");
      GameObject carryPoint = new GameObject("CarryPoint");
      this.carryPoint = carryPoint.transform;
      this.carryPoint.SetParent(chest, false);
      this.carryPoint.localPosition = new Vector3(0, -0.0206f, 0.0342f);
    }

    public void SetAnimTrigger(string trigger)
    {
      animator.SetTrigger(trigger);
    }

    public void PickupObjectToCarry(GameObject obj)
    {
      // Animator layer 1 is set to full weight while carrying; DropCarriedObject sets it back to
      // 0.
      animator.SetLayerWeight(1, 1f);
      // The object keeps its world pose on reparenting and is then moved onto the carry point, so
      // its rotation stays unchanged.
      obj.transform.SetParent(this.carryPoint, true);
      obj.transform.position = this.carryPoint.position;
      this.carriedObject = obj;
    }

    public void DropCarriedObject(GameObject targetTransform)
    {
      animator.SetLayerWeight(1, 0f);
      // With nothing carried, only the layer weight is reset.
      if (carriedObject != null)
      {
        carriedObject.transform.SetParent(targetTransform.transform, true);
        carriedObject.transform.SetPositionAndRotation(targetTransform.transform.position, targetTransform.transform.rotation);
        carriedObject = null;
      }
    }

    public void StopMoving()
    {
      AvatarNavigator.Instance.StopNavigating();
    }

    public void GiveStartingPets()
    {
      if (PlayerHandler.CurrentPlayer == null)
        return;

      var progress = PlayerHandler.CurrentPlayer.progress;
      PlayerInventory inventory = progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());

      Card starterCard = null;
      Card bomb = null;

      // Each card is added only if it is missing. On a second call both locals stay null, so
      // nothing new is added or used.
      if (inventory.HasCard(-493029502) == false)
      {
        starterCard = CardsMap.Instance.GetCard(-493029502);
        inventory.AddCard(starterCard);
      }

      if (inventory.HasCard(-2134710818) == false)
      {
        bomb = CardsMap.Instance.GetCard(-2134710818);
        inventory.AddCard(bomb);
      }

      progress.SetSetting(ProgressID.playerInventory, inventory);
      AvatarButtonManager.UpdateButtonsAvailability();

      // A 50/50 pick. If the picked card was already owned, its local is null and nothing is used,
      // even if the other card was just added.
      if(Random.value < 0.5f)
      {
        if (starterCard != null)
          starterCard.Use();
      }
      else
      {
        if (bomb != null)
          bomb.Use();
      }
    }

    public void SpawnStartingPet(GameObject spawnPoint)
    {
      if (AdventureMapLevelSelector.HasInstance)
        AdventureMapLevelSelector.Instance.HandlePlayerPet(spawnPoint.transform);
    }
  }
}
