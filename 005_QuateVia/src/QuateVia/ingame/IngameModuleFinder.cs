/*
 * Maps each IngameModule value to the scene that hosts it and to the component type that runs it,
 * as extension methods on the enum. GameHandler.StartLevelInternal activates whatever scene
 * GetGameModuleScene returns for the level's module. The two switches have to list the same
 * values: a value missing from either falls to the default case and throws
 * NotImplementedException. Generic throws InvalidOperationException in both. Several modules share
 * one scene or one type, and the sharing is not the same in the two methods, so each pairing below
 * must be checked when a module is added or changed.
 */
using System;
using QuateVia.ingame.demo;
using QuateVia.ingame.flashingtext;
using QuateVia.ingame.flashingwords;
using QuateVia.adventuremap;
using QuateVia.ingame.pictureidentification;
using QuateVia.ingame.sentenceforming;
using QuateVia.ingame.soundassembly;
using QuateVia.ingame.stargame;

namespace QuateVia.ingame
{
    public static class IngameModuleFinder
    {
        /// <summary>
        /// Most cases return a trial scene; AdventureMapLevelSelector is the one case that returns
        /// a level selector scene. The order of the cases has no effect, since each value matches
        /// exactly one case.
        /// </summary>
        public static SceneName GetGameModuleScene(this IngameModule type)
        {
            switch (type)
            {
                case IngameModule.ClassicGame:
                    return SceneName.TrialScene_Classic;

                // PlainClassicGame has its own scene here, but GetGameModuleType gives it the same
                // ClassicGame type as ClassicGame, so the two differ only by the scene they load.
                case IngameModule.PlainClassicGame:
                    return SceneName.TrialScene_PlainClassic;

                // Word forming and base writing share the writing scene, and in GetGameModuleType
                // they also share the BaseWritingGame type.
                case IngameModule.WordFormingGame:
                case IngameModule.BaseWritingGame:
                    return SceneName.TrialScene_Writing;

                // LetterSoundTest and LetterSoundTestGrouped are separate cases here but both
                // return the basic trial scene. The type switch groups them together on
                // LetterSoundTest.
                case IngameModule.LetterSoundTest:
                    return SceneName.TrialScene_Basic;

                // The story demo reuses the story game's scene and, in GetGameModuleType, its
                // StoryGame type.
                case IngameModule.StoryGame:
                case IngameModule.StoryDemo:
                    return SceneName.TrialScene_Story;

                case IngameModule.StarGame:
                    return SceneName.TrialScene_Star;

                // Both ladder variants share one scene and one LadderGame type. The two balloon
                // variants below are paired the same way.
                case IngameModule.LadderGameClassic:
                case IngameModule.LadderGameModern:
                    return SceneName.TrialScene_Ladder;

                case IngameModule.FlowGame:
                    return SceneName.TrialScene_Flow;

                case IngameModule.DiggingGame:
                    return SceneName.TrialScene_Digging;

                case IngameModule.FrogGame:
                    return SceneName.TrialScene_Frog;

                case IngameModule.BalloonGameContinuous:
                case IngameModule.BalloonGameClassic:
                    return SceneName.TrialScene_Balloon;

                case IngameModule.PirateGame:
                    return SceneName.TrialScene_Pirate;

                case IngameModule.ShootingRangeGame:
                    return SceneName.TrialScene_ShootingRange;

                case IngameModule.JoinDemo:
                    return SceneName.TrialScene_Demo;

                case IngameModule.MinimalPairDemo:
                    return SceneName.TrialScene_MinimalPairDemo;

                case IngameModule.AuditoryDetection:
                    return SceneName.TrialScene_AuditoryDetection;

                case IngameModule.QuizGame:
                    return SceneName.TrialScene_Quiz;

                case IngameModule.PhonologyTest:
                    return SceneName.TrialScene_PhonologyTest;

                case IngameModule.PhonologyTestLarge:
                    return SceneName.TrialScene_PhonologyTestLarge;

                // FluencyTest has a scene named after it, while its type is QuestionnaireGame.
                case IngameModule.FluencyTest:
                    return SceneName.TrialScene_FluencyTest;

                case IngameModule.MemoryTaskColours:
                    return SceneName.TrialScene_MemoryTaskColours;
                
                case IngameModule.SentenceForming:
                    return SceneName.TrialScene_SentenceForming;

                case IngameModule.FreestyleForming:
                    return SceneName.TrialScene_FreestyleForming;

                case IngameModule.LetterSoundTestGrouped:
                    return SceneName.TrialScene_Basic;

                case IngameModule.SelectionDemo:
                    return SceneName.TrialScene_SelectionDemo;

                case IngameModule.SegmentationTask:
                    return SceneName.TrialScene_Segmentation;

                case IngameModule.SectionPicking:
                    return SceneName.TrialScene_SectionPicking;

                case IngameModule.DialogueGame:
                    return SceneName.TrialScene_DialogueGame;

                case IngameModule.FlashlightGame:
                    return SceneName.TrialScene_Flashlight;

                case IngameModule.FlashingTextGame:
                    return SceneName.TrialScene_FlashingText;

                case IngameModule.PictureMatchingGame:
                    return SceneName.TrialScene_PictureMatching;

                case IngameModule.Karaoke:
                    return SceneName.TrialScene_Karaoke;

                case IngameModule.MicrophoneRecorderGame:
                    return SceneName.TrialScene_MicrophoneRecorderGame;

                case IngameModule.TempleGame:
                    return SceneName.TrialScene_TempleGame;

                case IngameModule.PictureLocationGame:
                    return SceneName.TrialScene_PictureLocationGame;

				// The only case that leaves the trial scenes; it opens the adventure map level
				// selector scene.
				case IngameModule.AdventureMapLevelSelector:
					return SceneName.AdventureMapLevelSelector;

                case IngameModule.FlashingWordsGame:
                    return SceneName.TrialScene_FlashingWordsGame;

                case IngameModule.BubbleGame:
                    return SceneName.TrialScene_BubbleGame;

                // This scene name and the next few are written without an underscore after
                // TrialScene. Each case must match the SceneName member's spelling exactly.
                case IngameModule.SoundAssemblyGame:
                    return SceneName.TrialSceneSoundAssemblyGame;

                case IngameModule.MemoryGame:
                    return SceneName.TrialSceneMemoryGame;

                case IngameModule.LetterTracingGame:
                    return SceneName.TrialSceneLetterTracingGame;

                case IngameModule.HurdlingGame:
                    return SceneName.TrialSceneHurdlingGame;

                case IngameModule.PictureIdentificationGame:
                    return SceneName.TrialScene_PictureIdentification;

                case IngameModule.WordJoining:
                    return SceneName.TrialSceneWordJoining;

                case IngameModule.CookingGame:
                    return SceneName.TrialSceneCooking;

                case IngameModule.ClimbingGame:
                    return SceneName.TrialSceneClimbing;

                case IngameModule.PhonologyTaskUI:
                    return SceneName.TrialScene_PhonologyTaskUI;

                case IngameModule.TrainGame:
                    return SceneName.TrialSceneTrainGame;

                case IngameModule.RocketGame:
                    return SceneName.TrialScene_Rocket;

                case IngameModule.BlendingDemo:
                    return SceneName.TrialScene_BlendingDemo;
					
                case IngameModule.GarravoCustomClassicGame:
                    return SceneName.TrialScene_GarravoCustomClassicGame;

                // AnimationCutsceneDemo has its own scene, but GetGameModuleType returns
                // BlendingDemo for it, the same type as the BlendingDemo module.
                case IngameModule.AnimationCutsceneDemo:
                    return SceneName.TrialScene_AnimationCutsceneDemo;

                // Generic is rejected here and in GetGameModuleType alike, so it can never be
                // loaded as a game.
                case IngameModule.Generic:
                    throw new InvalidOperationException("Cannot instantiate Generic module");

                // Reached by any IngameModule value without a case, or by an integer cast to the
                // enum that matches no member.
                default:
                    throw new NotImplementedException("Unknown module type " + type);
            }
        }

        /// <summary>
        /// Returns the component type that runs each module. Several types are written with their
        /// full namespace because only some of their namespaces are imported at the top of this
        /// file.
        /// </summary>
        public static Type GetGameModuleType(this IngameModule type)
        {
            switch (type)
            {
                case IngameModule.ClassicGame:
                    return typeof(ClassicGame);

                case IngameModule.PlainClassicGame:
                    return typeof(ClassicGame);

                case IngameModule.WordFormingGame:
                case IngameModule.BaseWritingGame:
                    return typeof(BaseWritingGame);

                case IngameModule.StoryGame:
                case IngameModule.StoryDemo:
                    return typeof(StoryGame);

                case IngameModule.StarGame:
                    return typeof(StarGame);

                case IngameModule.LadderGameClassic:
                case IngameModule.LadderGameModern:
                    return typeof(QuateVia.ingame.laddergame.LadderGame);

                case IngameModule.FlowGame:
                    return typeof(QuateVia.ingame.flowgame.FlowGame);

                case IngameModule.DiggingGame:
                    return typeof(DiggingGame);

                case IngameModule.FrogGame:
                    return typeof(QuateVia.ingame.froggame.FrogGame);

                case IngameModule.BalloonGameContinuous:
                case IngameModule.BalloonGameClassic:
                    return typeof(QuateVia.ingame.balloongame.BalloonGame);

                case IngameModule.PirateGame:
                    return typeof(PirateGame);

                case IngameModule.ShootingRangeGame:
                    return typeof(QuateVia.ingame.shootingrangegame.ShootingRangeGame);

                case IngameModule.JoinDemo:
                    return typeof(JoinDemo);

                case IngameModule.MinimalPairDemo:
                    return typeof(MinimalPairDemo);

                case IngameModule.AuditoryDetection:
                    return typeof(AuditoryDetection);

                case IngameModule.QuizGame:
                    return typeof(QuateVia.ingame.quizgame.QuizGame);

                case IngameModule.PhonologyTest:
                    return typeof(PhonologyTest);

                case IngameModule.PhonologyTestLarge:
                    return typeof(PhonologyTestLarge);

                case IngameModule.FluencyTest:
                    return typeof(QuestionnaireGame);

                case IngameModule.MemoryTaskColours:
                    return typeof(QuateVia.ingame.memorytaskcolours.MemoryTaskColours);

                case IngameModule.SentenceForming:
                    return typeof(SentenceForming);
                
                case IngameModule.FreestyleForming:
                    return typeof(QuateVia.ingame.freestyleforming.FreestyleForming);

                // Grouped here, unlike the scene switch, where the two are separate cases with the
                // same result.
                case IngameModule.LetterSoundTest:
                case IngameModule.LetterSoundTestGrouped:
                    return typeof(LetterSoundTest);

                case IngameModule.SelectionDemo:
                    return typeof(SelectionDemo);

                case IngameModule.SegmentationTask:
                    return typeof(QuateVia.ingame.segmentation.SegmentationTask);

                case IngameModule.SectionPicking:
                    return typeof(QuateVia.ingame.sectionpicking.SectionPicking);

                case IngameModule.DialogueGame:
                    return typeof(QuateVia.ingame.dialoguegame.DialogueGame);

                case IngameModule.FlashlightGame:
                    return typeof(QuateVia.ingame.flashlight.FlashlightGame);

                case IngameModule.FlashingTextGame:
                    return typeof(FlashingTextGame);

                case IngameModule.PictureMatchingGame:
                    return typeof(PictureMatchingGame);

                case IngameModule.Karaoke:
                    return typeof(QuateVia.ingame.karaoke.Karaoke);

                case IngameModule.MicrophoneRecorderGame:
                    return typeof(MicrophoneRecorderGame);

                case IngameModule.TempleGame:
                    return typeof(TempleGame);

                case IngameModule.PictureLocationGame:
                    return typeof(PictureLocationGame);

                case IngameModule.AdventureMapLevelSelector:
                    return typeof(AdventureMapLevelSelector);

                case IngameModule.FlashingWordsGame:
                    return typeof(FlashingWordsGame);

                case IngameModule.BubbleGame:
                    return typeof(QuateVia.ingame.bubblegame.BubbleGame);

                case IngameModule.SoundAssemblyGame:
                    return typeof(SoundAssemblyGame);

                case IngameModule.MemoryGame:
                    return typeof(QuateVia.ingame.memorygame.MemoryGame);

                case IngameModule.LetterTracingGame:
                    return typeof(QuateVia.ingame.lettertracing.LetterTracingGame);

                case IngameModule.HurdlingGame:
                    return typeof(QuateVia.ingame.hurdling.HurdlingGame);

                case IngameModule.PictureIdentificationGame:
                    return typeof(PictureIdentificationGame);

                // global:: reaches a WordJoining type declared outside any namespace.
                case IngameModule.WordJoining:
                    return typeof(global::WordJoining);

                case IngameModule.CookingGame:
                    return typeof(QuateVia.ingame.cookinggame.CookingGame);

                case IngameModule.ClimbingGame:
                    return typeof(QuateVia.ingame.climbinggame.ClimbingGame);

                case IngameModule.PhonologyTaskUI:
                    return typeof(QuateVia.ingame.phonologytask.PhonologyTaskUI);

                case IngameModule.TrainGame:
                    return typeof(QuateVia.ingame.traingame.TrainGame);

                case IngameModule.RocketGame:
                    return typeof(QuateVia.ingame.rocketgame.RocketGame);

                case IngameModule.BlendingDemo:
                    return typeof(BlendingDemo);

                case IngameModule.GarravoCustomClassicGame:
                    return typeof(GarravoCustomClassicGame);

                // Same type as the BlendingDemo case, while GetGameModuleScene keeps a separate
                // scene for this module.
                case IngameModule.AnimationCutsceneDemo:
                    return typeof(BlendingDemo);

                // Same two failure cases as GetGameModuleScene, with the same exception types.
                case IngameModule.Generic:
                    throw new InvalidOperationException("Cannot instantiate Generic module");

                default:
                    throw new NotImplementedException("Unknown module type " + type);
            }
        }

	}
}
