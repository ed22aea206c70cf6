/*
 * Describes one collectible card by prefab ID, name, category, feature flags, permanence type,
 * sorting category and price. Its data fields can be written to and read back from a
 * pipe-separated string.
 */
using System;
using System.Text;
using QuateVia.game;

#pragma warning disable IDE1006

public struct CardInfo
{
	public int prefabID;
	public string name;

	public CardCategory cardCategory;
	public CardFeature features;
	public CardPermanentType cardPermanentType;
	public string sortingCategory;

	public int price;
	public CardPriceCategory priceCategory;

	public bool locked;

	public static CardInfo defaultCard;

	public CardInfo(int prefabID, string name, CardCategory cardCategory, CardFeature cardFeatures, CardPermanentType cardPermanentType, string sortingCategory, int price, CardPriceCategory priceCategory)
	{
		this.prefabID = prefabID;
		this.name = name;
		this.cardCategory = cardCategory;
		this.features = cardFeatures;
		this.cardPermanentType = cardPermanentType;
		this.sortingCategory = sortingCategory;
		this.price = price;
		this.priceCategory = priceCategory;
		this.locked = false;
	}

	public bool IsPermanent()
	{
		return cardPermanentType != CardPermanentType.NOT_PERMANENT;
	}

	/// <summary>
	/// Enums are written as integers in a fixed order. Prefab ID, name and locked are left out;
	/// Parse takes the ID and name separately.
	/// </summary>
	public override String ToString()
	{
		StringBuilder sb = new StringBuilder();

		sb.Append((int)cardCategory);
		sb.Append('|');
		sb.Append((int)features);
		sb.Append('|');
		sb.Append((int)cardPermanentType);
		sb.Append('|');
		sb.Append(sortingCategory);
		sb.Append('|');
		sb.Append(price);
		sb.Append('|');
		sb.Append((int)priceCategory);

		return sb.ToString();
	}


	/// <summary>
	/// Example: "2|4|0|hats|30|1" gives category 2, features 4, permanent type 0, sorting "hats",
	/// price 30 and price category 1, with locked false. The first five parts must parse, or the
	/// exception escapes.
	/// </summary>
	public static CardInfo Parse(int id, string name, string str)
	{
		CardInfo info = new CardInfo();

		string[] parts = str.Split('|');
		int index = 0;

		info.prefabID = id;
		info.name = name;

		info.cardCategory = (CardCategory)Int32.Parse(parts[index++]);
		info.features = (CardFeature)Int32.Parse(parts[index++]);
		info.cardPermanentType = (CardPermanentType)Int32.Parse(parts[index++]);

		info.sortingCategory = parts[index++];

		info.price = Int32.Parse(parts[index++]);
		
		// A missing or malformed sixth part leaves priceCategory at its default value instead of
		// failing.
		try 
		{
			info.priceCategory = (CardPriceCategory)Int32.Parse(parts[index++]);
		}
		catch (Exception)
		{}

		return info;
	}

	internal bool IsColorUnlock()
	{
		return (this.features & CardFeature.AvatarColor) == CardFeature.AvatarColor;
	}
}
