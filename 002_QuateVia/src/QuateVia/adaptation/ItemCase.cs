using System;

namespace QuateVia.adaptation
{
	/// <summary>
	/// The case for different items. Upper case, Lower case, Case sensitive or Automatic.
	/// </summary>
	[Serializable]
	public enum ItemCase : byte
	{
		/// <summary>
		/// Undefined case.
		/// </summary>
		Undefined,
		/// <summary>
		/// The lower case for the item.
		/// </summary>
		LowerCase,
		/// <summary>
		/// The upper case for the item.
		/// </summary>
		UpperCase,
		/// <summary>
		/// Case sensitive.
		/// </summary>
		CaseSensitive,
		/// <summary>
		/// Automatic - The item case will be selected based on some stats.
		/// </summary>
		Automatic,
		/// <summary>
		/// Both cases, upper and lower.
		/// </summary>
		Both,
		Mixed,
		Combined,
		Random,
		/// <summary>
		/// The letter case setting is off.
		/// </summary>
		OFF,
		// Other spellings callers use.
		UNDEFINED = Undefined, UNKNOWN = Undefined, None = Undefined, NONE = Undefined,
		Lower = LowerCase, LOWERCASE = LowerCase, Lowercase = LowerCase,
		Upper = UpperCase, UPPERCASE = UpperCase, UPPER = UpperCase,
		AUTO = Automatic,
		BOTH = Both, ALL = Both, ANY = Both
	}
}
