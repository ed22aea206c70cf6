/*
 * Stores an integer price and writes it into priceText each time Price is set.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Serialization;

public class PriceTag : MonoBehaviour
{
	/// <summary>
	/// Keeps references that were saved under the former name gold.
	/// </summary>
	[FormerlySerializedAs("gold")]
	public TextMeshProUGUI priceText;

	private int _price;

	public int Price
	{
		get { return _price; }
		set
		{
			_price = value;
			priceText.SetText("{0}", _price);
		}
	}
}
