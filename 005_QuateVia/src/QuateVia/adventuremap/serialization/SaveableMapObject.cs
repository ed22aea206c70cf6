/*
 * Saves and restores one map object's runtime state as bytes: its active flag, its transform, a
 * link to its parent map object by ID, and the data of SaveableScript components on it and its
 * children. Loading is split into steps because referenced objects may not exist yet. LoadData
 * restores the object's own fields and keeps the parent ID, local transform and script bytes.
 * After parents are linked, ApplyChildLocalTransform and LoadSaveableScripts apply the rest.
 * Script collection stops at child objects that carry their own SaveableMapObject, since those
 * save themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
    /// <summary>
    /// A single object, which can be serialized to byte array.<br/>
    /// In old C# version there is no support for "new serialization", we write the code here.
    /// </summary>
    [DisallowMultipleComponent]
    [SelectionBase]
    public class SaveableMapObject : IdentifiableMapObject
    {
        /// <summary>
        /// Written as the first byte of each saved object. A newer value on load only produces a
        /// warning.
        /// </summary>
        internal const byte SAVEABLE_OBJ_VERSION = 1;

        /// <summary>
        /// Whether this object is stationary at runtime or not.
        /// </summary>
        [SerializeField]
        [Tooltip("If saveable object is stationary (never moves, rotates or scales) at runtime, we don't save its transform values.")]
        protected bool isStationary;

        /// <summary>
        /// ID of the parent map object read from the save, or 0 when there is none. It is kept so
        /// the parent can be linked once every object is loaded.
        /// </summary>
        public int parentMapObjectID { get; set; }

        public override MapObjectType mapObjectType => MapObjectType.Saveable;

        public virtual byte[] Serialize()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    // Layout: version byte, int32 mapObjectID, then the SaveData section.
                    writer.Write(SAVEABLE_OBJ_VERSION);
                    writer.Write(mapObjectID);
                    SaveData(writer);
                }
                return stream.ToArray();
            }
        }

        public virtual void Deserialize(byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                using (var reader = new BinaryReader(stream))
                {
                    int version = reader.ReadByte();
                    if (version > SAVEABLE_OBJ_VERSION)
                        Debug.LogWarning("Loading newer data version (SaveableMapObject), may not work..");
                    mapObjectID = reader.ReadInt32();
                    LoadData(reader, version);
                }
            }
        }

        protected void SaveData(BinaryWriter writer)
        {
            // SaveData layout: active flag and stationary flag; world position, world rotation and
            // local scale for moving objects; the parent ID; local position and rotation for
            // moving parented objects; finally the script block. A moving parented object with no
            // script data takes 1+1+40+4+28+4 = 78 bytes, and a stationary one without a parent
            // takes 10.
            writer.Write(gameObject.activeSelf);
            writer.Write(isStationary);
            if (!isStationary)
            {
                // We only save the "runtime" data of transform..
                MapSerialization.WriteVector3(writer, transform.position);
                MapSerialization.WriteQuaternion(writer, transform.rotation);
                MapSerialization.WriteVector3(writer, transform.localScale);
            }
            
            // Can't just save objects, since they may or may not be instantiated when this serialization is called..
            int parentID = 0;
            // Only a parent carrying IdentifiableMapObject is recorded. Any other parent, or no
            // parent, is written as 0.
            if (transform.parent != null)
            {
                var parentMap = transform.parent.GetComponent<IdentifiableMapObject>();
                if (parentMap != null)
                {
                    parentID = parentMap.mapObjectID;
                }
            }
            writer.Write(parentID);

            // These can be different from actual position, depending on parent (if any)
            // Only save this on parentable objects (not parents themselves)
            if (parentID != 0 && !isStationary)
            {
                localPos = transform.localPosition;
                localRot = transform.localRotation;
                MapSerialization.WriteVector3(writer, localPos);
                MapSerialization.WriteQuaternion(writer, localRot);
            }

            // Extra serializable scripts
            byte[] extraScriptData = SaveAdditionalScriptData();
            MapSerialization.WriteBytesOrZero(writer, extraScriptData);
        }

        protected void LoadData(BinaryReader reader, int version)
        {
            // Set first in case states are a bit messed up
            gameObject.SetActive(reader.ReadBoolean());
            
            // The stationary flag is taken from the save, not the component, so the reads below
            // follow exactly what was written.
            isStationary = reader.ReadBoolean();
            if (!isStationary)
            {
                // World values are applied now, before reparenting. For a child they are replaced
                // later by ApplyChildLocalTransform.
                transform.position = MapSerialization.ReadVector3(reader);
                transform.rotation = MapSerialization.ReadQuaternion(reader);
                transform.localScale = MapSerialization.ReadVector3(reader);
            }

            // NOTE Parent links are updated later, as they may not exist yet
            parentMapObjectID = reader.ReadInt32();

            // Omitted when parentMapObjectID == 0
            if (parentMapObjectID != 0 && !isStationary)
            {
                localPos = MapSerialization.ReadVector3(reader);
                localRot = MapSerialization.ReadQuaternion(reader);
                // Save for after parents are loaded..
            }

            // The script block is only kept here. Its bytes are applied by LoadSaveableScripts
            // once all objects exist.
            extraScriptDataBytes = MapSerialization.ReadBytesOrNull(reader);
        }

        /// <summary>
        /// Held between LoadData and LoadSaveableScripts, which clears it.
        /// </summary>
        private byte[] extraScriptDataBytes = null;
        private Vector3 localPos;
        private Quaternion localRot;

        /// <summary>
        /// Call after the object has been reattached to its parent map object, since these values
        /// are relative to that parent.
        /// </summary>
        public void ApplyChildLocalTransform()
        {
            if (parentMapObjectID != 0 && !isStationary)
            {
                transform.localPosition = localPos;
                transform.localRotation = localRot;
            }
        }

        /// <summary>
        /// Block layout: a ushort count of scripts that need saving, then for each script its ID,
        /// an int32 length and the bytes (length 0 when empty). Returns null when no script has
        /// anything to save, which WriteBytesOrZero stores as a single zero.
        /// </summary>
        private byte[] SaveAdditionalScriptData()
        {
            List<SaveableScript> saveables = new List<SaveableScript>();
            GetSaveAbleComponents(saveables, gameObject);
            if (saveables == null || saveables.Count <= 0)
                return null;

            int saveCount = 0;
            foreach (var save in saveables)
            {
                if (save != null && save.NeedsToSave())
                {
                    saveCount++;
                }
            }
            if (saveCount <= 0)
            {
                return null;
            }

            HashSet<string> savedSaveIDs = new HashSet<string>(); // Test for duplicates
            using (MemoryStream stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write((ushort)saveCount); // How many scripts to store
                    foreach (var save in saveables)
                    {
                        if (save == null)
                            continue;
                        if (!save.NeedsToSave())
                        {
                            continue;
                        }

                        try
                        {
                            byte[] bytes = save.SerializeBytes();
                            writer.Write(save.ScriptSaveID);
                            // A repeated ID is still written. On load each entry goes to the first
                            // script with that ID, so that script receives both entries in turn
                            // and the other receives none.
                            if (!savedSaveIDs.Contains(save.ScriptSaveID))
                            {
                                savedSaveIDs.Add(save.ScriptSaveID);
                            }
                            else
                            {
                                Debug.LogError("Duplicate saveable script id (" + save.ScriptSaveID + ") in object " + this.gameObject.name);
                            }

                            if (bytes != null && bytes.Length > 0)
                            {
                                writer.Write(bytes.Length);
                                writer.Write(bytes);
                            }
                            else
                            {
                                writer.Write(0);
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError("Error while serializing script '" + save.ScriptSaveID +"': " + ex.Message);
                            Debug.LogException(ex);
                            // Rethrowing aborts saving this whole object rather than writing a
                            // partial block.
                            throw ex;
                        }
                    }
                    if (stream.Length > 0)
                    {
                        return stream.ToArray();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the object and all its children, active or not, depth first. A child with its own
        /// SaveableMapObject is skipped along with its subtree, since it saves itself.
        /// </summary>
        private void GetSaveAbleComponents(List<SaveableScript> list, GameObject o)
        {
            // Do not save child objects, as they may not be instantiated friend
            var childSaveObject = o.GetComponent<SaveableMapObject>();
            if (childSaveObject != null && childSaveObject != this)
            {
                return;
            }
            var comps = o.GetComponents<SaveableScript>();
            list.AddRange(comps);
            Transform t = o.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                GetSaveAbleComponents(list, t.GetChild(i).gameObject);
            }
        }

        
        /// <summary>
        /// Second and later calls do nothing, as the bytes are released after the first.
        /// </summary>
        internal void LoadSaveableScripts()
        {
            LoadAdditionalScriptData(extraScriptDataBytes);
            // Releave references to byte array, they don't need to be there anymore...
            extraScriptDataBytes = null;
        }

        private void LoadAdditionalScriptData(byte[] bytes)
        { 
            // A null block, which is how the zero length from WriteBytesOrZero reads back, means
            // nothing was saved for the scripts, so they keep their current state.
            if (bytes == null || bytes.Length == 0)
                return;
            List<SaveableScript> saveables = new List<SaveableScript>();
            GetSaveAbleComponents(saveables, gameObject);
            if (saveables == null || saveables.Count <= 0)
                return; // Data mismatch..

            using (MemoryStream stream = new MemoryStream(bytes))
            {
                using (var reader = new BinaryReader(stream))
                {
                    int count = reader.ReadUInt16();
                    for (int i = 0; i < count; ++i)
                    {
                        string saveID = reader.ReadString();
                        int bytesLen = reader.ReadInt32();
                        byte[] scriptBytes = null;
                        // Entries of length 0 have no bytes to read and are skipped. Scripts
                        // absent from the data are left untouched.
                        if (bytesLen > 0)
                        {
                            // The bytes are read before searching, so an entry for a missing
                            // script is still consumed and the next entry stays aligned. The
                            // warning appears only in debug builds.
                            scriptBytes = reader.ReadBytes(bytesLen);
                            bool foundScript = false;
                            foreach (var saveScript in saveables)
                            {
                                if (saveScript == null)
                                    continue;
                                if (saveID.Equals(saveScript.ScriptSaveID))
                                {
                                    saveScript.DeserializeBytes(scriptBytes);
                                    foundScript = true;
                                    break;
                                }
                            }
                            if (!foundScript && Game.IsDebugBuild)
                            {
                                Debug.LogWarning("Could not find saveable script with ID '" + saveID + "', while deserializing " + this.gameObject.name);
                            }
                        }
                    }
                }
            }
        }
    }
}
