/*
 * Declared in the System namespace, so any file that uses System sees it.
 */
namespace System
{
    /// <summary>
    /// Classes using the <see cref="Extensions.DeepCopy{T}"/> extension <b>should</b> implement this interface.
    /// </summary>
    public interface IDeepCopyable<T>
    {
        T DeepCopy();
    }
}
