/*
 * Runs the text commands of the debug console. The constructor registers one object per command in
 * a dictionary keyed by name without regard to case. The dimension visualizer is added only when
 * dimension settings are active, and the robot, scene and session-time commands only in debug
 * builds; these checks happen once, at construction. ParseCommand takes the first word as the name
 * and passes the rest to that command's Execute, whose returned string, sometimes with rich-text
 * color tags, is the console output. AutoCompleteCommand completes a unique name prefix.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using QuateVia;
using QuateVia.avatar;
using QuateVia.files;
using QuateVia.game;
using QuateVia.player;
using QuateVia.playerselector;
using QuateVia.user;
using UnityEngine.SceneManagement;

namespace Graphogame.debug
{
	public class ConsoleCommands
	{
		/// <summary>
		/// Shared with ListCommand by reference, so list also shows commands registered after it.
		/// </summary>
		private Dictionary<String, BaseCommand> commands;

		public ConsoleCommands (DefaultDelegate exitDelegate)
		{
			AddCommands (exitDelegate);
		}

		private void AddCommands (DefaultDelegate exitDelegate)
		{
			// InvariantCultureIgnoreCase lets "FPS" and "fps" reach the same command, both in
			// ContainsKey and in the lookup in ParseCommand.
			commands = new Dictionary<String, BaseCommand> (StringComparer.InvariantCultureIgnoreCase);
			AddCommand (new ListCommand (commands));
			AddCommand (new ExitCommand (exitDelegate));
			AddCommand (new FPSCommand ());
			AddCommand (new TestPlayerCommand ());
			AddCommand (new DeletePlayerCommand ());
			AddCommand (new SoundTestCommand ());
			AddCommand (new StartAnalysisCommand ());
			AddCommand (new AddCoinsCommand ());
			AddCommand (new AllCardsCommand ());
			AddCommand (new GiveCardCommand ());
			AddCommand (new AllPetsCommand ());
			AddCommand (new AllColorsCommand ());
			AddCommand(new TimeScaleCommand());
			AddCommand(new LevelQueueCommand());
			AddCommand(new VSyncCommand());
			
			if (QuateVia.game.GameSettings.dimensionSettings.IsActive) {
				AddCommand(new DimensionVisualizerCommand());
			}
			
			if (QuateVia.Game.IsDebugBuild) {
				AddCommand(new TestRobotCommand());
				AddCommand(new StartSceneCommand());
				AddCommand(new AddSessionTimeCommand());
			}
		}

		private void AddCommand (BaseCommand command)
		{
			// Indexer assignment means a later command with the same name replaces the earlier one
			// instead of throwing, as Add would.
			commands [command.commandName] = command;
		}

		/// <summary>
		/// Returns null when no name starts with the input, and the full name when exactly one
		/// does. When several do, it returns the input unchanged, unless the first match is the
		/// input itself. Example: "allP" gives "allPets", while "allC" matches allCards and
		/// allColors and comes back as "allC".
		/// </summary>
		public String AutoCompleteCommand (String partialCommand)
		{
			String ret = null;

			//if we have space, we do not support auto-completing parameters, just return what came in
			if (partialCommand.Trim ().IndexOf (' ') > 0) {
				return partialCommand;
			}
			foreach (BaseCommand command in commands.Values) {
				if (command.commandName.StartsWith (partialCommand, StringComparison.InvariantCultureIgnoreCase)) {
					if (ret == null) {
						ret = command.commandName;
						if (partialCommand.Equals (ret, StringComparison.InvariantCultureIgnoreCase)) {
							break;
						}
					} else {
						return partialCommand;
					}
				}
			}
			return ret;
		}

		public String ParseCommand (String commandLine)
		{
			// Example: "addCoins 50" gives the name "addCoins" and the parameters "50". Everything
			// after the first space, spaces included, goes to the command, and a line with no
			// space passes null parameters.
			commandLine = commandLine.Trim ();
			int spaceIndex = commandLine.IndexOf (' ');
			String command = null;
			String commandParams = null;

			if (spaceIndex > 0) {
				command = commandLine.Substring (0, spaceIndex);
				commandParams = commandLine.Substring (spaceIndex + 1);
			} else {
				command = commandLine;
			}
			if (!commands.ContainsKey (command)) {
				return "<color=\"red\">Command " + command + " not found</color>";
			}
			// Any exception thrown by a command, such as a failed parse of its parameters, becomes
			// one generic red message, and its details are dropped.
			try {
				return commands [command].Execute (commandParams);
			} catch (Exception) {
				return "<color=\"red\">Error executing command: " + command + "</color>";
			}
		}

		/// <summary>
		/// Contract for a command: commandName is its dictionary key, info is the help text that
		/// list prints, and Execute receives the text after the name (or null) and returns the line
		/// to show.
		/// </summary>
		private abstract class BaseCommand
		{
			public abstract String commandName { get; }

			public abstract String info { get; }

			public abstract String Execute (String commandParams);
		}

		private class ListCommand : BaseCommand
		{
			private Dictionary<String, BaseCommand> commands;

			public override String commandName { get { return "list"; } }

			public override String info 
			{
				get 
				{
					return "[string] List available commands.\n" +
						"\tList only commands starting with str with $str.\n" +
						"\tParams: players, cards, scenes.";
				}
			}

			public ListCommand (Dictionary<String, BaseCommand> commands)
			{
				this.commands = commands;
			}

			/// <summary>
			/// Forms accepted: nothing lists all commands, and "$ad" lists commands whose names
			/// start with "ad". "players", "cards" or "scenes" list those items, and "$ad scenes"
			/// combines both forms, though the filter only affects commands. More words than that
			/// give a message instead.
			/// </summary>
			public override String Execute (String commandParamsStr)
			{
				StringBuilder sb = new StringBuilder ();
				// This header starts every listing, including players, cards and scenes.
				sb.AppendLine ("Available commands:");

				string optionalSearchParam = null;
				string[] commandParams = null;
				ListParams contextObjectToList = ListParams.listCommands;
				
				if(!string.IsNullOrEmpty(commandParamsStr)) {
					commandParams = commandParamsStr.Split(' ');
					
					// A $ prefix marks a name filter rather than a list type. Splitting on single
					// spaces means doubled spaces yield empty entries that count toward the word
					// limit.
					if(commandParams[0].StartsWith("$")) {
						optionalSearchParam = commandParams[0].Substring(1);
					}
					
					if(commandParams.Length >= 1) {
						string contextObjectParam = null;
						
						if(optionalSearchParam == null) {
							if(commandParams.Length > 1) {
								return "Max 1 parameter allowed with optional search limit";
							}
							contextObjectParam = commandParams[0];
						} else if (commandParams.Length > 1) {
							if(commandParams.Length > 2) {
								return "Max 1 parameter allowed with optional search limit";
							}
							contextObjectParam = commandParams[1];
						}
						if(contextObjectParam != null) {
							// Enum.Parse is case-sensitive here and throws on an unknown name,
							// which ParseCommand reports as an error.
							contextObjectToList = (ListParams) Enum.Parse(typeof(ListParams), contextObjectParam);
						}
					}
				}
				
				switch(contextObjectToList)
				{
					case ListParams.cards:
					// Cards are listed one per line as name - prefabID.
					List<CardInfo> cardInfos = new List<CardInfo>();
					CardsMap.Instance.GetFilteredCardInfoList(ref cardInfos);
					for(int i = 0; i < cardInfos.Count; i++) {
						CardInfo info = cardInfos[i];
						sb.Append(info.name);
						sb.Append(" - ");
						sb.Append(info.prefabID);
						sb.Append("\n");
					}
					break;
					
					case ListParams.players:
					foreach(Player player in UserHandler.Instance.CurrentUser.CurrentGroup.iterablePlayers) {
						sb.Append(player.playerID);
						sb.Append(" - ");
						sb.Append(player.playerName);
						sb.Append("\n");
					}
					return sb.ToString();
					
					case ListParams.scenes:
					foreach(SceneName scene in (SceneName[]) Enum.GetValues(typeof(SceneName))) {
						sb.AppendLine(scene.ToString());
					}
					break;
					
					case ListParams.listCommands:
					foreach (BaseCommand command in commands.Values) {
						// This prefix test is case-sensitive, unlike command lookup, so "$Add"
						// does not find addCoins.
						if (optionalSearchParam == null || command.commandName.StartsWith(optionalSearchParam)) {
							sb.Append(command.commandName);
							sb.Append (" - ");
							sb.Append (command.info);
							sb.Append ("\n");
						}
					}
					break;
				}

				return sb.ToString ();
			}

			public enum ListParams {
				listCommands,
				players,
				cards,
				scenes,
			}
		}

		private class StartAnalysisCommand : BaseCommand
		{
			public override String commandName { get { return "startAnalysis"; } }

			public override String info { get { return "Start an analysis tool"; } }

			public override String Execute (String commandParams)
			{
				Game.Instance.ActivateModule (SceneName.AnalysisTools, false);
				return "Loading analysis scene";
			}
		}

		private class ExitCommand : BaseCommand
		{
			private DefaultDelegate exitDelegate;

			public override String commandName { get { return "exit"; } }

			public override String info { get { return "Exits the console"; } }

			public ExitCommand (DefaultDelegate exitDelegate)
			{
				this.exitDelegate = exitDelegate;
			}

			public override String Execute (String commandParams)
			{
				// The delegate runs before "Exit" is returned to the console.
				exitDelegate ();
				return "Exit";
			}
		}

		private class FPSCommand : BaseCommand
		{
			public override String commandName { get { return "fps"; } }

			public override String info { get { return "Toggle FPS info"; } }

			public override String Execute (String commandParams)
			{

				DebugCommands dc = Game.PersistentObject.GetComponentInChildrenRecursive<DebugCommands> ();

				// Without a DebugCommands under the persistent object nothing toggles, yet the
				// same message is returned.
				if (dc != null) {
					dc.ToggleFPSMeter ();
				}
				return "FPS info toggled";
			}
		}

		private class AddSessionTimeCommand : BaseCommand
		{
			public override String commandName { get { return "addSessionTime"; } }

			public override String info { get { return "Add player session time (sec)"; } }

			public override String Execute (String commandParams)
			{
				// double.Parse uses the current culture and throws on missing or bad input.
				// Seconds become milliseconds, so 2.5 adds 2500 to both the level and the session
				// play time.
				double add = double.Parse (commandParams);
				PlayerHandler.CurrentPlayerSessionTimes.IncreaseSessionLevelPlayTime ((long)(add * 1000));
				PlayerHandler.CurrentPlayerSessionTimes.IncreaseSessionPlayTime ((long)(add * 1000));
				
				return String.Format ("Increased player's session play time by {0:0.0} seconds", add);
			}
		}

		private class TestRobotCommand : BaseCommand
		{
			public override String commandName { get { return "robot"; } }

			public override String info { get { return "Toggle test robot"; } }

			public override String Execute (String commandParams)
			{
				// The message follows the value that ToggleTestRobot returns.
				if (Ekapeli.EkapeliInstance.ToggleTestRobot ()) {
					return "Test robot enabled";
				}
				return "Test robot disabled";
			}
		}

		private class TestPlayerCommand : BaseCommand
		{
			public override String commandName { get { return "testPlayer"; } }

			public override String info { get { return "Play with test player"; } }

			public override String Execute (String commandParams)
			{
				// The active scene's name must equal the SceneName member's text for this check to
				// pass.
				if (SceneManager.GetActiveScene().name != SceneName.PlayerSelector.ToString()) {
					return "Starting test player only available in PlayerSelector!";
				}

				PlayerSelector selector = GameModule.FindModule <PlayerSelector> ();
				selector.StartTestPlayer ();
				
				return "Playing with test player";
			}
		}

		private class DeletePlayerCommand : BaseCommand
		{
			public override String commandName { get { return "deletePlayer"; } }

			public override String info { get { return "Delete a player (by ID)"; } }

			public override String Execute (String commandParams)
			{
				String current = SceneManager.GetActiveScene().name;
				if (current != SceneName.PlayerSelector.ToString()
					&& current != SceneName.PlayerCreation.ToString())
				{
					return "Deleting players only available in PlayerSelector/PlayerManager!";
				}

				long playerID;
				// A failed parse leaves playerID at 0, so non-numeric text, and "0" itself, is
				// looked up as a player name instead of an ID, while "12" finds ID 12.
				Int64.TryParse (commandParams, out playerID);

				Player playerToRemove = null;
				if (playerID != 0) {
					playerToRemove = UserHandler.Instance.CurrentUser.GetPlayer (playerID);
				} else {
					playerToRemove = UserHandler.Instance.CurrentUser.GetPlayer (commandParams);
				}

				if (playerToRemove == null) {
					return "Could not find player " + commandParams;
				}
				
				PlayerHandler.DeletePlayer(playerToRemove);
				return "Deleted player " + playerToRemove.playerID + " - " + playerToRemove.playerName;
			}
		}

		private class SoundTestCommand : BaseCommand
		{
			public override String commandName { get { return "soundTest"; } }

			public override String info { get { return "Listen to the game sounds"; } }

			public override String Execute (String commandParams)
			{
				if (SceneManager.GetActiveScene().name != SceneName.PlayerSelector.ToString()) {
					return "Sound test only available in PlayerSelector!";
				}

				Game.Instance.ActivateModule (SceneName.SoundTest, false);
				return "Loading sound test scene";
			}
		}

		private class AddCoinsCommand : BaseCommand
		{
			public override String commandName { get { return "addCoins"; } }

			public override String info 
			{
				get 
				{
					return "Add n amount of silver coins";
				}
			}

			public override String Execute (String commandParams)
			{
				int coins = 0;
				
				// Empty, missing or non-integer text prints the usage; negative numbers parse and
				// are passed to ChangeCoinCount as given.
				if (Int32.TryParse(commandParams, out coins))
				{
					PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
					progress.ChangeCoinCount (coins);

					return String.Format ("Player coint count: {0}", progress.CoinCount);
				}
				
				return "Usage:\n\taddCoins [COIN_COUNT]\n" +
					"Options:\n\tCOIN_COUNT\tThe amount of silver coins.";
			}
		}
		
		private class AllCardsCommand : BaseCommand
		{
			public override String commandName { get { return "allCards"; } }

			public override String info 
			{
				get 
				{
					return "Gives all the cards to the player";
				}
			}

			public override String Execute (String commandParams)
			{
				// Every card from the filtered list is added with no HasCard check, unlike
				// allPets. The inventory is then stored back under playerInventory, and avatar
				// button availability is refreshed.
				PlayerInventory inventory = PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());
				
				List<CardInfo> infos = new List<CardInfo>();
				CardsMap.Instance.GetFilteredCardInfoList(ref infos);
				
				for(int i = 0; i < infos.Count; i++) {
					inventory.AddCard(infos[i]);
				}
				
				PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.playerInventory, inventory, DataChangeImportance.Normal);
				AvatarButtonManager.UpdateButtonsAvailability();

				return "All items added to player inventory";
			}
		}

		private class GiveCardCommand : BaseCommand
		{
			public override String commandName { get { return "giveCard"; } }

			public override String info 
			{
				get
				{
					return "[int/string](+)\n" +
						"\tGives specified cards (list of ids or names) to the player";
				}
			}

			public override String Execute (String commandParams)
			{
				if(String.IsNullOrEmpty(commandParams)) {
					return "No parameters";
				}
				
				// Items may be separated by spaces or commas: "12,34 hat" gives "12", "34" and
				// "hat". A nonzero integer is looked up as a card ID, and anything else as a card
				// name.
				string[] ids = commandParams.Split(' ', ',');
				PlayerInventory inventory = PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());
				for(int i = 0; i < ids.Length; i++) {
					int id = 0;
					Int32.TryParse(ids[i], out id);
					CardInfo info;
					if (id != 0) {
						info = CardsMap.Instance.GetCardInfo(id);
					} else {
						info = CardsMap.Instance.FindCardInfoByName(ids[i]);
					}
					// A result with prefabID 0 counts as not found and is skipped without a
					// message; the reply is the same either way.
					if(info.prefabID != 0) {
						inventory.AddCard(info);
					}
				}
				// Unlike the other item commands, this one does not refresh avatar button
				// availability after storing the inventory.
				PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.playerInventory, inventory, DataChangeImportance.Normal);
				return "Added cards to player inventory";
			}
		}

		private class AllPetsCommand : BaseCommand
		{
			public override String commandName { get { return "allPets"; } }

			public override String info
			{
				get
				{
					return "Gives all the pets to the player";
				}
			}
			
			public override String Execute (String commandParams)
			{
				PlayerInventory inventory = PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());
				
				List<CardInfo> infos = new List<CardInfo>();
				CardsMap.Instance.GetFilteredCardInfoList(ref infos);
				
				for(int i = 0; i < infos.Count; i++) {
					CardInfo info = infos[i];
					// The HasCard check keeps pets the player already owns from being added again.
					if(info.cardCategory == CardCategory.PETS && !inventory.HasCard(info.prefabID)) {
						inventory.AddCard(info);
					}
				}
				
				PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.playerInventory, inventory, DataChangeImportance.Normal);
				AvatarButtonManager.UpdateButtonsAvailability();
				
				return "All pets added to player inventory";
			}
		}

		private class AllColorsCommand : BaseCommand
		{
			public override String commandName { get { return "allColors"; } }

			public override String info
			{
				get
				{
					return "Gives all the consumable color bottles to the player";
				}
			}
			
			public override String Execute (String commandParams)
			{
				PlayerInventory inventory = PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());
				
				List<CardInfo> infos = new List<CardInfo>();
				CardsMap.Instance.GetFilteredCardInfoList(ref infos);
				
				for(int i = 0; i < infos.Count; i++) {
					CardInfo info = infos[i];
					// Colors are added on every run without a HasCard check, even if they are
					// already owned.
					if(info.cardCategory == CardCategory.COLORS) {
						inventory.AddCard(info);
					}
				}
				
				PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.playerInventory, inventory, DataChangeImportance.Normal);
				AvatarButtonManager.UpdateButtonsAvailability();
				
				return "All consumable colors added to player inventory";
			}
		}
		
		private class TimeScaleCommand : BaseCommand
		{
			public override String commandName { get { return "timeScale"; } }
			
			public override String info
			{
				get
				{
					return "Set the time scale to the given parameter, default is 1.0. If no parameter is given, print the current time scale.";
				}
			}
			
			public override String Execute(String commandParams)
			{   
				float currentTimeScale = UnityEngine.Time.timeScale;
				if(string.IsNullOrEmpty(commandParams))
				{
					return "Time scale is " + currentTimeScale;
				}

				// Parsing uses the invariant culture, so "0.5" works under any locale. On failure
				// the time scale stays as it was, and the reply still reports its current value.
				if (Single.TryParse(commandParams, NumberStyles.Float, CultureInfo.InvariantCulture, out currentTimeScale))
				{
					UnityEngine.Time.timeScale = currentTimeScale;
				}
				
				return "Time scale set to " + UnityEngine.Time.timeScale;
			}
		}

		private class LevelQueueCommand : BaseCommand
		{
			public override String commandName { get { return "levelQueue"; } }
			
			public override String info 
			{
				get 
				{
					return "Print the level queue for the current player";
				}
			}
			
			public override String Execute (String commandParams)
			{
				// Unlike the inventory commands, this one checks for a loaded player.
				if (PlayerHandler.CurrentPlayer != null) {
					List<string> queue = PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(ProgressID.levelQueue, new List<string>());
					return string.Format("Level queue is: {0}", queue.ListToString(","));
				}
				
				return "No player loaded!";
			}
		}
		
		private class VSyncCommand : BaseCommand
		{
			public override String commandName { get { return "vSync"; } }
			
			public override String info
			{
				get
				{
					return "Turn vSync (on) or (off)";
				}
			}
			
			public override String Execute(String commandParams)
			{   
				if(string.IsNullOrEmpty(commandParams))
				{
					return string.Format("vSync is {0}", LocalSettingsManager.Instance.VSyncEnabled ? "<color=green>on</color>" : "<color=red>off</color>");
				}
				
				// Only "on" or "off", in any case, change anything, and both set the stored local
				// setting and QualitySettings.vSyncCount. A vSyncCount of 1 syncs to every
				// vertical blank and 0 turns syncing off. Any other text prints the usage.
				if ("on".Equals(commandParams, StringComparison.InvariantCultureIgnoreCase))
				{
					LocalSettingsManager.Instance.VSyncEnabled = true;
					UnityEngine.QualitySettings.vSyncCount = 1;
					return "vSync <color=green>on</color>";
				}
				
				if ("off".Equals(commandParams, StringComparison.InvariantCultureIgnoreCase))
				{
					LocalSettingsManager.Instance.VSyncEnabled = false;
					UnityEngine.QualitySettings.vSyncCount = 0;
					return "vSync <color=red>off</color>";
				}
				
				return "Usage:\n\tvSync [on]|[off]";
			}
		}
		
		private class DimensionVisualizerCommand : BaseCommand
		{
			/// <summary>
			/// Registered only if dimension settings were active when the console was created.
			/// </summary>
			public override String commandName { get { return "dimensionVisualizer"; } }
			
			public override String info 
			{
				get
				{
					return "Show dimension adaptation visualizer";
				}
			}
			
			public override String Execute(String commandParams)
			{
				MenuManager.Instance.SwitchMenu("DimensionKnowledge", null);
				return "Menu opened";
			}
		}

		private class StartSceneCommand : BaseCommand
		{
			public override String commandName { get { return "startScene"; } }
			
			public override String info 
			{
				get
				{
					return "Start a scene, param: sceneName";
				}
			}
			
			public override String Execute(String commandParams)
			{
				// Enum.Parse is case-sensitive and throws on null or an unknown name, which
				// becomes the generic error. "list scenes" prints the valid names, and NONE is
				// refused before loading.
				SceneName scene = (SceneName) Enum.Parse(typeof(SceneName), commandParams);
				if(scene == SceneName.NONE)
				{
					return "Cannot load scene 'none'.";
				}
				Game.Instance.ActivateModule(scene, false);
				return "Loading scene " + scene;
			}
		}
	}
}
