/*
 * Declares an abstract saveable behaviour whose subclasses must implement FollowAvatar.
 */
using QuateVia.adventuremap.serialization;

namespace QuateVia.pets
{
    public abstract class BasePetBehaviour: SaveableScript
    {
        public abstract void FollowAvatar();
    }
}
