/*
 * Passes button clicks to the trial game's SkipTrial; the game module is found once in Start.
 */
using QuateVia.ingame;
using UnityEngine;

public class SkipButton : MonoBehaviour 
{
	private BaseTrialGame game;
	// Use this for initialization
	void Start () 
	{
		game = GameModule.FindModule<BaseTrialGame>();
	}
	
	public void OnClick () 
	{
		game.SkipTrial();
	}
}
