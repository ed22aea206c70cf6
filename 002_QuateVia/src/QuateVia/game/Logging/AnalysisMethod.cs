namespace QuateVia.game.Logging {
	/// <summary>
	/// An enum for anaylisis method used to score game session.
	/// </summary>
	public enum AnalysisMethod
	{
		/// <summary>
		/// For example in classic game
		/// </summary>
		Default = 0,
		/// <summary>
		/// Account for how long the syllables/section runs, when analysing data (For example in letter sound game
		/// </summary>
		LetterSoundTest = 1,
		/// <summary>
		/// Analyse only the first response
		/// </summary>
		WordRecognition = 2,
		/// <summary>
		/// Section-wise analysis
		/// </summary>
		PhonologyTest = 3,
	}
}
