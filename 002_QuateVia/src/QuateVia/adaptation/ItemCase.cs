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
		Automatic
	}
}
