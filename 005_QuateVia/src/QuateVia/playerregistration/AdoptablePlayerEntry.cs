/*
 * One selectable row in a player list: assigning Player fills in the name, creation date, ID and
 * thumbnail, and the toggle marks whether the row is chosen.
 */
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playerregistration
{
	public class AdoptablePlayerEntry : MonoBehaviour
	{
		public Player Player
		{
			get
			{
				return this._player;
			}
			set
			{
				this._player = value;
				this.playerName.text = this._player.playerName;
				// The creation date is formatted as two-digit day and month and a four-digit year,
				// separated by dots.
				this.playerDescription.text = Language.Get("playerManager_createdDate", "GraphoUnity") + ": " + this._player.createdTimeStamp.ToString("dd.MM.yyyy");
				this.PlayerID = this._player.playerID;
				if (this._player.progressOverview == null)
				{
					// The local progress overview is loaded only when the player has none yet.
					this._player.LoadLocalProgressOverview(true);
				}
				// Hidden first, so a player without a thumbnail shows no image instead of the
				// prefab's texture.
				this.playerImage.gameObject.SetActive(false);
				Texture2D texture2D = this._player.LoadThumbnail();
				if (texture2D != null)
				{
					this.playerImage.texture = texture2D;
					this.playerImage.gameObject.SetActive(true);
				}
			}
		}

		public long PlayerID { get; set; }

		public RawImage playerImage;


		public TextMeshProUGUI playerName;

		public TextMeshProUGUI playerDescription;

		public Toggle toggle;

		private Player _player;
	}   // class

}
