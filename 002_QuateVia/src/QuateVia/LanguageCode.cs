/*
 * The language an edition is set to (LaunchConfig.Locale).
 */
namespace QuateVia
{
	public enum LanguageCode
	{
		English_UK,
		English_US,
		Finnish,
		Swedish,
		Norwegian_Bokmal,
		French,
		German,
		Flemish,
		Greek,
		Kalaallisut,
		Portuguese_Brazil,
		Esperanto,
		fi = Finnish
	}
}
