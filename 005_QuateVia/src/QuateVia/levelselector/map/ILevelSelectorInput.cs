/*
 * A level selector whose clicks and buttons can be switched off while something else (fireworks,
 * a dialog, a walk) runs on top of it.
 */
namespace QuateVia.levelselector.map
{
    public interface ILevelSelectorInput
    {
        bool EnableInputs { get; set; }
    }
}
