/*
 * Trial game for a cutscene level. At Start it adds the background scene whose segment matches the
 * level's first raw data segment, and it fetches the conversation from a cache. Timeline clips
 * reach BeginConversation through GarravoTimeLineController, and each call starts the
 * conversation at the next segment. When a timeline stops, the static AnimationEnded event ends
 * the level.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.adventuremap.conversation;
using QuateVia.levels;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace QuateVia.ingame.demo {
  public class AnimationCutsceneDemo : BaseTrialGame {
    [SerializeField] private ConversationSystem conversationSystem;
    [SerializeField] private string conversationFile = "";
    [SerializeField] private float startDelay = 1f;
    private ConversationCache conversationCache;

    public string testLevel = "Stream 1:Level 1 Animation";

    private string segment;
    private string[] segments;
    private int segmentIndex = 0;
    private Conversation conversation;

    [SerializeField] private GarravoAnimationBackgroundScene[] backgrounds;


    /// <summary>
    /// Static and created lazily, so it is shared by all instances; each instance adds its listener
    /// only while enabled.
    /// </summary>
    public static UnityEvent AnimationEnded;


    protected override void Awake() {
      base.Awake();
      conversationCache = new ConversationCache();
    }

    private void OnEnable() {
      if (AnimationEnded == null) {
        AnimationEnded = new UnityEvent();
      }
      AnimationEnded.AddListener(OnAnimationEnded);
    }

    private void OnDisable() {
      if (AnimationEnded != null) {
        AnimationEnded.RemoveListener(OnAnimationEnded);
      }
    }

    protected override void Start() {
      base.Start();

      // Take first raw data segment to put the name of the corresponding Scene here
      segments = currentLevel.contentRawData.ToArray();
      // This local hides the segment field, which is set only in BeginConversation.
      var segment = segments[segmentIndex];
      GarravoAnimationBackgroundScene backgroundScene = null;
      bool backgroundLoaded = false; // In case it needs to be loaded for later scenes

      for (int i = 0; i < backgrounds.Length; i++) {
        // If several entries match, the last one wins.
        if (segment == backgrounds[i].segment) {
          backgroundScene = backgrounds[i];
        }
      }

      if (backgroundScene == null) {
        Debug.LogError("No background scene found for segment " + segment + ".");
      } else if (backgroundLoaded) {
        Debug.Log("A background scene is already loaded.");
      } else {
        // Additive, so this controller's scene stays loaded.
        SceneManager.LoadScene(backgroundScene.sceneName, LoadSceneMode.Additive);
      }

      conversation = conversationCache.GetConversation(conversationFile);
    }

    /// <summary>
    /// Starts the conversation after a delay.
    /// </summary>
    private IEnumerator BeginConversationAfterDelay(float delay) {
      yield return new WaitForSeconds(delay);
      BeginConversation();
    }

    public void BeginConversation() {
      // Each call starts from the next segment, so it may be called at most segments.Length times.
      // Portraits come from objects named NILS and PLAYER.
      segment = segments[segmentIndex];
      GameObject instigator = GameObject.Find("NILS");
      conversationSystem.SetParticipantPortraits(instigator, GameObject.Find("PLAYER"));
      conversationSystem.BeginConversation(conversation, segment);
      segmentIndex++;
    }

    public void OnAnimationEnded() {
      // Ends the level with no wait.
      EndLevel(0);
    }

    public override GameLevel GetLevelForTesting() {
      GameLevel level = null;
      level = GameLevels.Instance.GetLevel(testLevel, true);
      ApplyFeedbackTestSettings(level);
      return level;
    }

    protected internal override List<TrialItem> GenerateTrial() {
      // Returns the trial's items as they are, without creating objects.
      return activeTrial.Items;
    }
  }
}
