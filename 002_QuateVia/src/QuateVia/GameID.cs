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
		
		/// <summary>
		/// Being negative, it cannot collide with any edition number, all of which count up from 1.
		/// </summary>
		Test = -1
	}
}
