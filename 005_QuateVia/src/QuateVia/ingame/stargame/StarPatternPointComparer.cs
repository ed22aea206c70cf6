/*
 * Compares points as whole chains: two points are equal when their positions and root flags match
 * and every linked point also matches, walking forward along Next and backward along Previous.
 * Direction limits each recursive step to one side so the walks never turn back. Both walks stop
 * at a root, so closed loops end. GetHashCode follows the same rule and combines the hashes of
 * those points.
 */
using System.Collections.Generic;
using UnityEngine;
namespace QuateVia.ingame.stargame {
    public class StarPatternPointComparer : IEqualityComparer<StarPatternPoints.Point> {
        public enum Direction {
            FORWARD,
            BACKWARD,
            BIDIRECTIONAL
        }
        public bool Equals(StarPatternPoints.Point p1, StarPatternPoints.Point p2) {
            return Equals(p1, p2, Direction.BIDIRECTIONAL);
        }

        public bool Equals(StarPatternPoints.Point p1, StarPatternPoints.Point p2, Direction dir) {

            if (p1.Position == p2.Position && p1.IsRoot == p2.IsRoot) {
                /* compare next */
                if (dir == Direction.FORWARD || dir == Direction.BIDIRECTIONAL) {
                    // The forward walk stops when Next is a root, which happens where a closed
                    // loop returns to its start. In that case only the presence of Next on both
                    // sides and its root flag are compared.
                    if (p1.Next != null && p2.Next != null) {
                        if (p1.Next.IsRoot != p2.Next.IsRoot || (!p1.Next.IsRoot && !this.Equals(p1.Next, p2.Next, Direction.FORWARD)))
                            return false;
                    } else if (p1.Next != null || p2.Next != null) {
                        return false;  /* one of the patterns ended, but not both.. equlity impossible*/
                    }
                }

                if (dir == Direction.BACKWARD || dir == Direction.BIDIRECTIONAL) {
                    if (p1.Previous != null && p2.Previous != null) {
                        // The backward walk stops at a root, and a root's Previous is only checked
                        // for being present on both sides.
                        if (!p1.IsRoot && !this.Equals(p1.Previous, p2.Previous, Direction.BACKWARD))
                            return false;
                    } else if (p1.Previous != null || p2.Previous != null) {
                        return false;  /* one of the patterns ended, but not both.. equlity impossible*/
                    }

                }
                return true;
            }
            return false;
        }

        public int GetHashCode(StarPatternPoints.Point p) {
            return GetHashCode(p, Direction.BIDIRECTIONAL);
        }

        public int GetHashCode(StarPatternPoints.Point p, Direction dir) {
            int nextHash = 0;
            int previousHash = 0;
            if (dir == Direction.BIDIRECTIONAL || dir == Direction.FORWARD ) {
                if (p.Next != null && !p.Next.IsRoot) {
                    nextHash = GetHashCode(p.Next, Direction.FORWARD);
                }
            }

            if (dir == Direction.BIDIRECTIONAL || dir == Direction.BACKWARD) {
                if (p.Previous != null && !p.IsRoot) {
                    previousHash = GetHashCode(p.Previous, Direction.BACKWARD);
                }
            }
            // XOR ignores order, so points that Equals treats as equal get the same hash.
            return p.Position.GetHashCode() ^ p.IsRoot.GetHashCode() ^ nextHash ^ previousHash;
        }
    }
}
