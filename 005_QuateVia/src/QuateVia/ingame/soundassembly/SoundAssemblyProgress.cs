/*
 * Holds a player's sound-assembly progress: adaptation phase, correct-answer counts and the pause
 * between sound parts. It converts this to and from a 10-byte binary record: a version byte, a
 * phase byte, correct-in-phase and correct-in-row as 16-bit values, then the pause as a 32-bit
 * integer. BinaryWriter and BinaryReader use little-endian order.
 */
using System.IO;
using System.Text;
using QuateVia.adaptation;
using UnityEngine;

namespace QuateVia.ingame.soundassembly
{
public class SoundAssemblyProgress
{
    const byte BIN_VERSION = 0;
    
    public SoundAssemblyAdaptation.AdaptationPhase currentPhase;
    public int correctAnswersInPhase;
    public int correctAnswersInRow = 0;
    public int pauseMilliseconds = 100;
    
    public void PrintState()
    {
        StringBuilder buf = new StringBuilder();
        buf.Append("<color=yellow>SoundAssembly PROGRESS\n  Current phase: ");
        buf.Append(currentPhase);
        buf.Append(", pause between parts: ");
        buf.Append(pauseMilliseconds);
        buf.Append(" ms");
        buf.AppendFormat(", correct answers, in row: {0}, total during phase: {1}</color>", correctAnswersInRow, correctAnswersInPhase);
        Debug.Log(buf.ToString());
    }
    
    public byte[] SerializeToBytes()
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(BIN_VERSION);
                writer.Write((byte) currentPhase);
                // Counts are cast to short, so values above 32767 do not survive a round trip.
                writer.Write((short) correctAnswersInPhase);
                writer.Write((short) correctAnswersInRow);
                writer.Write(pauseMilliseconds);
            }

            return stream.ToArray();
        }
    }
    
    public void DeserializeFromBytes(byte[] data)
    {
        // Null or empty data leaves the current values untouched.
        if (data == null || data.Length == 0)
            return;
        
        using (MemoryStream stream = new MemoryStream(data))
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // The version byte is read to move past it; the remaining fields are always read
                // in one layout.
                byte version = reader.ReadByte();
                currentPhase = (SoundAssemblyAdaptation.AdaptationPhase) reader.ReadByte();
                correctAnswersInPhase = reader.ReadInt16();
                correctAnswersInRow = reader.ReadInt16();
                pauseMilliseconds = reader.ReadInt32();
                
                // reset a few parameters to avoid odd situations
                correctAnswersInRow = 0;
            }
        }
    }
}
}
