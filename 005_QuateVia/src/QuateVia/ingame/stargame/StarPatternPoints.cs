/*
 * Holds one constellation as a flat list of points, which are also chained into doubly linked
 * sequences, one per drawn line, each starting at a point flagged as root. A closed line links its
 * root's Previous to its last point. The binary layout is a chain count, then for each chain a
 * closed flag, a point count and that many x/y float pairs. StarPattern groups the points by Root
 * to draw lines and uses their positions as star targets.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
using QuateVia;

namespace QuateVia.ingame.stargame {
    [Serializable]
    public class StarPatternPoints : IBinarySerializable {

        private string name;

        public string Name {
            get {
                return name;
            }

            set {
                name = value;
            }
        }

        private List<Point> points = new List<Point>();

        private StarPatternPoints() {  }
        public StarPatternPoints(string name) {
            this.name = name;
        }

        [Serializable]
        public class Point : IBinarySerializable {
            /// <summary>
            /// Set only by the constructors, so a point never changes between root and non-root.
            /// </summary>
            private bool isRoot;
            private Point next;
            private Point previous;

            public bool IsRoot {
                get {
                    return isRoot;
                }
            }

            public Vector2 Position { get; set; }
            /// <summary>
            /// A point given no predecessor becomes a root. Setting Previous through the property
            /// also sets the predecessor's Next to this point.
            /// </summary>
            public Point(Vector2 position, Point previous = null) {
                Position = position;
                Previous = previous;
                isRoot = previous == null;
            }

            public Point(Vector2 position, bool isRoot) {
                Position = position;
                this.isRoot = isRoot;
            }

            /// <summary>
            /// Walks from Root along next until the chain ends or reaches a root again. A closed
            /// loop A→B→C→A therefore counts 3, not 4.
            /// </summary>
            public int PatternSize {
                get {
                    var next = Root;
                    int size = 1;
                    while (next.next != null && !next.next.isRoot) {
                        size++;
                        next = next.next;
                    }
                    return size;
                }
            }

            public Point Next {
                get {
                    return next;
                }

                // Clears the old successor's back link and points the new one back at this point,
                // so each pair stays linked both ways.
                set {
                    if (next != null)
                        next.previous = null;
                    next = value;
                    if (next != null)
                        next.previous = this;
                }
            }

            public Point Previous {
                get {
                    return previous;
                }

                set {
                    if (previous != null)
                        previous.next = null;
                    previous = value;
                    if (previous != null)
                        previous.next = this;
                }
            }

            /// <summary>
            /// Follows previous links to the flagged root and returns null when the chain ends
            /// without one. On a closed loop the walk stops at the root, so it cannot run forever.
            /// </summary>
            public Point Root {
                get {
                    var root = this;
                    while (!root.IsRoot) {
                        if (root.previous == null) return null;
                        root = root.previous;
                    }
                    return root;
                }
            }


            public Point() {
                isRoot = true;
            }



            /// <summary>
            /// Writes this position and recurses along next, stopping at the end or at a root, so a
            /// closed chain is written once. The outer writer stores the chain's flags and size.
            /// </summary>
            public void WriteBinary(BinaryWriter writer) {
                writer.Write(Position.x);
                writer.Write(Position.y);
                if (next != null && !next.IsRoot) {
                    next.WriteBinary(writer);
                }
            }

            /// <summary>
            /// Reads only the position; the outer ReadBinary sets the links and the root flag.
            /// </summary>
            public void ReadBinary(BinaryReader reader) {
                var x = reader.ReadSingle();
                var y = reader.ReadSingle();
                Position = new Vector2(x, y);
            }
        }

        public void WriteBinary(BinaryWriter writer) {
            var roots = GetPatterns();
            writer.Write(roots.Count);
            for (var i = 0; i < roots.Count; i++) {
                // Only a root that closes its chain has a Previous, so this bool is the closed
                // flag.
                writer.Write(roots[i].Previous != null);
                writer.Write(roots[i].PatternSize);
                roots[i].WriteBinary(writer);
            }
        }

        /// <summary>
        /// Appends to the existing points and never clears them, so reading twice gives both sets.
        /// </summary>
        public void ReadBinary(BinaryReader reader) {
            var rootsCount = reader.ReadInt32();

            for (int rootIterator = 0; rootIterator < rootsCount; rootIterator++) {

                var hasPrevious = reader.ReadBoolean();
                var pointsInRoot = reader.ReadInt32();
                Point[] subpoints = new Point[pointsInRoot];

                for (int j = 0; j < pointsInRoot; ++j) {
                    // The first point of each chain is the root, and each following point is
                    // linked through Next.
                    Point point = new Point(Vector2.zero, j == 0);
                    point.ReadBinary(reader);
                    subpoints[j] = point;
                    if (j > 0) {
                        subpoints[j - 1].Next = point;
                    }
                }

                // A chain is closed only when it has more than one point, so a single point never
                // links to itself.
                if (hasPrevious && subpoints.Length > 1) {
                    subpoints[0].Previous = subpoints[subpoints.Length - 1];
                }
                
                // The points are added in chain order, and StarPattern relies on that order when
                // it draws lines.
                points.AddRange(subpoints);

            }
        }

        public List<Point> GetPatterns() {
            var r = new List<Point>();
            for (int i = 0; i < points.Count; ++i) {
                if (points[i].IsRoot) { r.Add(points[i]); }
            }
            return r;
        }

        public List<Point> AllPoints {
            get {
                return points;
            }
        }

        public int Length {
            get {
                return points.Count;
            }
        }

        public void AddPoint(Point p) {
            points.Add(p);
        }


        /// <summary>
        /// Removes the root and follows Next until the end or the next root, so a closed chain
        /// stops when it comes back to its start.
        /// </summary>
        public void RemovePattern(Point patternRoot) {
            points.Remove(patternRoot);
            Point next = patternRoot.Next;
            while (next != null && !next.IsRoot) {
                points.Remove(next);
                next = next.Next;
            }
        }
    }
}
