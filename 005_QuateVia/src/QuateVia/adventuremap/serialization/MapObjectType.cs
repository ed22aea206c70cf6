/*
 * Byte codes for the kinds of saved map objects, including two deleted states.
 */
namespace QuateVia.adventuremap.serialization
{
    public enum MapObjectType : byte
    {
        DeletedInEditor = 255,
        Deleted = 0,
        Identifiable = 1,
        Saveable = 2,
        Dynamic = 3,
    }
}
