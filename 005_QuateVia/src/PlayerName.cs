/*
 * Sets the attached text once at Start to the selected player's name. Failing that, it uses the
 * name on the player creation form's new player; otherwise it logs an error and shows <UNKNOWN>.
 */
using QuateVia.playercreation;
using TMPro;
using UnityEngine;
using QuateVia.player;

[RequireComponent(typeof(TMP_Text))]
public class PlayerName : MonoBehaviour
{
	TMP_Text textComponent;

	// Use this for initialization
	void Start ()
	{
        if (PlayerHandler.IsPlayerSelected)
        {
            SetName(PlayerHandler.CurrentPlayer.playerName);
        }
		else if (BasePlayerCreationForm.newPlayer != null)
		{
			SetName(BasePlayerCreationForm.newPlayer.playerName);
		}
		else
		{
			Debug.LogError("Could not get player name!");
			SetName("<UNKNOWN>");
		}
    }

    void SetName(string text)
    {
        if (textComponent == null)
        {
            textComponent = GetComponent<TMP_Text>();
        }

        textComponent.SetText(text);
    }
}
