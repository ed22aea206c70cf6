/*
 * Immutable pair compared element by element, so it can serve as a dictionary key.
 */
using System;

namespace QuateVia
{
    /// <summary>
    /// Two elements
    /// </summary>
    /// <typeparam name="T1">type of the first element</typeparam>
    /// <typeparam name="T2">type of the second element</typeparam>
	public struct Tuple<T1,T2> : IEquatable<Tuple<T1, T2>>
        {
            private readonly T1 first;
            private readonly T2 second;

            public T1 First
            {
                get
                {
                    return first;
                }
            }

            public T2 Second
            {
                get
                {
                    return second;
                }
            }

            public Tuple(T1 f, T2 s)
            {
                first = f;
                second = s;
            }

            public bool Equals(Tuple<T1, T2> other)
            {
                // Calls each element's own Equals, so this side's elements must not be null.
                return first.Equals(other.first) && second.Equals(other.second);
            }

            public override bool Equals(object obj)
            {
                return obj is Tuple<T1, T2> && Equals((Tuple<T1, T2>)obj);
            }

            public override int GetHashCode()
            {
                // XOR of both hashes, so for ints (3,5) and (5,3) collide and (3,3) hashes to 0.
                return first.GetHashCode() ^ second.GetHashCode();
            }
        }
}
