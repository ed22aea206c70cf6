/*
 * Turns a template name into a configured LevelSettings object and registers it under that name.
 * AddTemplate creates a fresh object for the name, hands it to ApplyTemplateSettings to be filled
 * in, then passes it to LevelSettings.AddTemplate and returns it. ApplyTemplateSettings is one
 * large switch on the name. Each case picks the game module, either through SetBaseSettings or by
 * writing moduleSettings.gameModule (and possibleGameModules) directly, and most cases call
 * SetGameSettings with the game ID read from LaunchConfig.Instance. The case then overwrites
 * single fields and adds keyed parameters on the module, adaptation, trial, pass, reward, item and
 * analysis sub-settings. An unknown name throws before anything is registered.
 */
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.game.Logging;
using System;
using UnityEngine;
using QuateVia.game;
using QuateVia.ingame.bubblegame;
using QuateVia.ingame.flashingwords;
using QuateVia.ingame.flashlight;
using QuateVia.ingame.flashingtext;
using QuateVia.ingame.karaoke;
using QuateVia.ingame.phonologytask;
using QuateVia.adaptation.dimension;
using QuateVia.adaptation.generaldimension;
using QuateVia.ingame.cookinggame;
using QuateVia.ingame.dialoguegame;
using QuateVia.ingame.memorygame;
using QuateVia.ingame.sectionpicking;

namespace QuateVia.levels
{
    /// <summary>
    /// Has no fields, and both members are static, so a template is built by calling AddTemplate on
    /// the class itself; the only shared state involved is the LevelSettings template registry and
    /// the LaunchConfig singleton.
    /// </summary>
    public class LevelTemplates
    {
        /// <summary>
        /// Builds, configures and registers one template in that order, and returns the same object
        /// that was handed to the registry.
        /// </summary>
        public static LevelSettings AddTemplate(String templateName)
        {
            // A new LevelSettings is created on every call, so two templates built from the same
            // name never share one settings object here.
            LevelSettings settings = new LevelSettings(templateName);
            // Configuration runs before registration on purpose: for an unknown name
            // ApplyTemplateSettings throws ArgumentException, the exception leaves this method at
            // this point, and LevelSettings.AddTemplate is never reached, so the registry never
            // receives an unconfigured template.
            ApplyTemplateSettings(settings, templateName);
            LevelSettings.AddTemplate(settings);
            return settings;
        }

        /// <summary>
        /// Changes the passed object in place and registers nothing, which lets a settings object
        /// be configured without being added to the template registry; it is the only part of this
        /// class that depends on the name's exact text.
        /// </summary>
        internal static void ApplyTemplateSettings(LevelSettings settings, String templateName)
        {
            // A C# switch on a string compares with exact, case-sensitive equality, so
            // "classicgame" matches no case and lands in default. A null name also matches no case
            // and reaches default, where concatenating null gives an empty string, so the message
            // becomes "Template  not defined" with two spaces.
            switch (templateName)
            {
                // The two names are stacked labels on one case, so a "QuestionnaireGame" level
                // gets exactly the FluencyTest module and game settings and nothing else; the
                // assessment templates further down that use QuestionnaireGame.ModuleParams keys
                // all start from this same module.
                case "FluencyTest":
                case "QuestionnaireGame":
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    // LaunchConfig.Instance.gameID is read at the moment this case runs rather
                    // than captured once, so the value passed is whatever the singleton holds when
                    // AddTemplate is called; most cases below repeat this exact call.
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // Sets only the module; this template never passes the launch configuration's game
                // ID to SetGameSettings, unlike most of the templates below.
                case "StoryGame":
                    settings.SetBaseSettings(IngameModule.StoryGame);
                    break;

                // This case and "LetterSoundTest-Feedback" share the module and differ only in the
                // two feedback parameters: here wrong answers get EndNoFeedback and correct ones
                // NoFeedback, there EndShowCorrect and ShowCorrect. Neither variant calls
                // SetGameSettings.
                case "LetterSoundTest-NoFeedback":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    // Feedback choices are stored as keyed module parameters rather than fields,
                    // so the game module reads them by the BaseTrialGame.BaseModuleParams key.
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.NoFeedback);
                    break;

                // Same module as the NoFeedback variant, with the feedback pair switched to
                // EndShowCorrect for wrong answers and ShowCorrect for correct ones.
                case "LetterSoundTest-Feedback":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    break;

                // Uses the separate LetterSoundTestGrouped module, keeps the ShowCorrect feedback
                // pair, and adds RepeatSoundAfterWrong; unlike "WordRecognitionTest", which shares
                // this module, it assigns no adaptation type itself.
                case "LetterSoundTest-Grouped":
                    settings.SetBaseSettings(IngameModule.LetterSoundTestGrouped);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong,
                        true);
                    // KT_AUTO_STOPPING is picked here, while "WordRecognitionTest" on the same
                    // module picks CSI_AUTO_STOPPING, so the two templates differ in analysis
                    // method as well as adaptation.
                    settings.analysisSettings.analysisMethod = AnalysisMethod.KT_AUTO_STOPPING;

                    break;

                // Shares the LetterSoundTestGrouped module with "LetterSoundTest-Grouped" but also
                // selects GroupedSetsAdaptation explicitly and gives it a group-size rule and
                // continuous checking before the same feedback parameters.
                case "WordRecognitionTest":
                    settings.SetBaseSettings(IngameModule.LetterSoundTestGrouped);
                    // The adaptation type is set before its parameters are added; the parameter
                    // keys below come from GroupedSetsAdaptation, matching the type chosen here.
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    // The group size is passed as a string in slash form rather than as a number;
                    // the same form appears as "3/6", "4/6" and "1/5" in other templates, and any
                    // parsing of it happens in the adaptation, not here.
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "3/6");
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong,
                        true);
                    // Analysis uses CSI_AUTO_STOPPING, the same method later used by the
                    // RecognitionTest and Garravo-Assessment templates.
                    settings.analysisSettings.analysisMethod = AnalysisMethod.CSI_AUTO_STOPPING;
                    break;

                // Plain writing-game template with no game settings; "WordForming-Game" below is
                // the same module with the SetGameSettings call added.
                case "WordForming":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    break;

                case "WordForming-Game":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // Writing game with its own icon path, the AuditoryDurationWritingAdaptation type
                // and the writing game's own playWrongWordSound key; no SetGameSettings call.
                case "AuditoryDurationWritingEkapeliAlku":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.levelIcon = "LevelIcons/DurationWriting.png";
                    settings.adaptationSettings.adaptation = AdaptationType.AuditoryDurationWritingAdaptation;
                    // The key comes from BaseWritingGame.ModuleParams rather than
                    // BaseTrialGame.BaseModuleParams, so it is a setting of the writing module
                    // only.
                    settings.moduleSettings.AddModuleParam(BaseWritingGame.ModuleParams.playWrongWordSound, true);
                    break;

                // Word-forming game driven by DimensionAdaptation with a tightly fixed setup: a
                // set dimension, hard items only, forced repeats after failure, highlighting on
                // the last try, no forced distractors, six trials, always passing and no reward.
                case "WordForming_MaMu":
                    settings.SetBaseSettings(IngameModule.WordFormingGame);
                    settings.adaptationSettings.adaptation = AdaptationType.DimensionAdaptation;
                    // CORRECT_AND_INCORRECT is the score meter progress type here; no other
                    // template in this switch sets scoreMeterProgressType.
                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                    // The dimension is given as the integer 2 under the onlyDimension key; the
                    // adaptation decides what that index refers to.
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.onlyDimension,
                        2);
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.onlyHard, true);
                    // forceRepeatsAfterFailure takes the integer 2, while forceDistractors below
                    // takes 0; both are counts handed to DimensionAdaptation unchanged.
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.forceRepeatsAfterFailure, 2);
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.highlightOnLastTry, true);
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.forceDistractors, 0);
                    // trialCount is a plain field, not a keyed parameter, and 6 is the smallest
                    // positive trial count set in this switch; the auditory detection templates
                    // use 33.
                    settings.adaptationSettings.trialCount = 6;
                    // Allows changing item case, the opposite of "LetterSoundTest1_ReadAll", which
                    // forbids it and forces lowercase.
                    settings.itemSettings.allowChangeItemCase = true;
                    // With LevelPassType.Always and RewardType.None the level is passed regardless
                    // of answers and pays nothing.
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = Reward.RewardType.None;
                    break;

                // From here many templates follow the same two-step pattern: pick one module with
                // SetBaseSettings, then apply the launch game's settings through SetGameSettings,
                // with no further overrides.
                case "PictureMatchingGame":
                    settings.SetBaseSettings(IngameModule.PictureMatchingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "PictureLocationGame":
                    settings.SetBaseSettings(IngameModule.PictureLocationGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "MicrophoneRecorderGame":
                    settings.SetBaseSettings(IngameModule.MicrophoneRecorderGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // "SentenceForming" and "SentenceForming-Game" use the same module; only the
                // second applies the launch game's settings.
                case "SentenceForming":
                    settings.SetBaseSettings(IngameModule.SentenceForming);
                    break;

                case "SentenceForming-Game":
                    settings.SetBaseSettings(IngameModule.SentenceForming);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                    
                case "FreestyleForming":
                    settings.SetBaseSettings(IngameModule.FreestyleForming);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                    
                case "SegmentationTask":
                    settings.SetBaseSettings(IngameModule.SegmentationTask);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "SectionPicking":
                    settings.SetBaseSettings(IngameModule.SectionPicking);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // Adds the backwards key of MemorySpanTaskAdaptation set to false without calling
                // SetGameSettings; "MemorySpanTestForward_ReadAll" uses the same module and key
                // and adds more rules.
                case "MemoryTaskColours":
                    settings.SetBaseSettings(IngameModule.MemoryTaskColours);
                    settings.adaptationSettings.AddAdaptationParam(MemorySpanTaskAdaptation.AdaptationParams.backwards, false);
                    break;

                // PhonologyTest and PhonologyTestLarge are separate modules configured the same
                // way here; the ReadAll, ILS and Monilukutaito templates below build on one or the
                // other.
                case "PhonologyTest":
		            settings.SetBaseSettings(IngameModule.PhonologyTest);
	                settings.SetGameSettings(LaunchConfig.Instance.gameID);
	                break;

                case "PhonologyTestLarge":
                    settings.SetBaseSettings(IngameModule.PhonologyTestLarge);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // Same pattern as the plain templates plus a visible hourglass;
                // "BubbleGame-Grouped" adds GroupedSetsAdaptation and keeps the hourglass.
                case "BubbleGame":
		            settings.SetBaseSettings(IngameModule.BubbleGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.trialSettings.hourglassVisible = true;
	                       break;
                
                case "BubbleGame-Grouped":
                    settings.SetBaseSettings(IngameModule.BubbleGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.trialSettings.hourglassVisible = true;
                    break;
        

                // The four HurdlingGame templates form a two-by-two set: "-Timed" adds the
                // hourglass and trial timeout values, "-Grouped" adds GroupedSetsAdaptation, and
                // "-Grouped-Timed" has both.
                case "HurdlingGame":
                    settings.SetBaseSettings(IngameModule.HurdlingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "HurdlingGame-Timed":
                    settings.SetBaseSettings(IngameModule.HurdlingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.trialSettings.hourglassVisible = true;
                    // The trial timeout of 5 and its delay of 2.0 are identical in both timed
                    // Hurdling templates; "Fluent-Generic-Grouped" uses a shorter trialTimeout of
                    // 3 and sets no delay.
                    settings.trialSettings.trialTimeout = 5f;
                    settings.trialSettings.trialTimeoutDelay = 2.0f;
                    break;

                case "HurdlingGame-Grouped":
                    settings.SetBaseSettings(IngameModule.HurdlingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    // The adaptation type is assigned after SetGameSettings, so if that call sets
                    // an adaptation type, this assignment replaces it.
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    break;

                case "HurdlingGame-Grouped-Timed":
                    settings.SetBaseSettings(IngameModule.HurdlingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.trialSettings.hourglassVisible = true;
                    settings.trialSettings.trialTimeout = 5f;
                    settings.trialSettings.trialTimeoutDelay = 2.0f;
                    break;
                    
                    
                case "ClimbingGame":
                    settings.SetBaseSettings(IngameModule.ClimbingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "TrainGame":
                    settings.SetBaseSettings(IngameModule.TrainGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // Train and Rocket each come as a plain template and a "-Grouped" template; the
                // grouped one differs only by assigning GroupedSetsAdaptation after the game
                // settings.
                case "TrainGame-Grouped":
                    settings.SetBaseSettings(IngameModule.TrainGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    break;
                
                case "RocketGame":
                    settings.SetBaseSettings(IngameModule.RocketGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "RocketGame-Grouped":
                    settings.SetBaseSettings(IngameModule.RocketGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    break;

                case "DialogueGame":
                    settings.SetBaseSettings(IngameModule.DialogueGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // The three Flashlight templates share the module and fixedOrderItems and differ
                // in TrialType (Dialog, ImageSelection, Classic) and in their pass threshold and
                // failure reward.
                case "FlashlightGameDialog":
                    settings.SetBaseSettings(IngameModule.FlashlightGame);
                    settings.moduleSettings.AddModuleParam(FlashlightGame.ModuleParams.TrialType, TrialType.Dialog);
                    // The key is taken from GroupedSetsAdaptation, but this case does not assign
                    // the adaptation type; the type stays as the earlier calls left it.
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    // CorrectPercentage makes levelPassParameter the threshold; it is 50 here, 60
                    // for the image and classic Flashlight variants and 80 for "TempleGame".
                    settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                    settings.passSettings.levelPassParameter = 50;

                    //Reward
                    settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "10"; //10 coins as reward if good enough
                    settings.rewardSettings.failedRewardType = Reward.RewardType.Coins; //1 coin per each corrects item
                    // SetGameSettings is called last in the Flashlight templates, after the pass
                    // and reward fields, whereas most templates call it right after
                    // SetBaseSettings; if it writes any of those fields, its values are the ones
                    // kept here.
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "FlashlightGameImages":
                    settings.SetBaseSettings(IngameModule.FlashlightGame);
                    settings.moduleSettings.AddModuleParam(FlashlightGame.ModuleParams.TrialType, TrialType.Classic);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    // The image variant raises the threshold to 60 and, unlike the dialog variant,
                    // also gives a constant reward on failure.
                    settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                    settings.passSettings.levelPassParameter = 60;

                    //Reward
                    settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "20"; //20 coins as reward if good enough
                    // Both fields on failure are set, ConstantCoins with a parameter; the dialog
                    // variant sets only the failure type Coins and leaves failedRewardParameter
                    // untouched.
                    settings.rewardSettings.failedRewardType = Reward.RewardType.ConstantCoins;
					settings.rewardSettings.failedRewardParameter = "10"; //10 coins as reward if failed
	                settings.SetGameSettings(LaunchConfig.Instance.gameID);
	                break;

                // Matches "FlashlightGameImages" field for field except for TrialType.Classic.
                case "FlashlightGameClassic":
                    settings.SetBaseSettings(IngameModule.FlashlightGame);
                    settings.moduleSettings.AddModuleParam(FlashlightGame.ModuleParams.TrialType, TrialType.Classic);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                    settings.passSettings.levelPassParameter = 60;

                    //Reward
                    settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "20"; //20 coins as reward if good enough
                    settings.rewardSettings.failedRewardType = Reward.RewardType.ConstantCoins;
	                settings.rewardSettings.failedRewardParameter = "10"; //10 coins as reward if failed
					settings.SetGameSettings(LaunchConfig.Instance.gameID);
	                break;

                // The FlashingText templates reuse the shared TrialType values and fixedOrderItems
                // like Flashlight but set no pass rule or reward, so those fields keep whatever
                // the base and game settings give.
                case "FlashingTextGameDialog":
                    settings.SetBaseSettings(IngameModule.FlashingTextGame);
                    settings.moduleSettings.AddModuleParam(FlashingTextGame.ModuleParams.TrialType, TrialType.Dialog);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);

                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "FlashingTextGameImages":
                    settings.SetBaseSettings(IngameModule.FlashingTextGame);
                    settings.moduleSettings.AddModuleParam(FlashingTextGame.ModuleParams.TrialType, TrialType.Classic);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);

                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // These two templates choose their trial kind with FlashingWordsGame's own nested
                // TrialType enum, not the shared TrialType used by Flashlight, FlashingText and
                // Karaoke.
                case "FlashingWords":
                    settings.SetBaseSettings(IngameModule.FlashingWordsGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(FlashingWordsGame.ModuleParams.trialType, FlashingWordsGame.TrialType.FlashWords);

                    break;

                case "FlashingLetters":
                    settings.SetBaseSettings(IngameModule.FlashingWordsGame);
                    // Only the letters variant sets an icon; the words variant keeps whatever icon
                    // the base and game settings give.
                    settings.levelIcon = "LevelIcons/FlashingLettersGame.png";
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(FlashingWordsGame.ModuleParams.trialType, FlashingWordsGame.TrialType.FlashLetters);
                    break;

                // Karaoke supports only the Dialog trial type among the templates here and, like
                // the others using it, pairs it with fixed item order.
                case "KaraokeDialog":
                    settings.SetBaseSettings(IngameModule.Karaoke);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(Karaoke.ModuleParams.TrialType, TrialType.Dialog);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    break;

                // Highest CorrectPercentage threshold in the switch at 80; passing pays a constant
                // reward, and failing pays through RewardType.Coins with no failure parameter set.
                case "TempleGame":
                    settings.SetBaseSettings(IngameModule.TempleGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                    settings.passSettings.levelPassParameter = 80;
                    settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "20"; //20 coins as reward if good enough
                    settings.rewardSettings.failedRewardType = Reward.RewardType.Coins;
                    break;

                case "SoundAssembly":
                    settings.SetBaseSettings(IngameModule.SoundAssemblyGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "PictureIdentification":
                    settings.SetBaseSettings(IngameModule.PictureIdentificationGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "MemoryGame":
                    settings.SetBaseSettings(IngameModule.MemoryGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "LetterTracing":
                    settings.SetBaseSettings(IngameModule.LetterTracingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "LetterTracingDemo":
                    settings.SetBaseSettings(IngameModule.LetterTracingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedTrials, false);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    break;

                case "CookingGame":
                    settings.SetBaseSettings(IngameModule.CookingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // Both phonology task templates use the PhonologyTaskUI module and differ only in
                // the taskType parameter.
                case "SameOrDifferent":
                    settings.SetBaseSettings(IngameModule.PhonologyTaskUI);
                    settings.moduleSettings.AddModuleParam(PhonologyTaskUI.ModuleParams.taskType, PhonologyTaskUI.TaskType.SameOrDifferent);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // Two names share this case, so "OddOneOut" and "SelectOddOneOut" produce
                // identical SelectOddOneOut settings.
                case "SelectOddOneOut":
                case "OddOneOut":
                    settings.SetBaseSettings(IngameModule.PhonologyTaskUI);
                    settings.moduleSettings.AddModuleParam(PhonologyTaskUI.ModuleParams.taskType, PhonologyTaskUI.TaskType.SelectOddOneOut);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // A demo that is marked inactive, always passes and is tagged LevelIntention.DEMO,
                // with its own sound folder and background path; it runs on the StoryDemo module,
                // not a separate song module.
                case "SongDemo":
                    settings.SetBaseSettings(IngameModule.StoryDemo);
                    settings.levelIcon = "LevelIcons/SongDemo";
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    // inactive is set only in this template in the whole switch.
                    settings.inactive = true;
                    settings.trialSettings.soundFolder = "sound/songs";
                    settings.background = "graphics/songs/songbackground.png";
                    break;

                // The three WordFormingTest ReadAll/Garravo templates share one core: ForceCorrect
                // on wrong answers, ShowCorrect on correct ones, repeat sound after wrong,
                // WordFormingAdaptation rules, pass decided by the adaptation, one sound replay
                // and the same pause timeouts.
                case "WordFormingTest_ReadAll":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    // These keys belong to WordFormingAdaptation, and no adaptation type is
                    // assigned in this case, so they are read only if the module's adaptation is
                    // of that kind.
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "4/6");
                    // tries of 1 together with dontReplayWrongTrials means this template's own
                    // settings give no second attempt and no replay of wrong trials.
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 1);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.dontReplayWrongTrials, true);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
                    // AdaptationDetermines hands the pass decision to the adaptation, which is why
                    // the group-size rule above matters for passing as well as for flow.
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    settings.trialSettings.allowedSoundReplays = 1;
                    // The level pause timeout is 10 and the trial pause timeout 0; every template
                    // that sets one of these pauses uses this same pair.
                    settings.passSettings.levelPauseTimeout = 10f;
                    settings.passSettings.trialPauseTimeout = 0f;
                    break;

                // Same as "WordFormingTest_ReadAll" plus RepeatSoundAfterCorrect and the writing
                // module's increasedAnswerSpace.
                case "WordFormingTest_Garravo_sentences":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterCorrect, true);
                    settings.moduleSettings.AddModuleParam(BaseWritingGame.ModuleParams.increasedAnswerSpace, true);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "4/6");
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 1);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.dontReplayWrongTrials, true);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.passSettings.levelPauseTimeout = 10f;
                    settings.passSettings.trialPauseTimeout = 0f;
                    break;
		
		        // Same as the sentences variant except that increasedAnswerSpace is not added.
		        case "WordFormingTest_Garravo_words":
		            settings.SetBaseSettings(IngameModule.BaseWritingGame);
		            settings.SetGameSettings(LaunchConfig.Instance.gameID);
		            settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
		                TrialWrongFeedback.ForceCorrect);
		            settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
		                TrialCorrectFeedback.ShowCorrect);
		            settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
		            settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterCorrect, true);
		            settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "4/6");
		            settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 1);
		            settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.dontReplayWrongTrials, true);
		            settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
		            settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
		            settings.trialSettings.allowedSoundReplays = 1;
		            settings.passSettings.levelPauseTimeout = 10f;
		            settings.passSettings.trialPauseTimeout = 0f;
		            break;
                    
                // Shares the 33-trial count with "AuditoryDetectionTest" but applies game
                // settings, always passes and allows one sound replay instead of switching on test
                // sounds.
                case "AuditoryDetectionTask_ReadAll":
                    settings.SetBaseSettings(IngameModule.AuditoryDetection);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.adaptationSettings.trialCount = 33;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;

                // The PhonologyMemory pair differs in setup: this Task template starts from
                // SetBaseSettings and fixed ordering, while "PhonologyMemoryLevel_ReadAll" writes
                // the module and adaptation type directly and sets both feedback parameters.
                case "PhonologyMemoryTask_ReadAll":
                    settings.SetBaseSettings(IngameModule.PhonologyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    // The key name highlighItemDuringInstruction is used exactly as PhonologyTest
                    // declares it; a differently spelled key would be a different parameter.
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlighItemDuringInstruction, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    // Requires the same "3/6" group size as "WordRecognitionTest" and pairs it
                    // with continuous checking, which the adaptation uses when it determines
                    // passing below.
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "3/6");
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.KT_AUTO_STOPPING;
                    break;

                case "PhonologyMemoryLevel_ReadAll":
                    // SetBaseSettings is not called; the module field is written directly, so only
                    // the fields assigned in this case change from their LevelSettings values.
                    settings.moduleSettings.gameModule = IngameModule.PhonologyTest;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    // SetGameSettings runs after the feedback parameters are added but before the
                    // remaining ones, so anything it sets on the parameters added later is not
                    // overwritten by it.
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlighItemDuringInstruction, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.KT_AUTO_STOPPING;
                    break;

                // The PhonologyTask pair differs as the memory pair does: this Task template
                // starts from SetBaseSettings, always passes and pays a constant reward, while
                // "PhonologyLevel_ReadAll" sets the module and adaptation directly, adds feedback
                // parameters, and lets the adaptation decide passing.
                case "PhonologyTask_ReadAll":
                    settings.SetBaseSettings(IngameModule.PhonologyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    // stopHourglassDuringInstructions is false here and in
                    // "PhonologyLevel_ReadAll", but true in the ILS and Monilukutaito phonology
                    // templates.
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.stopHourglassDuringInstructions, false);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlightReplayedStimuli, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    // CONTINUOUS_ASK is the analysis method shared by every PhonologyTask template
                    // and by ReceptiveVocabulary.
                    settings.analysisSettings.analysisMethod = AnalysisMethod.CONTINUOUS_ASK;
                    settings.trialSettings.hourglassVisible = true;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "20"; //20 coins as reward
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    break;

                case "PhonologyLevel_ReadAll":
                    // Like the memory Level template, this bypasses SetBaseSettings and assigns
                    // module and adaptation type directly before adding parameters.
                    settings.moduleSettings.gameModule = IngameModule.PhonologyTest;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.stopHourglassDuringInstructions, false);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlightReplayedStimuli, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.CONTINUOUS_ASK;
                    settings.trialSettings.hourglassVisible = true;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    break;

                // Runs on the PhonologyTestLarge module while setting keys declared by
                // PhonologyTest, and turns item highlighting during instruction off where the
                // memory templates turn it on.
                case "ReceptiveVocabulary_ReadAll":
                    settings.SetBaseSettings(IngameModule.PhonologyTestLarge);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlighItemDuringInstruction, false);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.CONTINUOUS_ASK;
                    // automatedReplayStimuliTime is 20 here and 10 in
                    // "AssociationSymbolsTest_ReadAll"; no other template sets it.
                    settings.trialSettings.automatedReplayStimuliTime = 20;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;

                // Plain classic game with ForceCorrect feedback, grouped adaptation in fixed
                // order, KT_AUTO_STOPPING analysis, no score meter, always passing and the shared
                // pause timeouts.
                case "AssociationSymbolsTest_ReadAll":
                    settings.SetBaseSettings(IngameModule.PlainClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    // The adaptation type is assigned before its fixedOrderItems and fixedOrder
                    // parameters are added further down; the order between these two kinds of
                    // assignment does not matter because they touch different members.
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.KT_AUTO_STOPPING;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.trialSettings.automatedReplayStimuliTime = 10;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.passSettings.levelPauseTimeout = 10f;
                    settings.passSettings.trialPauseTimeout = 0f;
                    break;

                // Letter-sound template that caps wrong answers during ForceCorrect at 1, marks
                // itself as a LEVEL, and fixes item case.
                case "LetterSoundTest1_ReadAll":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.trialSettings.allowedSoundReplays = 1;
                    // Case changes are switched off and the override is set to lowercase together;
                    // the item settings handle how these two fields combine.
                    settings.itemSettings.allowChangeItemCase = false;
                    settings.itemSettings.overrideItemCase = ItemCase.Lowercase;

                    break;

                // Adds GroupedSetsAdaptation with fixed order to the same ForceCorrect feedback as
                // "LetterSoundTest1_ReadAll" and lets the adaptation decide passing.
                case "LetterSoundTest2_ReadAll":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1);
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    break;

                // Letter-sound recognition with grouped adaptation in fixed order, a seeded
                // adaptation, the "3/6" group rule with continuous checking, ForceCorrect
                // feedback, a grid layout and CSI_AUTO_STOPPING analysis.
                case "RecognitionTest_ReadAll":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "3/6");
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    // The seed 1234 is the same constant in all three RecognitionTest templates.
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.randomSeed, 1234);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1);
                    // Column and row counts are 2 and 2, a layout of four cells; the ILS and
                    // Monilukutaito recognition templates use 4 columns by 1 row with half item
                    // size instead.
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.ColumnCount, 2);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.RowCount, 2);
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.CSI_AUTO_STOPPING;
                    break;

                // FluencyTest-based assessment: ShowCorrect feedback pair, a level timeout of 120
                // with a visible hourglass, seven practice trials at the start, one replay and
                // always passing.
                case "Luksu_ReadAll":
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    // This key is declared in QuestionnaireGame.ModuleParams, the class whose name
                    // also labels the stacked "QuestionnaireGame" case at the top, and is set to
                    // true here and in the ILS and Monilukutaito Luksu templates, but false in the
                    // Flare templates.
                    settings.moduleSettings.AddModuleParam(QuestionnaireGame.ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, true); /*Tämä ja hourglass aktiiviseksi*/
                    settings.passSettings.levelTimeOut = 120f;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.trialSettings.hourglassVisible = true;
                    // Seven practice trials is the largest practice count in the switch, shared
                    // only with "Luksu_Monilukutaito".
                    settings.adaptationSettings.practiceTrialsInBeginning = 7;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;

                // Forward memory-span test: backwards is false, maxWrongAnswers is 0, no score
                // meter and no sound replays.
                case "MemorySpanTestForward_ReadAll":
                    settings.SetBaseSettings(IngameModule.MemoryTaskColours);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.AddAdaptationParam(MemorySpanTaskAdaptation.AdaptationParams.maxWrongAnswers, 0);
                    settings.adaptationSettings.AddAdaptationParam(MemorySpanTaskAdaptation.AdaptationParams.backwards, false);
		            settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    // allowedSoundReplays is 0 only in this template; every other template that
                    // sets it uses 1.
                    settings.trialSettings.allowedSoundReplays = 0;
                    break;
                    
                // The three Flare templates share FluencyTest with ShowCorrect feedback and one
                // replay; "FlareFirst" has six practice trials, "Flare" four, and both keep the
                // 120 timeout and hourglass with the pause parameter false.
                case "FlareFirst":
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(QuestionnaireGame.ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, false);
                    settings.passSettings.levelTimeOut = 120f;
                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 6;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    break;

                case "Flare":
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(QuestionnaireGame.ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, false);
                    settings.passSettings.levelTimeOut = 120f;
                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 4;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    break;
                // The instructions variant drops the timeout, hourglass and pause parameter and is
                // tagged DEMO rather than ASSESSMENT_LEVEL.
                case "FlareInstructions":
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.adaptationSettings.practiceTrialsInBeginning = 4;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                    break;

                // ILS fluency template: no feedback on either answer, fixed order, a "1/5" group
                // rule with continuous checking, and otherwise the same timeout, hourglass, four
                // practice trials and assessment tag as the Flare templates.
                case "Luksu_ILS":
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    // The fixedOrder and group-size keys come from GroupedSetsAdaptation, and this
                    // case does not assign that adaptation type.
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.NoFeedback);
                    settings.moduleSettings.AddModuleParam(QuestionnaireGame.ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "1/5");
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
                    settings.passSettings.levelTimeOut = 120f;
                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 4;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;


                    break;

                // Same as "PhonologyTask_Monilukutaito" except that this ILS version adds the
                // EndNoFeedback and NoFeedback pair; both stop the hourglass during instructions
                // and play the model sound first.
                case "PhonologyTask_ILS":
                    settings.SetBaseSettings(IngameModule.PhonologyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.stopHourglassDuringInstructions, true);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlightReplayedStimuli, true);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.playModelSoundFirst, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.CONTINUOUS_ASK;
                    settings.trialSettings.hourglassVisible = true;
                    // A single practice trial is used by both phonology templates of this kind.
                    settings.adaptationSettings.practiceTrialsInBeginning = 1;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;

                // Differs from "LetterSoundTest2_ReadAll" by using EndNoFeedback/NoFeedback,
                // turning RepeatSoundAfterWrong off, tagging LEVEL and not setting the pass type.
                case "LetterSoundTest2_ILS":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.NoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    // The ForceCorrect wrong-answer limit of 1 is still added although this
                    // template's wrong feedback is EndNoFeedback.
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;

                // Word-forming ILS: no feedback, one try, wrong trials not replayed, continuous
                // check off, no score meter, one replay and the shared pause timeouts; no group
                // size or pass type is set.
                case "WordFormingTest_ILS":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.NoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 1);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.dontReplayWrongTrials, true);
                    // Continuous checking is explicitly false here, where the ReadAll word-forming
                    // templates set it true together with a "4/6" group size.
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, false);
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.passSettings.levelPauseTimeout = 10f;
                    settings.passSettings.trialPauseTimeout = 0f;
                    break;

                // Recognition ILS: grouped adaptation in fixed order with the shared seed and
                // continuous checking off, no feedback, a 4-by-1 grid at item size 0.5 and
                // CSI_AUTO_STOPPING analysis.
                case "RecognitionTest_ILS":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.randomSeed, 1234);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, false);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.NoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.ColumnCount, 4);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.RowCount, 1);
                    // ItemSize is a float parameter, 0.5f, set only in the two 4-by-1 recognition
                    // templates.
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.ItemSize, 0.5f);
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.CSI_AUTO_STOPPING;
                    break;

                // Same as "Luksu_ReadAll" except that it leaves the pass type unset instead of
                // LevelPassType.Always.
                case "Luksu_Monilukutaito":
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(QuestionnaireGame.ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, true);
                    settings.passSettings.levelTimeOut = 120f;
                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 7;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    break;

                // Matches "PhonologyTask_ILS" except that no feedback parameters are added, so the
                // module's own feedback choices stay in place.
                case "PhonologyTask_Monilukutaito":
                    settings.SetBaseSettings(IngameModule.PhonologyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.stopHourglassDuringInstructions, true);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlightReplayedStimuli, true);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.playModelSoundFirst, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.CONTINUOUS_ASK;
                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 1;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;

                // Matches "LetterSoundTest2_ILS" in structure but keeps the
                // ForceCorrect/ShowCorrect feedback and repeats the sound after a wrong answer.
                case "LetterSoundTest2_Monilukutaito":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.trialSettings.allowedSoundReplays = 1;

                    break;
                    
                // Matches "WordFormingTest_ILS" except for EndShowCorrect/ShowCorrect feedback and
                // repeating the sound after wrong answers.
                case "WordFormingTest_Monilukutaito":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 1);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.dontReplayWrongTrials, true);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, false);
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.passSettings.levelPauseTimeout = 10f;
                    settings.passSettings.trialPauseTimeout = 0f;
                    break;

                // Matches "RecognitionTest_ILS" except for ForceCorrect/ShowCorrect feedback.
                case "RecognitionTest_Monilukutaito":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.randomSeed, 1234);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, false);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.ColumnCount, 4);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.RowCount, 1);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.ItemSize, 0.5f);
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.CSI_AUTO_STOPPING;
                    break;

                // The classic-game family: plain, grouped, plain-classic and the single-module
                // arcade templates after it all follow the two-step pattern with no overrides.
                case "ClassicGame":
                    settings.SetBaseSettings(IngameModule.ClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // The grouped variant differs only by assigning GroupedSetsAdaptation after the
                // game settings.
                case "ClassicGame-Grouped":
                    settings.SetBaseSettings(IngameModule.ClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    break;

                case "PlainClassicGame":
                    settings.SetBaseSettings(IngameModule.PlainClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "ShootingRangeGame":
                    settings.SetBaseSettings(IngameModule.ShootingRangeGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "PirateGame":
                    settings.SetBaseSettings(IngameModule.PirateGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "LadderGame":
                    settings.SetBaseSettings(IngameModule.LadderGameClassic);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "LadderGameModern":
                    settings.SetBaseSettings(IngameModule.LadderGameModern);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "FlowGame":
                    settings.SetBaseSettings(IngameModule.FlowGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "StarGame":
                    settings.SetBaseSettings(IngameModule.StarGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "FrogGame":
                    settings.SetBaseSettings(IngameModule.FrogGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "DiggingGame":
                    settings.adaptationSettings.maxItems = 12;
                    settings.SetBaseSettings(IngameModule.DiggingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "BalloonGame":
                    settings.SetBaseSettings(IngameModule.BalloonGameClassic);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // Sets levelTimeOut to 0, the only template to do so; the timed assessment
                // templates use 120.
                case "BalloonGameWithoutTimeout":
                    settings.SetBaseSettings(IngameModule.BalloonGameClassic);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.passSettings.levelTimeOut = 0;
                    break;

                case "BalloonGameContinuous":
                    settings.SetBaseSettings(IngameModule.BalloonGameContinuous);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // Two names share this case; "SupportLevelRepeat" enters the if below and gains
                // the RepeatWrongForceCorrect feedback, while "SupportLevel" skips it and keeps
                // the module's wrong-answer feedback. Both are then marked as support levels with
                // grouped adaptation.
                case "SupportLevel":
                case "SupportLevelRepeat":
                    settings.SetBaseSettings(IngameModule.ClassicGame);

                    // The name is tested again inside the shared case because a stacked case label
                    // does not tell the body which label matched.
                    if (templateName == "SupportLevelRepeat")
                    {
                        settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                            TrialWrongFeedback.RepeatWrongForceCorrect);
                    }

                    // isSupportLevel is set only by the four SupportLevel names.
                    settings.isSupportLevel = true;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;

                // Generic version of the support levels: the concrete module is chosen from four
                // candidates, and the Repeat name again adds RepeatWrongForceCorrect through the
                // same name check.
                case "SupportLevel-Generic":
                case "SupportLevelRepeat-Generic":
                    settings.moduleSettings.possibleGameModules = new[]
                    {
                        IngameModule.ClassicGame,
                        IngameModule.StarGame,
                        IngameModule.LadderGameModern,
                        IngameModule.HurdlingGame,
                    };
                    // IngameModule.Generic is paired with a possibleGameModules list in every case
                    // that uses it; the list is assigned first so both fields are set together.
                    settings.moduleSettings.gameModule = IngameModule.Generic;

                    if (templateName == "SupportLevelRepeat-Generic")
                    {
                        settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                            TrialWrongFeedback.RepeatWrongForceCorrect);
                    }
                    
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.isSupportLevel = true;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;
                    
                // Pseudo-random adaptation over ten modules; QuizGame is in this list but not in
                // the Grouped one.
                case "Generic-PseudoRandom":
                    settings.moduleSettings.possibleGameModules = new[]
                    {
                        IngameModule.ClassicGame,
                        IngameModule.FlowGame,
                        IngameModule.StarGame,
                        IngameModule.FrogGame,
                        IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame,
                        IngameModule.LadderGameModern,
                        IngameModule.BalloonGameContinuous,
                        IngameModule.QuizGame,
                        IngameModule.DiggingGame,
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;

                // Nine candidate modules, the same list as "Fluent-Generic-Grouped", with
                // GroupedSetsAdaptation and a LEVEL tag.
                case "Generic-Grouped":
                    settings.moduleSettings.possibleGameModules = new[]
                    {
                        IngameModule.ClassicGame,
                        IngameModule.FlowGame,
                        IngameModule.StarGame,
                        IngameModule.FrogGame,
                        IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame,
                        IngameModule.LadderGameModern,
                        IngameModule.BalloonGameContinuous,
                        IngameModule.DiggingGame,
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;

                // Two spellings share this case and produce identical settings, so either name
                // works.
                case "Generic-MultiChoice":
                case "Generic-MultiChoise":
                    settings.moduleSettings.possibleGameModules = new[]
                    {
                        IngameModule.ClassicGame,
                        IngameModule.StarGame,
                        IngameModule.FrogGame,
                        IngameModule.ShootingRangeGame,
                        IngameModule.BalloonGameContinuous,
                        IngameModule.QuizGame,
                        IngameModule.DiggingGame,
                    };
                    // maxItems and itemCountMultiplier are both 3 here, and no other template sets
                    // itemCountMultiplier.
                    settings.adaptationSettings.maxItems = 3;
                    settings.adaptationSettings.itemCountMultiplier = 3;
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    // DisableAnswer on wrong answers is combined with ShowCorrect and repeating
                    // the sound, the same wrong-answer choice as the grouped and category quiz
                    // templates.
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.DisableAnswer);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;

                // Same nine-module list and grouped adaptation as "Generic-Grouped", plus a trial
                // timeout of 3 with fading texts and adaptive timeout.
                case "Fluent-Generic-Grouped":
                    settings.moduleSettings.possibleGameModules = new[]
                    {
                        IngameModule.ClassicGame,
                        IngameModule.FlowGame,
                        IngameModule.StarGame,
                        IngameModule.FrogGame,
                        IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame,
                        IngameModule.LadderGameModern,
                        IngameModule.BalloonGameContinuous,
                        IngameModule.DiggingGame,
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.trialSettings.trialTimeout = 3f;
                    settings.trialSettings.fadeTexts = true;
                    settings.trialSettings.adaptiveTimeout = true;

                    break;


                // Both names give the quiz with ForceCorrect feedback and sound repeat after wrong
                // answers.
                case "QuizGame":
                case "QuizGame-Regular":
                    settings.SetBaseSettings(IngameModule.QuizGame);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // Grouped quiz: no item sounds, DisableAnswer on wrong answers, and no sound
                // repeat after wrong, the opposite of the regular quiz.
                case "QuizGame-Grouped":
                    settings.SetBaseSettings(IngameModule.QuizGame);
                    // The adaptation type is assigned before SetGameSettings here, unlike most
                    // grouped templates, so if that call sets an adaptation type, it replaces this
                    // one.
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds,
                        true);

                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.DisableAnswer);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    break;

                // Category-based quiz with DisableAnswer feedback and maxMistakesPerItem set to 0,
                // the only template setting that field.
                case "QuizGame-Categories":
                    settings.SetBaseSettings(IngameModule.QuizGame);
                    settings.adaptationSettings.adaptation = AdaptationType.CategoryAdaptation;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.DisableAnswer);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);

                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.passSettings.maxMistakesPerItem = 0;
                    break;


                // Uses the classic Ladder and Balloon modules rather than Modern and Continuous,
                // with GeneralDimensionAdaptation and exactTrialCount on.
                case "Generic-GeneralDimension":
                    settings.moduleSettings.possibleGameModules = new[]
                    {
                        IngameModule.ClassicGame,
                        IngameModule.FlowGame,
                        IngameModule.StarGame,
                        IngameModule.FrogGame,
                        IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame,
                        IngameModule.LadderGameClassic,
                        IngameModule.BalloonGameClassic,
                        IngameModule.DiggingGame,
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GeneralDimensionAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(
                        GeneralDimensionAdaptation.AdaptationParams.exactTrialCount, true);

                    break;

                // Same nine-module list as the general-dimension template but with
                // DimensionAdaptation and no extra parameters; "Classic-Dimension" is the
                // single-module equivalent.
                case "Generic-Dimension":
                    settings.moduleSettings.possibleGameModules = new[]
                    {
                        IngameModule.ClassicGame,
                        IngameModule.FlowGame,
                        IngameModule.StarGame,
                        IngameModule.FrogGame,
                        IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame,
                        IngameModule.LadderGameClassic,
                        IngameModule.BalloonGameClassic,
                        IngameModule.DiggingGame,
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.DimensionAdaptation;

                    break;

                // Letter adaptation that counts only correct trials toward ending the level, adds
                // extra distractor letters and never passes; it does not call SetGameSettings.
                case "DortaLixLetters":
                    settings.moduleSettings.possibleGameModules = new[]
                    {
                        IngameModule.ClassicGame,
                        IngameModule.FlowGame,
                        IngameModule.StarGame,
                        IngameModule.FrogGame,
                        IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame,
                        IngameModule.LadderGameClassic,
                        IngameModule.BalloonGameClassic,
                        IngameModule.DiggingGame,
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.adaptationSettings.adaptation = AdaptationType.LetterAdaptation;
                    settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding = true;
                    // The distractor letters are one comma-separated string, not an array.
                    settings.adaptationSettings.AddAdaptationParam(LetterAdaptation.AdaptationParams.additionalDistractorLetters, "q,w,c,z");
                    settings.passSettings.levelPassType = LevelPassType.NeverPass;
                    break;

                // Dimension-based template with the same module list, NeverPass, and a trialCount
                // of -1, the only negative trial count in the switch.
                case "DortaLixDimension":
                    settings.moduleSettings.possibleGameModules = new[]
                    {
                        IngameModule.ClassicGame,
                        IngameModule.FlowGame,
                        IngameModule.StarGame,
                        IngameModule.FrogGame,
                        IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame,
                        IngameModule.LadderGameClassic,
                        IngameModule.BalloonGameClassic,
                        IngameModule.DiggingGame,
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.DortaLixDimensionAdaptation;
                    settings.adaptationSettings.trialCount = -1;
                    settings.passSettings.levelPassType = LevelPassType.NeverPass;

                    break;

                case "Classic-Dimension":
                    settings.SetBaseSettings(IngameModule.ClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.DimensionAdaptation;
                    break;

                // Same module list as the dimension templates; counting of trials toward the level
                // end is set to include incorrect ones as well.
                case "AuditoryDuration":
                    settings.moduleSettings.possibleGameModules = new[]
                    {
                        IngameModule.ClassicGame,
                        IngameModule.FlowGame,
                        IngameModule.StarGame,
                        IngameModule.FrogGame,
                        IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame,
                        IngameModule.LadderGameClassic,
                        IngameModule.BalloonGameClassic,
                        IngameModule.DiggingGame,
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding = false;
                    settings.adaptationSettings.adaptation = AdaptationType.AuditoryDurationAdaptation;

                    break;

                // Word-joining game with its own adaptation type, also counting every trial toward
                // the level end.
                case "EkapeliSynonyms":
                    settings.SetBaseSettings(IngameModule.WordJoining);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding = false;
                    settings.adaptationSettings.adaptation = AdaptationType.EkapeliAlkuSynonymAdaptation;

                    break;

                // "Garravo-ClassicGame" uses the custom module through SetBaseSettings;
                // "Garravo-Grouped" sets the same module field directly and adds grouped
                // adaptation and two parameters.
                case "Garravo-ClassicGame":
                    settings.SetBaseSettings(IngameModule.GarravoCustomClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;
                                
                case "Garravo-Grouped":
                    settings.moduleSettings.gameModule = IngameModule.GarravoCustomClassicGame;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    // The instruction sound position is After, an enum nested in
                    // GarravoCustomClassicGame.
                    settings.moduleSettings.AddModuleParam(GarravoCustomClassicGame.ModuleParams.TrialInstruction, GarravoCustomClassicGame.TrialInstructionSoundPosition.After);
                    // This key is declared by PhonologyTest but stored on this template's module
                    // settings; the custom module reads it or not.
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.playModelSoundFirst, true);
                    break;


                // Letter-sound assessment with grouped adaptation, CSI_AUTO_STOPPING,
                // ASSESSMENT_LEVEL tag and always passing.
                case "Garravo-Assessment":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.CSI_AUTO_STOPPING;
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    break;

                // Writes the module and adaptation directly and calls neither SetBaseSettings nor
                // SetGameSettings, so only these three fields change.
                case "SyllableDemo-Norwegian":
                    settings.moduleSettings.gameModule = IngameModule.ClassicGame;
                    settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                    break;

                // These writing templates differ only in icon path; missing-letter and
                // missing-syllable share one case and one icon.
                case "WordForming_Syllable":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.levelIcon = "LevelIcons/SyllableWriting.png";
                    break;

                case "WordForming_MissingLetter":
                case "WordForming_MissingSyllable":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.levelIcon = "LevelIcons/MissingPartWriting.png";
                    break;

                // The demo templates below each choose only their module and apply no game
                // settings.
                case "JoinDemo":
                    settings.SetBaseSettings(IngameModule.JoinDemo);
                    break;

                case "BlendingDemo":
                    settings.SetBaseSettings(IngameModule.BlendingDemo);
                    break;

                case "StoryDemo":
                    settings.SetBaseSettings(IngameModule.StoryDemo);
                    break;

                case "SelectionDemo":
                    settings.SetBaseSettings(IngameModule.SelectionDemo);
                    break;

                case "MinimalPairDemo":
                    settings.SetBaseSettings(IngameModule.MinimalPairDemo);
                    break;

                case "AnimationCutsceneDemo":
                    settings.SetBaseSettings(IngameModule.AnimationCutsceneDemo);
                    break;

                // Like "SyllableDemo-Norwegian", sets module and adaptation directly without any
                // other settings.
                case "ItemSizeTest":
                    settings.moduleSettings.gameModule = IngameModule.ClassicGame;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    break;

                // Same 33 trials as the ReadAll detection task, plus the adaptation's
                // useTestSounds key.
                case "AuditoryDetectionTest":
                    settings.SetBaseSettings(IngameModule.AuditoryDetection);
                    settings.adaptationSettings.trialCount = 33;
                    settings.adaptationSettings.AddAdaptationParam(
                        AuditoryDetectionAdaptation.AdaptationParams.useTestSounds, true);
                    break;

                // Any name not listed reaches this branch; the exception stops AddTemplate before
                // registration, and nothing done to the passed settings object is undone.
                default:
                    throw new ArgumentException("Template " + templateName + " not defined");
            }
        }
    }
}
