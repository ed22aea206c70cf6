/*
 * Model numbers of the avatar's head, ears and eyebrows (saved as bytes; the avatar activates the
 * model of that number) and the default clothing models an item can replace.
 */
namespace QuateVia.avatar
{
	public enum HeadModel : byte
	{
	}

	public enum EarModel : byte
	{
	}

	public enum EyeBrowModel : byte
	{
	}

	public enum ClothModel
	{
		None = 0,
		DefaultShirt,
		DefaultDress,
		DefaultHands,
		DefaultPants,
		DefaultFeet,
	}
}
