/*
 * Parses a levels text file line by line into streams of levels, then serves lookups and copies of
 * those streams. LoadFileInternal walks the text with a Phase state machine. Header lines
 * ([DefaultSettings], [StreamSettings:…], %, #) switch the phase, and each following line goes to
 * the default settings, ReadStreamLine or ReadLevelLine. After all lines are read, one pass
 * applies the stored override settings and adaptation params, and a later pass resolves
 * referenceLevel links, so a level may reference one defined further down. The parsed streams live
 * in one field that GetLevel, GetStream, the copy methods and the search helpers all read, so Load
 * or CreateInstance must run first.
 */
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.player;
using QuateVia.ui.menus;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace QuateVia.levels
{
    /// <summary>
    /// Holds the parsed streams of one levels file. A shared instance is published through
    /// Instance, but separate instances can also be created and loaded.
    /// </summary>
    public class GameLevels
    {
        /// <summary>
        /// Parser state: which kind of section the current line belongs to. DefaultSettings
        /// collects key: value lines and $ replacements, StreamSettings feeds ReadStreamLine, and
        /// LevelSettings and LevelContent feed ReadLevelLine. In None, setting lines are only
        /// logged as errors until a header appears.
        /// </summary>
        protected enum Phase
        {
            None,
            DefaultSettings,
            StreamSettings,
            LevelSettings,
            LevelContent
        }

        /// <summary>
        /// Predicate used by the first/last applicable level searches; returning true stops the
        /// search at that level.
        /// </summary>
        public delegate bool LevelCheckDelegate(GameLevel level);

        /// <summary>
        /// Each of these characters is replaced with a plain ASCII double quote in level lines
        /// after string replacement, so later parsing sees only one kind of quote character.
        /// </summary>
        private const string QUOTATION_MARKS = "“”„‟";

        /// <summary>
        /// Resource path read by LoadDefaultLevelsFile; changing it through LevelsResourcePath only
        /// affects loads made afterwards.
        /// </summary>
        private static string levelsResourcePath = "levels/levels.txt";

        /// <summary>
        /// Top-level streams in file order, including streams created implicitly from level names
        /// and copies made by % lines. Load replaces the whole list; nothing is merged.
        /// </summary>
        private List<GameLevelStream> streams = new List<GameLevelStream>();
        /// <summary>
        /// Kept as a field rather than a local so that ReadLevelLine can switch from LevelSettings
        /// to LevelContent when it meets a content: line.
        /// </summary>
        private Phase phase;
        /// <summary>
        /// Lazily created map from $-prefixed keys to replacement text, filled in [DefaultSettings]
        /// and applied to every level line. It is never cleared, so entries survive into later Load
        /// calls and into nested referenceFile parses on the same instance.
        /// </summary>
        private Dictionary<string, string> stringReplacements;

        public static GameLevels Instance { get; private set; }
        public static string LevelsResourcePath
        {
            get
            {
                return levelsResourcePath;
            }
            set
            {
                levelsResourcePath = value;
            }
        }

        /// <summary>
        /// Both arguments arrive trimmed, and the key keeps its '$'. For example, '$A = x' stores
        /// key '$A' with value 'x'. An empty key or value throws, and redefining a key overwrites
        /// its earlier value.
        /// </summary>
        private void AddStringReplacement(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key", "String replacement key cannot be empty!");
            }
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value", "String replacement value cannot be empty!");
            }
            if (stringReplacements == null)
            {
                stringReplacements = new Dictionary<string, string>();
            }
            stringReplacements[key] = value;
        }

        /// <summary>
        /// A load failure is logged inside LoadDefaultLevelsFile and still yields an instance, so
        /// Instance is never left at its old value after this call.
        /// </summary>
        public static void CreateInstance()
        {
            SetInstance(LoadDefaultLevelsFile());
        }

        /// <summary>
        /// Replaces the shared instance, for example with a separately loaded GameLevels.
        /// </summary>
        public static void SetInstance(GameLevels levels)
        {
            GameLevels.Instance = levels;
        }

        /* Loads levels file and its default settings */
        public virtual void Load(string text, string levelsFileName)
        {
            // The streams field is assigned only after parsing finishes, so a parse that throws
            // leaves the previous streams in place.
            this.streams = LoadFileInternal(text, levelsFileName);
        }

        /// <summary>
        /// Wraps the text in a StringReader that is disposed whether parsing returns or throws.
        /// </summary>
        private List<GameLevelStream> LoadFileInternal(string levelsFileText, string levelsFileName)
        {


            using (TextReader reader = new StringReader(levelsFileText))
            {
                return LoadFileInternal(reader, levelsFileName);
            }

        }

        /// <summary>
        /// Parses one file into a new list of streams without touching the streams field, which
        /// lets referenceFile lines parse other files recursively. Malformed input throws
        /// exceptions that carry the file name and either a line number or a level name.
        /// </summary>
        private List<GameLevelStream> LoadFileInternal(TextReader r, string levelsFileName)
        {
            ErrorLog.LogWithoutConsole("Loading levels file " + levelsFileName);
            // Every level of this file in definition order, including levels copied by % lines. It
            // is used for the uniqueness check and for the post-read passes.
            var levels = new List<GameLevel>();
            var newStreams = new List<GameLevelStream>();
            string line;

            // The level and stream that the following setting and content lines apply to.
            GameLevel currentLevel = null;
            GameLevelStream currentStream = null;

            /** Current line number */
            int lineNumber = 0;

            // Reset so that a header is required before any settings; this matters when the parse
            // is nested inside another one.
            this.phase = Phase.None;
            // Stays null until [DefaultSettings] appears. Each level copies the snapshot current
            // at its # line, so defaults written after a level never reach it, and a second
            // [DefaultSettings] section starts an empty set for the levels after it.
            Dictionary<string, string> defaultSettingsRawData = null;

            bool commenting = false;

            // Keep list of stream levels and stream default settings for referencing streams (%)
            Dictionary<string, GameLevelStream> streamMap = new Dictionary<string, GameLevelStream>(System.StringComparer.CurrentCultureIgnoreCase);
            while ((line = r.ReadLine()) != null)
            {
                lineNumber++;
                // Trimmed before every test, so headers, keys and content may be indented.
                line = line.Trim();
                //Ignore comment lines and empty lines.
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("//"))
                    continue;

                //Start commenting on first line of commented section
                if (line.StartsWith("/*"))
                {
                    commenting = true;
                }

                if (commenting)
                {
                    //Stop commenting on the line holding the closing */, which may be the opening
                    //line itself or end a text line; that line is skipped whole
                    if (line.IndexOf("*/", line.StartsWith("/*") ? 2 : 0) >= 0)
                    {
                        commenting = false;
                    }
                    continue;
                }

                // Starts a new, empty defaults dictionary; levels already read keep the copies
                // they took.
                if (line.StartsWith("[DefaultSettings]"))
                {
                    this.phase = Phase.DefaultSettings;
                    defaultSettingsRawData = new Dictionary<string, string>();
                }
                else if (line.StartsWith("[StreamSettings:"))
                {
                    this.phase = Phase.StreamSettings;
                    // The name is the text between the first ':' and the first ']', so
                    // '[StreamSettings:Basics]' gives 'Basics'. A header without ']' makes
                    // Substring throw.
                    int streamNameBegins = line.IndexOf(':') + 1;
                    string streamName = line.Substring(streamNameBegins, line.IndexOf(']') - streamNameBegins);
                    // streamMap ignores case, so 'basics' and 'Basics' clash. Stream settings must
                    // come before the stream's first level, because a # line creates the stream
                    // implicitly and a later header would then fail here.
                    if (streamMap.ContainsKey(streamName))
                    {
                        throw new IOException("Error reading levels file, line: " + lineNumber + ". Stream already defined: " + streamName);
                    }
                    currentStream = new GameLevelStream(streamName);
                    newStreams.Add(currentStream);
                    streamMap[streamName] = currentStream;
                }
                // Stream from reference
                else if (line.StartsWith("%"))
                {
                    // Phase None means any setting line after this, before the next header, is
                    // only logged as invalid.
                    this.phase = Phase.None;
                    // % newLevelsFileStreamName : streamName
                    string[] parts = line.Split(':');
                    // Substring(1) drops the '%' before trimming.
                    string newStreamName = parts[0].Substring(1).Trim();
                    string referencedStreamName = parts[1].Trim();
                    if (streamMap.ContainsKey(newStreamName))
                    {
                        throw new IOException("Error reading levels file, line: " + lineNumber + ". Stream already defined: " + newStreamName);
                    }
                    if (!streamMap.ContainsKey(referencedStreamName))
                    {
                        throw new IOException("Error reading levels file, line: " + lineNumber + ". Referenced stream not found: " + referencedStreamName);
                    }
                    // The source is taken from streamMap as it stands at this line, so only levels
                    // already defined above are included in the new stream.
                    GameLevelStream referencedStream = streamMap[referencedStreamName].DeepCopy();
                    // Add levels contained in referenced stream to levels (so references are correctly made by other levels further in the file)
                    levels.AddRange(referencedStream.streamLevels);
                    // Only the stream is renamed; the levels keep the names they had in the
                    // source.
                    referencedStream.streamName = newStreamName;
                    newStreams.Add(referencedStream);
                    streamMap[newStreamName] = referencedStream;

                }
                // new level
                else if (line.StartsWith("#"))
                {
                    // A # line always ends the previous level, including its content block,
                    // whatever the phase was.
                    this.phase = Phase.LevelSettings;

                    currentLevel = new GameLevel();

                    // FullName is everything after '#', trimmed. The stream it belongs to comes
                    // from the level's StreamName property.
                    currentLevel.FullName = line.Substring(1).Trim();
                    if (currentLevel.FullName.Length < 2)
                    {
                        throw new IOException("Error reading levels file, line: " + lineNumber + ". Level name not long enough: " + currentLevel.FullName);
                    }
                    // Linear scan over all earlier levels, ignoring case, so 'A:x' and 'a:X' count
                    // as the same name.
                    foreach (GameLevel l in levels)
                    {
                        if (l.FullName.Equals(currentLevel.FullName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            throw new IOException("Error reading levels file, line: " + lineNumber + ". Level name not unique: " + currentLevel.FullName);
                        }
                    }
                    levels.Add(currentLevel);

                    // A level whose stream has no [StreamSettings] header creates the stream here,
                    // in first-use order. Such a stream has no streamDefaultSettings.
                    string streamName = currentLevel.StreamName;
                    currentStream = null;
                    if (streamMap.ContainsKey(streamName))
                    {
                        currentStream = streamMap[streamName];
                    }
                    else
                    {
                        currentStream = new GameLevelStream(streamName);
                        streamMap[streamName] = currentStream;
                        newStreams.Add(currentStream);
                    }
                    currentStream.streamLevels.Add(currentLevel);
                    // Each level gets its own copy of the current defaults, so its own key: lines
                    // and the removals done by shortcuts don't change other levels.
                    if (defaultSettingsRawData != null)
                    {
                        currentLevel.overrideSettingsRawData = new Dictionary<string, string>(defaultSettingsRawData);
                    }
                }
                else if (this.phase == Phase.DefaultSettings)
                {
                    // $ lines define text replacements for later level lines; any other line here
                    // is a default setting written as key: value.
                    if (line.StartsWith("$"))
                    {
                        // Add string replacement
                        try
                        {
                            // A line without '=' gives -1, and Substring throws. That error, like
                            // an empty key or value, is wrapped below with the line number.
                            int equals = line.IndexOf("=");
                            string keyRaw = line.Substring(0, equals).Trim();
                            string valueRaw = line.Substring(equals + 1).Trim();
                            AddStringReplacement(keyRaw, valueRaw);
                        }
                        catch (Exception e)
                        {
                            throw new InvalidOperationException($"Failed to parse string replacement: '{line}', line number: {lineNumber}", e);
                        }
                    }
                    else
                    {
                        // Add default setting
                        int colon = line.IndexOf(":");
                        if (colon < 0)
                        {
                            throw new InvalidOperationException($"Invalid setting line: '{line}' (missing colon : ), line number: {lineNumber}");
                        }
                        // Keys are checked against the LevelSettings fields only in debug builds;
                        // release builds store them unchecked. Only an IOException gets the extra
                        // log with the line number, while the maxItemsOnScreen
                        // InvalidOperationException passes through as it is.
                        string keyRaw = line.Substring(0, colon).Trim();
                        if (Game.IsDebugBuild)
                        {
                            try
                            {
                                CheckSettingKey(keyRaw);
                            }
                            catch (IOException e)
                            {
                                Debug.LogError($"Error reading levels file, line: {lineNumber}");
                                throw e;
                            }
                        }
                        string valueRaw = line.Substring(colon + 1).Trim();
                        // A repeated default key overwrites its earlier value.
                        defaultSettingsRawData[keyRaw] = valueRaw;
                    }
                }
                else if (this.phase == Phase.StreamSettings)
                {
                    // ReadStreamLine silently ignores stream lines it doesn't recognise.
                    this.ReadStreamLine(currentStream, line, lineNumber);
                }
                else if (this.phase == Phase.LevelSettings || this.phase == Phase.LevelContent)
                {
                    // Keys are plain substrings, not whole words, and they are applied in
                    // dictionary order. For example, with '$X = hello', 'word: $X' becomes 'word:
                    // hello'. A replacement value that contains another key may or may not be
                    // replaced again, depending on that order.
                    if (stringReplacements != null)
                    {
                        foreach (KeyValuePair<string, string> pair in stringReplacements)
                        {
                            if (line.Contains(pair.Key))
                            {
                                line = line.Replace(pair.Key, pair.Value);
                            }
                        }
                    }

                    // Runs after the replacements, so quote marks that came in through a
                    // replacement value are also normalised.
                    for (int i = 0; i < QUOTATION_MARKS.Length; ++i)
                    {
                        if (line.Contains(QUOTATION_MARKS[i]))
                        {
                            line = line.Replace(QUOTATION_MARKS[i], '"');
                        }
                    }

                    // Replacement and quote normalisation apply to key names as well as values, in
                    // both settings and content lines.
                    this.ReadLevelLine(currentStream, currentLevel, line, lineNumber, levelsFileName);
                }
                else
                {
                    // Setting lines before any header, or after a % line, are only logged and the
                    // parse continues.
                    Debug.LogError("Invalid phase " + this.phase + " on line " + lineNumber + ": " + line);
                }
            }

            // All levels (in the order they were defined) are read.
            // Apply the settings of level template to levels,
            // and create reference to a level if it was referenced to another level
            foreach (GameLevel level in levels)
            {

                // Override settings from defaults and key: lines are applied only now, after every
                // line is read, so their position relative to template: in the file doesn't
                // matter.
                if (level.settings != null)
                {

                    try
                    {
                        level.settings.ApplyOverrideSettings(level.overrideSettingsRawData);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Error reading levels file:" + levelsFileName + ". Level: " + level.FullName + ". " + e.Message);
                    }

                }
                else if (level.referenceLevel == null)
                {
                    if (level.referenceFile == null)
                    {
                        if (level.referenceNextFromStream == null)
                        {
                            throw new Exception("Error reading levels file:" + levelsFileName + ". Level: " + level.FullName + " template not set.");
                        }
                    }
                }

                // Verify adaptation params. A level that references another has no settings yet;
                // its params are verified once the reference is resolved below.
                if (level.adaptationParamsRawData != null && level.settings != null)
                {
                    VerifyAdaptationParams(level, levelsFileName);
                }
            }

            // Runs after every level has been through the pass above, so a referenced level
            // already carries its own overrides.
            foreach (GameLevel level in levels)
            {
                if (level.referenceLevel != null)
                {
                    bool found = false;
                    foreach (GameLevel other in levels)
                    {
                        // Exact, case-sensitive comparison of full names.
                        if (other.FullName.Equals(level.referenceLevel))
                        {
                            found = true;
                            if (other.contentRawData != null)
                            {
                                // Content is copied into a new list, so the two levels never share
                                // one list object.
                                level.contentRawData = new List<string>(other.contentRawData.Count);
                                foreach (string contentLine in other.contentRawData)
                                {
                                    level.contentRawData.Add(contentLine);
                                }
                            }
                            // Starts from the referenced level's settings (its template plus its
                            // own overrides) and then applies this level's overrides, so this
                            // level differs only in the keys it sets itself.
                            level.settings = other.settings.DeepCopy();
                            level.settings.ApplyOverrideSettings(level.overrideSettingsRawData);
                            level.templateName = other.templateName;
                            if (level.adaptationParamsRawData != null)
                            {
                                VerifyAdaptationParams(level, levelsFileName);
                            }
                        }
                    }

                    if (found == false)
                    {
                        throw new Exception("Error reading levels file:" + levelsFileName + ". Level: " + level.FullName + " referenceLevel not found:" + level.referenceLevel);
                    }
                }
            }

            // Only the streams are returned; the flat level list is dropped.
            return newStreams;
        }

        /// <summary>
        /// Reads only description, soundFolder and font; any other line is ignored without error.
        /// soundFolder and font go into a lazily created stream-default LevelSettings, which
        /// template: lines in that stream use as their base.
        /// </summary>
        private void ReadStreamLine(GameLevelStream stream, string line, int lineNumber)
        {
            if (line.StartsWith("description:"))
            {
                // Takes the text after the first colon, trimmed, so colons inside the description
                // are kept.
                stream.description = line.Substring(line.IndexOf(':') + 1).Trim();
            }
            else if (line.StartsWith("soundFolder:"))
            {
                if (stream.streamDefaultSettings == null)
                {
                    stream.streamDefaultSettings = new LevelSettings(stream.streamName + "_defaultSettings");
                }
                string soundFolder = line.Substring(line.IndexOf(':') + 1).Trim();
                stream.streamDefaultSettings.trialSettings.soundFolder = soundFolder;
            }
            else if (line.StartsWith("font:"))
            {
                if (stream.streamDefaultSettings == null)
                {
                    stream.streamDefaultSettings = new LevelSettings(stream.streamName + "_defaultSettings");
                }
                string font = line.Substring(line.IndexOf(':') + 1).Trim();
                stream.streamDefaultSettings.itemSettings.font = font;
            }
        }

        /// <summary>
        /// Interprets one line of the current level. In the content phase every line is raw
        /// content. In the settings phase the known keys are tested in a fixed order, with
        /// shortcuts before template:, and any other line with a colon becomes an override setting.
        /// Shortcuts write into level.settings immediately, so a template: line must come earlier
        /// in the level.
        /// </summary>
        private void ReadLevelLine(GameLevelStream currentStream, GameLevel level, string line, int lineNumber, String levelsFileName)
        {
            if (phase == Phase.LevelContent)
            {
                // A template: line inside content means the next level's # line is missing. This
                // is the only check made; every other line, even one shaped like key: value, is
                // taken as content.
                if (line.StartsWith("template:"))
                {
                    throw new IOException("Error reading levels file:" + levelsFileName + "\n" +
                    " Line: " + lineNumber + ". Found '" + line.Trim() + "' while reading level content for '#" + level.FullName + "'! Check level structure, missing # from level name?");
                }

                level.AddContentRawData(line);
                return;
            }

            // Only the LevelSettings and LevelContent phases are routed here by the caller.
            if (phase != Phase.LevelSettings)
            {
                throw new InvalidOperationException("Invalid phase");
            }

            // Only the stream name is stored; the actual level is picked later, for each copy, by
            // HandleDynamicReferences.
            if (line.StartsWith("referenceNextLevelFromStream:"))
            {
                String referenceNextStream = line.Substring("referenceNextLevelFromStream:".Length).Trim();
                level.referenceNextFromStream = referenceNextStream;
            }
            else if (line.StartsWith("visibleName:"))
            {
                level.VisibleName = line.Substring("visibleName:".Length).Trim();
            }
            else if (line.StartsWith("description:"))
            {
                level.description = line.Substring("description:".Length).Trim();
            }
            else if (CheckShortCuts(level, line))
            {
                // Checks common shortcut parameters
                if (level.overrideSettingsRawData != null && level.overrideSettingsRawData.Count > 0)
                {
                    // The shortcut has already been written into settings. Removing the same key
                    // from the copied defaults stops ApplyOverrideSettings from overwriting it
                    // after reading. Example: default 'instructionSettings.instructionSounds: a'
                    // and level line 'instructionSounds: b' — the exact key is missing, so the
                    // first key ending in 'instructionSounds' is removed, and 'b' stays.
                    try
                    {
                        // Every shortcut prefix ends in ':', so the colon is always found, and the
                        // key is the prefix without it, untrimmed, with an alias mapped to its field.
                        int colon = line.IndexOf(':');
                        string key = line.Substring(0, colon);
                        if (key == "instructions")
                        {
                            key = "instructionSounds";
                        }
                        else if (key == "demo")
                        {
                            key = "joinDemo";
                        }
                        if (!level.overrideSettingsRawData.Remove(key))
                        {
                            // See if there is a "partial match" ending in '.key'
                            string bestKey = null;
                            foreach (KeyValuePair<string, string> pair in level.overrideSettingsRawData)
                            {
                                if (pair.Key.EndsWith(key))
                                {
                                    bestKey = pair.Key;
                                    break;
                                }
                            }
                            if (!string.IsNullOrEmpty(bestKey))
                            {
                                level.overrideSettingsRawData.Remove(bestKey);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //Not a problem. No damage done here, no need to stop the show.
                    }
                }
            }
            else if (line.StartsWith("template:"))
            {
                // The template name is also written into the settings Name.
                level.templateName = line.Substring("template:".Length).Trim();
                // When the stream has defaults from [StreamSettings], the level starts from a copy
                // of them and LevelTemplates.ApplyTemplateSettings runs on that copy. Otherwise it
                // takes a copy of the registered template.
                if (currentStream != null && currentStream.streamDefaultSettings != null)
                {
                    level.settings = currentStream.streamDefaultSettings.DeepCopy();
                    level.settings.Name = level.templateName;
                    LevelTemplates.ApplyTemplateSettings(level.settings, level.templateName);
                }
                else
                {
                    try
                    {
                        // Any failure in the lookup or the copy is reported as a missing template,
                        // and the cause is dropped.
                        LevelSettings template = LevelSettings.GetAddTemplate(level.templateName);
                        level.settings = template.DeepCopy();
                    }
                    catch (Exception)
                    {
                        throw new IOException("Error reading levels file:" + levelsFileName + "\n  Line: " + lineNumber + ". Template does not exist: " + level.templateName);
                    }
                }
            }
            else if (line.StartsWith("referenceLevel:"))
            {
                // Only the name is stored; it is resolved in the last pass of LoadFileInternal.
                level.referenceLevel = line.Substring("referenceLevel:".Length).Trim();
            }
            else if (line.StartsWith("referenceFile:"))
            {
                level.referenceFile = line.Substring("referenceFile:".Length).Trim();
                // The file is parsed recursively on this same instance, so it shares
                // stringReplacements, and after it returns, phase is set back to LevelSettings for
                // the lines that follow. The file must produce exactly one stream, whose first level
                // supplies the content, template name and settings.
                string text = ResourceList.Instance.GetText(level.referenceFile);
                if (string.IsNullOrEmpty(text))
                {
                    throw new IOException("Error reading levels file:" + levelsFileName + "\n  Line: " + lineNumber + ". Referenced file " + level.referenceFile + " does not exist!");
                }
                IList<GameLevelStream> referenceParsed = LoadFileInternal(text, level.referenceFile);
                phase = Phase.LevelSettings;
                if (referenceParsed.Count != 1)
                {
                    throw new IOException("Error reading levels file:" + levelsFileName + "\n  Line: " + lineNumber + ". Referenced file " + level.referenceFile + " contains " + referenceParsed.Count + " levels! There should be only one level specified in referenced file.");
                }
                var parsedLevel = referenceParsed[0].streamLevels[0];
                level.contentRawData = new List<String>(parsedLevel.contentRawData.Count);
                foreach (String contentLine in parsedLevel.contentRawData)
                {
                    level.AddContentRawData(contentLine);
                }
                level.templateName = parsedLevel.templateName;
                level.settings = parsedLevel.settings.DeepCopy();
            }
            else if (line.StartsWith("content:"))
            {
                // Start parsing level content
                phase = Phase.LevelContent;
                level.contentRawData = new List<string>();
                string firstContentLine = line.Substring("content:".Length).Trim();
                if (firstContentLine.Length > 0)
                {
                    level.AddContentRawData(firstContentLine);
                }
            }
            else
            {
                if (level == null)
                {
                    throw new IOException("Error reading levels file:" + levelsFileName + "\n  Line: " + lineNumber + ". No level.");
                }
                // A line with no colon is an error. A line that starts with ':' (index 0) is
                // silently ignored.
                int index = line.IndexOf(':');
                if (index < 0)
                {
                    throw new IOException("Unrecognized line '" + line + "' in " + levelsFileName + "\n Line: " + lineNumber);
                }
                if (index > 0)
                {
                    string key = line.Substring(0, index).Trim();
                    string value = line.Substring(index + 1).Trim();

                    // Module params are parsed right away against level.settings as it is now. So
                    // the template: line must come first, and the module is the one from the
                    // template, before any override settings are applied after reading.
                    if (key.Equals("moduleParams"))
                    {
                        try
                        {
                            AddOverrideModuleParams(level, lineNumber, value);
                        }
                        catch (Exception e)
                        {
                            throw new ArgumentException("Failed to verify module params for level " + level.FullName + " in " + levelsFileName + ", line: " + lineNumber, e);
                        }
                    }
                    else if (key.Equals("adaptationParams"))
                    {
                        // Stored raw under the line number and checked after reading; a level may
                        // have several adaptationParams lines.
                        if (level.adaptationParamsRawData == null)
                        {
                            level.adaptationParamsRawData = new Dictionary<int, string>();
                        }
                        level.adaptationParamsRawData[lineNumber] = value;
                    }
                    else
                    {
                        // Unlike default settings, level keys are checked in every build.
                        try
                        {
                            CheckSettingKey(key);
                        }
                        catch (IOException e)
                        {
                            throw new IOException("Error reading levels file:" + levelsFileName + "\n  Line: " + lineNumber, e);
                        }
                        
                        if (level.overrideSettingsRawData == null)
                        {
                            level.overrideSettingsRawData = new Dictionary<string, string>();
                        }
                        // Replaces a copied default with the same exact key; the last line for a
                        // key wins.
                        level.overrideSettingsRawData[key] = value;
                    }
                }
            }

        }

        /// <summary>
        /// Returns true when the line was a shortcut key and has been applied straight to
        /// level.settings; false tells the caller to keep matching. Every shortcut except
        /// levelProbabilityMultiplier dereferences level.settings, so a missing template shows up
        /// as a NullReferenceException, which is turned into a clear message below.
        /// </summary>
        private bool CheckShortCuts(GameLevel level, string line)
        {
            if (line.StartsWith("levelProbabilityMultiplier:"))
            {
                // A value that isn't an integer throws FormatException, which isn't caught here.
                level.levelProbabilityMultiplier = int.Parse(line.Substring("levelProbabilityMultiplier:".Length).Trim());
                return true;
            }
            try
            {
                // instructions: and instructionSounds: both set instructionSounds; they are
                // aliases.
                if (line.StartsWith("instructions:"))
                {
                    level.settings.instructionSettings.instructionSounds =
                    line.Substring("instructions:".Length).Trim();
                    return true;
                }
                else if (line.StartsWith("instructionSounds:"))
                {
                    level.settings.instructionSettings.instructionSounds =
                    line.Substring("instructionSounds:".Length).Trim();
                    return true;
                }
                else if (line.StartsWith("instructionsText:"))
                {
                    level.settings.instructionSettings.instructionsText =
                    line.Substring("instructionsText:".Length).Trim();
                    return true;
                }
                else if (line.StartsWith("demoSequence:"))
                {
                    level.settings.demoSettings.demoSequence =
                    line.Substring("demoSequence:".Length).Trim();
                    return true;
                }
                else if (line.StartsWith("joinDemo:"))
                {
                    level.settings.demoSettings.joinDemo =
                    line.Substring("joinDemo:".Length).Trim();
                    return true;
                }
                else if (line.StartsWith("demoLevel:"))
                {
                    level.settings.demoSettings.demoLevel =
                    line.Substring("demoLevel:".Length).Trim();
                    return true;
                }
                else if (line.StartsWith("demoInstructions:"))
                {
                    level.settings.demoSettings.demoInstructions =
                    line.Substring("demoInstructions:".Length).Trim();
                    return true;
                }
                else if (line.StartsWith("demo:"))
                {
                    // Older spelling of joinDemo; it writes the same field.
                    if (Game.IsDebugBuild)
                    {
                        Debug.LogWarning("The old 'demo' attribute is now 'joinDemo'");
                    }
                    level.settings.demoSettings.joinDemo =
                    line.Substring("demo:".Length).Trim();
                    return true;
                }
                else if (line.StartsWith("soundFolder:"))
                {
                    level.settings.trialSettings.soundFolder =
                        line.Substring("soundFolder:".Length).Trim();
                    return true;
                }
                else if (line.StartsWith("imageFolder:"))
                {
                    level.settings.trialSettings.imageFolder =
                        line.Substring("imageFolder:".Length).Trim();
                    return true;
                }
                else if (line.StartsWith("contentType:"))
                {
                    // Enum.Parse matches names case-sensitively and also accepts numeric text; an
                    // unknown name throws ArgumentException.
                    level.settings.analysisSettings.contentType =
                        (ContentType)Enum.Parse(typeof(ContentType), line.Substring("contentType:".Length).Trim());
                    return true;
                }

                else if (line.StartsWith("blacklistedCards:"))
                {
                    // "1,2,3"

                    if (level.settings.moduleSettings.blacklistedCardIDs == null)
                    {
                        level.settings.moduleSettings.blacklistedCardIDs = new List<int>();
                    }
                    // Values are appended, so repeated blacklistedCards lines add up. int.Parse
                    // allows spaces around a number, so '1, 2,3' gives 1, 2, 3, but an empty entry
                    // such as a trailing comma throws FormatException.
                    string[] spli = line.Substring("blacklistedCards:".Length).Split(',');
                    foreach (string s in spli)
                    {
                        level.settings.moduleSettings.blacklistedCardIDs.Add(int.Parse(s));
                    }
                    return true;
                }
            }
            catch (NullReferenceException e)
            {
                // Only converted into the template message when settings is null; any other null
                // reference is rethrown.
                if (level.settings == null)
                {
                    string msg = string.Format("Template must be set before other settings - level \"{0}\",\nline \"{1}\"", level.FullName, line);
                    Debug.LogError(msg);
                    throw new Exception(msg, e);
                }
                else
                {
                    throw e;
                }
            }
            return false;
        }


        /// <summary>
        /// Checks a setting key by reflection over the public fields of LevelSettings. Accepted
        /// forms are 'group.field', where group is a LevelSettings field and field is a field of
        /// its type; a direct LevelSettings field; or a bare field found in the type of any public
        /// instance field. Anything else throws IOException.
        /// </summary>
        private static void CheckSettingKey(string key)
        {
            // Any key ending in maxItemsOnScreen, with or without a group, is refused with
            // InvalidOperationException rather than IOException.
            if (key.EndsWith("maxItemsOnScreen"))
            {
                throw new InvalidOperationException("maxItemsOnScreen cannot be changed from the levels file, it is a module limit!");
            }

            // Only the first dot splits the key, so 'a.b.c' looks for a field literally named
            // 'b.c', which cannot exist; deeper nesting is therefore rejected.
            int dot = key.IndexOf('.');
            if (dot > 0)
            {
                // Check structured setting, eg. "trialSettings.soundFolder"
                string levelSettingsGroup = key.Substring(0, dot).Trim();
                string levelSettingsKey = key.Substring(dot + 1);
                FieldInfo group = typeof(LevelSettings).GetField(levelSettingsGroup);
                if (group == null)
                {
                    throw new IOException("LevelSetting member \"" + levelSettingsGroup + "\" does not exist.");
                }
                if (group.FieldType.GetField(levelSettingsKey) == null)
                {
                    throw new IOException("Setting \"" + levelSettingsKey.Trim() + "\" does not exist in " + group.FieldType.ToString() + ".");
                }
                return;
            }

            if (typeof(LevelSettings).GetField(key) != null)
            {
                return;
            }

            // Loop to check that key exists in sub structure (name of it can be omitted)
            foreach (FieldInfo group in typeof(LevelSettings).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!group.IsPublic || group.IsStatic)
                {
                    continue;
                }

                // A bare key such as 'soundFolder' passes when some group, for example
                // trialSettings, has a field of that name.
                if (group.FieldType.GetField(key) != null)
                {
                    return;
                }
            }

            throw new IOException("Setting \"" + key.Trim() + "\" does not exist.");

        }

        /// <summary>
        /// Parses 'key=value|key=value' into typed module params on level.settings. Each key is
        /// looked up first in the module's nested ModuleParams enum, then in
        /// BaseTrialGame.BaseModuleParams. Its value is converted to the type ModuleParamsMapper
        /// expects; a key that maps to float with text '1.5' becomes 1.5f.
        /// </summary>
        private void AddOverrideModuleParams(GameLevel level, int lineNumber, string moduleParamsRaw)
        {
            string[] paramArray = moduleParamsRaw.Split('|');
            // A generic module is refused, because the set of allowed params depends on the
            // concrete module.
            if (level.settings.moduleSettings.gameModule == IngameModule.Generic)
            {
                throw new InvalidOperationException("Generic game modules cannot have module parameters, because parameters depend on the actual chosen module!");
            }

            // GetNestedType returns null when the module type has no ModuleParams enum; then only
            // the base params are accepted.
            Type moduleParamsEnumType = IngameModuleFinder.GetGameModuleType(level.settings.moduleSettings.gameModule).GetNestedType("ModuleParams");

            foreach (string moduleParamPair in paramArray)
            {
                // Empty pieces, for example from a trailing '|', are skipped.
                if (moduleParamPair.Length == 0)
                {
                    // Skip empty arrays
                    continue;
                }

                // A piece without '=' gives -1 and Substring throws; ReadLevelLine wraps this as
                // an ArgumentException with the line number.
                int equals = moduleParamPair.IndexOf("=");
                string paramKeyRaw = moduleParamPair.Substring(0, equals).Trim();

                Enum moduleParamKey = null;

                // Try to parse as a game module param
                if (moduleParamsEnumType != null)
                {
                    try
                    {
                        // Failures are swallowed so the base enum can be tried next; when both
                        // enums define a name, the module-specific one wins.
                        moduleParamKey = (Enum)Enum.Parse(moduleParamsEnumType, paramKeyRaw);
                    }
                    catch { }
                }

                // Next try to parse as a common game module param
                if (moduleParamKey == null)
                {
                    try
                    {
                        moduleParamKey = (Enum)Enum.Parse(typeof(BaseTrialGame.BaseModuleParams), paramKeyRaw);
                    }
                    catch { }
                }

                if (moduleParamKey == null)
                {
                    throw new IOException(string.Format("Unknown module parameter {0} for module {1} (level {2}, template {3}, line {4}",
                    paramKeyRaw, level.settings.moduleSettings.gameModule, level.FullName, level.settings.Name, lineNumber));
                }

                string paramValueRaw = moduleParamPair.Substring(equals + 1).Trim();

                Type expectedType = ModuleParamsMapper.GetExpectedType(moduleParamKey);

                // ParseType turns the text into a value, and ChangeType with the invariant culture
                // then coerces it to the exact expected type.
                level.settings.moduleSettings.AddModuleParam(moduleParamKey, Convert.ChangeType(ParseType(paramValueRaw, expectedType), expectedType, CultureInfo.InvariantCulture));
            }

        }

        /// <summary>
        /// Keys are source line numbers, used in error messages. The params are parsed only in the
        /// post-read pass, after the overrides, so the adaptation chosen by a key: line is the one
        /// used.
        /// </summary>
        private void VerifyAdaptationParams(GameLevel level, string levelsFileName)
        {
            foreach (KeyValuePair<int, string> pair in level.adaptationParamsRawData)
            {
                try
                {
                    AddOverrideAdaptationParams(level, pair.Key, pair.Value);
                }
                catch (Exception e)
                {
                    throw new ArgumentException("Failed to verify adaptation params for level " + level.FullName + " in " + levelsFileName + " line " + pair.Key, e);
                }
            }
        }

        /// <summary>
        /// Same format and conversion as module params, but keys must come from the adaptation
        /// class's nested AdaptationParams enum, with no common fallback. It is called only from
        /// the post-read pass, after override settings have chosen the adaptation.
        /// </summary>
        private void AddOverrideAdaptationParams(GameLevel level, int lineNumber, string adaptationParamsRaw)
        {
            string[] paramArray = adaptationParamsRaw.Split('|');
            Type moduleParamsEnumType = AdaptationFinder.GetAdaptationClass(level.settings.adaptationSettings.adaptation).GetNestedType("AdaptationParams");

            foreach (string moduleParamPair in paramArray)
            {
                if (moduleParamPair.Length == 0)
                {
                    // Skip empty arrays
                    continue;
                }

                int equals = moduleParamPair.IndexOf("=");
                string paramKeyRaw = moduleParamPair.Substring(0, equals).Trim();

                Enum moduleParamKey = null;

                // Try to parse as an adaptation param
                try
                {
                    // Enum.Parse also throws when the type is null, so an adaptation without an
                    // AdaptationParams enum rejects every key.
                    moduleParamKey = (Enum)Enum.Parse(moduleParamsEnumType, paramKeyRaw);
                }
                catch
                {
                }

                if (moduleParamKey == null)
                {
                    throw new IOException(string.Format("Unknown/unsupported adaptation parameter {0} for adaptation {1} (level {2}, module {3}, template {4}, line {5}",
                    paramKeyRaw, level.adaptationSettings.adaptation, level.FullName, level.settings.moduleSettings.gameModule, level.settings.Name, lineNumber));
                }

                string paramValueRaw = moduleParamPair.Substring(equals + 1).Trim();

                Type expectedType = AdaptationParamsMapper.GetExpectedType(moduleParamKey);
                object value = ParseType(paramValueRaw, expectedType);
                level.settings.adaptationSettings.AddAdaptationParam(moduleParamKey, Convert.ChangeType(value, expectedType, CultureInfo.InvariantCulture));
            }
        }


        /// <summary>
        /// Supports string, int, bool, float and enums; any other type throws. int.Parse uses the
        /// current culture while float uses the invariant one, so '0.5' parses the same everywhere.
        /// bool.Parse accepts 'true' and 'false' in any case.
        /// </summary>
        private static object ParseType(string value, Type expectedType)
        {
            if (expectedType == typeof(string))
            {
                return value;
            }
            else if (expectedType == typeof(int))
            {
                return int.Parse(value);
            }
            else if (expectedType == typeof(bool))
            {
                return bool.Parse(value);
            }
            else if (expectedType == typeof(float))
            {
                return float.Parse(value, NumberFormatInfo.InvariantInfo);
            }
            else if (expectedType.IsEnum)
            {
                try
                {
                    return Enum.Parse(expectedType, value);
                }
                catch (Exception)
                {
                    // Unknown enum names are reported with the enum type's name, and the original
                    // exception is dropped.
                    throw new ArgumentException("'" + value + "' is not a supported value for parameter '" + expectedType.Name + "'");
                }
            }
            else
            {
                throw new Exception("Parsing string " + value + " to type " + expectedType + " not supported");
            }
        }

        /// <summary>
        /// Resolves 'stream:level' or a bare level name. Bare names are searched only in the
        /// default stream from GameSettings. Otherwise the stream whose name equals the text before
        /// the first colon, ignoring case, is searched. A missing level logs an error or warning
        /// only when shouldExist is true, and null is returned either way.
        /// </summary>
        public virtual GameLevel GetLevel(string levelName, bool shouldExist = true)
        {
            if (levelName == null)
            {
                return null;
            }

            // Get level name with (optionally) full stream name.
            int colonIndex = levelName.IndexOf(':');
            if (colonIndex < 0)
            {
                // Level name without stream. Use default stream.
                if (QuateVia.game.GameSettings.levelSelection.levelStreamName != null)
                {
                    // Find the level from the stream
                    GameLevelStream defaultStream = GetStream(QuateVia.game.GameSettings.levelSelection.levelStreamName);
                    GameLevel level = null;
                    if (defaultStream != null)
                    {
                        level = defaultStream.FindLevel(levelName);
                    }

                    if (shouldExist && level == null)
                    {
                        // Error
                        Debug.LogError(string.Format("Could not find level {0} in default stream {1}", levelName, QuateVia.game.GameSettings.levelSelection.levelStreamName));
                    }

                    return level;
                }
                else
                {
                    // Level name without stream, game has no default stream => not found
                    if (shouldExist)
                    {
                        Debug.LogError(string.Format("No stream part in level name {0} and no game default stream", levelName));
                    }
                    return null;
                }
            }

            // Iterate through streams.
            for (int i = 0; i < streams.Count; i++)
            {
                GameLevelStream stream = streams[i];

                // Equal length plus a case-insensitive prefix means the stream part matches:
                // 'Basics:L1' has colonIndex 6 and matches stream 'Basics', length 6. FindLevel
                // receives the full name, stream part included.
                if (stream.streamName.Length == colonIndex && levelName.StartsWith(stream.streamName, StringComparison.InvariantCultureIgnoreCase))
                {
                    GameLevel level = stream.FindLevel(levelName);
                    if (level != null)
                    {

                        return level;
                    }
                }
            }

            if (shouldExist)
            {
                Debug.LogWarning(string.Format("Could not find level {0}", levelName));
            }

            return null;
        }

        /// <summary>
        /// Returns the live list, so changes made by the caller alter this instance's streams.
        /// </summary>
        public List<GameLevelStream> GetStreamsReference()
        {
            return streams;
        }

        /// <summary>
        /// Copies every stream through CopyStream and drops copies left empty, for example streams
        /// with only inactive levels when includeInactive is false.
        /// </summary>
        public virtual List<GameLevelStream> GetStreamsCopy(bool includeInactive = true)
        {
            var streamsCopy = new List<GameLevelStream>(streams.Count);
            for (int i = 0; i < streams.Count; i++)
            {
                GameLevelStream copy = CopyStream(streams[i], includeInactive);
                if (copy.streamLevels.Count > 0)
                {
                    streamsCopy.Add(copy);
                }
            }
            return streamsCopy;
        }

        /// <summary>
        /// Finds the stream by case-insensitive name, then copies it like the overload below.
        /// </summary>
        public virtual GameLevelStream CopyStream(string streamName, bool includeInactive = true)
        {
            GameLevelStream stream = GetStream(streamName);
            return CopyStream(stream, includeInactive);
        }

        /// <summary>
        /// Filtering and dynamic reference replacement act on the copy from DeepCopy. Levels
        /// without settings are kept even when inactive levels are filtered out. References are
        /// resolved again on every call, so each copy may pick a different level as play counts
        /// change.
        /// </summary>
        public virtual GameLevelStream CopyStream(GameLevelStream stream, bool includeInactive = true)
        {
            stream = stream.DeepCopy();
            if (!includeInactive)
            {
                // Goes backwards so that RemoveAt doesn't shift indices still to be visited.
                for (int i = stream.streamLevels.Count - 1; i >= 0; --i)
                {
                    GameLevel level = stream.streamLevels[i];
                    if (level.settings != null && level.settings.inactive)
                    {
                        stream.streamLevels.RemoveAt(i);
                    }
                }
            }
            HandleDynamicReferences(stream);
            return stream;
        }

        private void HandleDynamicReferences(GameLevelStream stream)
        {
            HandleDynamicReferences(stream.streamLevels);
        }

        private void HandleDynamicReferences(List<GameLevel> levels)
        {
            for (int i = 0; i < levels.Count; ++i)
            {
                levels[i] = this.HandleDynamicReferences(levels[i]);
            }
        }

        /// <summary>
        /// A level with referenceNextFromStream is replaced by the level of that stream the current
        /// player has tried least. Ties go to the earliest level, because only a strictly smaller
        /// count changes the choice: tries 3, 1, 1 pick the second. With no player, the stream's
        /// first level is returned. An unknown or empty stream yields null, which takes the level's
        /// place in the list. The chosen level is the loaded object from GetStream.
        /// </summary>
        private GameLevel HandleDynamicReferences(GameLevel level)
        {
            if (level.referenceNextFromStream != null)
            {
                // Choose from the stream, based on how many times each level has been played
                Player player = PlayerHandler.CurrentPlayer;

                GameLevel chosenLevel = null;
                // Starts at int.MaxValue, so the first level always becomes the initial choice.
                int prevTimesTried = int.MaxValue;

                GameLevelStream stream = GetStream(level.referenceNextFromStream);
                if (stream != null)
                {
                    for (int i = 0; i < stream.streamLevels.Count; i++)
                    {
                        GameLevel other = stream.streamLevels[i];
                        // The player check is inside the loop, so an empty stream gives null even
                        // when there is no player.
                        if (player == null)
                        {
                            // No player => return 1st level
                            return other;
                        }

                        // Play counts are looked up by full name.
                        int timesTried = player.playedLevels.GetTimesTried(other.FullName);
                        if (timesTried < prevTimesTried)
                        {
                            prevTimesTried = timesTried;
                            chosenLevel = other;
                        }
                    }
                }

                return chosenLevel;
            }
            else
            {
                // No dynamic references at the moment.
                return level;
            }
        }

        /// <summary>
        /// Linear, case-insensitive search of the top-level streams; returns null when none matches
        /// or when streamName is null.
        /// </summary>
        public GameLevelStream GetStream(string streamName)
        {
            for (int i = 0; i < streams.Count; i++)
            {
                GameLevelStream stream = streams[i];
                if (stream.streamName.Equals(streamName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return stream;
                }
            }

            return null;
        }

        /// <summary>
        /// Always returns an instance. A missing file logs an error, and a parse failure is logged
        /// together with its inner exception; both leave the instance with no streams.
        /// </summary>
        public static GameLevels LoadDefaultLevelsFile()
        {
            GameLevels levels = new GameLevels();
            try
            {
                string text = ResourceList.Instance.GetText(LevelsResourcePath);
                if (string.IsNullOrEmpty(text))
                {
                    Debug.LogError("Levels file not found: " + LevelsResourcePath);
                }
                else
                {
                    levels.Load(text, LevelsResourcePath);
                }
            }
            catch (Exception e)
            {
                ErrorLogView.LogError("Error loading default levels file!");
                ErrorLogView.LogException(e);
                if (e.InnerException != null)
                {
                    ErrorLogView.LogException(e.InnerException);
                }
            }
            return levels;
        }

        /// <summary>
        /// Names in file order, including implicit streams and streams made by % lines.
        /// </summary>
        public IList<string> GetStreamNamesList()
        {
            List<string> list = new List<string>(streams.Count);
            for (int i = 0; i < streams.Count; i++)
            {
                list.Add(streams[i].streamName);
            }
            return list;
        }

        /// <summary>
        /// Searches from the last stream's last level backwards, so it returns the accepted level
        /// that comes last in stream order.
        /// </summary>
        public GameLevel GetLastApplicableLevel(LevelCheckDelegate levelChecker)
        {
            for (int streamIndex = streams.Count - 1; streamIndex >= 0; streamIndex--)
            {
                GameLevelStream stream = streams[streamIndex];
                for (int i = stream.streamLevels.Count - 1; i >= 0; i--)
                {
                    GameLevel level = stream.streamLevels[i];
                    if (levelChecker(level))
                    {
                        return level;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// First accepted level in stream order, then level order; null when none is accepted.
        /// </summary>
        public GameLevel GetFirstApplicableLevel(LevelCheckDelegate levelChecker)
        {
            for (int streamIndex = 0; streamIndex < streams.Count; streamIndex++)
            {
                GameLevelStream stream = streams[streamIndex];
                for (int i = 0; i < stream.streamLevels.Count; i++)
                {
                    GameLevel level = stream.streamLevels[i];
                    if (levelChecker(level))
                    {
                        return level;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches only the given stream; dynamic references are not resolved.
        /// </summary>
        public GameLevel GetFirstApplicableLevelFromStream(GameLevelStream stream, LevelCheckDelegate levelChecker)
        {
            for (int i = 0; i < stream.streamLevels.Count; i++)
            {
                GameLevel level = stream.streamLevels[i];
                if (levelChecker(level))
                {
                    return level;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends every loaded level to the caller's list in stream order, without clearing it
        /// first. Dynamic references are not resolved here, unlike in the copies.
        /// </summary>
        public void GetLevelList(IList<GameLevel> levelsList)
        {
            for (int streamIndex = 0; streamIndex < streams.Count; streamIndex++)
            {
                GameLevelStream stream = streams[streamIndex];
                for (int i = 0; i < stream.streamLevels.Count; i++)
                {
                    GameLevel level = stream.streamLevels[i];
                    levelsList.Add(level);
                }
            }
        }

        public bool HasLevelsWithIntention(LevelIntention intention)
        {
            foreach (GameLevelStream stream in streams)
            {
                foreach (GameLevel level in stream.streamLevels)
                {
                    // Levels without settings are skipped; the intention is read through
                    // level.analysisSettings.
                    if (level.settings != null && level.analysisSettings.levelIntention == intention)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
