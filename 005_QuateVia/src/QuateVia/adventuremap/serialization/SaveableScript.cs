/*
 * Base for components whose state is stored in the save of the SaveableMapObject above them in the
 * hierarchy. The owner asks NeedsToSave, calls SerializeBytes while saving, and on load passes the
 * stored bytes back to DeserializeBytes by matching ScriptSaveID.
 */
using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
    /// <summary>
    /// This base class is for all components, which can save/load persistent data from a single byte array into adventure map saves.
    /// You need to implement a few things to use this.
    /// Remember to keep the version number handling up to date, as obsolete data can't be read otherwise!
    /// </summary>
    public abstract class SaveableScript : MonoBehaviour
    {
        /// <summary>
        /// Key that matches saved bytes to this script. It must be unique among scripts saved by
        /// the same SaveableMapObject, or data lands on the wrong one.
        /// </summary>
        [SerializeField]
        protected string scriptSaveID;
        public string ScriptSaveID => scriptSaveID;

        /// <summary>
        /// Called when SaveableMapObject is saving..<br/>
        /// Example:
        /// 
        /// using (MemoryStream stream = new MemoryStream())
        /// {
        ///     using (var writer = new BinaryWriter(stream))
        ///     {
        ///         writer.Write(VERSION);
        ///         SaveData(writer); <-- Write your data down in custom way..
        ///     }
        ///     return stream.ToArray();
        /// }
        /// </summary>
        public abstract byte[] SerializeBytes();

        /// <summary>
        /// Called when SaveableMapObject is loading data, read the previously saved data from the byte array<br/>
        /// Example:
        /// 
        /// using (MemoryStream stream = new MemoryStream(bytes))
        /// {
        ///     using (var reader = new BinaryReader(stream))
        ///     {
        ///         int version = reader.ReadInt32();
        ///         LoadData(reader);
        ///     }
        /// }
        /// </summary>
        public abstract void DeserializeBytes(byte[] bytes);

        /// <summary>
        /// Whether or not this object has data to save.
        /// </summary>
        public virtual bool NeedsToSave()
        {
            // Saved by default. An override returning false leaves the script out of the save, and
            // DeserializeBytes is then not called on load, so its current state stays.
            return true;
        }
    }

}
