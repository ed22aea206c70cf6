/*
 * Runs one quest or cutscene on the map and keeps its own variables. BeginQuest checks completion
 * and the prerequisite, may autosave, and records the avatar position and guidance state. It then
 * hides map paths, shows boundary lines, hooks the nav-mesh surface callback and raises the start
 * events. EndQuest restores paths and boundaries and may walk the avatar back to the starting
 * node. HandleQuestEnding then marks completion, rebakes, restores input and guidance, shows the
 * banner and raises the end events. SetVar queues changed variables so LateUpdate calls their
 * listeners once per frame, and completion is saved as a two-byte record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.Timeline;
using QuateVia.adventuremap.serialization;
using QuateVia.adventuremap.conversation;
using QuateVia.pets;
using QuateVia.player;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// A quest or cutscene.
    /// </summary>
    [RequireComponent(typeof(SaveableMapObject))]
    public class MapQuest : SaveableScript
    {
        /// <summary>
        /// Is emitted when a (any) map quest starts.
        /// </summary>
        public static event BoolDelegate OnQuestStarted;

        /// <summary>
        /// Is emitted when a (any) map quest ends.
        /// </summary>
        public static event BoolDelegate OnQuestEnded;

        /// <summary>
        /// Called when variable changes and this is registered as listener.
        /// </summary>
        [Serializable]
        public class StringEvent : UnityEvent<string> { }

        /// <summary>
        /// An event for a variable change.
        /// </summary>
        [Serializable]
        public class OnVarChange
        {
            /// <summary>
            /// CallVarChange matches this against variable names case-insensitively, and if several
            /// entries share a name only the first in changeListeners is invoked.
            /// </summary>
            public string varName;
            /// <summary>
            /// Receives the variable's name, not its new value; a listener that needs the value
            /// reads it back through GetVar.
            /// </summary>
            public StringEvent onVarChanged;
        }

        /// <summary>
        /// DoPlayerNameReplacement matches this case-sensitively, so only the exact upper-case
        /// token is swapped.
        /// </summary>
        private const string PLAYERNAME_REPLACEMENT = "PLAYERNAME";

        /// <summary>
        /// Whether quest has already been started.
        /// </summary>
        /// <value></value>
	    public bool QuestStarted { get; private set; }
        /// <summary>
        /// Whether quest has been completed.
        /// </summary>
        /// <value></value>
        public bool QuestCompleted { get; private set; }

        /// <summary>
        /// Whether a map quest has been started and not yet finished.
        /// </summary>
        /// <value></value>
        public static bool IsMapQuestActive { get; private set; }

        [Header("Map Quest")]
        // The name of Zalnenor conversation file for this quest (if any).
        [SerializeField]
        private string conversationFile;
        // If this is a cutscene: The player input is disabled automatically at the beginning of the "quest" and enabled again after the "quest" ends.
        [SerializeField]
        [Tooltip("For cutscenes player input is always disabled during the \"quest\"")]
        private bool isCutscene;
        // If this is true, the quest/cutscene is not marked as completed, so it can be repeated.
        [SerializeField]
        [Tooltip("If this is true, the quest/cutscene is not marked as completed, so it can be repeated.")]
        private bool repeatable;
        // If this is true, avatar walks back to the quest node that started the quest upon quest completion.
        [SerializeField]
        [Tooltip("If this is true, avatar walks back to the quest node that started the quest upon quest completion.")]
        private bool walkBackToQuestNode = true;
        // Boundary lines shown while this map quest is active.
        [SerializeField]
        [Tooltip("Line(s) for the quest boundary, if needed.")]
        private LineRenderer[] questBoundary;
        // WalkableAreas add to the navmesh when this map quest is active.
        [SerializeField]
        [Tooltip("Objects containing a mesh that gets included in the nav mesh. These objects are not visible.")]
        private GameObject[] walkableAreas;
        // Autosave on quest begin
        [SerializeField]
        [Tooltip("Automatically save the game when a map quest begins.")]
        private bool autosaveOnQuestBegin = true;

        [Header("Quest variables")]
        // If a quest is set here, that quest needs to be completed before this quest can start. If not, the quest cannot be started, and no error is returned from the start call.
        [SerializeField]
        [Tooltip("If set, the referenced quest is needed to have been completed before this quest can begin.")]
        private MapQuest prerequisiteQuest;

        /// <summary>
        /// GetVar searches these per-quest variables in list order, and SetVar appends to the list
        /// at runtime when asked to add a missing variable.
        /// </summary>
        [SerializeField]
        private List<MapVar> variables;

        [Header("Variable change listeners")]
        public OnVarChange[] changeListeners;

        /// <summary>
        /// Node passed to BeginQuest; EndQuest walks back to it and HandleQuestEnding queues its
        /// level, and both steps are skipped when it is null.
        /// </summary>
        MapNode questNode;

        /// <summary>
        /// Invoked at the end of BeginQuest, right after the static OnQuestStarted.
        /// </summary>
        [SerializeField]
        private UnityEvent onQuestStarted = new UnityEvent();

        /// <summary>
        /// Invoked in HandleQuestEnding before the static OnQuestEnded, the reverse of the order
        /// used at start.
        /// </summary>
        [SerializeField]
        private UnityEvent onQuestEnded = new UnityEvent();

        /// <summary>
        /// DeserializeBytes invokes this only when a loaded record says the quest is completed, so
        /// the scene can be put into its finished state on load.
        /// </summary>
        [SerializeField]
        private UnityEvent onCompletedQuestLoaded = new UnityEvent();

        [SerializeField]
        private UnityEvent onCompletionBannerShown = new UnityEvent();

        /// <summary>
        /// Captured at quest start so HandleQuestEnding reactivates the guidance system only if it
        /// was active before.
        /// </summary>
        bool guidanceSystemWasActive;

        /// <summary>
        /// Fallback target: EndQuest warps the avatar here when the walk back to the quest node
        /// cannot be started.
        /// </summary>
        Vector3 avatarPositionAtQuestStart;

        /// <summary>
        /// Variables set since the last LateUpdate; because it is a set, several writes to the same
        /// variable within one frame produce a single listener call.
        /// </summary>
        HashSet<MapVar> pendingListeners = new HashSet<MapVar>();
        /// <summary>
        /// Scratch set that LateUpdate drains, so a listener that calls SetVar adds to
        /// pendingListeners rather than to the set being iterated, and its change is handled the
        /// next frame.
        /// </summary>
        HashSet<MapVar> pendingListenersCopy = new HashSet<MapVar>();

        [SerializeField]
        private bool showCompletionBanner = true;
        /// <summary>
        /// Passed straight to QuestCompletionBanner.OpenBannerPopup.
        /// </summary>
        [SerializeField]
        private float completionBannerDelay = 0.5f;

        // Conversations that can be used in the quest.
        Conversation questConversations;

        /// <summary>
        /// Awake runs before Start and before any BeginQuest call, so the quest-only objects are
        /// hidden from the first frame.
        /// </summary>
        void Awake()
        {
            // Make walkable areas are hidden (invisible anyway) because they start active to allow them to make the map nav and click-able (otherwise it's hard to avoid setting them up in the Unity inspector).
            // They will be activated when a map quest starts.
            if (walkableAreas != null && walkableAreas.Length > 0)
            {
                foreach (var walkableArea in walkableAreas)
                {
                    walkableArea.SetActive(false);
                }
            }
            // Make boundary hidden, will be activated when a map quest starts.
            if (questBoundary != null && questBoundary.Length > 0)
            {
                foreach (var boundary in questBoundary)
                {
                    boundary.enabled = false;
                }
            }
        }

        void Start()
        {
            if (!string.IsNullOrEmpty(conversationFile))
            {
                // Loaded once from the shared cache; if no file is set this stays null, and
                // BeginConversation then logs an error and calls its callback.
                questConversations = AdventureMap.Instance.ConversationCache.GetConversation(conversationFile);
            }
            // Publishes completion as a global variable named after the GameObject, e.g. an object
            // named Bridge gives G_Bridge_completed set to "true" or "false"; HandleQuestEnding
            // rewrites the same key.
            GlobalQuestVariables.Instance.SetVar("G_" + gameObject.name + "_completed", QuestCompleted ? "true" : "false", true);
        }

        /// <summary>
        /// Begin without any essential node information. Just for event calling etc, not useful for overall quests.
        /// </summary>
        public void BeginQuest()
        {
            // With a null node, EndQuest skips the walk back and no level is queued on completion.
            BeginQuest(null);
        }

        /// <summary>
        /// Begin with quest node information. Essential for all quests, unless avatar movement is disabled (i.e. no such things ending the quest or walking to the quest's origin mapNode) and a fixed start position was set.
        /// </summary>
        /// <param name="questNode"></param>
        public void BeginQuest(MapNode questNode)
        {
            // An already active quest is only logged; this call still continues and overwrites the
            // shared IsMapQuestActive state.
            if (IsMapQuestActive)
            {
                Debug.LogError("Another quest/cutscene active when starting new quest, probably should not be the case!");
            }

            // Repeatable quests never return here, because HandleQuestEnding leaves QuestCompleted
            // false for them.
            if (QuestCompleted && !repeatable)
            {
                Debug.LogWarning("MapQuest " + gameObject.name + " is already completed!", gameObject);
                return;
            }

            // A repeatable prerequisite keeps QuestCompleted false after it ends, so the check
            // below blocks this quest unless a loaded save marks the prerequisite completed.
            if (prerequisiteQuest != null && prerequisiteQuest.repeatable)
            {
                Debug.LogError("Prerequisite quest " + prerequisiteQuest.name + " should not be repeatable, as it will never complete!");
            }

            // Refuses without an error: the caller gets nothing back and none of the state below
            // is touched.
            if (prerequisiteQuest != null && !prerequisiteQuest.QuestCompleted)
            {
                Debug.Log("Prerequisite quest " + prerequisiteQuest.name + " not yet completed.");
                return;
            }

            Debug.Log("<color=lime>BEGIN " + (isCutscene ? "CUTSCENE " : "QUEST ") + gameObject.name + "</color>", gameObject);

            // Save game when a regular map quest opens, not a cutscene
            if (!isCutscene && autosaveOnQuestBegin)
            {
                // Saves before any quest state changes, so the save holds the map as it was before
                // this quest began.
                if (AdventureMapLevelSelector.HasInstance)
                {
                    AdventureMapLevelSelector.Instance.Save();
                }
            }

            QuestStarted = true;

            this.questNode = questNode;

            IsMapQuestActive = true;

            // Taken after the checks above, so a refused start never overwrites the fallback
            // position used by EndQuest.
            avatarPositionAtQuestStart = AvatarNavigator.Instance.transform.position;

            if (isCutscene)
            {
                // Cutscenes lock input for their whole run; regular quests keep input until
                // EndQuest disables it for the walk back.
                SetPlayerInputsEnabled(false);
            }

            // The guidance system counts as active only if an instance exists and its own
            // GameObject is active; it is then hidden for the duration of the quest.
            guidanceSystemWasActive = MapGuidanceSystem.HasInstance && MapGuidanceSystem.Instance.gameObject.activeSelf;

            if (MapGuidanceSystem.HasInstance)
            {
                MapGuidanceSystem.Instance.gameObject.SetActive(false);
            }

            // Subscribed before the rebake below so MapPathManager can have this quest show or
            // hide its walkable areas while collecting surfaces; HandleQuestEnding unsubscribes.
            MapPathManager.OnNavMeshCollectSurfaces += OnNavMeshCollectSurfaces;

            // Hides the normal map paths while the quest runs; EndQuest turns them back on.
            AdventureMap.Instance.PathManager.SetPathsActive(false);

            if (questBoundary != null && questBoundary.Length > 0)
            {
                foreach (var boundary in questBoundary)
                {
                    boundary.enabled = true;
                }
            }

            if (OnQuestStarted != null)
            {
                OnQuestStarted(isCutscene);
            }
            onQuestStarted.Invoke();

            // The rebake comes last, after the paths are hidden and the surface callback is
            // hooked.
            AdventureMap.Instance.PathManager.BakeNavMesh(false);
        }

        /// <summary>
        /// In case quest author needs to save game during quest, i.e. for the avatar command.
        /// </summary>
        public void SaveGame()
        {
            // Unlike the autosave in BeginQuest, this ignores isCutscene and autosaveOnQuestBegin.
            if (AdventureMapLevelSelector.HasInstance)
            {
                AdventureMapLevelSelector.Instance.Save();
            }
        }

        /// <summary>
        /// End the quest, make it walk to quest origin spot etc.
        /// </summary>
        public void EndQuest()
        {
            // Ending requires an earlier BeginQuest, and a second EndQuest on a completed quest is
            // refused below.
            if (!QuestStarted)
            {
                Debug.LogError("Tried to end MapQuest " + gameObject.name + ", but it has not been started!?", gameObject);
                return;
            }

            if (QuestCompleted)
            {
                Debug.LogWarning("Tried to end MapQuest " + gameObject.name + ", but it has already ended!", gameObject);
                return;
            }

            // Paths and boundaries are restored at once, before any walk back starts.
            AdventureMap.Instance.PathManager.SetPathsActive(true);

            if (questBoundary != null && questBoundary.Length > 0)
            {
                foreach (var line in questBoundary)
                {
                    line.enabled = false;
                }
            }

            if (questNode != null && walkBackToQuestNode)
            {
                // Disable input while walking.
                SetPlayerInputsEnabled(false);

                // HandleQuestEnding is the arrival callback; when NavigateTo returns false, the
                // avatar is warped to its quest-start position and the ending runs immediately.
                if (!AvatarNavigator.Instance.NavigateTo(questNode.transform.position, null, -1f, HandleQuestEnding, -1f, true))
                {
                    AvatarNavigator.Instance.Warp(avatarPositionAtQuestStart, false, false);
                    HandleQuestEnding();
                }
            }
            else
            {
                // Without a node, or with walking back turned off, the quest ends immediately.
                HandleQuestEnding();
            }

        }

        /// <summary>
        /// Completes the quest, called either directly from EndQuest or as the navigation arrival
        /// callback.
        /// </summary>
        void HandleQuestEnding()
        {
            // After a first ending of a non-repeatable quest the flags read completed and not
            // started, so a second arrival here returns at once.
            if (QuestCompleted && !QuestStarted) // avoid double call since end can be called both via destring node and commmand
            {
                return;
            }

            // This map quest may have walkable areas enabled, remove from events since no longer needed (only one can be active at the time)
            MapPathManager.OnNavMeshCollectSurfaces -= OnNavMeshCollectSurfaces;

            // Repeatable quests stay uncompleted, which lets BeginQuest start them again and keeps
            // them from being saved as done.
            QuestCompleted = !repeatable;
            QuestStarted = false;

            // Queue the opening of the node that started the quest
            if (questNode != null)
                AdventureState.Instance.QueueLevelCreation(questNode);

            // Rebakes after unsubscribing and clearing QuestStarted, so OnNavMeshCollectSurfaces
            // is no longer applied to this quest.
            AdventureMap.Instance.PathManager.BakeNavMesh(true);

            // Re-enables input in every case, undoing both the cutscene lock and the lock for the
            // walk back.
            SetPlayerInputsEnabled(true);

            if (guidanceSystemWasActive && MapGuidanceSystem.HasInstance)
            {
                MapGuidanceSystem.Instance.gameObject.SetActive(true);
            }

            // The banner opens only when the level selector exists; otherwise completion goes on
            // without it.
            if (showCompletionBanner)
            {
                if (AdventureMapLevelSelector.HasInstance)
                {
                    if (onCompletionBannerShown != null)
                    {
                        QuestCompletionBanner.OpenBannerPopup(completionBannerDelay, onCompletionBannerShown.Invoke);
                    }
                    else
                    {
                        QuestCompletionBanner.OpenBannerPopup(completionBannerDelay, null);
                    }
                }
            }

            // Cleared after the banner is queued but before the end events, so their handlers see
            // no active quest.
            IsMapQuestActive = false;

            Debug.Log("<color=lime>FINISHED " + (isCutscene ? "CUTSCENE " : "QUEST ") + gameObject.name + "</color>", gameObject);

            // Needed for global variable showing whether this quest has been completed
            GlobalQuestVariables.Instance.SetVar("G_" + gameObject.name + "_completed", QuestCompleted ? "true" : "false", true);

            onQuestEnded.Invoke();

            if (OnQuestEnded != null)
            {
                OnQuestEnded(isCutscene);
            }
        }

        // Variable change listeners are called deferred, once per frame, for the variables set since the last call.
        void LateUpdate()
        {
            // Skips all work on frames with no writes.
            if (pendingListeners.Count > 0)
            {
                foreach (var listener in pendingListeners)
                {
                    pendingListenersCopy.Add(listener);
                }
                pendingListeners.Clear();

                foreach (var listener in pendingListenersCopy)
                {
                    // Each queued variable is passed by its stored name, which may differ in case
                    // from a listener's varName; the lookup ignores case.
                    CallVarChange(listener.name);
                }
                pendingListenersCopy.Clear();
            }
        }

        /// <summary>
        /// Get a variable value (from the current quest's variables).
        /// </summary>
        /// <param name="varName"></param>
        /// <returns></returns>
        public MapVar GetVar(string varName)
        {
            // Global variables
            if (varName.StartsWithIgnoreCase("G_"))
            {
                // Names with a G_ prefix, in any case, are read from GlobalQuestVariables and
                // never from this quest's list.
                return GlobalQuestVariables.Instance.GetVar(varName);
            }

            // Linear search where the first case-insensitive match wins, so "Score" and "SCORE"
            // are the same variable.
            foreach (var v in variables)
            {
                if (v.name.EqualsIgnoreCase(varName))
                {
                    return v;
                }
            }

            // Missing variables are acceptable, because at least ROUND sets some needed vars but another MapQuest may also be required to get the variable.
            return null;
        }

        /// <summary>
        /// Set variable (in currently active quest), optionally adding it first if it doesn't exist already.
        /// </summary>
        /// <param name="varName">Name of variable to set</param>
        /// <param name="value">New value</param>
        /// <param name="addVarIfMissing">Whether to add the variable if it doesn't already exist. If this is false and variable doesn't exist, no write will be done and an error is printed.</param>
        public void SetVar(string varName, string value, bool addVarIfMissing = false)
        {
            // Global writes return here and never queue this quest's listeners.
            if (varName.StartsWithIgnoreCase("G_"))
            {
                GlobalQuestVariables.Instance.SetVar(varName, value, addVarIfMissing);
                return;
            }

            MapVar var = GetVar(varName);

            if (var == null)
            {
                if (!addVarIfMissing)
                {
                    Debug.LogError("Invalid variable '" + varName + "', cannot set to it '" + value + "'");
                    return;
                }

                // New variables are created only when addVarIfMissing is set; otherwise the write
                // is dropped with a logged error and no listener is queued.
                var = new MapVar(varName, value);
                variables.Add(var);
            }
            else
            {
                var.value = value;
            }

            // Queued even when the value is unchanged; LateUpdate then calls the listener.
            pendingListeners.Add(var);

            print("JUST SET VAR " + varName + " TO " + value);
        }

        /// <summary>
        /// Invokes at most one listener entry per call.
        /// </summary>
        void CallVarChange(string varName)
        {
            OnVarChange match = null;
            if (changeListeners != null && changeListeners.Length > 0)
            {
                foreach (var change in changeListeners)
                {
                    if (change.varName.EqualsIgnoreCase(varName))
                    {
                        match = change;
                        break;
                    }
                }
            }

            if (match != null && match.onVarChanged != null)
            {
                match.onVarChanged.Invoke(varName);
            }
        }

        /// <summary>
        /// Print an existing variable from the current quest, from console command.
        /// </summary>
        /// <param name="varName"></param>
        public void PrintVar(string varName)
        {
            // A missing variable prints nothing, and a name starting with G_ prints the global
            // value.
            MapVar var = GetVar(varName);

            if (var != null)
            {
                Debug.Log("<color=\"lightblue\">" + var.name + " = \"" + var.value + "\"</color>");
            }
        }

        /// <summary>
        /// Displays a plain message in debug console.
        /// </summary>
        /// <param name="message"></param>
        public void PrintMsg(string message)
        {
            Debug.Log("<color=\"lightblue\">" + message + "</color>");
        }

        /// <summary>
        /// Run conversation, ending triggers game state change.
        /// </summary>
        /// <param name="segmentID"></param>
        /// <param name="conversationEndCallback"></param>
        public void BeginConversation(string segmentID, GameObject leftPortraitTarget, GameObject rightPortraitTarget, DefaultDelegate conversationEndCallback = null)
        {
            // An empty segment ID acts like a finished conversation: the callback runs at once and
            // nothing is shown.
            if (string.IsNullOrEmpty(segmentID))
            {
                if (conversationEndCallback != null)
                {
                    conversationEndCallback();
                }
                return;
            }

            // Every failure below is thrown into the single catch, which logs it and calls the
            // callback, so the quest flow continues even when no dialogue starts.
            try
            {
                if (this.questConversations == null)
                {
                    throw new System.NullReferenceException("Quest conversations have not been set up!");
                }

                if (ConversationSystem.HasInstance)
                {
                    if (leftPortraitTarget == null)
                    {
                        // The left portrait defaults to the avatar.
                        leftPortraitTarget = AvatarNavigator.Instance.gameObject;
                    }
                    // If we want to have the pet.
                    if (rightPortraitTarget != null && rightPortraitTarget.name == "PET")
                    {
                        // A right target named exactly PET is a placeholder replaced by the
                        // player's pet object; if that fails, only a warning is logged and the
                        // placeholder object stays.
                        try
                        {
                            rightPortraitTarget = QuateVia.pets.PlayerPet.Instance.gameObject;
                        }
                        catch (System.Exception)
                        {
                            Debug.LogWarning("Failed to inject active pet into conversation!");
                        }
                    }
                    ConversationSystem.Instance.SetParticipantPortraits(leftPortraitTarget, rightPortraitTarget);

                    if (!ConversationSystem.Instance.BeginConversation(this.questConversations, segmentID, conversationEndCallback))
                    {
                        throw new InvalidOperationException("Failed to start conversation with segment ID " + segmentID);
                    }
                }
                else
                {
                    throw new InvalidOperationException("No conversation system!?");
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);

                // Call callback and return control to map since conversation was not started
                if (conversationEndCallback != null)
                {
                    conversationEndCallback();
                }
            }
        }

        /// <summary>
        /// Displays any given text similar to the conversation box, e.g. from quest triggers. Does not need to be a part of a quest though.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="leftPortraitTarget"></param>
        /// <param name="rightPortraitTarget"></param>
        /// <param name="conversationEndCallback"></param>
        public static void DisplayQuestText(string text, GameObject leftPortraitTarget, GameObject rightPortraitTarget, DefaultDelegate conversationEndCallback = null, MapQuest context = null)
        {
            // Follows the same empty-input rule as BeginConversation.
            if (string.IsNullOrEmpty(text))
            {
                if (conversationEndCallback != null)
                {
                    conversationEndCallback();
                }
                return;
            }

            bool callbackCalled = false;

            try
            {
                // Vars not supported on per-quest basis here

                text = text.Trim();

                // The text is trimmed first and then PLAYERNAME is replaced; per-quest variables
                // are not substituted here.
                text = DoPlayerNameReplacement(text);

                if (ConversationSystem.HasInstance)
                {
                    // Loads the text itself as the dialogue, so the BeginConversation call below
                    // takes no conversation file or segment.
                    ConversationSystem.Instance.ParseDialogue(text);

                    if (leftPortraitTarget == null)
                    {
                        leftPortraitTarget = AvatarNavigator.Instance.gameObject;
                    }
                    if (rightPortraitTarget != null && rightPortraitTarget.name == "PET")
                    {
                        try
                        {
                            rightPortraitTarget = QuateVia.pets.PlayerPet.Instance.gameObject;
                        }
                        catch (System.Exception)
                        {
                            Debug.LogWarning("Failed to inject active pet into conversation!");
                        }
                    }
                    ConversationSystem.Instance.SetParticipantPortraits(leftPortraitTarget, rightPortraitTarget);

                    // A false result is only logged; the callback is not called from here.
                    if (!ConversationSystem.Instance.BeginConversation(conversationEndCallback))
                    {
                        Debug.LogError("Failed to start conversation!");
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and the callback is called, so control returns to the map.
                Debug.LogException(e);

                if (!callbackCalled)
                {
                    if (conversationEndCallback != null)
                    {
                        conversationEndCallback();
                    }
                }
            }

        }

        /// <summary>
        /// Example: if the current player's stored name is hero, "Hi PLAYERNAME" becomes "Hi Hero";
        /// with no current player it becomes "Hi Test".
        /// </summary>
        public static string DoPlayerNameReplacement(string text)
        {
            if (text != null && text.Contains(PLAYERNAME_REPLACEMENT))
            {
                string playerName = "Test";
                if (PlayerHandler.CurrentPlayer != null)
                {
                    playerName = PlayerHandler.CurrentPlayer.playerName;
                    playerName = char.ToUpperInvariant(playerName[0]) + playerName.Substring(1);
                }

                text = text.Replace(PLAYERNAME_REPLACEMENT, playerName);
            }
            return text;
        }

        /// <summary>
        /// Handles MapPathManager's surface collection by showing or hiding this quest's walkable
        /// areas as asked.
        /// </summary>
        void OnNavMeshCollectSurfaces(bool value)
        {
            // Returns early when the quest is not started, so a bake outside this quest leaves its
            // areas as they are.
            if (!QuestStarted)
            {
                return;
            }
            // Hide/show each "walkable area".
            if (walkableAreas != null && walkableAreas.Length > 0)
            {
                foreach (var walkableArea in walkableAreas)
                {
                    walkableArea.SetActive(value);
                }
            }
        }

        /// <summary>
        /// Saving involves storing current quest completion.
        /// </summary>
        /// <returns></returns>
        public override byte[] SerializeBytes()
        {
            // Record layout: one version byte (0) followed by QuestCompleted as a one-byte bool,
            // two bytes in total.
            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                writer.Write((byte)0); // version
                writer.Write(QuestCompleted);
                return ms.ToArray();
            }
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            using (var ms = new MemoryStream(bytes))
            using (var reader = new BinaryReader(ms))
            {
                // The version byte is read only to advance past it and is not checked.
                reader.ReadByte(); // version
                QuestCompleted = reader.ReadBoolean();
                // Only a completed record fires the event; a false record changes nothing else.
                if (QuestCompleted)
                {
                    onCompletedQuestLoaded.Invoke();
                }
            }
        }

        /// <summary>
        /// Clears the static active flag without ending any quest, so the next BeginQuest does not
        /// report another active quest.
        /// </summary>
        internal static void OnLevelSelectorExit()
        {
            IsMapQuestActive = false;
        }

        /// <summary>
        /// When the level selector exists, its own input flag is switched; otherwise the map
        /// camera's PhysicsRaycaster is toggled, which stops or restores pointer events on
        /// colliders.
        /// </summary>
        public void SetPlayerInputsEnabled(bool enabled)
        {
            if (AdventureMapLevelSelector.HasInstance)
            {
                AdventureMapLevelSelector.Instance.EnableInputs = enabled;
            }
            else
            {
                var physRaycaster = AdventureMap.Instance.MapCamera.GetComponent<PhysicsRaycaster>();
                if (physRaycaster != null)
                {
                    physRaycaster.enabled = enabled;
                }
            }
        }
    }
}
