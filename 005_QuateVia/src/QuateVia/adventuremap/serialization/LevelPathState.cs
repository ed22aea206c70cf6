/*
 * Records which routes between map levels have been opened, as pairs of endpoint IDs, and stores
 * them in the map save as one saveable script. After loading, it immediately makes those routes
 * walkable on the current map's navmesh. Recoloring them is a separate call to ColorFinishedPaths.
 * Nothing is saved while the list is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
    /// <summary>
    /// This stores which paths have been generated already
    /// </summary>
    public class LevelPathState : SaveableScript
    {
        /// <summary>
        /// Pairs are kept in the order added as (fromID, toID). AddFinishedPath does not check for
        /// repeats, so the same route can appear twice.
        /// </summary>
        private List<Tuple<int, int>> generatedLevelPaths = new List<Tuple<int, int>>();

        public override bool NeedsToSave()
        {
            return generatedLevelPaths.Count > 0;
        }

        public void AddFinishedPath(MapPath path)
        {
            generatedLevelPaths.Add(new Tuple<int, int>(path.fromID, path.toID));
        }

        /// <summary>
        /// Matching ignores direction: a stored (3, 7) also matches a path from 7 to 3.
        /// </summary>
        public bool HasFinishedPath(MapPath path)
        {
            foreach (var id in generatedLevelPaths)
            {
                if ((id.First == path.fromID && id.Second == path.toID) ||
                    (id.First == path.toID && id.Second == path.fromID))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Routes missing from the map's path manager, or without a navMeshModifier, are skipped.
        /// </summary>
        public void UnblockFinishedPaths(AdventureMap map)
        {
            foreach (var pathIDs in generatedLevelPaths)
            {
                MapPath path = map.PathManager.GetPathBetween(pathIDs.First, pathIDs.Second);
                if (path != null && path.navMeshModifier != null)
                {
                    path.SetNavMeshWalkable();
                }
            }
        }


        public void ColorFinishedPaths(AdventureMap map, Color openColor)
        {
            foreach (var pathIDs in generatedLevelPaths)
            {
                MapPath path = map.PathManager.GetPathBetween(pathIDs.First, pathIDs.Second);
                if (path != null)
                {
                    path.SetRuntimePathColor(openColor);
                }
            }
        }


        public override byte[] SerializeBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    // Layout: a ushort count, then two int32 values per pair. Two routes take 2 +
                    // 2 × 8 = 18 bytes.
                    writer.Write((ushort)generatedLevelPaths.Count);
                    for (int i = 0; i < generatedLevelPaths.Count; ++i)
                    {
                        var t = generatedLevelPaths[i];
                        writer.Write(t.First);
                        writer.Write(t.Second);
                    }
                }
                return stream.ToArray();
            }
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            // Clearing first makes the loaded list replace, not extend, what is in memory.
            generatedLevelPaths.Clear();
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                using (var reader = new BinaryReader(stream))
                {
                    int numPaths = reader.ReadUInt16();
                    for (int i = 0; i < numPaths; ++i)
                    {
                        int from = reader.ReadInt32();
                        int to = reader.ReadInt32();
                        generatedLevelPaths.Add(new Tuple<int, int>(from, to));
                    }
                }
                // Runs against AdventureMap.Instance, so the map must exist when the save is
                // loaded.
                UnblockFinishedPaths(AdventureMap.Instance);
            }
        }
    }
}
