/*
 * Holds one PIN slot's code value together with its image and text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

	public class PinSlot: MonoBehaviour
	{
		public int code { get; set; }
		public Image image;
		public TMP_Text text;
	}
