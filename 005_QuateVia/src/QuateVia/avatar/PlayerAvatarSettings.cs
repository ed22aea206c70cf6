/*
 * Holds one player's avatar appearance in a single protobuf object and exposes each field as a
 * property whose setter marks the data changed and, for gender and colours, raises a listener
 * event. Loading and saving use a per-player file from GetFile, and one static lock keeps file
 * reads, writes and deletes from overlapping. Serialize and Deserialize turn the whole protobuf
 * object into bytes and back. SaveToDisk writes the bytes it is given, or deletes the file when
 * they are empty. Equipped clothes are item IDs in a list inside the same protobuf object, so they
 * are stored with everything else.
 */
using QuateVia.files;
using QuateVia.GraphoTools.serialization;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia.avatar
{
	/// <summary>
	/// Contains the finalized customizations of the player's avatar <see cref="PlayerAvatar"/>.
	/// Abstracted by <see cref="IAvatarCustomization"/>.
	/// </summary>
	[Serializable]
	public class PlayerAvatarSettings: ChangeablePlayerData, IAvatarCustomization
	{
		public const short VERSION = 2;
		public const string FILE_NAME = "avatarsettings.proto";
		/// <summary>
		/// Static, so one lock covers every instance: loading one player's file waits while another
		/// player's file is being saved.
		/// </summary>
		private static object avatarFileLock = new object();

		#region FIELDS
		/// <summary>
		/// All state lives here; Deserialize replaces the whole object, so nothing should keep a
		/// reference to the old one.
		/// </summary>
		private ProtoAvatarSettings protoData = new ProtoAvatarSettings();
		#endregion

		#region PROPERTIES
		/// <summary>
		/// Writes under the same protoData lock that Serialize takes. Unlike the other setters, it
		/// never calls Changed.
		/// </summary>
		public override long PlayerID { get { return protoData.playerID; } set { if (value != protoData.playerID) lock (protoData) { protoData.playerID = value; } } }

		/// <summary>
		/// The value is compared first, so assigning the current gender neither marks a change nor
		/// fires the event. It is the only setter using Normal importance; the rest use
		/// DoesNotTriggerSaveToServer.
		/// </summary>
		public Gender               Gender                  { get { return (Gender)protoData.gender; }           set { var genderValue = (byte)value; if (genderValue != protoData.gender) { protoData.gender = genderValue; Changed(DataChangeImportance.Normal); CallOnGenderChange(); } } }

		/// <summary>
		/// No equality check here or in the setters below: assigning the same ID still marks a
		/// change and fires the colour event.
		/// </summary>
		public int                  HairColorPrefabID       { get { return protoData.hairColorPrefabID; }       set { protoData.hairColorPrefabID = value; Changed(DataChangeImportance.DoesNotTriggerSaveToServer); CallOnColorChange(); } }
		/// <summary>
		/// Falls back to the first default hair colour ID, which AvatarColors.GetHairColor receives
		/// as its second argument.
		/// </summary>
		public Color				HairColor				{ get { return AvatarColors.GetHairColor(HairColorPrefabID, AvatarColors.DEFAULT_HAIR_COLOR_IDS[0]); } }

		public int					DefaultHairPrefabID		{ get { return protoData.defaultHairPrefabID; }		set { protoData.defaultHairPrefabID = value; Changed(DataChangeImportance.DoesNotTriggerSaveToServer); } }

		/// <summary>
		/// Stored as a packed ARGB integer. Casting between uint and int keeps the same 32 bits, so
		/// an opaque colour (alpha byte 255) is stored as a negative int and comes back unchanged.
		/// </summary>
		public Color                SkinColor               { get { return ColorExtensions.ARGBUIntToColor((uint)protoData.skinColor); } set { protoData.skinColor = (int)ColorExtensions.ColorToARGBUInt(value); Changed(DataChangeImportance.DoesNotTriggerSaveToServer); CallOnColorChange(); } }

		public int					NewSkinColorPrefabID	{ get { return protoData.newAvatarSkinColorPrefabID; } set { protoData.newAvatarSkinColorPrefabID = value; Changed(DataChangeImportance.DoesNotTriggerSaveToServer); CallOnColorChange(); } }
					
		public int                  EyeColorPrefabID        { get { return protoData.eyeColorPrefabID; }        set { protoData.eyeColorPrefabID = value; Changed(DataChangeImportance.DoesNotTriggerSaveToServer); CallOnColorChange(); } }
		public Color				EyeColor				{ get { return AvatarColors.GetColor(EyeColorPrefabID, AvatarColors.DEFAULT_EYE_COLOR_IDS[0]); } }

		public int                  ClothesColorPrefabID    { get { return protoData.clothesColorPrefabID; }    set { protoData.clothesColorPrefabID = value; Changed(DataChangeImportance.DoesNotTriggerSaveToServer); CallOnColorChange(); } }
		public Color				ClothesColor			{ get { return AvatarColors.GetColor(ClothesColorPrefabID, AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[0]); } }
		
		public int                  PantsColorPrefabID      { get { return protoData.pantsColorPrefabID; }      set { protoData.pantsColorPrefabID = value; Changed(DataChangeImportance.DoesNotTriggerSaveToServer); CallOnColorChange(); } }
		public Color				PantsColor				{ get { return AvatarColors.GetColor(PantsColorPrefabID, AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[0]); } }

		public int                  HatColorPrefabID        { get { return protoData.hatColorPrefabID; }        set { protoData.hatColorPrefabID = value; Changed(DataChangeImportance.DoesNotTriggerSaveToServer); CallOnColorChange(); } }
		public Color				HatColor				{ get { return AvatarColors.GetColor(HatColorPrefabID, AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[0]); } }

		public int                  ShoeColorPrefabID       { get { return protoData.shoeColorPrefabID; }       set { protoData.shoeColorPrefabID = value; Changed(DataChangeImportance.DoesNotTriggerSaveToServer); CallOnColorChange(); } }
		public Color				ShoeColor				{ get { return AvatarColors.GetColor(ShoeColorPrefabID, AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[0]); } }

		/// <summary>
		/// Returns the list held by protoData itself, not a copy. It is null until EquipItem first
		/// creates it.
		/// </summary>
		public 		 List<int>	    GetEquippedItems()		{ return protoData.equippedItems; }
		
		/// <summary>
		/// The model enums are stored as single bytes, so their values must fit in 0 to 255.
		/// </summary>
		public HeadModel HeadModel { get { return (HeadModel)protoData.newAvatarHeadModel; } set { protoData.newAvatarHeadModel = (byte)value; Changed(DataChangeImportance.DoesNotTriggerSaveToServer); } }
		public EarModel EarsModel { get { return (EarModel)protoData.newAvatarEarModel; } set { protoData.newAvatarEarModel = (byte)value; Changed(DataChangeImportance.DoesNotTriggerSaveToServer); } }
		public EyeBrowModel EyeBrowsModel { get { return (EyeBrowModel)protoData.newAvatarBrowModel; } set { protoData.newAvatarBrowModel = (byte)value; Changed(DataChangeImportance.DoesNotTriggerSaveToServer); } }
		#endregion

		/// <summary>
		/// Constructor for serializer.
		/// </summary>
		public PlayerAvatarSettings() { }

		public override string ToString()
		{
			return $"[PlayerAvatarSettings: PlayerID={PlayerID}, Gender={Gender}, HairColorPrefabID={HairColorPrefabID}, SkinColor={SkinColor}, ClothesColorPrefabID={ClothesColorPrefabID}, PantsColorPrefabID={PantsColorPrefabID}, EquippedItems={GetEquippedItems().ListToString(",")}, EyeColorPrefabID={EyeColorPrefabID}, Head={HeadModel}, Ears={EarsModel}, Brows={EyeBrowsModel}, DefaultHairPrefabID={DefaultHairPrefabID}]";
		}

		/// <summary>
		/// Writes the protobuf fields directly, so building an instance marks no change and fires
		/// no events.
		/// </summary>
		public PlayerAvatarSettings(long playerID, Gender gender = Gender.boy): this()
		{
			protoData.playerID = playerID;
			protoData.gender = (byte)gender;
		}

		#region LOADING & SAVING
		/// <summary>
		/// Loads the player's avatar settings from disk.
		/// For player ID 0 returns the default settings.
		/// </summary>
		/// <param name="playerID">ID of the player whose settings will be loaded.</param>
		/// <returns></returns>
		public static PlayerAvatarSettings LoadFromFile(long playerID)
		{
			// Player ID 0 never touches disk and always gets fresh default settings rather than
			// null.
			if (playerID == 0)
				return new PlayerAvatarSettings(playerID);

			return LoadFromFile(GetFile(playerID));
		}

		/// <summary>
		/// Returns null when the file is missing, empty or cannot be read or parsed; the exception
		/// is logged, not thrown.
		/// </summary>
		public static PlayerAvatarSettings LoadFromFile(FileInfo file)
		{
			if (file.Exists && file.Length > 0)
			{
				try
				{
					byte[] bytes = null;
					// Only the file read is locked; parsing the bytes happens outside the lock.
					lock (avatarFileLock)
					{
						bytes = FileOperations.ReadBinaryFileBytesAuto(file);
					}

					// The parameterless constructor leaves default data that Deserialize then
					// replaces.
					var saves = new PlayerAvatarSettings();
					saves.Deserialize(bytes);
					return saves;
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			return null;
		}

		/// <summary>
		/// Saves the data of this object to disk.
		/// </summary>
		public override void SaveToDisk(byte[] bytes)
		{
			try
			{
				// The target file is chosen from the player ID at save time, so changing PlayerID
				// redirects later saves.
				var file = GetFile(protoData.playerID);

				lock (avatarFileLock)
				{
					// Null or empty bytes mean the file should be removed rather than written.
					// Refresh updates the cached Exists state of the FileInfo after the delete.
					if (bytes == null || bytes.Length == 0)
					{
						if (file.Exists)
						{
							file.Delete();
							file.Refresh();
						}
					}
					else
					{
						FileOperations.WriteBinaryFileAuto(bytes, file, FileOperations.DefaultFileFlags);
					}
				}
			}
			catch (DiskFullException e)
			{
				// If the disk-full case was already handled it is only logged as a warning;
				// otherwise it is logged and the disk space warning is shown.
				if (e.handled)
				{
					Debug.LogWarning("Disk full - failed to save player avatar settings");
				}
				else
				{
					Debug.LogException(e);
					Ekapeli.EkapeliInstance.DiskSpaceWarning();
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Null or empty bytes keep the current data. If the deserializer yields null, the data
		/// falls back to a new default object, so protoData is never left null.
		/// </summary>
		public void Deserialize(byte[] bytes)
		{
			if (bytes != null && bytes.Length > 0)
			{
				protoData = ProtoSerializer.DeserializeProtoObject<ProtoAvatarSettings>(bytes);
			}

			if (protoData == null)
				protoData = new ProtoAvatarSettings();

		}

		public override byte[] Serialize()
		{
			// Takes the same lock as PlayerID and the equipped-item changes, so the list cannot
			// change while it is being written out.
			lock (protoData)
			{
				return ProtoSerializer.SerializeProtoObject(protoData);
			}
		}
		#endregion

		#region CLOTHES STORAGE
		/// <summary>
		/// A missing list means nothing is equipped. Remove drops only the first matching ID.
		/// Changed is called even when the item was not in the list.
		/// </summary>
		internal void UnEquipItem(int itemID)
		{
			if (protoData.equippedItems == null)
				return;

			lock (protoData)
			{
				protoData.equippedItems.Remove(itemID);
			}
			Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
		}

		/// <summary>
		/// Creates the list on first use. Duplicates are refused, and Changed runs only when an ID
		/// was actually added.
		/// </summary>
		internal void EquipItem(int itemID)
		{
			if (protoData.equippedItems == null)
			{
				protoData.equippedItems = new List<int>();
			}

			if (!protoData.equippedItems.Contains(itemID))
			{
				lock (protoData)
				{
					protoData.equippedItems.Add(itemID);
				}
				Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
			}
		}

		/// <summary>
		/// False when the list has not been created yet.
		/// </summary>
		internal bool IsEquipped(int itemID)
		{
			return protoData.equippedItems != null && protoData.equippedItems.Contains(itemID);
		}
		#endregion

		public GraphoSerializableID GetSerializableID() { return GraphoSerializableID.AvatarSettings; }

		#region Avatar settings changed events
		/// <summary>
		/// The Avatar's gender has changed listeners.
		/// </summary>
		public event BaseAvatar.AvatarChangedListener genderChangedListener;
		/// <summary>
		/// Notifies the Avatar's gender has changed listeners.
		/// </summary>
		protected void CallOnGenderChange() { if (genderChangedListener != null) genderChangedListener(true); }
		
		/// <summary>
		/// The Avatar's colors have changed listeners.
		/// </summary>
		public event BaseAvatar.AvatarChangedListener colorChangedListener;
		/// <summary>
		/// Notifies the Avatar colors have changed listeners.
		/// </summary>
		protected void CallOnColorChange() { if (colorChangedListener != null) colorChangedListener(true); }


		#endregion Avatar settings changed events

		/// <summary>
		/// The path is resolved per player by DataStorage, using FILE_NAME as the file name.
		/// </summary>
		public static FileInfo GetFile(long playerID)
		{
			return DataStorage.Instance.GetPlayerGameFile(playerID, FILE_NAME);
		}
	}
}
