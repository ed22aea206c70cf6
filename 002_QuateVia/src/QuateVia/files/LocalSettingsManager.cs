/*
 * Keeps per-player volume, update-channel and graphics settings in an INI file in DataStorage's
 * common folder, behind a lazily created singleton. The constructor loads that file and writes the
 * default volumes if it does not exist yet. The static Default* volumes serve both as those
 * written defaults and as the getters' fallbacks. Each setter writes one key and flushes at once
 * through SaveChanges. If the INI object could not be created, getters return defaults and setters
 * do nothing.
 */
using QuateVia.updater;
using STA.Settings;
using UnityEngine;

namespace QuateVia.files
{
    /// <summary>
    /// Settings class]/Manager to store player specific setting values. 
    /// </summary>
    public class LocalSettingsManager
    {
        private const string SETTINGS_FILE = "settings.ini";

        private STA.Settings.INIFile iniFile;

        private static LocalSettingsManager instance;

        /// <summary>
        /// Fallbacks between 0 and 1, used when a key is missing or there is no INI object.
        /// </summary>
        private static float defaultMusicVolume = 0.5f;
        private static float defaultEffectsVolume = 0.5f;
        private static float defaultMasterVolume = 1;


        //Setters used for getting values from Configs, which are loaded 
        //after this class. Remember to call SetDefaultSettings() after 
        //changing some of these.
        public static float DefaultMusicVolume
        {
            get { return defaultMusicVolume; }
            // Clamp01 keeps values in [0, 1], so 1.5 becomes 1 and -0.2 becomes 0.
            set { defaultMusicVolume = Mathf.Clamp01(value); }
        }

        public static float DefaultEffectsVolume
        {
            get { return defaultEffectsVolume; }
            set { defaultEffectsVolume = Mathf.Clamp01(value); }
        }

        public static float DefaultMasterVolume
        {
            get { return defaultMasterVolume; }
            set { defaultMasterVolume = Mathf.Clamp01(value); }
        }

        private LocalSettingsManager()
        {
            LoadSettings();
        }


        public static LocalSettingsManager Instance
        {
            get
            {
                // Created on first access, which also loads the settings file.
                if (instance == null)
                {
                    instance = new LocalSettingsManager();
                }

                return instance;
            }
        }


        private void LoadSettings()
        {
            try
            {
                var settingsFile = DataStorage.Instance.GetCommonFile(SETTINGS_FILE);
                iniFile = new INIFile(settingsFile);
                // iniFile is assigned before this check, so a missing file still gets an INI
                // object, which SetDefaultSettings fills and flushes.
                if (!settingsFile.Exists)
                {
                    SetDefaultSettings();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning(e);

                //If current values are null, set default values.
                if (iniFile != null)
                {
                    SetDefaultSettings();
                }
            }
        }


        private void SetDefaultSettings()
        {
            try
            {
                // Volumes are stored as doubles, and the getters cast them back to float.
                iniFile.SetValue("VolumeSettings", "musicEnabled", true);
                iniFile.SetValue("VolumeSettings", "masterVolume", (double) DefaultMasterVolume);
                iniFile.SetValue("VolumeSettings", "musicVolume", (double) DefaultMusicVolume);
                iniFile.SetValue("VolumeSettings", "effectsVolume", (double) DefaultEffectsVolume);

                iniFile.Flush();
            }
            catch (System.Exception e)
            {
                Debug.LogWarning(e);
            }
        }


        public float MasterVolume
        {
            // The default is returned when there is no INI object and is also passed as the
            // fallback for a missing key.
            get { return iniFile == null ? DefaultMasterVolume : (float) iniFile.GetValue("VolumeSettings", "masterVolume", (double) DefaultMasterVolume); }
            set
            {
                if (iniFile == null) return;
                // The file is flushed on every setter call, not batched.
                iniFile.SetValue("VolumeSettings", "masterVolume", (double) value.Clamp(0f, 1f));
                SaveChanges();
            }
        }

        public float MusicVolume
        {
            get { return iniFile == null ? DefaultMusicVolume : (float) iniFile.GetValue("VolumeSettings", "musicVolume", (double) DefaultMusicVolume); }
            set
            {
                if (iniFile == null) return;
                iniFile.SetValue("VolumeSettings", "musicVolume", (double) value.Clamp(0f, 1f));
                SaveChanges();
            }
        }

        public float EffectsVolume
        {
            get { return iniFile == null ? DefaultEffectsVolume : (float) iniFile.GetValue("VolumeSettings", "effectsVolume", (double) DefaultEffectsVolume); }
            set
            {
                if (iniFile == null) return;
                iniFile.SetValue("VolumeSettings", "effectsVolume", (double) value.Clamp(0f, 1f));
                SaveChanges();
            }
        }

        public bool MusicEnabled
        {
            // Derived from MusicVolume, so a volume of 0 counts as disabled; the musicEnabled key
            // is not read here.
            get { return MusicVolume > 0; }
        }

        public UpdateChannel updateChannel
        {
            get
            {
                // Without a stored channel the result is stable. A stored name that is not an
                // UpdateChannel member makes Enum.Parse throw.
                var values = iniFile == null ? null : iniFile.GetValue<string>("UpdateSettings", "UpdateChannel", default(string));
                var ret = UpdateChannel.stable;
                if (values != null)
                    ret = (UpdateChannel)System.Enum.Parse(typeof(UpdateChannel), values);
                return ret;
            }
            set
            {
                if (iniFile == null) return;
                iniFile.SetValue("UpdateSettings", "UpdateChannel", value.ToString());
                SaveChanges();
            }
        }
        public bool UseOptimalResolution
        {
            get
            {
                bool optimalRes = false;

                //Chromebooks have dense screens, and their font size is too small to read unless optimalRes is on
                if (ScreenDPI.DPI > 400)
                {
                    optimalRes = true;
                }
                return iniFile == null ? optimalRes : iniFile.GetValue("GraphicsSettings", "optimalRes", optimalRes);
            }
            set
            {
                if (iniFile == null) return;
                iniFile.SetValue("GraphicsSettings", "optimalRes", value);
                SaveChanges();
            }
        }


        public bool VSyncEnabled
        {
            get
            {
                // The default mirrors Unity's current vSyncCount. The setter only records the
                // choice and does not change QualitySettings.
                bool vSync = QualitySettings.vSyncCount > 0;
                return iniFile == null ? vSync : iniFile.GetValue("GraphicsSettings", "vSync", vSync);
            }
            set
            {
                if (iniFile == null) return;
                iniFile.SetValue("GraphicsSettings", "vSync", value);
                SaveChanges();
            }
        }

        public void SaveChanges()
        {
            try
            {
                // Flush errors are logged, not thrown; with a null iniFile the resulting exception
                // is logged the same way.
                iniFile.Flush();
            }
            catch (System.Exception e)
            {
                Debug.LogWarning(e);
            }
        }
    }
}
