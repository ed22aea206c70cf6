/*
 * Reads developer options from dev_settings.ini in Unity's Application.dataPath folder, loaded
 * once when the manager is constructed. Each getter asks the DevSettings section for one key with
 * a default value, and both flags default to false.
 */
using STA.Settings;
using System;
using System.IO;
using UnityEngine;

namespace QuateVia.files
{
public class DevSettingsManager {

    private const String SETTINGS_FILE = "dev_settings.ini";

    private INIFile iniFile;

    public DevSettingsManager() {
        this.LoadSettings();
    }

    private void LoadSettings() {
        // The file comes from the data folder rather than from DataStorage paths, so loading does
        // not depend on DataStorage being initialized.
        FileInfo devIniFile = new FileInfo(Path.Combine(Application.dataPath, DevSettingsManager.SETTINGS_FILE));
        iniFile = new INIFile(devIniFile);
    }

    public bool TestNotices() {
        return iniFile.GetValue("DevSettings", "testNotices", false);
    }

    public bool CheckUpdates() {
        return iniFile.GetValue("DevSettings", "checkUpdates", false);
    }

    public String GetBuildPath() {
        return iniFile.GetValue("DevSettings", "buildPath", "C:/unity_builds/");
    }

    public String GetUpdatesPath() {
        return iniFile.GetValue("DevSettings", "updatesPath", "C:/unity_updates/");
    }

    public String TestBuildDir() {
        return iniFile.GetValue("DevSettings", "testBuildPath", "C:/unity_builds/StandaloneWindows/Ekapeli-Eskari_1");
    }

    public String DevName() {
        return iniFile.GetValue("DevSettings", "devName", String.Empty);
    }

    /// <summary>
    /// Port of the stand-in servers on 127.0.0.1 (stubs/Server) that LaunchConfig points the
    /// auth, game and log servers at; 0, the default, keeps the edition's own servers.
    /// </summary>
    public int LocalServerPort() {
        return iniFile.GetValue("DevSettings", "localServerPort", 0);
    }
}
}
