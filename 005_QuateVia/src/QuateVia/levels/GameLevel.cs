/*
 * Holds one game level: its name in stream and level parts, settings copied from a template, raw
 * content lines and the sprites that show it. The three name fields are kept consistent by the
 * name setters, so setting any one of them rewrites the others. The template constructor copies
 * settings and then names the level, AddContentRawData fills the content list, and the icon
 * methods read the settings to choose sprites. DeepCopy gives a copy that shares no collections or
 * settings with the source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System.IO;
using QuateVia.levelselector;
using UnityEngine;

namespace QuateVia.levels
{
    public class GameLevel : IDeepCopyable<GameLevel>
    {
        /// <summary>
        /// These three fields always satisfy one rule: _fullName is "stream:level", or just the
        /// level name when the stream is null or empty.
        /// </summary>
        private string _fullName;
        private string _streamName;
        private string _levelName;
        private string _visibleName;

        public string FullName
        {
            get { return _fullName; }
            set
            {
                if (_fullName == value)
                    return;

                _fullName = value;

                // Only the first colon splits and it must not be at index 0: "reading:L3:b" gives
                // stream "reading" and level "L3:b", while ":L3" gives an empty stream and level
                // ":L3".
                int i = _fullName.IndexOf(':');
                if (i > 0)
                {
                    _streamName = _fullName.Substring(0, i);
                    _levelName = _fullName.Substring(i + 1);
                }
                else
                {
                    _streamName = string.Empty;
                    _levelName = _fullName;
                }
            }
        }

        public string StreamName
        {
            get { return _streamName; }
            set
            {
                if (_streamName == value)
                    return;

                // Rebuilds the full name from the new stream; a null or empty stream leaves the
                // full name equal to the level name.
                _streamName = value;
                if (string.IsNullOrEmpty(_streamName))
                {
                    _fullName = _levelName;
                }
                else
                {
                    _fullName = $"{_streamName}:{_levelName}";
                }
            }
        }

        public string LevelName
        {
            get { return _levelName; }
            set
            {
                if (_levelName == value)
                    return;

                // Same rebuild as StreamName, with the current stream kept.
                _levelName = value;
                if (string.IsNullOrEmpty(_streamName))
                {
                    _fullName = _levelName;
                }
                else
                {
                    _fullName = $"{_streamName}:{_levelName}";
                }
            }
        }

        public string VisibleName
        {
            // Falls back to LevelName while no visible name is set, and assigning null restores
            // that fallback.
            get { return _visibleName ?? LevelName; }
            set
            {
                _visibleName = value;
            }
        }

        public string description { get; set; }

        public string templateName;
        public string referenceNextFromStream;
        public string referenceLevel;
        public string referenceFile;

        public bool IsFromLevelQueue { get; set; }

        public LevelSettings settings { get; set; }
        /// <summary>
        /// These shortcuts read straight through settings, so settings must be assigned before they
        /// are used.
        /// </summary>
        public LevelSettings.AnalysisSettings analysisSettings { get { return settings.analysisSettings; } }
        public LevelSettings.AdaptationSettings adaptationSettings { get { return settings.adaptationSettings; } }
        public LevelSettings.ModuleSettings moduleSettings { get { return settings.moduleSettings; } }
        /// <summary>
        /// A level without settings counts as not a support level.
        /// </summary>
        public bool IsSupportLevel => settings != null && settings.isSupportLevel;

        public Dictionary<string, string> overrideSettingsRawData;

        public List<string> contentRawData;

        // Adaptation related fields
        internal Dictionary<int, string> adaptationParamsRawData;

        /// <summary>
        /// The default of 1 leaves the level's probability unscaled.
        /// </summary>
        public float levelProbabilityMultiplier = 1f;

        public override string ToString()
        {
            return FullName;
        }

        /// <summary>
        /// A level is a reference when it names another level or a file to take its data from.
        /// </summary>
        public virtual bool IsReference()
        {
            return (referenceLevel != null) || (referenceFile != null);
        }

        /// <summary>
        /// Leaves contentRawData and settings null, so the caller must assign them before
        /// AddContentRawData or the icon methods are used.
        /// </summary>
        public GameLevel()
        {
        }

        public GameLevel(string templateName) : this()
        {
            this.templateName = templateName;

            contentRawData = new List<string>();

            LevelSettings templateSettings = LevelSettings.GetAddTemplate(templateName);
            // Deep copying keeps per-level changes from reaching the shared template settings.
            settings = templateSettings.DeepCopy();

            // the fullname consists primarily of the level template name
            FullName = templateName;
        }

        /// <summary>
        /// Gives the level the module's base settings and then its own overrides again, so a
        /// level whose module is chosen only now keeps the keys its own lines set.
        /// </summary>
        public void SetModule(QuateVia.ingame.IngameModule module)
        {
            settings.SetBaseSettings(module);
            settings.ApplyOverrideSettings(overrideSettingsRawData);
        }

        /// <summary>
        /// The input is trimmed before the prefix check. Lines read from a referenced file are
        /// added exactly as read, untrimmed and including blank lines, and are not checked again
        /// for "file:". A missing or empty file logs an error and adds nothing.
        /// </summary>
        public void AddContentRawData(string data)
        {
            data = data.Trim();
            if (data.StartsWith("file:"))
            {
                // Content items that read: "file:[filename]" will be replaced with the contents of [filename]
                string filename = data.Substring("file:".Length).Trim();

                string text = ResourceList.Instance.GetText(filename);

                if (!string.IsNullOrEmpty(text))
                {
                    using (TextReader reader = new StringReader(text))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            contentRawData.Add(line);
                        }
                    }
                }
                else
                {
                    Debug.LogError("Levels file refers to the file \"" + filename + "\" but it was not found.");
                }
            }
            else
            {
                contentRawData.Add(data);
            }
        }

        private Sprite GetLevelPicture(string spriteName)
        {
            try
            {
                return ResourceList.Instance.GetSprite(spriteName);
            }
            catch (Exception e)
            {
                // Logs which level lacks the sprite and then lets the exception reach the caller.
                Debug.LogError("No sprite for level " + FullName);
                throw e;
            }
        }

        public Sprite GetLevelPicture(LevelIconCollection iconCollection, Sprite missingLevelIcon, Sprite demoLevelIcon)
        {
            // Checks settings for null before reading analysisSettings, which needs settings.
            bool isDemoLevel = settings != null && analysisSettings.levelIntention == LevelIntention.DEMO;

            Sprite[] sprites = GetLevelPicture(iconCollection);
            // Only the main icon at index 0 is used here, and the overlay is ignored. Fallback
            // order: the level icon, then the demo icon for demo levels, then missingLevelIcon.
            Sprite picture = sprites != null ? sprites[0] : null;
            if (picture == null && isDemoLevel)
                picture = demoLevelIcon;
            return picture != null ? picture : missingLevelIcon;
        }

        public Sprite[] GetLevelPicture(LevelIconCollection iconCollection)
        {
            if (settings == null)
                return null;

            // The icon ID is the explicit levelIcon, else the module's override icon, else
            // "LevelIcons/" followed by the module name.
            string iconID = settings.levelIcon ?? settings.moduleSettings.gameModule.GetOverrideLevelIcon() ??
                            "LevelIcons/" + settings.moduleSettings.gameModule;

            List<Sprite> result = new List<Sprite>();

            // When iconCollection is null the condition short-circuits and sprite is never read,
            // because only the else branch uses it.
            Sprite sprite;
            // If available try to load levels icon from the icon collection, otherwise just try to load it directly from resources
            if (iconCollection == null || (sprite = iconCollection.GetLevelIcon(iconID)) == null)
            {
                result.Add(GetLevelPicture(iconID));
            }
            else
            {
                result.Add(sprite);
            }

            // The result is [icon] without an overlay, or [icon, overlay] with one.
            if (settings.iconOverlay == null)
                return result.ToArray();

            // If available try to load levels icon overlay from the icon collection, otherwise just try to load it directly from resources
            if (iconCollection == null || (sprite = iconCollection.GetLevelIcon(settings.iconOverlay)) == null)
            {
                result.Add(GetLevelPicture(settings.iconOverlay));
            }
            else
            {
                result.Add(sprite);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Calls to this method are compiled only when UNITY_EDITOR or INTEGRATION_TESTS_STANDALONE
        /// is defined.
        /// </summary>
        [Conditional("UNITY_EDITOR"), Conditional("INTEGRATION_TESTS_STANDALONE")]
        public void AddTestItems(int numItems)
        {
            string audioDirectory = "sound";
            // This overwrites soundFolder in the level's own settings, so the change outlasts this
            // call.
            if (LaunchConfig.Instance.gameID == GameID.jogotempo)
                settings.trialSettings.soundFolder = "sound/stream1";
            if (settings.trialSettings.soundFolder != null)
            {
                // A folder that already starts with "sound" is used as is, while "stream2" becomes
                // "sound/stream2".
                if (settings.trialSettings.soundFolder.StartsWith(audioDirectory))
                    audioDirectory = settings.trialSettings.soundFolder;
                else
                    audioDirectory = audioDirectory + "/" + settings.trialSettings.soundFolder;
            }
            var items = ResourceList.Instance.ListSoundsInDirectory(audioDirectory, true, false);
            foreach (string resource in items)
            {
                // The item name runs from after the last slash to the first '$', or else to the
                // first '.'. For example "sound/stream1/cat$2.wav" gives "cat", and
                // "sound/dog.wav" gives "dog".
                int start = resource.LastIndexOf('/') + 1;
                int end = resource.IndexOf('$', start);
                if (end < 0)
                    end = resource.IndexOf('.', start);
                string file = resource.Substring(start, end - start);
                if (!contentRawData.Contains(file))
                {
                    contentRawData.Add(file);
                    // The limit counts items already in the list, so it caps the list's total size
                    // rather than the number added now.
                    if (contentRawData.Count >= numItems)
                        break;
                }
            }
            // Pre-existing items also count, so fake items are made only when the list is still
            // empty.
            if (contentRawData.Count > 0)
            {
                Debug.Log("Added " + contentRawData.Count + " test items");
            }
            else
            {
                Debug.LogWarning("Could not find any items in " + audioDirectory + ", faking items");
                // The fake items are the strings "1" through numItems.
                for (int n = 1; n <= numItems; n++)
                {
                    contentRawData.Add(n.ToString());
                }
            }
        }

        public GameLevel DeepCopy()
        {
            // MemberwiseClone copies the strings and scalar fields. The collections and settings
            // are then replaced with fresh copies so the two levels never share them, and null
            // collections stay null.
            GameLevel copy = (GameLevel)MemberwiseClone();

            if (overrideSettingsRawData != null)
            {
                copy.overrideSettingsRawData = new Dictionary<string, string>(overrideSettingsRawData);
            }
            if (adaptationParamsRawData != null)
            {
                copy.adaptationParamsRawData = new Dictionary<int, string>(adaptationParamsRawData);
            }
            if (contentRawData != null)
            {
                copy.contentRawData = new List<string>(contentRawData);
            }
            if (settings != null)
            {
                copy.settings = settings.DeepCopy();
            }

            return copy;
        }
    }
}
