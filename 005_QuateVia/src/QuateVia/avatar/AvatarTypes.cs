/*
 * Enumerations for avatar body parts, equipment slots and facial blend shapes.
 */
using System;

namespace QuateVia.avatar
{
    [Serializable]
    public enum AvatarBodyPart : byte
    {
        Avatar = 0,
        Head = 1,
    }

    /// <summary>
    /// Each slot is a bit, so a set of slots fits in one value; for example, hat | shirt is 6.
    /// </summary>
    [Flags]
    public enum AvatarSlot
    {
        none = 0,
        hair = 1,
        hat = 2,
        shirt = 4,
        hands = 8,
        pants = 16,
        feet = 32,
        leftHandItem = 64,
        rightHandItem = 128,
        facialHair = 256,
        faceItem = 512,
        shoes = 1024,
        gloves = 2048,
        head = 4096,
        belt = 8192,
        ears = 16384,
    }

    /// <summary>
    /// Values run from 0 to 12 without gaps, so they can index a list in this order.
    /// </summary>
    public enum BlendShape
    {
        BlendShapeBlink = 0,
        BlendShapeLaugh = 1,
        BlendShapeAngry = 2,
        BlendShapeSurprised = 3,
        BlendShapePerplexed = 4,
        BlendShapeDisappointed = 5,
        BlendShapeSad = 6,
        BlendShapeShout = 7,
        BlendShapeSniff = 8,
        BlendShapeTongueOut = 9,
        BlendShapeAteSomethingVile = 10,
        BlendShapeTaste = 11,
        BlendShapeEat1 = 12,
    }
}
