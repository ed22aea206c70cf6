/*
 * The characters a player name may hold: letters (with their accents), digits, spaces and the
 * marks - ' . used in names. AvailableCharsRegex matches any other character.
 */
namespace QuateVia.player
{
	public static class AvailableChars
	{
		public const string AvailableCharsRegex = @"[^\p{L}\p{M}\p{N}\s\-'.]";
	}
}
