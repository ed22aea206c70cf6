/*
 * Keeps the saved auto-login record for the running game in one protobuf file in common storage,
 * and caches it in memory. GetAutoLogin reads the file on first use unless local-only mode is
 * forced. A record whose gameID doesn't match the running game is discarded and its file deleted.
 * SaveAutoLogin writes and caches a record, or with null deletes the file and clears the cache.
 */
using System.IO;
using QuateVia.files;
using QuateVia.game;
using QuateVia.GraphoTools.serialization;
using QuateVia.Protobuf.User;
using QuateVia.user;
using UnityEngine;

namespace QuateVia.user
{
    public class AutoLoginManager
    {
        private ProtoUserAutoLogin currentAutoLogin;

        public ProtoUserAutoLogin GetAutoLogin()
        {
            // Once a record is cached, the file is not read again. In forced local mode with
            // nothing cached, this returns null.
            if (currentAutoLogin == null && !GameSettings.onlineSettings.forceLocalModeOnly)
            {
                FileInfo fileInfo = GetAutoLoginFile(LaunchConfig.Instance.gameID);

                if (fileInfo.Exists)
                {
                    byte[] bytes = FileOperations.ReadBinaryFileBytesAuto(fileInfo);
                    currentAutoLogin = ProtoSerializer.DeserializeProtoObject<ProtoUserAutoLogin>(bytes);

                    if (currentAutoLogin.gameID != (int)LaunchConfig.Instance.gameID)
                    {
                        Debug.LogError("Invalid game ID!");
                        currentAutoLogin = null;
                        // Deleting the file stops the mismatched record from being read on the
                        // next call.
                        SaveAutoLogin(null);
                    }
                }
            }

            return currentAutoLogin;
        }

        public void SaveAutoLogin(ProtoUserAutoLogin autoLogin)
        {
            FileInfo fileInfo = GetAutoLoginFile(LaunchConfig.Instance.gameID);

            if (autoLogin != null)
            {
                FileOperations.WriteBinaryFileAuto(
                    ProtoSerializer.SerializeProtoObject<ProtoUserAutoLogin>(autoLogin),
                    fileInfo,
                    FileFlags.CheckBackup);
                currentAutoLogin = autoLogin;
            }
            else
            {
                fileInfo.Delete();
                currentAutoLogin = null;
            }
        }

        private static FileInfo GetAutoLoginFile(GameID gameID)
        {
            // The numeric game ID is part of the file name, so each game keeps its own file.
            return DataStorage.Instance.GetCommonFile("autologin_" + (long)gameID + ".proto");
        }
    }
}
