/*
 * Encodes and decodes saved user records as protocol buffer messages using protobuf-net's
 * low-level writer and reader, with one Write and one Read overload per record type. A save holds
 * users both in a list and in a dictionary keyed by a long, and each user nests a list of
 * group-rights records. Writing and reading therefore descend from save to user to rights through
 * nested, length-prefixed sub-items. Writers emit fields in ascending number order. Readers loop
 * over field headers in any order, create the target object on the first field seen, and skip
 * numbers they do not know.
 */
using QuateVia.Protobuf.User;
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;

public sealed partial class SaveDataSerializer : TypeModel
{
  /// <summary>
  /// Writes one user as fields 1 to 15. Fields 1, 5 and 8 are always written, even when zero.
  /// Strings and lists are written only when non-null. Fields 12, 14 and 15 are written only when
  /// non-zero. When called from the save writer, the user is wrapped in a field-3 sub-item.
  /// </summary>
  private static void Write(ProtoUser protoUser, ProtoWriter writer)
  {
    // A null protoUser throws here at GetType. A derived type is rejected because only ProtoUser's
    // own fields would be written.
    if (((object) protoUser).GetType() != typeof (ProtoUser))
      TypeModel.ThrowUnexpectedSubtype(typeof (ProtoUser), ((object) protoUser).GetType());
    long userId = protoUser.userID;
    // A field header is the tag (field << 3) | wire type, so a user id of 5 becomes the bytes 0x08
    // 0x05.
    ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
    ProtoWriter.WriteInt64(userId, writer);
    string userName = protoUser.userName;
    if (userName != null)
    {
      ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
      ProtoWriter.WriteString(userName, writer);
    }
    string passwordHash = protoUser.passwordHash;
    if (passwordHash != null)
    {
      ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
      ProtoWriter.WriteString(passwordHash, writer);
    }
    string refreshToken = protoUser.refreshToken;
    if (refreshToken != null)
    {
      ProtoWriter.WriteFieldHeader(4, WireType.String, writer);
      ProtoWriter.WriteString(refreshToken, writer);
    }
    byte userType = protoUser.userType;
    ProtoWriter.WriteFieldHeader(5, WireType.Variant, writer);
    ProtoWriter.WriteByte(userType, writer);
    // Each id is written unpacked, as its own varint with a repeated field-6 header. An empty list
    // writes nothing and reads back as no change.
    List<long> playerIds = protoUser.playerIDs;
    if (playerIds != null)
    {
      foreach (long num6 in playerIds)
      {
        ProtoWriter.WriteFieldHeader(6, WireType.Variant, writer);
        ProtoWriter.WriteInt64(num6, writer);
      }
    }
    List<long> gameIds = protoUser.gameIDs;
    if (gameIds != null)
    {
      foreach (long num6 in gameIds)
      {
        ProtoWriter.WriteFieldHeader(7, WireType.Variant, writer);
        ProtoWriter.WriteInt64(num6, writer);
      }
    }
    long timeStamp = protoUser.timeStamp;
    ProtoWriter.WriteFieldHeader(8, WireType.Variant, writer);
    ProtoWriter.WriteInt64(timeStamp, writer);
    List<string> playerGroupNames = protoUser.playerGroupNames;
    if (playerGroupNames != null)
    {
      foreach (string str in playerGroupNames)
      {
        ProtoWriter.WriteFieldHeader(9, WireType.String, writer);
        ProtoWriter.WriteString(str, writer);
      }
    }
    string deviceName = protoUser.deviceName;
    if (deviceName != null)
    {
      ProtoWriter.WriteFieldHeader(10, WireType.String, writer);
      ProtoWriter.WriteString(deviceName, writer);
    }
    string groupName = protoUser.currentPlayerGroupName;
    if (groupName != null)
    {
      ProtoWriter.WriteFieldHeader(11, WireType.String, writer);
      ProtoWriter.WriteString(groupName, writer);
    }
    // Zero is treated as absent for fields 12, 14 and 15. For example, a current group id of 0
    // writes no bytes, and the reader then leaves whatever the new object was constructed with.
    long currentPlayerGroupId = protoUser.currentPlayerGroupID;
    if (currentPlayerGroupId != 0L)
    {
      ProtoWriter.WriteFieldHeader(12, WireType.Variant, writer);
      ProtoWriter.WriteInt64(currentPlayerGroupId, writer);
    }
    List<ProtoPlayerGroupRights> groupUserRights = protoUser.playerGroupRights;
    if (groupUserRights != null)
    {
      foreach (ProtoPlayerGroupRights value in groupUserRights)
      {
        // Each rights record is length-prefixed: first the header 0x6A, which is (13 << 3) | 2,
        // then a sub-item whose length StartSubItem and EndSubItem fill in around the nested
        // Write.
        ProtoWriter.WriteFieldHeader(13, WireType.String, writer);
        SubItemToken token = ProtoWriter.StartSubItem(value, writer);
        Write(value, writer);
        ProtoWriter.EndSubItem(token, writer);
      }
    }
    long defaultGroupId = protoUser.defaultGroupID;
    if (defaultGroupId != 0L)
    {
      ProtoWriter.WriteFieldHeader(14, WireType.Variant, writer);
      ProtoWriter.WriteInt64(defaultGroupId, writer);
    }
    // The early return only skips a zero archived group id. Because this is the last field,
    // nothing after it is lost.
    long archivedGroupId = protoUser.archivedGroupID;
    if (archivedGroupId == 0L)
      return;
    ProtoWriter.WriteFieldHeader(15, WireType.Variant, writer);
    ProtoWriter.WriteInt64(archivedGroupId, writer);
  }

  /// <summary>
  /// Reads fields until ReadFieldHeader returns 0 at the end of the current message or sub-item.
  /// Passing a non-null instance merges into it: scalars are overwritten and list entries are
  /// appended to the existing lists.
  /// </summary>
  private static ProtoUser Read(ProtoUser instance, ProtoReader reader)
  {
    int num;
    // Field order in the input does not matter. If a scalar field occurs more than once, each
    // occurrence overwrites the last, so the final one wins.
    while ((num = reader.ReadFieldHeader()) > 0)
    {
      switch (num)
      {
        case 1:
          // The object is created lazily on the first field and registered with NoteObject so the
          // reader's reference tracking sees it. Every case repeats this because any field can
          // arrive first.
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject((object) instance, reader);
          }
          instance.userID = reader.ReadInt64();
          continue;
        case 2:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject((object) instance, reader);
          }
          string str1 = reader.ReadString();
          // A null string leaves the existing value untouched rather than clearing it.
          if (str1 == null)
            continue;
          instance.userName = str1;
          continue;
        case 3:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject((object) instance, reader);
          }
          string str2 = reader.ReadString();
          if (str2 == null)
            continue;
          instance.passwordHash = str2;
          continue;
        case 4:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject((object) instance, reader);
          }
          string str3 = reader.ReadString();
          if (str3 == null)
            continue;
          instance.refreshToken = str3;
          continue;
        case 5:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject((object) instance, reader);
          }
          instance.userType = reader.ReadByte();
          continue;
        case 6:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject((object) instance, reader);
          }
          // The original list reference is kept so the code can tell afterwards whether a new list
          // was created and must be assigned back.
          List<long> playerIds1 = instance.playerIDs;
          List<long> playerIds2 = playerIds1;
          if (playerIds1 == null)
            playerIds1 = new List<long>();
          // Both encodings are accepted. In the unpacked form each id has its own header, and
          // TryReadFieldHeader keeps consuming field-6 headers that follow directly. In the packed
          // form (wire type String, header 0x32), one length-delimited block holds varints until
          // HasSubValue reports that the block has ended.
          if (reader.WireType != WireType.String)
          {
            int field = reader.FieldNumber;
            do
            {
              playerIds1.Add(reader.ReadInt64());
            }
            while (reader.TryReadFieldHeader(field));
          }
          else
          {
            SubItemToken token = ProtoReader.StartSubItem(reader);
            while (ProtoReader.HasSubValue(WireType.Variant, reader))
              playerIds1.Add(reader.ReadInt64());
            ProtoReader.EndSubItem(token, reader);
          }
          // Only a freshly created list is assigned back. If the existing list was appended to in
          // place, the property already holds it.
          List<long> list1 = playerIds2 == playerIds1 ? (List<long>) null : playerIds1;
          if (list1 == null)
            continue;
          instance.playerIDs = list1;
          continue;
        case 7:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject((object) instance, reader);
          }
          List<long> gameIds1 = instance.gameIDs;
          List<long> gameIds2 = gameIds1;
          if (gameIds1 == null)
            gameIds1 = new List<long>();
          if (reader.WireType != WireType.String)
          {
            int field = reader.FieldNumber;
            do
            {
              gameIds1.Add(reader.ReadInt64());
            }
            while (reader.TryReadFieldHeader(field));
          }
          else
          {
            SubItemToken token = ProtoReader.StartSubItem(reader);
            while (ProtoReader.HasSubValue(WireType.Variant, reader))
              gameIds1.Add(reader.ReadInt64());
            ProtoReader.EndSubItem(token, reader);
          }
          List<long> list2 = gameIds2 == gameIds1 ? (List<long>) null : gameIds1;
          if (list2 == null)
            continue;
          instance.gameIDs = list2;
          continue;
        case 8:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject((object) instance, reader);
          }
          instance.timeStamp = reader.ReadInt64();
          continue;
        case 9:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject((object) instance, reader);
          }
          List<string> groupNames1 = instance.playerGroupNames;
          List<string> groupNames2 = groupNames1;
          if (groupNames1 == null)
            groupNames1 = new List<string>();
          // Strings cannot be packed, so only the repeated-header form is read. A field-9 entry
          // that appears later, after other fields, is appended on a later pass through this case.
          int field1 = reader.FieldNumber;
          do
          {
            groupNames1.Add(reader.ReadString());
          }
          while (reader.TryReadFieldHeader(field1));
          List<string> list3 = groupNames2 == groupNames1 ? (List<string>) null : groupNames1;
          if (list3 == null)
            continue;
          instance.playerGroupNames = list3;
          continue;
        case 10:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject((object) instance, reader);
          }
          string str4 = reader.ReadString();
          if (str4 == null)
            continue;
          instance.deviceName = str4;
          continue;
        case 11:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject((object) instance, reader);
          }
          string str5 = reader.ReadString();
          if (str5 == null)
            continue;
          instance.currentPlayerGroupName = str5;
          continue;
        case 12:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject((object) instance, reader);
          }
          instance.currentPlayerGroupID = reader.ReadInt64();
          continue;
        case 13:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject((object) instance, reader);
          }
          List<ProtoPlayerGroupRights> groupUserRights1 = instance.playerGroupRights;
          List<ProtoPlayerGroupRights> groupUserRights2 = groupUserRights1;
          if (groupUserRights1 == null)
            groupUserRights1 = new List<ProtoPlayerGroupRights>();
          int field2 = reader.FieldNumber;
          do
          {
            List<ProtoPlayerGroupRights> protoPlayerGroupRightsList = groupUserRights1;
            SubItemToken token = ProtoReader.StartSubItem(reader);
            // Each rights record starts from null, so a new object is made for every entry even if
            // the list already held records.
            ProtoPlayerGroupRights playerGroupRights = Read((ProtoPlayerGroupRights) null, reader);
            ProtoReader.EndSubItem(token, reader);
            protoPlayerGroupRightsList.Add(playerGroupRights);
          }
          while (reader.TryReadFieldHeader(field2));
          List<ProtoPlayerGroupRights> list4 = groupUserRights2 == groupUserRights1 ? (List<ProtoPlayerGroupRights>) null : groupUserRights1;
          if (list4 == null)
            continue;
          instance.playerGroupRights = list4;
          continue;
        case 14:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject((object) instance, reader);
          }
          instance.defaultGroupID = reader.ReadInt64();
          continue;
        case 15:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject((object) instance, reader);
          }
          instance.archivedGroupID = reader.ReadInt64();
          continue;
        default:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject((object) instance, reader);
          }
          // Unknown field numbers are skipped, so their data is dropped if the user is written
          // back.
          reader.SkipField();
          continue;
      }
    }
    // An empty message still yields a new ProtoUser with its constructor defaults, so the result
    // is never null.
    if (instance == null)
    {
      instance = new ProtoUser();
      ProtoReader.NoteObject((object) instance, reader);
    }
    return instance;
  }

  /// <summary>
  /// Writes the save. Field 1 holds the saved user id and is written only when non-zero. Field 2
  /// holds one nested item per dictionary entry, and field 3 one nested item per user in the list.
  /// The two collections are written independently of each other.
  /// </summary>
  private static void Write(ProtoUsersSave protoUsersSave, ProtoWriter writer)
  {
    if (((object) protoUsersSave).GetType() != typeof (ProtoUsersSave))
      TypeModel.ThrowUnexpectedSubtype(typeof (ProtoUsersSave), ((object) protoUsersSave).GetType());
    long savedUserId = protoUsersSave.savedUserID;
    if (savedUserId != 0L)
    {
      ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
      ProtoWriter.WriteInt64(savedUserId, writer);
    }
    Dictionary<long, ProtoUser> usersOld = protoUsersSave.usersOld;
    if (usersOld != null)
    {
      foreach (KeyValuePair<long, ProtoUser> keyValuePair in usersOld)
      {
        ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
        // Each dictionary entry is passed to the key/value overload inside its own length-prefixed
        // field-2 sub-item.
        SubItemToken token = ProtoWriter.StartSubItem((object) null, writer);
        Write(keyValuePair, writer);
        ProtoWriter.EndSubItem(token, writer);
      }
    }
    List<ProtoUser> users = protoUsersSave.users;
    if (users == null)
      return;
    foreach (ProtoUser protoUser in users)
    {
      ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
      SubItemToken token = ProtoWriter.StartSubItem((object) protoUser, writer);
      Write(protoUser, writer);
      ProtoWriter.EndSubItem(token, writer);
    }
  }

  /// <summary>
  /// Reads a save. Like the user reader, it merges into a given instance and returns a new object
  /// for empty input.
  /// </summary>
  private static ProtoUsersSave Read(ProtoUsersSave instance, ProtoReader reader)
  {
    int num;
    while ((num = reader.ReadFieldHeader()) > 0)
    {
      switch (num)
      {
        case 1:
          if (instance == null)
          {
            instance = new ProtoUsersSave();
            ProtoReader.NoteObject((object) instance, reader);
          }
          instance.savedUserID = reader.ReadInt64();
          continue;
        case 2:
          if (instance == null)
          {
            instance = new ProtoUsersSave();
            ProtoReader.NoteObject((object) instance, reader);
          }
          // Entries are added to the instance's existing dictionary if it has one. Otherwise a new
          // dictionary is built and assigned only after the run of consecutive field-2 entries
          // ends.
          Dictionary<long, ProtoUser> usersOld1 = instance.usersOld;
          Dictionary<long, ProtoUser> usersOld2 = usersOld1;
          if (usersOld1 == null)
            usersOld1 = new Dictionary<long, ProtoUser>();
          int field1 = reader.FieldNumber;
          do
          {
            Dictionary<long, ProtoUser> dictionary = usersOld1;
            KeyValuePair<long, ProtoUser> instance1 = new KeyValuePair<long, ProtoUser>();
            KeyValuePair<long, ProtoUser> keyValuePair1 = instance1;
            SubItemToken token = ProtoReader.StartSubItem(reader);
            KeyValuePair<long, ProtoUser> keyValuePair2 = Read(keyValuePair1, reader);
            ProtoReader.EndSubItem(token, reader);
            // Dictionary.Add throws ArgumentException if two entries share a key, or if the key
            // already exists in a dictionary being merged into. A duplicate key therefore aborts
            // the whole read.
            dictionary.Add(keyValuePair2.Key, keyValuePair2.Value);
          }
          while (reader.TryReadFieldHeader(field1));
          Dictionary<long, ProtoUser> dictionary1 = usersOld2 == usersOld1 ? (Dictionary<long, ProtoUser>) null : usersOld1;
          if (dictionary1 == null)
            continue;
          instance.usersOld = dictionary1;
          continue;
        case 3:
          if (instance == null)
          {
            instance = new ProtoUsersSave();
            ProtoReader.NoteObject((object) instance, reader);
          }
          List<ProtoUser> users1 = instance.users;
          List<ProtoUser> users2 = users1;
          if (users1 == null)
            users1 = new List<ProtoUser>();
          // Each user is read into a fresh object within its own sub-item, so consecutive field-3
          // entries become separate list elements.
          int field2 = reader.FieldNumber;
          do
          {
            List<ProtoUser> protoUserList = users1;
            SubItemToken token = ProtoReader.StartSubItem(reader);
            ProtoUser protoUser = Read((ProtoUser) null, reader);
            ProtoReader.EndSubItem(token, reader);
            protoUserList.Add(protoUser);
          }
          while (reader.TryReadFieldHeader(field2));
          List<ProtoUser> list = users2 == users1 ? (List<ProtoUser>) null : users1;
          if (list == null)
            continue;
          instance.users = list;
          continue;
        default:
          if (instance == null)
          {
            instance = new ProtoUsersSave();
            ProtoReader.NoteObject((object) instance, reader);
          }
          reader.SkipField();
          continue;
      }
    }
    if (instance == null)
    {
      instance = new ProtoUsersSave();
      ProtoReader.NoteObject((object) instance, reader);
    }
    return instance;
  }

  /// <summary>
  /// Both ids are written unconditionally, so zero values still appear in the output.
  /// </summary>
  private static void Write(ProtoUserAutoLogin protoUserAutoLogin, ProtoWriter writer)
  {
    if (((object) protoUserAutoLogin).GetType() != typeof (ProtoUserAutoLogin))
      TypeModel.ThrowUnexpectedSubtype(typeof (ProtoUserAutoLogin), ((object) protoUserAutoLogin).GetType());
    long gameId = protoUserAutoLogin.gameID;
    ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
    ProtoWriter.WriteInt64(gameId, writer);
    long userId = protoUserAutoLogin.userID;
    ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
    ProtoWriter.WriteInt64(userId, writer);
  }

  /// <summary>
  /// Reads the two ids by field number. Any other field number is skipped, and an empty message
  /// yields a new object.
  /// </summary>
  private static ProtoUserAutoLogin Read(ProtoUserAutoLogin instance, ProtoReader reader)
  {
    int num;
    while ((num = reader.ReadFieldHeader()) > 0)
    {
      switch (num)
      {
        case 1:
          if (instance == null)
          {
            instance = new ProtoUserAutoLogin();
            ProtoReader.NoteObject((object) instance, reader);
          }
          instance.gameID = reader.ReadInt64();
          continue;
        case 2:
          if (instance == null)
          {
            instance = new ProtoUserAutoLogin();
            ProtoReader.NoteObject((object) instance, reader);
          }
          instance.userID = reader.ReadInt64();
          continue;
        default:
          if (instance == null)
          {
            instance = new ProtoUserAutoLogin();
            ProtoReader.NoteObject((object) instance, reader);
          }
          reader.SkipField();
          continue;
      }
    }
    if (instance == null)
    {
      instance = new ProtoUserAutoLogin();
      ProtoReader.NoteObject((object) instance, reader);
    }
    return instance;
  }

  /// <summary>
  /// All three rights fields are written unconditionally. Here this is called only from inside a
  /// user's field-13 sub-item.
  /// </summary>
  private static void Write(ProtoPlayerGroupRights groupUserRights, ProtoWriter writer)
  {
    if (((object) groupUserRights).GetType() != typeof (ProtoPlayerGroupRights))
      TypeModel.ThrowUnexpectedSubtype(typeof (ProtoPlayerGroupRights), ((object) groupUserRights).GetType());
    long userId = groupUserRights.userID;
    ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
    ProtoWriter.WriteInt64(userId, writer);
    long groupId = groupUserRights.groupID;
    ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
    ProtoWriter.WriteInt64(groupId, writer);
    // rightsType is an int written as a plain varint rather than zigzag-encoded, so a negative
    // value takes ten bytes on the wire.
    int rightsType = groupUserRights.rightsType;
    ProtoWriter.WriteFieldHeader(3, WireType.Variant, writer);
    ProtoWriter.WriteInt32(rightsType, writer);
  }

  /// <summary>
  /// Reads a rights record up to the end of its enclosing sub-item, where ReadFieldHeader returns
  /// 0.
  /// </summary>
  private static ProtoPlayerGroupRights Read(ProtoPlayerGroupRights instance, ProtoReader reader)
  {
    int num;
    while ((num = reader.ReadFieldHeader()) > 0)
    {
      switch (num)
      {
        case 1:
          if (instance == null)
          {
            instance = new ProtoPlayerGroupRights();
            ProtoReader.NoteObject((object) instance, reader);
          }
          instance.userID = reader.ReadInt64();
          continue;
        case 2:
          if (instance == null)
          {
            instance = new ProtoPlayerGroupRights();
            ProtoReader.NoteObject((object) instance, reader);
          }
          instance.groupID = reader.ReadInt64();
          continue;
        case 3:
          if (instance == null)
          {
            instance = new ProtoPlayerGroupRights();
            ProtoReader.NoteObject((object) instance, reader);
          }
          instance.rightsType = reader.ReadInt32();
          continue;
        default:
          if (instance == null)
          {
            instance = new ProtoPlayerGroupRights();
            ProtoReader.NoteObject((object) instance, reader);
          }
          reader.SkipField();
          continue;
      }
    }
    if (instance == null)
    {
      instance = new ProtoPlayerGroupRights();
      ProtoReader.NoteObject((object) instance, reader);
    }
    return instance;
  }
}
