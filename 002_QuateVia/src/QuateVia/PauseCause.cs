/*
 * Causes of a pause. Game is zero, so an unset PauseCause reads as game.
 */
namespace QuateVia {
	public enum PauseCause
	{
		game, //intentional pausing in the game logic
		manual, //user triggers the pause
		system, //pauses triggered by operating system (eg. phone call, tablet power down)
		automatic, //pauses triggered by the engine (eg. example/glossary pausing the main game)
		// the causes callers name
		SYSTEM = system,
		MENU, PAUSE_MENU, MenuOpen, PANEL, MODULE, Code, Script, LevelExit, GamePaused, Inactivity, OutOfFocus, AppSwitch,
	}
}
