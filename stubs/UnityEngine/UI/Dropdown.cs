// Stand-in for Unity's UnityEngine.UI.Dropdown: the game only declares fields of this type.
namespace UnityEngine.UI
{
    public class Dropdown : Selectable { }
}
