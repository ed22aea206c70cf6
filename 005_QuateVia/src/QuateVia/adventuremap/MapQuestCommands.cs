/*
 * Runs an inspector-built list of quest commands one after another as a coroutine hosted on the
 * assigned MapQuest, reading and writing quest variables through its GetVar and SetVar. Commands
 * that block (conversations, waiting moves, timelines, WAIT, nested lists) poll flags that
 * callbacks such as OnConversationEnded or OnNavigateAvatarFinished clear. IF and ELSE chain
 * through a nullable result kept across consecutive commands, and EvaluateCondition does the
 * comparison and invokes the command's event. Activate starts a list and first stops any run
 * already in progress.
 */
using System;
using System.Collections;
using System.Globalization;
using QuateVia.adventuremap.conversation;
using QuateVia.stringutils;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace QuateVia.adventuremap
{
	public class MapQuestCommands : MonoBehaviour
	{
		/// <summary>
		/// Separators between a variable name and its value, so "gold = 5" and "gold=5" both give
		/// "gold" and "5"; the comparison operator is read back from the raw param in
		/// EvaluateCondition.
		/// </summary>
		private static readonly string[] PARAM_SPLIT = new[] {" ", "=", "!=", "<", ">"};
		public MapQuest quest;
		/// <summary>
		/// Executed in array order by RunCommandsRoutine; each entry's param, goParam,
		/// transformParam, boolParam and conditionalHandler are read according to its command type.
		/// </summary>
		[HideInInspector] public MapQuestCommand[] commands;
		[SerializeField, TextArea, Tooltip("Can be used to write comments for this command block, has no effect on anything.")]
		string comments;
		/// <summary>
		/// Handle of the running coroutine, used by StopRunningCommands; null when idle, which
		/// IsRunning relies on.
		/// </summary>
		IEnumerator commandRoutine = null;
		/// <summary>
		/// Checked before each command, so a stop request ends the loop at the next command
		/// boundary.
		/// </summary>
		bool needToStopRoutine;
		/// <summary>
		/// Wait flags set before a blocking step and cleared by the matching callback.
		/// </summary>
		bool inConversation;
		bool movingNPC, movingAvatar;
		[SerializeField] bool conversationStopsAvatar = true;

		/// <summary>
		/// False once the list has finished or this GameObject is inactive, even though the
		/// coroutine itself runs on the quest object.
		/// </summary>
		public bool IsRunning => gameObject.activeSelf && commandRoutine != null;

		void Awake()
		{
			// Discard comment text at runtime to save some memory.
			if (!Application.isEditor)
				comments = null;
		}

		/// <summary>
		/// Restarts the list from its first command. The coroutine is started on the quest
		/// component, so deactivating this GameObject does not stop it.
		/// </summary>
		[ContextMenu("Activate!")]
		public void Activate()
		{
			if (quest == null)
			{
				Debug.LogError("Quest object is not set!");
				return;
			}
			
			StopRunningCommands();
			commandRoutine = RunCommandsRoutine();
			// Reset after StopRunningCommands set it; otherwise the new run would quit before its
			// first command.
			needToStopRoutine = false;
			quest.StartCoroutine(commandRoutine);
		}

		/// <summary>
		/// Sets the stop flag and halts the coroutine immediately, leaving commandRoutine null so
		/// IsRunning reports false.
		/// </summary>
		public void StopRunningCommands()
		{
			needToStopRoutine = true;
			if (commandRoutine != null)
			{
				quest.StopCoroutine(commandRoutine);
				commandRoutine = null;
			}
		}

		IEnumerator RunCommandsRoutine()
		{
			// Result of the latest IF or ELSE: true once a branch has matched, false while none
			// has, null when no valid IF precedes. Any command other than ELSE clears it, so an
			// ELSE must directly follow its IF or another ELSE.
			bool? previousIfResult = null;
			
			for (var i = 0; i < commands.Length; i++)
			{
				var cmd = commands[i];
				
				if (needToStopRoutine)
				{
					Debug.Log($"<color=orange>STOP running command routine {gameObject.name}</color>", gameObject);
					break;
				}
				
				if (cmd.command != QuestCommand.ELSE)
					previousIfResult = null;
				
				Debug.Log($" - running {cmd.command} {cmd.param}", gameObject);
				
				switch (cmd.command)
				{
					case QuestCommand.SET:
						// Only the second token is stored, so "name = two words" sets name to
						// "two".
						ParseVariableCommand(cmd.param, out var variable, out var varparam);
						quest.SetVar(variable, varparam, false);
						break;
					case QuestCommand.ADD:
						ParseVariableCommand(cmd.param, out variable, out varparam);
						// Both the current value and the amount must parse as numbers; e.g. "coins
						// 2.5" with coins at "3" stores "5.5". A missing variable reads as NaN and
						// is reported as an error.
						var currentValue = GetVariableAsNumber(quest.GetVar(variable), float.NaN);
						var addition = StringParser.GetFloat(varparam, float.NaN);
						if (!float.IsNaN(currentValue) && !float.IsNaN(addition))
						{
							print($" --- addition: current {currentValue} + {addition}  -> {currentValue + addition}");
							currentValue += addition;
							// Written with the invariant culture so the stored value keeps a
							// decimal point whatever the device locale.
							quest.SetVar(variable, currentValue.ToString(CultureInfo.InvariantCulture), false);
						}
						else
							Debug.LogError($"Invalid numbers in {cmd}\n(remember to use decimal point!)");
						break;
					case QuestCommand.ROUND:
						ParseVariableCommand(cmd.param, out variable, out varparam);
						// Rounds half away from zero, e.g. 2.5 becomes 3 and -2.5 becomes -3.
						currentValue = GetVariableAsNumber(quest.GetVar(variable), float.NaN);
						if (!float.IsNaN(currentValue))
						{
							var roundedValue = Round(currentValue);
							print($" --- round {currentValue} to {roundedValue}");
							quest.SetVar(variable, roundedValue.ToString(CultureInfo.InvariantCulture), false);
						}
						else
							Debug.LogError($"Cannot round variable {variable}, not a number?");
						break;
					case QuestCommand.EVENT:
						if (cmd.conditionalHandler != null)
							cmd.conditionalHandler.Invoke();
						break;
					case QuestCommand.ACTIVATE:
						if (cmd.goParam)
							cmd.goParam.SetActive(true);
						break;
					case QuestCommand.DEACTIVATE:
						if (cmd.goParam)
							cmd.goParam.SetActive(false);
						break;
					case QuestCommand.CONVERSATION:
						// These will only play sequentially.
						inConversation = true;
						var param = cmd.param.Trim();	// avoid errors when dragging params from the quest control panel
						if (param.StartsWith("@"))	// conversation file
							quest.BeginConversation(param.Substring(1), cmd.leftSpeaker, cmd.rightSpeaker, OnConversationEnded);
						else	// raw text
							MapQuest.DisplayQuestText(param, cmd.leftSpeaker, cmd.rightSpeaker, OnConversationEnded, quest);
						if (conversationStopsAvatar && AvatarNavigator.HasInstance)
							AvatarNavigator.Instance.StopNavigating();
						// The list blocks here until OnConversationEnded clears inConversation.
						while (inConversation)
							yield return null;
						print(" CONVERSATION ENDED!");
						break;
					case QuestCommand.RUN_COMMANDS:
						// These will absolutely run parallel to currently running commands.
						if (cmd.goParam == null)
						{
							Debug.LogError("Command object not set!");
							break;
						}
						// The nested list is found on the target or its children and restarted
						// with Activate; boolParam decides whether this list waits for it to
						// finish.
						var cmds = cmd.goParam.GetComponentInChildren<MapQuestCommands>();
						if (cmds == null)
						{
							Debug.LogError("MapQuestCommands not found on object!", cmd.goParam);
							break;
						}
						cmds.Activate();
						if (cmd.boolParam == true)
						{
							while (cmds.IsRunning)
								yield return null;
						}
						break;
					case QuestCommand.TIMELINE:
						if (cmd.goParam == null)
						{
							Debug.LogError("Target object not set!");
							break;
						}
						var pd = cmd.goParam.GetComponentInChildren<PlayableDirector>();
						if (pd == null)
						{
							Debug.LogError("PlayableDirector not found on object!", cmd.goParam);
							break;
						}
						if (cmd.timelineAsset == null)
						{
							Debug.LogError("Timeline asset not set!");
							break;
						}
						pd.Play(cmd.timelineAsset);
						if (cmd.boolParam == true)
						{
							// Waits the timeline's duration in scaled frame time instead of
							// polling the director, so a 2 s timeline blocks about 2 s of game
							// time.
							var t = (float)pd.duration;
							while (t > 0f)
							{
								t -= Time.deltaTime;
								yield return null;
							}
						}
						break;
					case QuestCommand.IF:
						ParseVariableCommand(cmd.param, out variable, out varparam);
						var v = quest.GetVar(variable);
						// Starts false and becomes true only when a value and handler exist and
						// EvaluateCondition matches, which also invokes the handler. An unknown
						// variable sets null, so a following ELSE logs an error.
						previousIfResult = false;
						if (v != null)
						{
							if (varparam != null && cmd.conditionalHandler != null)
							{
								if (EvaluateCondition(v, varparam, cmd, gameObject))
									previousIfResult = true;
							}
						}
						else
						{
							Debug.LogError($"Invalid variable {variable} in {cmd}");
							previousIfResult = null;
						}
						break;
					case QuestCommand.ELSE:
						// Acts only after a false IF or ELSE. With a variable it works as an
						// else-if and updates the result; without one it is a plain else that
						// invokes its handler and ends the chain. After a true result it is
						// skipped and the result stays true, so later ELSEs are skipped too.
						if (previousIfResult == false && cmd.conditionalHandler != null)
						{
							ParseVariableCommand(cmd.param, out variable, out varparam);
							if (variable != null)
							{
								v = quest.GetVar(variable);
								if (v != null)
								{
									if (varparam != null)
									{
										previousIfResult = false;
										if (EvaluateCondition(v, varparam, cmd, gameObject))
											previousIfResult = true;
									}
								}
								else
								{
									Debug.LogError($"Invalid variable {variable} in {cmd}");
									previousIfResult = null;
								}
							}
							else
							{
								print($" ---- {cmd} will be called, previous IF was 'false'!");
								cmd.conditionalHandler.Invoke();
								previousIfResult = null;
							}
						}
						else if (!previousIfResult.HasValue)
						{
							Debug.LogError($"Error in command list before {cmd}, previous IF was not there or it failed!");
							previousIfResult = null;
						}
						break;
					case QuestCommand.WAIT:
						// Zero, negative or unparsable times still yield one frame.
						var time = StringParser.GetFloat(cmd.param, float.NaN);
						if (!float.IsNaN(time))
						{
							if (time > 0f)
							{
								print($"waiting for {time} seconds...");
								yield return new WaitForSeconds(time);
							}
							else
								yield return null;
						}
						else
						{
							Debug.LogError($"Failed to parse seconds from {cmd}");
							yield return null;
						}
						break;
					case QuestCommand.MOVE_AVATAR:
						if (cmd.transformParam == null)
						{
							Debug.LogError("Target transform not found!");
							break;
						}
						// Skips the move when the avatar is already within about 0.7 units of the
						// target (squared distance 0.5).
						if ((cmd.transformParam.position - AvatarNavigator.Instance.transform.position).sqrMagnitude < 0.5f)
						{
							print("Already there!");
							break;
						}
						movingAvatar = true;
						// If navigation cannot start, the finish callback runs at once so a
						// blocking move does not wait forever.
						if (!AvatarNavigator.Instance.NavigateTo(cmd.transformParam.position, null, -1, OnNavigateAvatarFinished))
						{
							Debug.LogWarning("Failed to navigate to the target!");
							OnNavigateAvatarFinished();
						}
						// Without boolParam the flag is cleared immediately and the list continues
						// while the avatar walks.
						if (cmd.boolParam)
						{
							while (movingAvatar)
								yield return null;
							print(" AVATAR MOVE FINISHED!");
						}
						else
							OnNavigateAvatarFinished();
						break;
					case QuestCommand.MOVE_NPC:
						if (cmd.transformParam == null)
						{
							Debug.LogError("Target transform not found!");
							break;
						}
						if (cmd.goParam == null)
						{
							Debug.LogError("NPC object to move not set!");
							break;
						}
						var nav = cmd.goParam.GetComponentInChildren<NPCNavigator>();
						if (nav == null)
						{
							Debug.LogError("NPC object needs to have NPCNavigator-component!", cmd.goParam);
							break;
						}
						print($" START MOVING {cmd.goParam} in frame {Time.frameCount}");
						// Cleared by OnNavigateNPCFinished; without boolParam the list moves on
						// while the NPC walks.
						movingNPC = true;
						nav.MoveTo(cmd.transformParam.position, OnNavigateNPCFinished);
						if (cmd.boolParam)
						{
							while (movingNPC)
								yield return null;
							print($" NPC MOVE FINISHED! {Time.frameCount}");
						}
						break;
					case QuestCommand.TURN_TOWARDS:
						if (cmd.transformParam == null)
						{
							Debug.LogError("Target transform not found!");
							break;
						}
						if (cmd.goParam == null)
						{
							Debug.LogError("NPC object to move not set!");
							break;
						}
						var ownTransform = cmd.goParam.transform;
						// Direction from the object to the target after WithY(0f). Each frame
						// rotates 8 × deltaTime of the remaining angle toward it, stopping within
						// 5 degrees or after one second, whichever comes first.
						var toTargetDir = (cmd.transformParam.position - ownTransform.position).WithY(0f);
						var desiredRotation = Quaternion.LookRotation(toTargetDir);
						time = 1f;
						while (time > 0f)
						{
							time -= Time.deltaTime;
							if (Mathf.Abs(Mathf.DeltaAngle(desiredRotation.eulerAngles.y, ownTransform.rotation.eulerAngles.y)) < 5f)
								break;
							ownTransform.rotation = Quaternion.Lerp(ownTransform.rotation, desiredRotation, Time.deltaTime * 8f);
							Debug.DrawLine(ownTransform.position, ownTransform.position + desiredRotation * Vector3.forward, Color.green);
							Debug.DrawLine(ownTransform.position, ownTransform.position + ownTransform.rotation * Vector3.forward, Color.red);
							yield return null;
						}
						break;
					case QuestCommand.WARP_OBJECT:
						if (cmd.transformParam == null)
						{
							Debug.LogError("Target transform not found!");
							break;
						}
						if (cmd.goParam == null)
						{
							Debug.LogError("Object to warp not set!");
							break;
						}
						print($" WARPING {cmd.goParam} to {cmd.transformParam}");
						// Avatar needs to be warped using the navmesh agent or the position will be set for the agent only!
						var agent = cmd.goParam.GetComponentInChildren<NavMeshAgent>();
						if (agent != null)
							agent.Warp(cmd.transformParam.position);
						// The transform is also set directly so objects without an agent move too;
						// boolParam additionally copies the target's rotation.
						cmd.goParam.transform.position = cmd.transformParam.position;
						if (cmd.boolParam)
							cmd.goParam.transform.rotation = cmd.transformParam.rotation;
						break;
					
					default:
						Debug.LogError($"Invalid command: {cmd}");
						break;
				}
			}
			
			// Cleared on completion or a stop request so IsRunning turns false and a waiting
			// RUN_COMMANDS caller continues.
			commandRoutine = null;
		}
		
		/// <summary>
		/// Passed as the end callback when a conversation starts; releases the wait in the
		/// CONVERSATION case.
		/// </summary>
		void OnConversationEnded()
		{
			inConversation = false;
			// use command system to save the result into a variable, to be used in later commands
			quest.SetVar("lastReply", ConversationSystem.Instance.LastPlayerReplyID, true);
		}

		void OnNavigateNPCFinished()
		{
			movingNPC = false;
		}
		
		void OnNavigateAvatarFinished()
		{
			movingAvatar = false;
		}
		
		/// <summary>
		/// Returns true and invokes the handler when the condition holds. When both sides are
		/// numbers, a '&lt;' or '&gt;' in the param compares strictly and decides the result;
		/// otherwise equality and != compare whole-number roundings, so 2.6 equals 3. If that
		/// numeric test fails or a side is not a number, a case-insensitive text comparison
		/// follows, so "Yes" equals "yes".
		/// </summary>
		static bool EvaluateCondition(MapVar v, string value, MapQuestCommand cmd, UnityEngine.Object context)
		{
			// Evaluates simple expressions as true, tries to use numeric comparison whenever possible.
			var varNum = GetVariableAsNumber(v, float.NaN);
			var valueNum = StringParser.GetFloat(value, float.NaN);
			bool isNotEqual = cmd.param.Contains("!=");
			if (!float.IsNaN(varNum) && !float.IsNaN(valueNum))
			{
				var specialCase = false;
				if (cmd.param.Contains('<') || cmd.param.Contains('>'))
				{
					if (cmd.param.Contains('<') && varNum < valueNum)
						specialCase = true;
					else if (cmd.param.Contains('>') && varNum > valueNum)
						specialCase = true;
					else
						return false;
				}
				else if (!isNotEqual && (int)Round(varNum) == (int)Round(valueNum))
					specialCase = true;
				else if (isNotEqual && (int)Round(varNum) != (int)Round(valueNum))
					specialCase = true;
				if (specialCase)
				{
					Debug.Log($" ---- {cmd} evaluates numerically to TRUE, calling event!", context);
					cmd.conditionalHandler.Invoke();
					return true;
				}
			}
			
			if ((!isNotEqual && value.EqualsIgnoreCase(v.value)) 
			    || (isNotEqual && !value.EqualsIgnoreCase(v.value)))
			{
				Debug.Log($" ---- {cmd} evaluates to TRUE, calling event!", context);
				cmd.conditionalHandler.Invoke();
				return true;
			}
			return false;
		}
		
		static float Round(float val)
		{
			return (float)Math.Round(val, MidpointRounding.AwayFromZero);
		}
		
		/// <summary>
		/// Returns defaultValue for a missing variable or a value StringParser cannot read as a
		/// number.
		/// </summary>
		static float GetVariableAsNumber(MapVar var, float defaultValue = 0f)
		{
			if (var == null)
				return defaultValue;
			return StringParser.GetFloat(var.value, defaultValue);
		}

		/// <summary>
		/// Both outputs stay null when the text has no tokens; tokens after the second are ignored.
		/// A failure while splitting, such as a null string, is logged and leaves both null.
		/// </summary>
		static void ParseVariableCommand(string paramsStr, out string var, out string param)
		{
			var = null;
			param = null;
			try
			{
				var vals = paramsStr.Split(PARAM_SPLIT, StringSplitOptions.RemoveEmptyEntries);
				if (vals.Length > 0)
					var = vals[0];
				if (vals.Length > 1)
					param = vals[1];
			}
			catch (Exception ex)
			{
				Debug.LogError($"Failed to parse params: {paramsStr}\n{ex}");
			}
		}
	}
}
