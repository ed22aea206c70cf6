/*
 * Enumerations and one interface shared by the adaptation code: which adaptation a level uses, the
 * kind of content, item roles in a trial, level pass rules, score meter options, difficulty and
 * grammatical word forms.
 */
using System.Collections.Generic;

namespace QuateVia.adaptation
{
    public enum AdaptationType
    {
        UNDEFINED = 0,
        NONE = UNDEFINED,
        Generic = UNDEFINED,
        CategoryAdaptation = 1,
        SentenceFormingAdaptation = 2,
        GroupedSetsAdaptation = 3,
        PseudoRandomAdaptation = 4,
        PictureLocationGame = 5,
        TempleGameAdaptation = 6,
        FlashingWordsAdaptation = 7,
        WritingMissingPartAdaptation = 8,
        AuditoryDurationWritingAdaptation = 9,
        FreestyleFormingAdaptation = 10,
        AuditoryDurationAdaptation = 11,
        SentenceAdaptation = 12,
        RandomTestAdaptation = 13,
        EkapeliAlkuWordAdaptation = 14,
        EkapeliAlkuSynonymAdaptation = 15,
        EkapeliAlkuFluencyAdaptation = 16,
        AuditoryDetection = 17,
        LetterAdaptation = 18,
        LetterSoundTestAdaptation = 19,
        DimensionAdaptation = 20,
        StoryAdaptation = 21,
        WordFormingAdaptation = 22,
        PictureMatchingAdaptation = 23,
        MemorySpanTaskAdaptation = 24,
        DortaLixDimensionAdaptation = 25,
        SoundAssemblyAdaptation = 26,
        MemoryGameAdaptation = 27,
        CookingGameAdaptation = 28,
        StoryDemoAdaptation = 29,
        JoinDemoAdaptation = 30,
        GeneralDimensionAdaptation = 31,
        BlendingDemoAdaptation = 32,
        VariableLengthLevelAdaptation = 33,
        SimpleTextContentAdaptation = 34,
    }

    public enum ContentType
    {
        Undefined = 0,
        UNKNOWN = Undefined,
        Letters = 1,
        Syllables = 2,
        Words = 3,
        Sentences = 4,
    }

    /// <summary>
    /// Reports, for each content type, whether it is included, the percentage known and a name.
    /// </summary>
    public interface IDimensionAdaptation
    {
        Dictionary<ContentType, bool> GetIncludedDimensions();
        float GetPercentageKnown(ContentType type);
        string GetDimensionName(ContentType type);
    }

    /// <summary>
    /// Gives the role of an item in a trial; BlendingDemo, for example, treats the MODEL item as
    /// the whole word and every other item as a part.
    /// </summary>
    public enum ItemType
    {
        UNKNOWN = -1,
        SELECTION = 0,
        DEFAULT = SELECTION,
        REGULAR = SELECTION,
        NORMAL = SELECTION,
        TARGET = SELECTION,
        ANSWER = SELECTION,
        DISTRACTOR = 1,
        MODEL = 2,
        PREVIEW = 3,
        TEXT = 4,
        POSTVIEW = 5,
        INSTRUCTION = 6,
        ON_CORRECT = 7,
    }

    public enum LevelPassType
    {
        AdaptationDetermines = 0,
        Always = 1,
        CorrectAnswersCount = 2,
        CorrectAnswersCountAtEnd = 3,
        CorrectPercentage = 4,
        MaxMistakes = 5,
        AfterTries = 6,
        NeverPass = 7,
    }

    public enum ScoreMeterProgressType
    {
        GAME_DEFAULT = 0,
        ADAPTATION_DEFAULT = GAME_DEFAULT,
        ONLY_CORRECT = 1,
        CORRECT_AND_INCORRECT = 2,
        ALL = 3,
    }

    public enum ScoreMeterType
    {
        GAME_DEFAULT = 0,
        ADAPTATION_DEFAULT = GAME_DEFAULT,
        NONE = 1,
        RADIAL = 2,
    }

    public enum TrialDifficulty
    {
        DEFAULT = 0,
        EASY = 1,
        HARD = 2,
    }

    /// <summary>
    /// Unknown is -1, outside the real forms. NUM_FORMS equals the count of forms 0 to 7, so it can
    /// size arrays indexed by form.
    /// </summary>
    public enum WordForm
    {
        Unknown = -1,
        Nominative = 0,
        Genitive = 1,
        Partitive = 2,
        Elative = 3,
        ElativePlural = 4,
        Accusative = 5,
        Dative = 6,
        Compound = 7,
        NUM_FORMS = 8,
    }
}
