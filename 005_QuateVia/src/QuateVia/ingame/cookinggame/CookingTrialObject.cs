/*
 * Adds a selection toggle, an attached recipe item and an icon image to a trial object; the icon
 * is shown only while it has a sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.cookinggame
{
	public class CookingTrialObject : TrialObject
	{
		[SerializeField]
		private Image icon;

		public Toggle toggle;
		public QuateVia.adaptation.CookingGameAdaptation.RecipeItem RecipeItem { get; set; }
		
		public bool HasIcon { get { return icon.sprite != null; } }
		public bool IconEnabled { get { return icon.enabled; } set{icon.enabled = value;} }
		public bool IsSelected { get { return toggle.isOn; }}

		protected override void Awake()
		{
			base.Awake();
			
			// Runs after base.Awake; when no toggle is assigned in the inspector, the one on this
			// object is used.
			if(toggle == null) toggle = GetComponent<Toggle>();
		}


		public void SetIcon(Sprite sprite)
		{
			icon.sprite = sprite;
			IconEnabled = sprite != null;
		}

		public void SetIcon(string resource)
		{
			Sprite sprite = null;
			// A null or empty name clears the icon and hides it without any lookup.
			if(!string.IsNullOrEmpty(resource))
			{
				sprite = ResourceList.Instance.GetSprite(resource);
			}
			icon.sprite = sprite;
			IconEnabled = sprite != null;
		}
		public Sprite GetIcon()
		{
			return icon.sprite;
		}
	}
}
