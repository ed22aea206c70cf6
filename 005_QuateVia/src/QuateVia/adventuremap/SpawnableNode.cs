/*
 * Stores the ID of the spawner that created this map object as four little-endian bytes, and asks
 * to be saved only when that ID is non-zero.
 */
using System;
using QuateVia.adventuremap.serialization;
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class SpawnableNode : SaveableScript
    {
        public int SpawnerObjectID { get; set; }
        public override bool NeedsToSave()
        {
            return SpawnerObjectID != 0;
        }
        public override byte[] SerializeBytes()
        {
            var bytes = BitConverter.GetBytes(SpawnerObjectID);
            // Byte order is fixed to little-endian so saved bytes read back alike on any platform.
            if(!BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return bytes;
        }
        public override void DeserializeBytes(byte[] bytes)
        {
            if(!BitConverter.IsLittleEndian) Array.Reverse(bytes);
            SpawnerObjectID = BitConverter.ToInt32(bytes, 0);
        }
    }
}
