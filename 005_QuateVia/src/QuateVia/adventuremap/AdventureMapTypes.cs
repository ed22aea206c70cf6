/*
 * Declares adventure map callbacks, hooks for objects that block paths or appear at random nodes,
 * and the enums for path types, node types and quest commands.
 */
namespace QuateVia.adventuremap
{
    public interface IAdventureMapCallback
    {
        void OnMapSaved();
        void OnMapLoaded();
    }

    public interface IPathBlockingObject
    {
        void UnblockPath();
        bool BlocksPathUntilActivated();
    }

    public interface IRandomNodeSpawnable
    {
        bool IsVisibleAfterSpawning();
        void OnSpawnedNodeReveal();
    }

    public enum MapPathType : byte
    {
        LevelPath = 0,
        EmptyPath = 1,
        InvisiblePath = 2,
    }

    /// <summary>
    /// DummyNode is -1, below every real node type, which start at EmptyNode 0.
    /// </summary>
    public enum NodeType
    {
        DummyNode = -1,
        EmptyNode = 0,
        RandomNode = 1,
        LevelNode = 2,
        PortalNode = 3,
        ShopNode = 4,
        StickerBookNode = 5,
        TreasureNode = 6,
        FluffNode = 7,
        PetSurpriseNode = 8,
        JukeboxNode = 9,
        MapQuestNode = 10,
    }

    /// <summary>
    /// Numbers are grouped by tens, and each group from the 10s to the 50s holds a related set of
    /// commands.
    /// </summary>
    public enum QuestCommand
    {
        SET = 10,
        ADD = 11,
        ROUND = 12,
        WAIT = 20,
        ACTIVATE = 21,
        DEACTIVATE = 22,
        IF = 30,
        ELSE = 31,
        EVENT = 32,
        CONVERSATION = 40,
        RUN_COMMANDS = 41,
        TIMELINE = 42,
        MOVE_AVATAR = 51,
        MOVE_NPC = 52,
        TURN_TOWARDS = 53,
        WARP_OBJECT = 54,
    }
}
