/*
 * Build platform codes with explicit values. The obsolete members keep 10 to 12, so those numbers
 * still convert to names, while any use of them in source raises a compiler warning.
 */
using System;
using System.Linq;

namespace QuateVia
{
	public enum GamePlatform
	{
		UNKNOWN = 0,
		Windows_x86 = 1,  
		Windows_x64 = 2,
		Android_Mono = 3,
		Android_IL2CPP = 4,
		iOS_Mono = 5,
		iOS_IL2CPP = 6,
		Linux_x86 = 7,
		Linux_x64 = 8,
		Linux_Universal = 9,	/// Can be either x86 or x64
		[Obsolete("Use GamePlatform.OSX instead!")] OSX_x86 = 10,
		[Obsolete("Use GamePlatform.OSX instead!")] OSX_x86_x64 = 11,
		[Obsolete("Use GamePlatform.OSX instead!")] OSX_Universal = 12,
		OSX = 13, /// OSX_Universal was renamed to OSX since from Unity 2018.2 onwards it describes the platform being non-Universal
		EDITOR = 14,
		STANDALONE = 15,
	}
}
