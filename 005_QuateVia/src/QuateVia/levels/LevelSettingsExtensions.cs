/*
 * Fills one LevelSettings object in two passes of extension methods. SetBaseSettings picks the
 * game module, adaptation, trial feedback, pass rule and reward from the requested IngameModule,
 * and throws for any module without a case. SetGameSettings then adjusts the same object for one
 * GameID. It overwrites some fields outright and touches others only while adaptation or
 * gameModule still reads Generic, or while an itemOccurs parameter is still 0, so choices made by
 * the first pass survive. Several editions end in SetAllReadLevelPassCriteria, which sets a
 * percentage pass rule and coin rewards from the module already stored. Two global sources are
 * also read: GameSettings.rewardSettings and LaunchConfig.Instance.gameID.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.game.Reward;
using QuateVia.ingame;
using QuateVia.ingame.balloongame;
using QuateVia.ingame.bubblegame;
using QuateVia.ingame.flashingwords;
using QuateVia.ingame.flashlight;
using QuateVia.ingame.freestyleforming;
using QuateVia.ingame.laddergame;
using System;


namespace QuateVia.levels
{
    /// <summary>
    /// Holds no state of its own. Each result depends only on the arguments, on what the
    /// LevelSettings object already holds, and on the two global sources read inside the methods.
    /// </summary>
    public static class LevelSettingsExtensions
    {
        /// <summary>
        /// Maps a module to an icon resource path, and several modules share one path: both ladder
        /// variants and both balloon variants. Any module without a case falls through to null. For
        /// example, ClassicGame returns null, and SetBaseSettings then stores that null in
        /// levelIcon over whatever icon was there before.
        /// </summary>
        public static string GetOverrideLevelIcon(this IngameModule gameModule)
        {
            switch (gameModule)
            {
                case IngameModule.StoryDemo:
                    return "LevelIcons/StoryGame";
                case IngameModule.LadderGameClassic:
                case IngameModule.LadderGameModern:
                    return "LevelIcons/LadderGame.png";
                case IngameModule.BalloonGameClassic:
                case IngameModule.BalloonGameContinuous:
                    return "LevelIcons/BalloonGame.png";
                case IngameModule.LetterSoundTestGrouped:
                    return "LevelIcons/LetterSoundTest.png";
                case IngameModule.FreestyleForming:
                    return "LevelIcons/SentenceForming.png";
                case IngameModule.PlainClassicGame:
                    return "LevelIcons/ClassicGame.png";
            }
            return null;
        }

        /// <summary>
        /// Each case writes only the fields it names, so fields it leaves out keep what the object
        /// held before, and later code can tell them apart only if they still hold Generic. The
        /// stored gameModule is not always the argument: StoryDemo stores StoryGame, and
        /// WordFormingGame stores BaseWritingGame. IngameModule.Generic has no case, so passing it
        /// throws.
        /// </summary>
        public static void SetBaseSettings(this LevelSettings settings, IngameModule ingameModule)
        {
            // Runs before the switch, so levelIcon is already replaced even when the default case
            // then throws. Modules with no icon entry get null here.
            settings.levelIcon = GetOverrideLevelIcon(ingameModule);

            switch (ingameModule)
            {
                case IngameModule.FluencyTest:
                    // An assessment setup. Sets come in a fixed order with items in a fixed order,
                    // failed practice trials are repeated, and a wrong answer ends the trial and
                    // shows the correct one. The level always passes, with no reward and no score
                    // meter.
                    settings.moduleSettings.gameModule = IngameModule.FluencyTest;
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedPracticeTrials, true);

                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;

                    // Both counts are 2 here. The edition pass can change maxItems alone, without
                    // touching maxItemsOnScreen: under FINNISH1 or FINNISH1_EKAPELIKSI, maxItems
                    // becomes 6 and maxItemsOnScreen stays 2.
                    settings.adaptationSettings.maxItems = 2;
                    settings.moduleSettings.maxItemsOnScreen = 2;

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);

                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = Reward.RewardType.None;

                    //A bit longer pause at the end
                    settings.passSettings.levelPauseTimeout = 10f;
                    // 0f clears the pause between trials, while the longer pause set above applies
                    // only at the end of the level. The assessment cases below use the same 10f
                    // and 0f pair.
                    settings.passSettings.trialPauseTimeout = 0f;
                    break;
                // The demo cases here and below (BlendingDemo, StoryDemo, SelectionDemo,
                // MinimalPairDemo, AnimationCutsceneDemo) share one shape: intention DEMO, pass
                // type Always, no reward, no score meter and zero trial pause. They differ only in
                // adaptation and in a few extra parameters.
                case IngameModule.JoinDemo:
                    settings.moduleSettings.gameModule = IngameModule.JoinDemo;
                    settings.adaptationSettings.adaptation = AdaptationType.JoinDemoAdaptation;
                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;

                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = Reward.RewardType.None;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;

                    settings.passSettings.trialPauseTimeout = 0f;
                    break;
                case IngameModule.BlendingDemo:
                    settings.moduleSettings.gameModule = IngameModule.BlendingDemo;
                    settings.adaptationSettings.adaptation = AdaptationType.BlendingDemoAdaptation;
                    // BlendingDemo is the only demo that also sets allowedSoundReplays to 0. The
                    // other demos leave that field at its prior value.
                    settings.trialSettings.allowedSoundReplays = 0;
                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;

                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = Reward.RewardType.None;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.passSettings.trialPauseTimeout = 0f;
                    break;
                case IngameModule.StoryDemo:
                    // The module stored is StoryGame, and only the adaptation
                    // (StoryDemoAdaptation) marks this as a demo. Code that later switches on
                    // gameModule sees this level the same as a StoryGame level.
                    settings.moduleSettings.gameModule = IngameModule.StoryGame;
                    settings.adaptationSettings.adaptation = AdaptationType.StoryDemoAdaptation;

                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = Reward.RewardType.None;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                    
                    settings.passSettings.trialPauseTimeout = 0f;
                    break;
                case IngameModule.SelectionDemo:
                    // Uses GroupedSetsAdaptation without fixedOrder or fixedOrderItems.
                    // MinimalPairDemo below uses the same adaptation but fixes both orders.
                    settings.moduleSettings.gameModule = IngameModule.SelectionDemo;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = Reward.RewardType.None;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                    
                    settings.passSettings.trialPauseTimeout = 0f;
                    break;
                case IngameModule.MinimalPairDemo:
                    // Both order parameters are added after the reward fields. Order doesn't
                    // matter within a case, because each line writes a separate field or parameter
                    // key.
                    settings.moduleSettings.gameModule = IngameModule.MinimalPairDemo;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = Reward.RewardType.None;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                    
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);

                    settings.passSettings.trialPauseTimeout = 0f;
                    break;
                case IngameModule.ClassicGame:
                    // Sets only the module and the intention. Adaptation, pass type and reward
                    // keep their prior values. If adaptation still reads Generic, the edition pass
                    // chooses it, for example PseudoRandomAdaptation under FINNISH1.
                    settings.moduleSettings.gameModule = IngameModule.ClassicGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;
                case IngameModule.PlainClassicGame:
                    settings.moduleSettings.gameModule = IngameModule.PlainClassicGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    // Differs from ClassicGame only by maxItemsOnScreen = -1. The two letter-sound
                    // test cases store the same -1, and the number is written as is.
                    settings.moduleSettings.maxItemsOnScreen = -1;
                    break;
                case IngameModule.StoryGame:
                    // Always passes and pays a fixed coin reward while still being marked DEMO.
                    // rewardParameter is a string, so the amount is written as the text "5". The
                    // "10" and "20" amounts elsewhere follow the same pattern.
                    settings.moduleSettings.gameModule = IngameModule.StoryGame;
                    settings.adaptationSettings.adaptation = AdaptationType.StoryAdaptation;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "5";
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                    
                    settings.passSettings.trialPauseTimeout = 0f;
                    break;
                case IngameModule.LetterSoundTest:
                    settings.moduleSettings.gameModule = IngameModule.LetterSoundTest;
                    // Uses the assessment analysis method and the CORRECT_AND_INCORRECT score
                    // progress. The level always passes, so its result comes from analysis, not
                    // from a pass rule.
                    settings.adaptationSettings.adaptation = AdaptationType.LetterSoundTestAdaptation;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.Assesment;
                    settings.trialSettings.automatedReplayStimuliTime = 10;
                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    // storeKnowledge and shuffle belong to LetterSoundTestAdaptation only. The
                    // grouped variant below uses GroupedSetsAdaptation with fixedOrder in their
                    // place.
                    settings.adaptationSettings.AddAdaptationParam(LetterSoundTestAdaptation.AdaptationParams.storeKnowledge, true);
                    settings.adaptationSettings.AddAdaptationParam(LetterSoundTestAdaptation.AdaptationParams.shuffle, true);
                    // The skip button time is passed as the float literal 20f, unlike the integer
                    // counts, such as tries, used as other parameters in this file.
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialSkipButtonTime, 20f);

                    // The reward follows the global GameSettings.rewardSettings.defaultReward, not
                    // the level. Coins, CollectCoins or ConstantCoins each become ConstantCoins
                    // with the text "20", and any other default, for example StickerBook, gives
                    // None. The same test is repeated word for word in LetterSoundTestGrouped, so
                    // a change to one needs the other.
                    if (GameSettings.rewardSettings.defaultReward == Reward.RewardType.Coins || GameSettings.rewardSettings.defaultReward == Reward.RewardType.CollectCoins || GameSettings.rewardSettings.defaultReward == Reward.RewardType.ConstantCoins)
                    {
                        settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                        settings.rewardSettings.rewardParameter = "20";
                    }
                    else
                    {
                        settings.rewardSettings.rewardType = Reward.RewardType.None;
                    }
                    // Only the two letter-sound test cases set a background. Every other module
                    // leaves background as it was.
                    settings.background = "DefaultBackgrounds/AssessmentBG.jpg";
                    settings.moduleSettings.maxItemsOnScreen = -1;
                    settings.passSettings.levelPauseTimeout = 10f;
                    settings.passSettings.trialPauseTimeout = 0f;
                    break;
                case IngameModule.LetterSoundTestGrouped:
                    // Same as LetterSoundTest, apart from the adaptation and its parameters: item
                    // choice comes from GroupedSetsAdaptation with sets in fixed order.
                    settings.moduleSettings.gameModule = IngameModule.LetterSoundTestGrouped;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.Assesment;
                    settings.trialSettings.automatedReplayStimuliTime = 10;
                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialSkipButtonTime, 20f);

                    if (GameSettings.rewardSettings.defaultReward == Reward.RewardType.Coins || GameSettings.rewardSettings.defaultReward == Reward.RewardType.CollectCoins || GameSettings.rewardSettings.defaultReward == Reward.RewardType.ConstantCoins)
                    {
                        settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                        settings.rewardSettings.rewardParameter = "20";
                    }
                    else
                    {
                        settings.rewardSettings.rewardType = Reward.RewardType.None;
                    }

                    settings.background = "DefaultBackgrounds/AssessmentBG.jpg";
                    settings.moduleSettings.maxItemsOnScreen = -1;
                    settings.passSettings.levelPauseTimeout = 10f;
                    settings.passSettings.trialPauseTimeout = 0f;
                    break;
                case IngameModule.WordFormingGame:
                case IngameModule.BaseWritingGame:
                    // Both labels store BaseWritingGame, so after this method gameModule never
                    // holds WordFormingGame. That is why the ENGLISH1_ALRATEC test against
                    // BaseWritingGame in SetGameSettings covers word-forming levels too. It is
                    // also why only the BaseWritingGame label of the shared case in
                    // SetAllReadLevelPassCriteria is reached from this path.
                    settings.moduleSettings.gameModule = IngameModule.BaseWritingGame;
                    settings.adaptationSettings.adaptation = AdaptationType.WordFormingAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.fixedOrder, true);
                    // Each word gets two tries, words come in fixed order, and item sounds play.
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 2);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.playItemSounds, true);
                    // Besides locking correct word parts, this case allows item case changes.
                    // MATH1_ALRATEC, MATH1_ALRATEC_SUPPORT, MATH1_ADAPTIVE_AND_PRESCHOOLS and four
                    // of the MATH2 group IDs later set allowChangeItemCase back to false.
                    settings.moduleSettings.AddModuleParam(BaseWritingGame.ModuleParams.lockCorrectWordParts, true);
                    settings.itemSettings.allowChangeItemCase = true;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;
                case IngameModule.SentenceForming:
                    // Mirrors the word-forming setup with SentenceFormingAdaptation: fixed order
                    // and two tries, but no item sounds and no module parameter.
                    settings.moduleSettings.gameModule = IngameModule.SentenceForming;
                    settings.adaptationSettings.adaptation = AdaptationType.SentenceFormingAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(SentenceFormingAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(SentenceFormingAdaptation.AdaptationParams.tries, 2);
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;
                case IngameModule.FreestyleForming:
                    settings.moduleSettings.gameModule = IngameModule.FreestyleForming;
                    settings.adaptationSettings.adaptation = AdaptationType.FreestyleFormingAdaptation;
                    // Stores an object, not a primitive, as the parameter. Each call creates a new
                    // FreeStyleItemKnownChecker, so two settings objects never share one instance
                    // through this line.
                    settings.adaptationSettings.AddAdaptationParam(FreestyleFormingAdaptation.AdaptationParams.itemKnownChecker, new FreeStyleItemKnownChecker());

                    // A 60 limit with strictLevelTimeOut set, and the level always passes. This is
                    // the only module case that sets a level time-out. ENGLISH2 and its group
                    // later set levelTimeOut to 170 for every module they handle.
                    settings.passSettings.levelTimeOut = 60;
                    settings.passSettings.strictLevelTimeOut = true;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;
                case IngameModule.SegmentationTask:
                    // Uses MaxMistakes with parameter 0. Under ENGLISH1_ALRATEC this becomes 3
                    // (the module is not BaseWritingGame), and in the FINNISH1_GARRAVO group it
                    // becomes 5.
                    settings.moduleSettings.gameModule = IngameModule.SegmentationTask;
                    settings.adaptationSettings.adaptation = AdaptationType.SentenceAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.playItemSounds, false);
                    // repeatWrongTrials appears only here. SectionPicking uses the same adaptation
                    // and pass rule but leaves it out.
                    settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.repeatWrongTrials, true);
                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 0;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;
                case IngameModule.SectionPicking:
                    settings.moduleSettings.gameModule = IngameModule.SectionPicking;
                    settings.adaptationSettings.adaptation = AdaptationType.SentenceAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.playItemSounds, false);
                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 0;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;
                case IngameModule.DialogueGame:
                    // A wrong answer uses DisableAnswer, not EndShowCorrect. Item sounds are off,
                    // and six items are offered and shown.
                    settings.moduleSettings.gameModule = IngameModule.DialogueGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                    settings.adaptationSettings.maxItems = 6;
                    settings.moduleSettings.maxItemsOnScreen = 6;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 0;

                    break;
                case IngameModule.FlashlightGame:
                    // FlashlightGame, FlashingTextGame and Karaoke are set up the same way and
                    // differ only in the stored module. They use fixed set order, repeat failed
                    // practice trials, have no item sounds, offer and show six items, end the
                    // trial on a wrong answer, and pass with MaxMistakes 0.
                    settings.moduleSettings.gameModule = IngameModule.FlashlightGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedPracticeTrials, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                    settings.adaptationSettings.maxItems = 6;
                    settings.moduleSettings.maxItemsOnScreen = 6;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 0;

                    break;
                case IngameModule.FlashingTextGame:
                    settings.moduleSettings.gameModule = IngameModule.FlashingTextGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedPracticeTrials, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                    settings.adaptationSettings.maxItems = 6;
                    settings.moduleSettings.maxItemsOnScreen = 6;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 0;

                    break;
                case IngameModule.FlashingWordsGame:
                    // Uses its own adaptation with trialCount 20. The sound is not repeated after
                    // a wrong answer, dynamicSpeedMeterRange is off, and the level passes at
                    // CorrectPercentage 50. Under FINNISH1_TABLET or ENGLISH1_TABLET,
                    // SetAllReadLevelPassCriteria writes 50 again, with coin rewards.
                    settings.moduleSettings.gameModule = IngameModule.FlashingWordsGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.adaptationSettings.adaptation = AdaptationType.FlashingWordsAdaptation;
                    settings.adaptationSettings.maxItems = 6;
                    settings.adaptationSettings.trialCount = 20;
                    settings.moduleSettings.maxItemsOnScreen = 6;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.moduleSettings.AddModuleParam(FlashingWordsGame.ModuleParams.dynamicSpeedMeterRange, false);
                    settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                    settings.passSettings.levelPassParameter = 50;
                    break;
                case IngameModule.Karaoke:
                    settings.moduleSettings.gameModule = IngameModule.Karaoke;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedPracticeTrials, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                    settings.adaptationSettings.maxItems = 6;
                    settings.moduleSettings.maxItemsOnScreen = 6;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 0;

                    break;
                case IngameModule.ShootingRangeGame:
                    // ShootingRangeGame, PirateGame, FlowGame, FrogGame, DiggingGame and StarGame
                    // set only module, intention and screen capacity. Everything else comes from
                    // prior values or from the edition pass.
                    settings.moduleSettings.gameModule = IngameModule.ShootingRangeGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.moduleSettings.maxItemsOnScreen = 9;
                    break;
                case IngameModule.PirateGame:
                    settings.moduleSettings.gameModule = IngameModule.PirateGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.moduleSettings.maxItemsOnScreen = 8;
                    break;
                case IngameModule.FlowGame:
                    settings.moduleSettings.gameModule = IngameModule.FlowGame;
                    settings.moduleSettings.maxItemsOnScreen = 8;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;
                case IngameModule.LadderGameClassic:
                    settings.moduleSettings.gameModule = IngameModule.LadderGameClassic;
                    // One LadderGame parameter tells the two ladder variants apart: true here,
                    // false in LadderGameModern. Screen capacity also differs, 5 against 8. Both
                    // share one icon.
                    settings.moduleSettings.AddModuleParam(LadderGame.ModuleParams.ClassicLadderGame, true);
                    settings.moduleSettings.maxItemsOnScreen = 5;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;
                case IngameModule.LadderGameModern:
                    settings.moduleSettings.gameModule = IngameModule.LadderGameModern;
                    settings.moduleSettings.AddModuleParam(LadderGame.ModuleParams.ClassicLadderGame, false);
                    settings.moduleSettings.maxItemsOnScreen = 8;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;
                case IngameModule.FrogGame:
                    settings.moduleSettings.gameModule = IngameModule.FrogGame;
                    // FrogGame is the only game module here that sets automatedReplayStimuliTime
                    // to 0. Most editions below overwrite that field again.
                    settings.trialSettings.automatedReplayStimuliTime = 0;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.moduleSettings.maxItemsOnScreen = 10;
                    break;
                case IngameModule.DiggingGame:
                    settings.moduleSettings.gameModule = IngameModule.DiggingGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.moduleSettings.maxItemsOnScreen = 12;                    
                    break;
                case IngameModule.BalloonGameClassic:
                    settings.moduleSettings.gameModule = IngameModule.BalloonGameClassic;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    // The classic balloon game caps trials at 20, the same number as its screen
                    // capacity. The continuous variant sets no trial cap and turns on
                    // RegenerateBalloons.
                    settings.adaptationSettings.maximumTrialCount = 20;
                    settings.moduleSettings.maxItemsOnScreen = 20;
                    break;
                case IngameModule.BalloonGameContinuous:
                    settings.moduleSettings.gameModule = IngameModule.BalloonGameContinuous;
                    settings.moduleSettings.AddModuleParam(BalloonGame.ModuleParams.RegenerateBalloons, true);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.moduleSettings.maxItemsOnScreen = 20;
                    break;
                case IngameModule.StarGame:
                    settings.moduleSettings.gameModule = IngameModule.StarGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.moduleSettings.maxItemsOnScreen = 10;
                    break;
                case IngameModule.AuditoryDetection:
                    settings.moduleSettings.gameModule = IngameModule.AuditoryDetection;
                    // Setting minItems and maxItems to the same 2 fixes the item count at two. The
                    // intention is assigned further down this case. No reward fields are written,
                    // so the reward comes from prior values or from the edition pass.
                    settings.adaptationSettings.adaptation = AdaptationType.AuditoryDetection;
                    settings.adaptationSettings.minItems = 2;
                    settings.adaptationSettings.maxItems = 2;
                    settings.moduleSettings.maxItemsOnScreen = 2;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);

                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    settings.passSettings.levelPauseTimeout = 10f;
                    settings.passSettings.trialPauseTimeout = 0f;
                    break;
                case IngameModule.QuizGame:
                    // Stores only the module, and no intention is set. For levels whose module is
                    // still Generic, the MATH2 group and the tablet editions remove QuizGame from
                    // possibleGameModules. A level that names QuizGame directly is not affected by
                    // that removal.
                    settings.moduleSettings.gameModule = IngameModule.QuizGame;
                    break;
                case IngameModule.PhonologyTest:
                    // PhonologyTest and PhonologyTestLarge are set up the same way apart from the
                    // module: grouped sets, wrong answer ends the trial and shows the correct one,
                    // assessment intention, 10f level pause and 0f trial pause.
                    settings.moduleSettings.gameModule = IngameModule.PhonologyTest;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    settings.passSettings.levelPauseTimeout = 10f;
                    settings.passSettings.trialPauseTimeout = 0f;
                    break;
                case IngameModule.PhonologyTestLarge:
                    settings.moduleSettings.gameModule = IngameModule.PhonologyTestLarge;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    settings.passSettings.levelPauseTimeout = 10f;
                    settings.passSettings.trialPauseTimeout = 0f;
                    break;
                case IngameModule.MemoryTaskColours:
                    settings.moduleSettings.gameModule = IngameModule.MemoryTaskColours;
                    // The pass decision is handed to the adaptation through AdaptationDetermines.
                    // Neither correct nor wrong answers give feedback, and the sound is not
                    // repeated after a mistake.
                    settings.adaptationSettings.adaptation = AdaptationType.MemorySpanTaskAdaptation;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    settings.passSettings.levelPauseTimeout = 10f;
                    settings.passSettings.trialPauseTimeout = 0f;
                    break;
                case IngameModule.PictureMatchingGame:
                    settings.moduleSettings.gameModule = IngameModule.PictureMatchingGame;
                    // Needs three correct answers per item, with at most four items offered and
                    // nine places on screen. Pictures and sounds are read from the module's own
                    // folders, and progress shows on a radial meter.
                    settings.adaptationSettings.adaptation = AdaptationType.PictureMatchingAdaptation;
                    settings.itemSettings.allowChangeItemCase = true;
                    settings.adaptationSettings.maxItems = 4;
                    settings.adaptationSettings.AddAdaptationParam(PictureMatchingAdaptation.AdaptationParams.correctPerItemNeeded, 3);
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.RADIAL;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.trialSettings.automatedReplayStimuliTime = 10;
                    settings.trialSettings.imageFolder = "graphics/picturematching";
                    settings.trialSettings.soundFolder = "sound/picturematching";
                    settings.moduleSettings.maxItemsOnScreen = 9;
                    break;
                case IngameModule.PictureLocationGame:
                    settings.moduleSettings.gameModule = IngameModule.PictureLocationGame;
                    // Sets no level intention. It aims for a content time of 60f with no trial
                    // pause, and counts ALL trials on the score meter.
                    settings.adaptationSettings.adaptation = AdaptationType.PictureLocationGame;
                    settings.passSettings.trialPauseTimeout = 0f;
                    settings.passSettings.desiredContentTime = 60f;
                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.ALL;
                    break;
                case IngameModule.MicrophoneRecorderGame:
                    // The trial pause is written before the module here, which changes nothing,
                    // because each line writes a separate field. No intention is set.
                    settings.passSettings.trialPauseTimeout = 0f;
                    settings.moduleSettings.gameModule = IngameModule.MicrophoneRecorderGame;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    break;
                case IngameModule.TempleGame:
                    settings.moduleSettings.gameModule = IngameModule.TempleGame;
                    settings.adaptationSettings.adaptation = AdaptationType.TempleGameAdaptation;
                    // TempleGame needs at least two items and disables wrong answers. It reads
                    // images from the same folder that PictureIdentificationGame uses.
                    settings.adaptationSettings.minItems = 2;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.trialSettings.imageFolder = "graphics/templegame";
                    break;
                case IngameModule.BubbleGame:
                    settings.moduleSettings.gameModule = IngameModule.BubbleGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.RADIAL;
                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    settings.moduleSettings.AddModuleParam(BubbleGame.ModuleParams.bubblingDuration, 15f);
                    settings.adaptationSettings.maximumTrialCount = 4;
                    // Reads the global LaunchConfig.Instance.gameID, not a parameter. The
                    // BubbleGame result therefore depends on which edition was launched. Only
                    // ENGLISH1_TABLET adds allowFontChange = false, and every other edition leaves
                    // the parameter unset.
                    if (LaunchConfig.Instance.gameID == GameID.ENGLISH1_TABLET)
                    {
                        settings.moduleSettings.AddModuleParam(BubbleGame.ModuleParams.allowFontChange, false);
                    }
                    break;
                case IngameModule.SoundAssemblyGame:
                    settings.moduleSettings.gameModule = IngameModule.SoundAssemblyGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.adaptationSettings.adaptation = AdaptationType.SoundAssemblyAdaptation;
                    settings.adaptationSettings.minItems = 2;
                    break;
                case IngameModule.PictureIdentificationGame:
                    settings.moduleSettings.gameModule = IngameModule.PictureIdentificationGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.trialSettings.imageFolder = "graphics/templegame";
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    break;
                case IngameModule.MemoryGame:
                    settings.moduleSettings.gameModule = IngameModule.MemoryGame;
                    // Turns off item logging and the level summary, and always passes with a fixed
                    // "10" coin reward. firstTrialPairs 2 and lastTrialPairs 5 are given to the
                    // adaptation, along with a cap of 4 trials.
                    settings.adaptationSettings.adaptation = AdaptationType.MemoryGameAdaptation;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.analysisSettings.logItems = false;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "10";
                    settings.adaptationSettings.AddAdaptationParam(MemoryGameAdaptation.AdaptationParams.firstTrialPairs, 2);
                    settings.adaptationSettings.AddAdaptationParam(MemoryGameAdaptation.AdaptationParams.lastTrialPairs, 5);
                    settings.adaptationSettings.maximumTrialCount = 4;
                    settings.trialSettings.imageFolder = "graphics/memorygame";
                    settings.trialSettings.soundFolder = "sound/memorygame";
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ShowLevelSummary, false);
                    break;
                case IngameModule.LetterTracingGame:
                    settings.moduleSettings.gameModule = IngameModule.LetterTracingGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    // The chained assignment stores 2 in maxItems first, then copies that value to
                    // minItems, so both end at 2. Failed trials are repeated. With gameModule
                    // LetterTracingGame, SetAllReadLevelPassCriteria later raises the pass
                    // percentage to 100.
                    settings.adaptationSettings.minItems = settings.adaptationSettings.maxItems = 2;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedTrials, true);
                    break;
                case IngameModule.HurdlingGame:
                    settings.moduleSettings.gameModule = IngameModule.HurdlingGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    
                    break;
                case IngameModule.WordJoining:
                    // The adaptation name is used as it stands. The score meter counts ALL trials,
                    // as in PictureLocationGame.
                    settings.moduleSettings.gameModule = IngameModule.WordJoining;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.adaptationSettings.adaptation = AdaptationType.EkapeliAlkuSynonymAdaptation;
                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.ALL;
                    break;
                case IngameModule.CookingGame:
                    // CookingGame uses its own adaptation with at least two items. ClimbingGame
                    // below sets the same minimum but no adaptation, and disables wrong answers.
                    settings.moduleSettings.gameModule = IngameModule.CookingGame;
                    settings.adaptationSettings.adaptation = AdaptationType.CookingGameAdaptation;
                    settings.adaptationSettings.minItems = 2;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;
                case IngameModule.ClimbingGame:
                    settings.moduleSettings.gameModule = IngameModule.ClimbingGame;
                    // The MATH2 group and the tablet editions also append ClimbingGame to
                    // possibleGameModules for Generic levels, in the MATH2 group only when the
                    // level is not a support level.
                    settings.adaptationSettings.minItems = 2;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    break;
                case IngameModule.PhonologyTaskUI:
                    settings.moduleSettings.gameModule = IngameModule.PhonologyTaskUI;
                    // Items come in fixed order within grouped sets, with no item sounds, and
                    // wrong answers are disabled.
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;
                case IngameModule.TrainGame:
                    settings.moduleSettings.gameModule = IngameModule.TrainGame;
                    // TrainGame needs at least three items, the highest minimum set in this
                    // method.
                    settings.adaptationSettings.minItems = 3;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;
                case IngameModule.RocketGame:
                    // Sets only the wrong-answer feedback. Correct-answer feedback keeps its prior
                    // value.
                    settings.moduleSettings.gameModule = IngameModule.RocketGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    break;
                case IngameModule.GarravoCustomClassicGame:
                    // Sets only module and intention. GameID.Assessment_Nornefen also puts this
                    // module as the only entry in possibleGameModules for Generic levels.
                    settings.moduleSettings.gameModule = IngameModule.GarravoCustomClassicGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;
                case IngameModule.AnimationCutsceneDemo:
                    // Fits the demo shape above, using GroupedSetsAdaptation with no extra
                    // parameters.
                    settings.moduleSettings.gameModule = IngameModule.AnimationCutsceneDemo;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = Reward.RewardType.None;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.passSettings.trialPauseTimeout = 0f;
                    break;
                default:
                    // Reached for IngameModule.Generic and for any enum value without a case.
                    // levelIcon was already written before the switch, so the object is left
                    // partly changed when this throws.
                    throw new ArgumentException("Module " + ingameModule + " not supported");
            }
        }
        /// <summary>
        /// Overwrites some fields unconditionally and changes others only while they still read
        /// Generic, or while an itemOccurs parameter reads 0. SetBaseSettings is therefore expected
        /// to run first. Edition values replace module defaults wherever they collide: ENGLISH2
        /// forces pass type Always, even on a FlashingWordsGame level set to CorrectPercentage 50.
        /// An unlisted GameID changes nothing.
        /// </summary>
        public static void SetGameSettings(this LevelSettings settings, GameID gameID)
        {
            switch (gameID)
            {
                case GameID.ENGLISH2:
                case GameID.FINNISH2:
                case GameID.ENGLISH1_ALRATEC:
                case GameID.FINNISH2_LAMPUKAS:
                case GameID.FINNISH2_LAUTUSKAIRA:
                case GameID.FINNISH2_SOITA:
                case GameID.FINNISH2_LUKUKAIRA:
                    // A Generic adaptation becomes LetterAdaptation, counting only correct trials
                    // toward the end of the level. Extra distractor letters are passed as one
                    // comma-separated string.
                    if (settings.adaptationSettings.adaptation == AdaptationType.Generic)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.LetterAdaptation;
                        settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding = true;
                        settings.adaptationSettings.AddAdaptationParam(LetterAdaptation.AdaptationParams.additionalDistractorLetters, "q,w,c,z,x");
                    }
                    // These four lines are unconditional, so every module's pass rule in this
                    // group becomes Always. Its level time-out becomes 170, replacing, for
                    // example, FreestyleForming's 60.
                    settings.passSettings.levelTimeOut = 170;
                    settings.passSettings.desiredContentTime = 60;
                    settings.trialSettings.automatedReplayStimuliTime = 10;
                    settings.passSettings.levelPassType = LevelPassType.Always;

                    settings.passSettings.trialPauseTimeout = 0f;
                    // ENGLISH1_ALRATEC replaces the adaptation unconditionally: LetterAdaptation,
                    // chosen just above, becomes PseudoRandomAdaptation, and so does a module
                    // choice such as GroupedSetsAdaptation. Parameters already added, such as
                    // additionalDistractorLetters, are not removed by this code.
                    if (gameID == GameID.ENGLISH1_ALRATEC)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;

                        //WORD FORM
                        if (settings.moduleSettings.gameModule != IngameModule.BaseWritingGame)
                        {
                            // Example: a ClassicGame level under ENGLISH1_ALRATEC ends with
                            // MaxMistakes 3, one mistake allowed per item, and itemOccurs 5 when
                            // none was set. A BaseWritingGame level keeps the Always rule set just
                            // above.
                            settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                            settings.passSettings.levelPassParameter = 3;
                            settings.passSettings.maxMistakesPerItem = 1;

                            // The default argument 0 makes a missing parameter and an explicit 0
                            // look the same, so both get 5. A positive value set earlier is kept.
                            if (settings.adaptationSettings.GetAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 0) == 0)
                            {
                                settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 5);
                            }
                        }
                    }
                    break;
                case GameID.FINNISH1_EKAPELIKSI:
                case GameID.FINNISH1:
                    // FINNISH1_EKAPELIKSI and FINNISH1 turn a Generic adaptation into
                    // PseudoRandomAdaptation before the itemOccurs checks. This order lets a
                    // formerly Generic level receive itemOccurs 3 through the first check.
                    if (settings.adaptationSettings.adaptation == AdaptationType.Generic)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    }

                    // The two checks use separate parameter keys, one from each adaptation class.
                    // Only the check matching the current adaptation can run, and any other
                    // adaptation gets no itemOccurs default.
                    if (settings.adaptationSettings.adaptation == AdaptationType.PseudoRandomAdaptation && settings.adaptationSettings.GetAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 0) == 0)
                    {
                        settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 3);
                    }
                    if (settings.adaptationSettings.adaptation == AdaptationType.GroupedSetsAdaptation && settings.adaptationSettings.GetAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 0) == 0)
                    {
                        settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 3);
                    }

                    settings.trialSettings.automatedReplayStimuliTime = 10;

                    // These assignments are unconditional, so a demo level loses its None reward
                    // and Always rule. JoinDemo under FINNISH1 ends with Coins and
                    // CorrectPercentage 75.
                    settings.rewardSettings.rewardType = Reward.RewardType.Coins;
                    settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                    settings.passSettings.levelPassParameter = 75;
                    settings.passSettings.maxMistakesPerItem = 2;
                    settings.passSettings.skipLevelAfterTries = 5;
                    settings.passSettings.unplayableAfterMaxStars = true;

                    // Unconditional, so modules that set 2 (FluencyTest) or 4
                    // (PictureMatchingGame) end with maxItems 6, while maxItemsOnScreen keeps the
                    // module value.
                    settings.adaptationSettings.maxItems = 6;
                    break;
                case GameID.FINNISH1_GARRAVO:
                case GameID.SWEDISH2_GARRAVO:
                case GameID.FINNISH1_GARRAVO_SUPPORTLEVELS:
                case GameID.SWEDISH2_GARRAVO_SUPPORTLEVELS:
                    // This group follows FINNISH1, but passes on MaxMistakes 5 with one mistake
                    // per item and leaves maxItems as the module set it.
                    if (settings.adaptationSettings.adaptation == AdaptationType.Generic)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    }

                    if (settings.adaptationSettings.adaptation == AdaptationType.PseudoRandomAdaptation && settings.adaptationSettings.GetAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 0) == 0)
                    {
                        settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 3);
                    }
                    if (settings.adaptationSettings.adaptation == AdaptationType.GroupedSetsAdaptation && settings.adaptationSettings.GetAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 0) == 0)
                    {
                        settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 3);
                    }

                    settings.trialSettings.automatedReplayStimuliTime = 10;

                    settings.rewardSettings.rewardType = Reward.RewardType.Coins;
                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 5;
                    settings.passSettings.maxMistakesPerItem = 1;
                    settings.passSettings.skipLevelAfterTries = 5;
                    settings.passSettings.unplayableAfterMaxStars = true;
                    break;
                case GameID.SWEDISH1_GARRAVO:
                    // SWEDISH1_GARRAVO turns a Generic adaptation into GroupedSetsAdaptation, not
                    // PseudoRandomAdaptation. A formerly Generic level therefore gets itemOccurs 3
                    // through the second check, not the first.
                    if (settings.adaptationSettings.adaptation == AdaptationType.Generic)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    }

                    if (settings.adaptationSettings.adaptation == AdaptationType.PseudoRandomAdaptation && settings.adaptationSettings.GetAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 0) == 0)
                    {
                        settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 3);
                    }
                    if (settings.adaptationSettings.adaptation == AdaptationType.GroupedSetsAdaptation && settings.adaptationSettings.GetAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 0) == 0)
                    {
                        settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 3);
                    }

                    settings.trialSettings.automatedReplayStimuliTime = 10;

                    settings.rewardSettings.rewardType = Reward.RewardType.Coins;
                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 5;
                    settings.passSettings.maxMistakesPerItem = 1;
                    settings.passSettings.skipLevelAfterTries = 5;
                    settings.passSettings.unplayableAfterMaxStars = true;
                    break;
                case GameID.MATH1_ALTANOR:
                    // Uses fixed sound paths for correct, first-try-correct and wrong items, and
                    // turns off audio indicator interaction. The edition rewards with StickerBook,
                    // allows no sound replays and no automatic replay. Adaptation and pass rule
                    // are left as they were.
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectOnFirstItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongItemSound, "sound/effects/wrong.wav");

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.EnableAudioIndicatorInteraction, false);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true);

                    settings.rewardSettings.rewardType = Reward.RewardType.StickerBook;
                    settings.trialSettings.allowedSoundReplays = 0;
                    settings.trialSettings.automatedReplayStimuliTime = 0;
                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    break;

                //MatMat1_6 // MatMatSupportLevels
                case GameID.MATH1_ALRATEC:
                case GameID.MATH1_ALRATEC_SUPPORT:
                    // Both math IDs share the same feedback sounds as the case above but keep
                    // audio indicator interaction. Practice trials are left out of the score bar.
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectOnFirstItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongItemSound, "sound/effects/wrong.wav");
                    
                    // Only a Generic adaptation is replaced. A module-chosen adaptation such as
                    // GroupedSetsAdaptation stays.
                    if(settings.adaptationSettings.adaptation == AdaptationType.Generic)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    }

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true);
                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                    // Overrides the true that BaseWritingGame and PictureMatchingGame set, so item
                    // case never changes in these editions.
                    settings.itemSettings.allowChangeItemCase = false;

                    // A fixed 60 percent for every module. Reward fields are not touched, so, for
                    // example, StoryGame keeps its ConstantCoins "5".
                    settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                    settings.passSettings.levelPassParameter = 60;
                    break;
                
                //(Pylly1_5 Games)
                case GameID.MATH2:
                case GameID.ENGLISH1:
                case GameID.MATH1:
                case GameID.MATH1_5:
                case GameID.ENGLISH1_5:
                case GameID.FINNISH1_5:

                    // This group, whose labels start with MATH2, shares the feedback sounds and
                    // score bar setup of the math cases above. It then splits by ID for item case
                    // and pass rules, and edits possibleGameModules for Generic levels.
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectOnFirstItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongItemSound, "sound/effects/wrong.wav");

                    // Runs before SetAllReadLevelPassCriteria, so a Generic adaptation already
                    // reads PseudoRandomAdaptation when that method picks its percentage.
                    if(settings.adaptationSettings.adaptation == AdaptationType.Generic)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    }

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true);
                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                    // MATH1 and MATH2 are left out here, so they keep whatever allowChangeItemCase
                    // the module set.
                    if(gameID == GameID.ENGLISH1 || gameID == GameID.MATH1_5 || gameID == GameID.ENGLISH1_5 || gameID == GameID.FINNISH1_5)
                    {
                        settings.itemSettings.allowChangeItemCase = false;
                    }

                    // Only MATH1 and MATH2 get the full criteria with coin rewards. The other four
                    // IDs get a bare 60 percent, with reward fields left as they were.
                    if(gameID == GameID.MATH1 || gameID == GameID.MATH2)
                    {
                        SetAllReadLevelPassCriteria(settings, gameID);
                    }
                    else
                    {
                        settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                        settings.passSettings.levelPassParameter = 60;
                    }


                    // Only Generic levels carry a list of candidate modules to edit. A level with
                    // a fixed module keeps its possibleGameModules untouched.
                    if(settings.moduleSettings.gameModule == IngameModule.Generic)
                    {
                        // CountHowMany is called with a predicate on the array. The removal runs
                        // only when its result for QuizGame entries is above zero.
                        if(settings.moduleSettings.possibleGameModules.CountHowMany(m => m == IngameModule.QuizGame) > 0)
                        {
                            IngameModule[] origModules = settings.moduleSettings.possibleGameModules;
                            // The copy is one slot shorter and keeps every non-QuizGame entry in
                            // order. Example: {ClassicGame, QuizGame, StarGame} becomes
                            // {ClassicGame, StarGame}, with i walking the source and j the copy.
                            IngameModule[] modules = new IngameModule[origModules.Length - 1];

                            int i = 0, j = 0;
                            for(; i < origModules.Length; i++)
                            {
                                if(origModules[i] != IngameModule.QuizGame)
                                {
                                    modules[j++] = origModules[i];
                                }
                            }
                            settings.moduleSettings.possibleGameModules = modules;
                        }
                    }

                    // Only non-support levels get the two extra modules, appended HurdlingGame
                    // first, then ClimbingGame. Example: {ClassicGame, StarGame} becomes
                    // {ClassicGame, StarGame, HurdlingGame, ClimbingGame}.
                    if(!settings.isSupportLevel)
                    {
                        if(settings.moduleSettings.gameModule == IngameModule.Generic)
                        {
                            IngameModule[] originalGameModules = settings.moduleSettings.possibleGameModules;
                            IngameModule[] gameModules = new IngameModule[originalGameModules.Length + 1];
                            // Each append builds a new array one longer and copies the old entries
                            // in front, so the earlier array object is not changed.
                            Array.Copy(originalGameModules, gameModules, originalGameModules.Length);
                            gameModules[gameModules.Length - 1] = IngameModule.HurdlingGame;
                            settings.moduleSettings.possibleGameModules = gameModules;
                        }

                        // Nothing between the two checks changes gameModule, so both appends
                        // always run together.
                        if(settings.moduleSettings.gameModule == IngameModule.Generic)
                        {
                            IngameModule[] originalGameModules = settings.moduleSettings.possibleGameModules;
                            IngameModule[] gameModules = new IngameModule[originalGameModules.Length + 1];
                            Array.Copy(originalGameModules, gameModules, originalGameModules.Length);
                            gameModules[gameModules.Length - 1] = IngameModule.ClimbingGame;
                            settings.moduleSettings.possibleGameModules = gameModules;
                        }
                    }
                    break;
                //gen2
                case GameID.MATH1_ADAPTIVE_AND_PRESCHOOLS:
                    // All four assignments sit inside the guard. A level whose module already
                    // chose an adaptation also keeps its own trialCount and pass rule. A Generic
                    // one gets GeneralDimensionAdaptation, 10 trials and CorrectPercentage 50.
                    if(settings.adaptationSettings.adaptation == AdaptationType.Generic)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.GeneralDimensionAdaptation;
                        settings.adaptationSettings.trialCount = 10;
                        settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                        settings.passSettings.levelPassParameter = 50;
                    }

                    settings.trialSettings.automatedReplayStimuliTime = 10;

                    settings.itemSettings.allowChangeItemCase = false;
                    break;
                case GameID.ENGLISH1_VALOA:
                    // Like MATH1_ALTANOR above, but with no reward at all in place of
                    // StickerBook.
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectOnFirstItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongItemSound, "sound/effects/wrong.wav");

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.EnableAudioIndicatorInteraction, false);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true);

                    settings.rewardSettings.rewardType = Reward.RewardType.None;
                    settings.trialSettings.allowedSoundReplays = 0;
                    settings.trialSettings.automatedReplayStimuliTime = 0;
                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                    break;
                case GameID.ENGLISH1_ASSESSMENT:
                    // Every level of this edition is marked as an assessment and always passes,
                    // whatever its module chose. It pays Coins, and its adaptation is left as it
                    // was.
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectOnFirstItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongItemSound, "sound/effects/wrong.wav");

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true);

                    settings.trialSettings.allowedSoundReplays = 0;
                    settings.trialSettings.automatedReplayStimuliTime = 0;
                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                    settings.rewardSettings.rewardType = Reward.RewardType.Coins;

                    settings.passSettings.levelPassType = LevelPassType.Always;

                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    break;
                //SupportLevels gen2
                case GameID.FINNISH1_TABLET:
                case GameID.ENGLISH1_TABLET:
                    {
                        // Generic becomes PseudoRandomAdaptation before
                        // SetAllReadLevelPassCriteria runs. A Generic-module level therefore gets
                        // 80 percent, unless its itemCountMultiplier is above 1.
                        if(settings.adaptationSettings.adaptation == AdaptationType.Generic)
                        {
                            settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                        }

                        settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true);
                        settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                        // Unlike the MATH2 group, the tablet editions apply the full criteria to
                        // every level, and the two modules below are appended without an
                        // isSupportLevel check.
                        SetAllReadLevelPassCriteria(settings, gameID);

                        if(settings.moduleSettings.gameModule == IngameModule.Generic)
                        {
                            // Same removal as in the MATH2 group. Example: {QuizGame, StarGame}
                            // becomes {StarGame}, then gains HurdlingGame and ClimbingGame below.
                            if(settings.moduleSettings.possibleGameModules.CountHowMany(m => m == IngameModule.QuizGame) > 0)
                            {
                                IngameModule[] origModules = settings.moduleSettings.possibleGameModules;
                                IngameModule[] modules = new IngameModule[origModules.Length - 1];

                                int i = 0, j = 0;
                                for(; i < origModules.Length; i++)
                                {
                                    if(origModules[i] != IngameModule.QuizGame)
                                    {
                                        modules[j++] = origModules[i];
                                    }
                                }
                                settings.moduleSettings.possibleGameModules = modules;
                            }
                        }

                        if(settings.moduleSettings.gameModule == IngameModule.Generic)
                        {
                            IngameModule[] originalGameModules = settings.moduleSettings.possibleGameModules;
                            IngameModule[] gameModules = new IngameModule[originalGameModules.Length + 1];
                            Array.Copy(originalGameModules, gameModules, originalGameModules.Length);
                            gameModules[gameModules.Length - 1] = IngameModule.HurdlingGame;
                            settings.moduleSettings.possibleGameModules = gameModules;
                        }

                        if(settings.moduleSettings.gameModule == IngameModule.Generic)
                        {
                            IngameModule[] originalGameModules = settings.moduleSettings.possibleGameModules;
                            IngameModule[] gameModules = new IngameModule[originalGameModules.Length + 1];
                            Array.Copy(originalGameModules, gameModules, originalGameModules.Length);
                            gameModules[gameModules.Length - 1] = IngameModule.ClimbingGame;
                            settings.moduleSettings.possibleGameModules = gameModules;
                        }

                    }
                    break;
                case GameID.Assessment_Nornefen:
                    {
                        // For Generic levels the candidate list is replaced outright with
                        // GarravoCustomClassicGame, whatever list the level held.
                        if(settings.moduleSettings.gameModule == IngameModule.Generic)
                        {
                            settings.moduleSettings.possibleGameModules = new IngameModule[] { IngameModule.GarravoCustomClassicGame }; //sometimes level loader does not parse possiblegamemodules correctly
                        }
                        else 
                        if(settings.moduleSettings.gameModule == IngameModule.FlashlightGame)
                        {
                            // Adds fixedOrderItems = false only when the parameter is absent, so a
                            // value the level already holds stays.
                            if(!settings.adaptationSettings.HasAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems))
                            {
                                settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, false);
                            }

                            // Flashlight levels in this edition get a constant light speed of 6f
                            // and repeat the sound after a correct answer.
                            settings.moduleSettings.AddModuleParam(FlashlightGame.ModuleParams.ConstantLightSpeed, 6f);
                            settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterCorrect, true);
                        }

                        // A fixed 75 percent for every module, replacing, for example,
                        // Flashlight's MaxMistakes 0.
                        settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                        settings.passSettings.levelPassParameter = 75;
                        // Copies the trial pause into the level pause, after every earlier step. A
                        // PhonologyTest level has trialPauseTimeout 0f from SetBaseSettings, so
                        // its 10f level pause becomes 0. FlashlightGame never set
                        // trialPauseTimeout, so it copies whatever value the object held.
                        settings.passSettings.levelPauseTimeout = settings.passSettings.trialPauseTimeout;
                    }
                    break;
                default:
                    {
                        // Only debug builds log the warning. Otherwise the settings pass through
                        // unchanged.
                        if(Game.IsDebugBuild) UnityEngine.Debug.LogWarning("No default level settings for game ID " + LaunchConfig.Instance.gameID);
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts from CorrectPercentage 60, then picks by intention and module. Assessments and
        /// listed modules get coin rewards. Any other module, for example ClassicGame, ends with
        /// only the 60 percent rule and keeps its reward fields.
        /// </summary>
        private static void SetAllReadLevelPassCriteria(LevelSettings settings, GameID gameID)
        {
            settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
            settings.passSettings.levelPassParameter = 60;

            // Assessment levels keep 60 percent and get ConstantCoins "20". No failed-reward type
            // is set, and the module switch below is skipped.
            if(settings.analysisSettings.levelIntention == LevelIntention.ASSESSMENT_LEVEL)
            {
                settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                settings.rewardSettings.rewardParameter = "20";
            }
            else
            switch(settings.moduleSettings.gameModule)
            {
                // This switch is the else branch of the intention test above, so only
                // non-assessment levels reach it.
                case IngameModule.Generic:
                    // The grouped-sets-or-multiplier test comes first. A PseudoRandomAdaptation
                    // level with itemCountMultiplier 2 gets 60, with multiplier 1 it gets 80, and
                    // any other adaptation keeps the 60 set above.
                    if(settings.adaptationSettings.adaptation == AdaptationType.GroupedSetsAdaptation || settings.adaptationSettings.itemCountMultiplier > 1)
                    {
                        settings.passSettings.levelPassParameter = 60;
                    }
                    else if(settings.adaptationSettings.adaptation == AdaptationType.PseudoRandomAdaptation)
                    {
                        settings.passSettings.levelPassParameter = 80;
                    }
                    // Generic levels fall back to plain Coins on failure. No failedRewardParameter
                    // is written for that case.
                    settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "20";
                    settings.rewardSettings.failedRewardType = Reward.RewardType.Coins;
                    break;
                case IngameModule.FlashingTextGame:
                case IngameModule.FlashingWordsGame:
                case IngameModule.BubbleGame:
                case IngameModule.LetterTracingGame: 
                    // Example: BubbleGame gets 50, and LetterTracingGame gets 100. Both pay "20"
                    // on passing and "10" on failing, as ConstantCoins.
                    settings.passSettings.levelPassParameter = (settings.moduleSettings.gameModule == IngameModule.LetterTracingGame) ? 100 : 50;
                    settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "20";
                    settings.rewardSettings.failedRewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.failedRewardParameter = "10";
                    break;               
                // Through SetBaseSettings gameModule holds BaseWritingGame, not WordFormingGame,
                // so this case is reached with the first label only if gameModule was set some
                // other way. The pass percentage stays 60.
                case IngameModule.WordFormingGame:
                case IngameModule.BaseWritingGame:
                    settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.failedRewardType = Reward.RewardType.Coins;
                    settings.rewardSettings.rewardParameter = "20";
                    break;
                case IngameModule.QuizGame:
                case IngameModule.SegmentationTask:
                case IngameModule.SectionPicking:                
                    // QuizGame keeps 60, while SegmentationTask and SectionPicking drop to 50. The
                    // base MaxMistakes rule of those two is replaced by CorrectPercentage set
                    // above.
                    settings.passSettings.levelPassParameter = (settings.moduleSettings.gameModule == IngameModule.QuizGame) ? 60 : 50;
                    settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "20";
                    settings.rewardSettings.failedRewardType = Reward.RewardType.Coins;
                    break;
            }
        }
    }
}
