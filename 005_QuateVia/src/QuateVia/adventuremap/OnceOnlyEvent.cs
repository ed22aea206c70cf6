/*
 * Invokes its UnityEvent at most once and saves whether it has fired, so a spent event stays spent
 * after reload.
 */
using System;
using QuateVia.adventuremap.serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuateVia.adventuremap
{
    public class OnceOnlyEvent : SaveableScript
    {
        public UnityEvent callEvent = new UnityEvent();

        private bool called;

        public void Call()
        {
            // Later calls return here; only DeserializeBytes can reset the flag.
            if (called) return;
            called = true;
            callEvent.Invoke();
        }

        public override byte[] SerializeBytes()
        {
            using (var stream = new System.IO.MemoryStream())
            using (var writer = new System.IO.BinaryWriter(stream))
            {
                // Layout: a four-byte version, then the called flag, five bytes in all.
                writer.Write(0); // Version 
                writer.Write(called);
                return stream.ToArray();
            }
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            using (var stream = new System.IO.MemoryStream(bytes))
            using (var reader = new System.IO.BinaryReader(stream))
            {
                // Short or corrupt data is logged and leaves called at its previous value rather
                // than failing the load.
                try
                {
                    reader.ReadInt32(); // Version skip
                    called = reader.ReadBoolean();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }
}
