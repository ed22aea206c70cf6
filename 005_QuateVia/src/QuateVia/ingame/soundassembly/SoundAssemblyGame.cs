/*
 * Runs the sound-assembly trial. Each trial builds one button per item, hides the answers and
 * plays the target's preset sound, prepared by the adaptation, while the speaker animates. When
 * the sound ends, or at once if it cannot be prepared, the answers appear and the replay button is
 * enabled if the level allows replays. The last clip is kept for replays. The answer layout group
 * is switched off after a click or a cancel, and on again when the next trial is built.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.soundassembly
{
public class SoundAssemblyGame : BaseTrialGame
{
    [Header("Sound Assembly Game")]
    [SerializeField]
    Animator speakerAnim;
    [SerializeField]
    GameObject speakerPanel;
    [SerializeField]
    RectTransform answerPanel;
    
    LayoutGroup answerLayout;
    UIItemFactory itemFactory;
    SoundAssemblyAdaptation assemblyAdaptation;

    AudioClip lastTrialAudio;

    public override GameLevel GetLevelForTesting()
    {
        // Under the SoundAssembly launch id, a named testing level is tried first; otherwise a
        // level is built inline with two content groups.
        GameLevel level = null;
        GameID gameID = LaunchConfig.Instance.gameID;
        if (gameID == GameID.SoundAssembly)
            level = GameLevels.Instance.GetLevel("Testing:SoundAssembly");
        if (level == null)
        {
            level = new GameLevel("SoundAssembly");
            level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
            
            level.adaptationSettings.AddAdaptationParam(SoundAssemblyAdaptation.AdaptationParams.itemOccurs, 3);

            level.AddContentRawData("group:");
            level.AddContentRawData("kori image=\"graphics/phonology/basket\" sound=\"kori|ko-ri\"");
            level.AddContentRawData("koju image=\"graphics/phonology/stand\" sound=\"koju|ko-ju\"");
            level.AddContentRawData("koru image=\"graphics/phonology/trinket\" sound=\"koru|ko-ru\"");
            level.AddContentRawData("koho image=\"graphics/phonology/float\" sound=\"koho|ko-ho\"");
            level.AddContentRawData("group:");
            level.AddContentRawData("pato image=\"graphics/phonology/dam\" sound=\"pa-to\"");
            level.AddContentRawData("pata image=\"graphics/phonology/cauldron\" sound=\"pa-ta\"");
            level.AddContentRawData("palo image=\"graphics/phonology/fire\" sound=\"pa-lo\"");
        }
            
        ApplyFeedbackTestSettings(level);
        
        return level;
    }
    
    protected override void Awake()
    {
        base.Awake();
        // quickly hide these bys that they're not visible behind the load panel
        // and make them visible afterwards.
        speakerPanel.SetActive(false);
    }

    protected override void Start()
    {
        base.Start();

        itemFactory = (UIItemFactory) trialItemFactory;
        assemblyAdaptation = (SoundAssemblyAdaptation) adaptation;
        // Uses the first LayoutGroup found under the answer panel.
        answerLayout = answerPanel.GetComponentInChildren<LayoutGroup>();
    }
    
    protected override void OnDestroy()
    {
        UnloadAudioClip();
        base.OnDestroy();
    }

    /// <summary>
    /// Drops the reference to the previous clip; called before each new trial and on destroy.
    /// </summary>
    private void UnloadAudioClip()
    {
        if (lastTrialAudio != null)
        {
            lastTrialAudio = null;
        }
    }

    protected internal override List<TrialItem> GenerateTrial()
    {
        UnloadAudioClip();
        
        List<TrialItem> trialItems = activeTrial.Items;
        
        answerLayout.enabled = true;
        Canvas itemsCanvas = itemFactory.ItemsGroup.GetComponent<Canvas>();
        if (itemsCanvas != null)
            itemsCanvas.enabled = true;
        
        // create objects
        string presetSound = null;
        // If several items are targets, the last one's sound is used; with none, presetSound stays
        // null.
        foreach (TrialItem item in trialItems)
        {
            if (item.isTarget)
            {
                presetSound = item.presetSoundName;
            }

            UITrialObject itemObj = itemFactory.CreateItem(item) as UITrialObject;
            // Opacity is set back to 1 on every build, whatever a previous fade left.
            itemObj.GetComponent<CanvasGroup>().alpha = 1;
            Button itemObjButton = itemObj.GetComponentInChildren<Button>();
            itemObjButton.onClick.RemoveAllListeners();
            itemObjButton.onClick.AddListener(()=>ItemClicked(itemObj));
            itemObj.gameObject.StopPulseAnimation();
		}
		
        // Answers stay hidden until SoundPlayed runs after the sound.
        answerPanel.gameObject.SetActive(false);
        
        // play sound with speaker (and play level instruction?)
        speakerPanel.SetActive(true);
        speakerAnim.SetBool(LevelInstructions.SoundPlayingID, true);
        PlayCustomTrialInstruction(presetSound, SoundPlayed);

        return trialItems;
    }

    /// <summary>
    /// Also called with null when no clip could be prepared, so the answers appear even without
    /// sound.
    /// </summary>
    void SoundPlayed(QueuedSound sound)
    {
        // let's wait for speaker button animation end
        speakerAnim.SetBool(LevelInstructions.SoundPlayingID, false);
        
        answerPanel.gameObject.SetActive(true);

        if (adaptation.levelSettings.trialSettings.allowedSoundReplays > 0)
        {
            replayButton.SetActive(true);
            replayButton.SetClickable(true);
        }
    }

    void PlayCustomTrialInstruction(string soundName, SoundListener soundPlayedListener)
    {
        AudioClip sound = null;
        
        // Any exception from PrepareSound is logged and handled like a missing clip.
        try
        {
            sound = assemblyAdaptation.PrepareSound(soundName);
            lastTrialAudio = sound;
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
        
        if (sound == null)
        {
            Debug.LogWarning("Could not get sound clip from adaptation for " + soundName + "!");
            if (soundPlayedListener != null)
                soundPlayedListener(null);
        }
        else
        {
            QueueTrialSound(sound, soundPlayedListener);
        }
    }

    /// <summary>
    /// When full logging is on, the caller's listener runs first and the end event is logged after
    /// it.
    /// </summary>
    void QueueTrialSound(AudioClip sound, SoundListener soundPlayedListener)
    {
        SoundListener listener = null;
        if (GameSettings.logging.fullLogs)
        {
            GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart);
            listener = (queuedSound) =>
            {
                if (soundPlayedListener != null)
                    soundPlayedListener(queuedSound);
                GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundEnd);
            };
        }
        else
            listener = soundPlayedListener;
        
        trialSoundEngine.QueueSound(sound, listener);
    }

    /// <summary>
    /// Replays with no listener, so the answer panel and replay button are left as they are.
    /// </summary>
    internal protected override void ReplayStimuliInternal()
    {
        QueueTrialSound(lastTrialAudio, null);
    }

    public void OnSetTrialItemsVisible(List<BaseTrialObject> items, bool visible)
    {
        // doing this causes all item objects to have no collider AND hide all of its renderers.
        // this is an easy way to hide all of them neatly at once.
        Canvas itemsCanvas = itemFactory.ItemsGroup.GetComponent<Canvas>();
        if (itemsCanvas != null)
            itemsCanvas.enabled = visible;
    }
    
    private void ItemClicked(UITrialObject trialObject)
    {
        BaseEvent e = new BaseEvent();
        e.sender = trialObject.gameObject;
        itemBehaviour.ItemClicked(e);
        
        // Stops the layout from moving the remaining items after a click; GenerateTrial turns it
        // back on.
        answerLayout.enabled = false;
    }

    protected override void CancelTrial()
    {
        base.CancelTrial();
        answerLayout.enabled = false;
    }
}
}
