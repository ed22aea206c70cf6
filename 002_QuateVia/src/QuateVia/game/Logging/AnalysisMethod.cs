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
		/// <summary>
		/// No analysis of the session.
		/// </summary>
		NONE = 4,
		CSI_AUTO_STOPPING = 5,
		CONTINUOUS_ASK = 6,
		KT_AUTO_STOPPING = 7,
		Assesment = 8,
	}
}
