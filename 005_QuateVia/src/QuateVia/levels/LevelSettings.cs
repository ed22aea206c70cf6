/*
 * Describes everything a single level needs, each part held in its own nested settings object: the
 * game module that runs it, how difficulty adapts, when it counts as passed, rewards, logging
 * intent, trial timing, item display, demos and instructions. A shared static registry keeps named
 * templates that other code fetches, or creates, by name. Text overrides given as key/value
 * strings are written into these objects by reflection. DeepCopy rebuilds every nested object, so
 * a copied level can be altered without touching the template it came from.
 */
using System;
using UnityEngine;
using System.Reflection;
using QuateVia.ingame;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game.Logging;
using QuateVia.game;
using System.Globalization;

namespace QuateVia.levels
{
    public class LevelSettings : IDeepCopyable<LevelSettings>
    {
        /// <summary>
        /// Shared by every instance and keyed by template Name. Entries are stored as given, so
        /// changing a template returned from here changes it for every caller.
        /// </summary>
        private static readonly Dictionary<string, LevelSettings> settingTemplates = new Dictionary<string, LevelSettings>();
        //THESE ARE ONLY USED IN LEVEL TEMPLATES.
        public string Name
        {
            get; set;
        }

        public bool AllowCards
        {
            // Only levels whose analysis intention is LEVEL report true; every other intention
            // disallows cards.
            get { return analysisSettings.levelIntention == LevelIntention.LEVEL; }
        }

        public LevelSettings()
        {
        }

        #region Static
        public static void AddTemplate(LevelSettings settings)
        {
            // Names must be unique: registering a second template under an existing Name throws
            // instead of replacing the first. A null Name fails in the dictionary lookup.
            if (settingTemplates.ContainsKey(settings.Name)) throw new Exception("Template " + settings.Name + " already exists.");
            settingTemplates[settings.Name] = settings;
        }

        public static LevelSettings GetAddTemplate(string templateName)
        {
            // A registered template comes back as the same shared instance, not a copy. An unknown
            // name is handed to LevelTemplates.AddTemplate and its result is returned.
            if (settingTemplates.ContainsKey(templateName))
            {
                return settingTemplates[templateName];
            }
            else
            {
                return LevelTemplates.AddTemplate(templateName);
            }
        }
        #endregion

        public LevelSettings(string name)
        {
            // Templates need a usable registry key, so a null or empty name is rejected here.
            if (string.IsNullOrEmpty(name)) throw new Exception("Invalid template name.");
            Name = name;
        }

        public string description;

        public ModuleSettings moduleSettings = new ModuleSettings();
        public class ModuleSettings : IDeepCopyable<ModuleSettings>
        {
            public IngameModule gameModule;
            public IngameModule[] possibleGameModules;
            public int maxItemsOnScreen = 21;
            public bool showSpeedFeedback = false;
            public int progressType = -1;
            /// <summary>
            /// Created on the first successful AddModuleParam and null until then. HasModuleParams
            /// and GetModuleParam treat null as having no params.
            /// </summary>
            private Dictionary<Enum, object> moduleParams = null;
            public List<int> blacklistedCardIDs;

            public bool HasModuleParams
            {
                get { return moduleParams != null && moduleParams.Count > 0; }
            }

            public void AddModuleParam<T>(Enum key, T value)
            {
                // A null key or value is logged and dropped instead of stored. Value-type
                // arguments are boxed, so they never count as null.
                if (key == null || value == null)
                {
                    Debug.LogError("Invalid module param " + key + " : " + value);
                    return;
                }
                // The TrialCorrectFeedBack spelling is remapped to TrialCorrectFeedback before
                // storing. Settings written with either spelling end up under one key and are
                // found by lookups that use the second spelling.
                if (key.GetType() == typeof(BaseTrialGame.BaseModuleParams) && ((BaseTrialGame.BaseModuleParams)(object)key) == BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack)
                {
                    key = BaseTrialGame.BaseModuleParams.TrialCorrectFeedback;
                }
                if (moduleParams == null)
                {
                    moduleParams = new Dictionary<Enum, object>();
                }
                // The indexer overwrites, so adding the same key twice keeps only the later value.
                moduleParams[key] = value;
            }

            public T GetModuleParam<T>(Enum key, T defaultValue)
            {
                // Keys match by enum type and value, unlike the name-based matching in
                // AdaptationSettings. Stored values are converted to T with the invariant culture,
                // so a stored string "0.5" read as float gives 0.5 in any locale. Values that
                // cannot convert make ChangeType throw.
                if (moduleParams != null && moduleParams.ContainsKey(key))
                {
                    return (T)Convert.ChangeType(moduleParams[key], typeof(T), CultureInfo.InvariantCulture);
                }
                return defaultValue;
            }
            public ModuleSettings DeepCopy()
            {
                ModuleSettings copy = new ModuleSettings();

                copy.gameModule = gameModule;
                copy.maxItemsOnScreen = maxItemsOnScreen;
                copy.showSpeedFeedback = showSpeedFeedback;
                copy.progressType = progressType;

                if (possibleGameModules != null)
                {
                    // Cloned, so replacing entries in one array does not change the other.
                    copy.possibleGameModules = (IngameModule[])possibleGameModules.Clone();
                }

                if (moduleParams != null)
                {
                    // The dictionary is new, but its values are the same object references, so
                    // mutable values stay shared between copies.
                    copy.moduleParams = new Dictionary<Enum, object>(moduleParams);
                }

                if (blacklistedCardIDs != null)
                {
                    copy.blacklistedCardIDs = new List<int>(blacklistedCardIDs);
                }

                return copy;
            }

            public bool HasSetting(Enum key)
            {
                // This is an exact-key lookup. It needs at least one param added beforehand,
                // because moduleParams is null until then.
                return moduleParams.ContainsKey(key);
            }
        }

        public AdaptationSettings adaptationSettings = new AdaptationSettings();
        public class AdaptationSettings : IDeepCopyable<AdaptationSettings>
        {
            public AdaptationType adaptation;
            /// <summary>
            /// Keyed by enum value, but every lookup compares keys by their ToString name. Params
            /// from different enum types that share a member name are therefore treated as one
            /// setting.
            /// </summary>
            protected Dictionary<Enum, object> adaptationParams = null;
            public int trialCount = 0;
            public int maximumTrialCount = 0;
            public bool CountOnlyCorrectTrialsForLevelEnding;
            public int practiceTrialsInBeginning;
            public int maxItems = 8;
            public int minItems = 2;
            public int itemCountMultiplier = 1;

            public bool HasAdaptationParams
            {
                get { return adaptationParams != null && adaptationParams.Count > 0; }
            }

            public virtual void AddAdaptationParam<T>(Enum key, T value)
            {
                if (key == null || value == null)
                {
                    Debug.LogError("Invalid adaptation param " + key + " : " + value);
                    return;
                }
                // The first insertion creates the dictionary. Later insertions first look for an
                // entry whose key has the same name but comes from another enum type.
                if (adaptationParams == null)
                {
                    adaptationParams = new Dictionary<Enum, object>();
                }
                else
                {
                    Enum k = null;
                    string ksString = key.ToString();

                    foreach (var item in adaptationParams)
                    {
                        if (item.Key.GetType() != key.GetType() && item.Key.ToString().Equals(ksString))
                        {
                            k = item.Key;
                            break;
                        }
                    }
                    // Example: with OtherParams.Speed stored, adding MyParams.Speed removes the
                    // OtherParams entry and leaves one entry named Speed. A key of the same enum
                    // type is not removed here; the indexer below overwrites it.
                    if (k != null)
                    {
                        adaptationParams.Remove(k);
                    }
                }
                adaptationParams[key] = value;
            }

            [System.Diagnostics.Conditional("UNITY_EDITOR")]
            public void VerifyAdaptationParamNames(string levelName)
            {
                // Exists only in editor builds; calls to it are dropped from other builds. It
                // warns once for each key whose name has already been seen in this dictionary.
                if (HasAdaptationParams)
                {
                    HashSet<string> usedAdaptationParams = new HashSet<string>();
                    foreach (var item in adaptationParams)
                    {
                        string key = item.Key.ToString();
                        if (usedAdaptationParams.Contains(key))
                        {
                            Debug.LogWarning("Adaptation params for <color=lightblue>#" + levelName + "</color> already contains <color=lightblue>'" + key + "'</color>! They're of different enum, but same name. This may cause problems if the values differ!");
                        }

                        usedAdaptationParams.Add(key);
                    }
                }

            }

            public bool HasAdaptationParam(Enum key)
            {
                if (adaptationParams != null)
                {
                    foreach (var item in adaptationParams)
                    {
                        // Matches by name, so any enum member named like a stored key reports
                        // true, whatever its enum type.
                        if (item.Key.ToString() == key.ToString())
                            return true;
                    }
                }
                return false;
            }

            public T GetAdaptationParam<T>(Enum key, T defaultValue)
            {
                if (adaptationParams != null)
                {
                    foreach (var item in adaptationParams)
                    {
                        // Returns the first entry whose key name matches, in dictionary
                        // enumeration order.
                        if (item.Key.ToString() == key.ToString())
                        {
                            object value = item.Value;
                            // Asking for object returns the stored value as is, skipping
                            // conversion, so values that cannot be converted can still be fetched.
                            if (typeof(T) == typeof(object))
                            {
                                return (T)value;
                            }

                            // Other types go through invariant-culture conversion; for example, a
                            // stored int 3 read as float yields 3.0. A value that cannot be
                            // converted throws.
                            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                        }
                    }
                }

                return defaultValue;
            }

            public AdaptationSettings DeepCopy()
            {
                // Copies every plain field by value. The params dictionary is rebuilt, but it
                // holds the same value references.
                AdaptationSettings copy = new AdaptationSettings();

                copy.adaptation = adaptation;
                copy.trialCount = trialCount;
                copy.practiceTrialsInBeginning = practiceTrialsInBeginning;
                copy.CountOnlyCorrectTrialsForLevelEnding = CountOnlyCorrectTrialsForLevelEnding;
                copy.maximumTrialCount = maximumTrialCount;

                copy.maxItems = maxItems;
                copy.minItems = minItems;
                copy.itemCountMultiplier = itemCountMultiplier;

                if (adaptationParams != null)
                {
                    copy.adaptationParams = new Dictionary<Enum, object>(adaptationParams);
                }

                return copy;
            }

            public List<LogEventParameter> GetLoggableAdaptationParams()
            {
                // Returns null, not an empty list, when there are no params, so callers must check
                // for null. Each entry becomes a pair of name and value strings taken from
                // ToString.
                if (adaptationParams != null && adaptationParams.Count > 0)
                {
                    List<LogEventParameter> list = new List<LogEventParameter>();
                    foreach (var item in adaptationParams)
                    {
                        list.Add(new LogEventParameter(item.Key.ToString(), item.Value.ToString()));
                    }
                    return list;
                }
                return null;
            }

            public bool HasSetting(Enum key)
            {
                // An exact-key lookup, unlike HasAdaptationParam. It requires the dictionary to
                // exist, which means at least one param must have been added.
                return adaptationParams.ContainsKey(key);
            }
        }


        public PassSettings passSettings = new PassSettings();
        public class PassSettings : IDeepCopyable<PassSettings>
        {

            public int levelPassParameter;
            public int skipLevelAfterTries;
            public int maxMistakesPerItem;
            public LevelPassType levelPassType = LevelPassType.Always;
            public float levelTimeOut = 0;
            public bool strictLevelTimeOut = false;
            public float levelPauseTimeout = 300;
            public float trialPauseTimeout = 15;
            public float desiredContentTime = -1;
            public bool unplayableAfterPassed;
            public bool unplayableAfterMaxStars;

            public PassSettings DeepCopy()
            {
                // All fields are numbers, bools or an enum, so a memberwise clone is already a
                // complete, independent copy.
                return (PassSettings)MemberwiseClone();
            }
        }


        public RewardSettings rewardSettings = new RewardSettings();
        public class RewardSettings : IDeepCopyable<RewardSettings>
        {
            public Reward.RewardType rewardType;
            public string rewardParameter;
            public Reward.RewardType failedRewardType;
            public string failedRewardParameter;
            public ScoreMeterType scoreMeterType;
            public ScoreMeterProgressType scoreMeterProgressType;

            public RewardSettings DeepCopy()
            {
                return (RewardSettings)MemberwiseClone();
            }
        }

        public AnalysisSettings analysisSettings = new AnalysisSettings();
        public class AnalysisSettings : IDeepCopyable<AnalysisSettings>
        {
            public LevelIntention levelIntention;
            public AnalysisMethod analysisMethod;
            public string analysisType;

            //Defines what is the content that is interacted with at this level
            public ContentType contentType;

            //Defines wether items used in trials should be logged
            public bool logItems = true;

            public AnalysisSettings DeepCopy()
            {
                return (AnalysisSettings)MemberwiseClone();
            }
        }

        public TrialSettings trialSettings = new TrialSettings();
        public class TrialSettings : IDeepCopyable<TrialSettings>
        {
            public bool hourglassVisible;
            public float trialTimeout = -1;
            public bool fadeTexts;
            public bool adaptiveTimeout;
            public float trialTimeoutDelay;
            public double automatedReplayStimuliTime = 0;
            public float autoPauseTime = 0; //how long stimuli is played before pause is activated
            public string soundFolder;
            public string imageFolder;
            public int allowedSoundReplays = 100;

            public TrialSettings DeepCopy()
            {
                // Only numbers, bools and strings are held here. Strings are immutable, so a
                // memberwise clone is independent of the source.
                return (TrialSettings)MemberwiseClone();
            }
        }

        public ItemSettings itemSettings = new ItemSettings();
        public class ItemSettings : IDeepCopyable<ItemSettings>
        {
            public string font;
            public ItemCase overrideItemCase;
            public bool allowChangeItemCase = true;

            public ItemSettings DeepCopy()
            {
                return (ItemSettings)MemberwiseClone();
            }
        }

        public string background;
        public bool inactive = false;
        public string theme;
        public string trainingLevels;
        public string levelIcon;
        public string iconOverlay;
        public bool isSupportLevel;

        public DemoSettings demoSettings = new DemoSettings();
        public class DemoSettings : IDeepCopyable<DemoSettings>
        {
            public string demoSequence;   //demo seq
            public string joinDemo;    //join demo
            public string demoLevel;   //demo level
            public string demoInstructions;

            public bool HasDemo
            {
                // A demo exists when a join demo, a demo level or a demo sequence is set;
                // demoInstructions alone does not count.
                get { return !string.IsNullOrEmpty(joinDemo) || !string.IsNullOrEmpty(demoLevel) || !string.IsNullOrEmpty(demoSequence); }
            }

            public DemoSettings DeepCopy()
            {
                // All fields are strings, so a memberwise clone shares nothing mutable.
                return (DemoSettings)MemberwiseClone();
            }
        }

        public InstructionSettings instructionSettings = new InstructionSettings();
        public class InstructionSettings : IDeepCopyable<InstructionSettings>
        {
            public string instructionSounds;
            public string instructionsText;
            public InstructorType instructorType = InstructorType.Default;
            public bool repeatInstructionsEveryTrial = false;
            public bool repeatInstructionsAfterWrong = false;

            public InstructionSettings DeepCopy()
            {
                return (InstructionSettings)MemberwiseClone();
            }
        }

        #region Useful methods

        public virtual void ApplyOverrideSettings(Dictionary<string, string> overrideSettingsRawData)
        {
            // A null map does nothing. Each key names a field either as "subObject.field", such as
            // "passSettings.levelTimeOut", or as a bare field name.
            if (overrideSettingsRawData == null) return;
            Type typeOfLS = typeof(LevelSettings);
            foreach (var kv in overrideSettingsRawData)
            {
                try
                {
                    int keyDot = kv.Key.IndexOf('.');
                    FieldInfo targetfInfo = null;
                    object targetInstance = this;
                    // A dot at index 0 fails this test, so such a key is treated as a bare name.
                    if (keyDot > 0)
                    {
                        string subObjName = kv.Key.Substring(0, keyDot);
                        string keyVal = kv.Key.Substring(keyDot + 1);

                        FieldInfo subObject = GetType().GetField(subObjName);
                        // An unknown sub-object name gives a null FieldInfo; the resulting
                        // exception is caught below and rethrown with the key. The nested settings
                        // are classes, so setting a field on this instance changes this
                        // LevelSettings in place.
                        targetInstance = subObject.GetValue(this);
                        targetfInfo = subObject.FieldType.GetField(keyVal);
                    }
                    else
                    {
                        // Uses the runtime type, so fields declared by derived classes are found
                        // too. The fallback search below looks only at LevelSettings' own fields.
                        targetfInfo = GetType().GetField(kv.Key);
                        if (targetfInfo == null)
                        {
                            // A bare name not found on this object is looked up inside each public
                            // nested settings object. The first one returned by reflection that
                            // declares it wins, so a name shared by two sub-objects reaches only
                            // one of them.
                            foreach (FieldInfo fieldInfo in typeOfLS.GetFields(BindingFlags.Public | BindingFlags.Instance))
                            {
                                if (fieldInfo.IsPublic && !fieldInfo.IsStatic)
                                {
                                    var fI = fieldInfo.FieldType.GetField(kv.Key);
                                    if (fI != null)
                                    {
                                        targetInstance = fieldInfo.GetValue(this);
                                        targetfInfo = fI;
                                        break;
                                    }
                                }
                            }
                            if (targetfInfo == null)
                            {
                                throw new InvalidOperationException("Could not find key " + kv.Key);
                            }
                        }
                    }

                    // we have to handle things a bit differently when we want to add stuff to a dictionary instead of replacing the whole thing completely.
                    Type t = targetfInfo.FieldType;
                    // Dictionary fields are merged rather than replaced: the value "a=1|b=2"
                    // yields entries a and b, which are added to any existing dictionary.
                    if (t == typeof(Dictionary<string, string>))
                    {
                        Dictionary<string, string> newRawData = new Dictionary<string, string>();
                        foreach (string keyPair in kv.Value.Split('|'))
                        {
                            if (keyPair.Length == 0) continue; // fixes exceptions that happend when the string ended with ' | '
                            // Each non-empty piece must contain '='; without it rawKey[1] throws.
                            // Anything after a second '=' is dropped.
                            string[] rawKey = keyPair.Split('=');
                            newRawData[rawKey[0]] = rawKey[1];
                        }
                        Dictionary<string, string> oldRawData = (Dictionary<string, string>)targetfInfo.GetValue(targetInstance);
                        if (oldRawData == null)
                        {
                            targetfInfo.SetValue(targetInstance, newRawData);
                        }
                        else
                        {
                            oldRawData.AddRange(newRawData);
                            targetfInfo.SetValue(targetInstance, oldRawData);
                        }
                    }
                    else if (t.IsEnum)
                    {
                        // Enum.Parse accepts member names, matched case-sensitively, or numeric
                        // strings.
                        targetfInfo.SetValue(targetInstance, Enum.Parse(t, kv.Value));
                    }
                    else
                    {
                        // Everything else converts with the invariant culture, so "1.5" parses as
                        // 1.5 on any device locale, and bools take "True" or "False".
                        targetfInfo.SetValue(targetInstance, Convert.ChangeType(kv.Value, t, CultureInfo.InvariantCulture));
                    }
                }
                catch (Exception ignore)
                {
                    Debug.LogException(ignore);
                    // Any failure stops the remaining keys. Keys already applied stay applied,
                    // because nothing is rolled back.
                    throw new Exception("Error parsing override settings: " + kv.Key + " : " + kv.Value + " " + ignore.Message);
                }
            }

        }

        #endregion

        public LevelSettings DeepCopy()
        {
            // MemberwiseClone copies the top-level strings and bools, including Name. Each nested
            // settings object is then replaced by its own copy, so the result shares no settings
            // object with the source.
            LevelSettings copy = (LevelSettings)MemberwiseClone();

            copy.adaptationSettings = adaptationSettings.DeepCopy();
            copy.moduleSettings = moduleSettings.DeepCopy();
            copy.passSettings = passSettings.DeepCopy();
            copy.trialSettings = trialSettings.DeepCopy();
            copy.analysisSettings = analysisSettings.DeepCopy();
            copy.demoSettings = demoSettings.DeepCopy();
            copy.rewardSettings = rewardSettings.DeepCopy();
            copy.instructionSettings = instructionSettings.DeepCopy();
            copy.itemSettings = itemSettings.DeepCopy();

            return copy;
        }

        [System.Diagnostics.Conditional("DEVELOPMENT_BUILD")]
        internal void CheckMaxItems()
        {
            // Development builds only. Example: maxItems 8 with multiplier 3 needs 24 items, above
            // the default 21 on screen, so a warning is logged; no value is changed.
            if (adaptationSettings.maxItems * adaptationSettings.itemCountMultiplier > moduleSettings.maxItemsOnScreen)
            {
                UnityEngine.Debug.LogWarning(string.Format("{0} cannot handle {1} * {2} items on the screen (max {3}), adaptationSettings.maxItems or adaptationSettings.itemMultiplier should be reduced.",
                    moduleSettings.gameModule, adaptationSettings.maxItems, adaptationSettings.itemCountMultiplier, moduleSettings.maxItemsOnScreen));
            }
        }
    }
}
