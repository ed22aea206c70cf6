/*
 * Compares TutorialKey values directly and hashes each key by its value cast to byte.
 */
using System.Collections.Generic;

public struct TutorialKeyComparer : IEqualityComparer<TutorialKey> {
    public bool Equals(TutorialKey x, TutorialKey y) {
        return x == y;
    }

    public int GetHashCode(TutorialKey obj) {
        return (byte)obj;
    }
}
