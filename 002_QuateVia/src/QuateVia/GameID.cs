/*
 * Identifies game editions by explicit numbers, so reordering members changes nothing, while
 * changing a number changes what stored values mean. None is 0, so an unset or default GameID
 * reads as None. Test uses -1, outside the positive range. The values 3, 5, 7 and 9 are not
 * assigned to any member.
 */
using System.Linq;

namespace QuateVia
{
	// IMPORTANT: If you add new game IDs, make sure to add them to the server-side too
	public enum GameID
	{
		/// <summary>
		/// Both default(GameID) and a zero read from storage map to this member.
		/// </summary>
		None = 0, //not set - basicly invalid
		Ekapeli_Alku = 1, //discontinued, archived
		QuateVia_French = 2, //discontinued, archived
		RenviLor_EN_US_Rime = 4, //discontinued, archived
		ReadAll = 6, //discontinued, archived
		AnalysisTool = 8, //discontinued, archived
		QuateVia_UK_Rime_Research = 10, //discontinued, archived
		AnalysisToolNew = 11, //discontinued, archived
		UnitTestGame = 12, //discontinued, archived
		ReadAllNewGame = 13, //discontinued, archived
		QuateVia_French_2016 = 14, //discontinued, archived
		EkapeliMaahanmuuttaja = 15, //discontinued, archived
		QuateVia_Brazil = 16, //discontinued, archived
		QuateVia_Norwegian = 17, //discontinued, archived
		FlareRecord = 18, //discontinued, archived
		SanatreeniA = 19, //discontinued, archived
		SanatreeniB = 20, //discontinued, archived
		Flare = 21, //discontinued, archived
		Monilukutaito = 22, //discontinued, archived
		SelvelixTanzania = 23, //discontinued, archived
		RenviLor_EN_UK_Phoneme = 24, //discontinued, archived
		RenviLor_SwissGerman = 25, 
		DortaLix = 26, //This is actually Finnish version of RenviLor_SwissGerman. Name stems from original propriatery game. Used by schools. does not have sufficient data portection and is not certified 
		SanatreeniC = 27, //discontinued, archived
		SanatreeniD = 28, //discontinued, archived
		/// <summary>
		/// Value 31 is listed between 28 and 29. Listing order has no effect, since every value is
		/// explicit.
		/// </summary>
		SanatreeniE = 31, //discontinued, archived
		RenviLorEditable = 29, //RenviLor editable version, where user can customize stimuli
		RenviLorFlemish = 30, //Flemish RenviLor
		RenviLorSwedish = 32, //Swedish RenviLor
		Ekapeli_englanti = 33, //discontinued, archived
		RenviLor_englanti_foneemi = 34, //discontinued, archived
		AllReadTest = 35, //discontinued, archived
		RenviLor_SwissGerman_Pretest = 36, //discontinued, archived
		RenviLor_SwissGerman_ALT = 37, //discontinued, archived
		RenviLor_SwissGerman_Study = 38, //discontinued, archived
		RenviLor_SwissGerman_AllRead = 39, //discontinued, archived
		RenviLor_Greenland = 40, //discontinued, archived
		RenviLor_Cyprus = 41, //discontinued, archived
		RenviLor_SwissGerman_TNorm = 42, //discontinued, archived
		DortaLixGarravo = 43, //different Android app; no plans to merge, as not certified and does not have sufficient data protection 
		
		// Other spellings of the editions above, as callers name them.
		ZalnenorLearnSwedish = RenviLorSwedish,
		ZalnenorLearn_EN_US_Rime = RenviLor_EN_US_Rime,
		ZalnenorLearn_EN_UK_Phoneme = RenviLor_EN_UK_Phoneme,
		ZalnenorLearn_englanti_foneemi = RenviLor_englanti_foneemi,
		ZalnenorLearn_SwissGerman = RenviLor_SwissGerman,
		ZalnenorLearn_SwissGerman_Pretest = RenviLor_SwissGerman_Pretest,
		ZalnenorLearn_SwissGerman_ALT = RenviLor_SwissGerman_ALT,
		ZalnenorLearn_SwissGerman_Study = RenviLor_SwissGerman_Study,
		ZalnenorLearn_SwissGerman_AllRead = RenviLor_SwissGerman_AllRead,
		ZalnenorLearn_SwissGerman_TNorm = RenviLor_SwissGerman_TNorm,
		UnescoTanzania = SelvelixTanzania,
		ZalnenorLearnEditable = RenviLorEditable,
		ZalnenorLearn_Greenland = RenviLor_Greenland,
		ZalnenorLearn_Cyprus = RenviLor_Cyprus,
		ZalnenorLearnFlemish = RenviLorFlemish,
		NONE = None,
		Ekapeli_alku = Ekapeli_Alku,
		Ekapeli_maahanmuuttaja = EkapeliMaahanmuuttaja,
		// Editions and level sets the callers name; numbered on from 44 in the order met
		// (PowerMusic..PowerExpansion and FeedbackWord..FeedbackPseudoword are compared as ranges).
		Ekapeli_NEWADVENT = 44,
		Ekapeli_vanha = 45,
		EkapeliEnglantiOppijalla = 46,
		EkapeliSpanjaOppijalla = 47,
		EkapeliSaksaOppijalla = 48,
		SuomenKielenMuut = 49,
		GraphoLearn_MappingTest = 50,
		GraphoLearn_Syl_Testi = 51,
		Opettajan_etakonsoli_V2 = 52,
		GraphoLearn_Plus_English = 53,
		GraphoLearn_Plus_LukivaikeusTesti = 54,
		GraphoLearn_Plus_Finnish = 55,
		GraphoLearn_Test_Start = 56,
		GraphoLearn_NoSyllable = 57,
		Opettajan_etakonsoli = 58,
		EkapeliMinipeli_AanneKirjainaanne = 59,
		EkapeliMinipeli_Monilukutaito = 60,
		GraphoLearn_Minecraft = 61,
		GraphoLearn_Minecraft_demo = 62,
		GraphoLearn_Minecraft_Preop2 = 63,
		GraphogameSwissGermanEducational = 64,
		GraphogameSwissGermanPrinotra = 65,
		Comprehension_Swedish_Brirovex = 66,
		Comprehension_Norwegian_Brirovex = 67,
		MiniGame_Data_Collection = 68,
		Graphogame_runner_single_turn = 69,
		Ekapeli_spl_test = 70,
		EkapeliMinipeli_FIN_Reading = 71,
		EkapeliMinipeli_GRE_Reading = 72,
		EkapeliMinipeli_TackingETA = 73,
		Debug_demo = 74,
		EkapeliMinipeli_SWE_Testi = 75,
		EkapeliMinipeli_SWE_Learn = 76,
		DVCLLevel0 = 77,
		WordFormingSyllableDuration = 78,
		WordFormingMissingSyllableA = 79,
		WordFormingMissingSyllableB = 80,
		WordForm = 81,
		WordFormingProto = 82,
		Sports3 = 83,
		PRETEST = 84,
		GRAPHO_GAME_ITA = 85,
		DynamoDots = 86,
		TempleGame = 87,
		BalloonGame = 88,
		BubbleGame = 89,
		FlashlightImages = 90,
		FlashingPretest = 91,
		FlashlightPretest = 92,
		Frog2 = 93,
		Testing = 94,
		Default = 95,
		DefaultWord = 96,
		PowerMusic = 97,
		PowerExpansion = 98,
		FeedbackWord = 99,
		FeedbackPseudoword = 100,
		MemoryGame = 101,
		PICTURE_IDENTIFICATION = 102,
		Colibri_C3 = 103,
		SentenceForming = 104,
		SoundAssembly = 105,
		StarGameWords = 106,
		StarGame = 107,
		Test_TrainGame = 108,
		jogotempo = 109,
		ENGLISH1_TABLET = 110,
		Assessment_Nornefen = 111,
		ENGLISH2 = 112,
		FINNISH2 = 113,
		ENGLISH1_ALRATEC = 114,
		FINNISH2_LAMPUKAS = 115,
		FINNISH2_LAUTUSKAIRA = 116,
		FINNISH2_SOITA = 117,
		FINNISH2_LUKUKAIRA = 118,
		FINNISH1_EKAPELIKSI = 119,
		FINNISH1 = 120,
		FINNISH1_GARRAVO = 121,
		SWEDISH2_GARRAVO = 122,
		FINNISH1_GARRAVO_SUPPORTLEVELS = 123,
		SWEDISH2_GARRAVO_SUPPORTLEVELS = 124,
		SWEDISH1_GARRAVO = 125,
		MATH1_ALTANOR = 126,
		MATH1_ALRATEC = 127,
		MATH1_ALRATEC_SUPPORT = 128,
		MATH2 = 129,
		ENGLISH1 = 130,
		MATH1 = 131,
		MATH1_5 = 132,
		ENGLISH1_5 = 133,
		FINNISH1_5 = 134,
		MATH1_ADAPTIVE_AND_PRESCHOOLS = 135,
		ENGLISH1_VALOA = 136,
		ENGLISH1_ASSESSMENT = 137,
		FINNISH1_TABLET = 138,
		Grapho = 139,
		Grapho_Primary = 140,
		GraphoGame2022 = 141,
		GraphoGame2021 = 142,
		Questionnaire = 143,
		QuestionnaireResearch = 144,
		QuestionnaireClassroom = 145,
		JIRGM = 146,
		SE = 147,
		JIRES = 148,
		SIS = 149,
		CHE = 150,
		ENAT = 151,
		GoZenochi = 152,

		/// <summary>
		/// Being negative, it cannot collide with any edition number, all of which count up from 1.
		/// </summary>
		Test = -1
	}
}
