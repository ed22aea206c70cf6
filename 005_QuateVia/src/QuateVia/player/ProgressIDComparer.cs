/*
 * Compares ProgressID values directly and hashes each by its ushort value.
 */
using System.Collections.Generic;

namespace QuateVia.player {
public struct ProgressIDComparer : IEqualityComparer<ProgressID> {
    public bool Equals(ProgressID x, ProgressID y) {
        return x == y;
    }

    public int GetHashCode(ProgressID obj) {
        return (ushort)obj;
    }
}
}
