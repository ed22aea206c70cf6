/*
 * Makes a walking pet follow the avatar by waking its walker if needed, turning on follow mode and
 * clearing any set target. Nothing is saved.
 */
namespace QuateVia.pets
{
  using UnityEngine;

  public class NavMeshPetBehaviour : BasePetBehaviour
  {
    [SerializeField] private adventuremap.WalkAroundQuest walker;

    public override void FollowAvatar()
    {
      if (!walker.IsWake())
        walker.WakeUp();

      walker.followTarget = true;
      walker.target = null;
    }

    public override bool NeedsToSave() => false;

    public override byte[] SerializeBytes() => null;

    public override void DeserializeBytes(byte[] bytes)
    {
    }
  }
}
