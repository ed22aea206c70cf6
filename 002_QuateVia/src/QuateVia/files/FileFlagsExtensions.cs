/*
 * True only when flag contains every bit of value; a zero value always matches.
 */
namespace QuateVia.files
{
public static class FileFlagsExtensions {
    public static bool CheckFileFlag(this FileFlags flag, FileFlags value) {
        return (flag & value) == value;
    }
}
}
