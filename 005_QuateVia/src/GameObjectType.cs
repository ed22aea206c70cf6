/// <summary>
/// Wraps a tag string in a class so that render-order categories are passed around as the shared
/// static instances below. No equality is overridden, so two instances with the same tag compare by
/// reference.
/// </summary>
public class GameObjectType
{
    /// <summary> Used to tag the background image used for skipping levels </summary>
    public static GameObjectType BACKGROUNDIMAGE = new GameObjectType("TAG_BACKGROUNDIMAGE");
    /// <summary> The tag used for items close to the background in the render order </summary>
    public static GameObjectType BACKGROUND = new GameObjectType("TAG_BACKGROUND");
    /// <summary> The tag used for items close to the game in the render order </summary>
    public static GameObjectType INGAME = new GameObjectType("TAG_INGAME");
    public static GameObjectType GUI = new GameObjectType("TAG_GUI");
    public static GameObjectType TOP = new GameObjectType("TAG_TOP");

    public string tag;
    public GameObjectType(string tag)
    {
        this.tag = tag;
    }
}
