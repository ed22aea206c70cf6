/*
 * Turns a level's demo settings into one playable demo level per call. Demo settings are checked
 * in order: a '|'-separated demoSequence, then a single demoLevel, then a joinDemo string, and the
 * method throws when none is set. Each call removes what it used from the passed level's settings,
 * so calling it again on the same level yields the next demo. GameHandler calls it whenever it
 * starts a level whose settings report a demo, and starts the level itself only after the demos
 * are used up.
 */
using QuateVia.levels;
using System;
using System.Text;

namespace QuateVia.ingame
{
	internal class DemoParser
	{
		/// <summary>
		/// Parses the next demo from the level's demo settings and returns it as a level. The unused rest of the
		/// demo sequence is stored back to the level so it can be played later.
		/// </summary>
		/// <param name='level'>
		/// Level whose demo settings are parsed.
		/// </param>
		internal static GameLevel GetDemoLevel(ref GameLevel level)
		{
			GameLevel newLevel = null;

			if (!String.IsNullOrEmpty(level.settings.demoSettings.demoSequence))
			{
				string[] demoSequences = level.settings.demoSettings.demoSequence.Split(new char[] { '|' });
				for (int i = 0; i < demoSequences.Length; ++i) demoSequences[i] = demoSequences[i].Trim();

				// Very slight overkill parser could be implemented,
				// but as now we only want to handle simple "leadin" we parse it here.

				bool gotDemoData = false;
				StringBuilder sbJoin = new StringBuilder();
				StringBuilder sbBlend = new StringBuilder();
				StringBuilder sbInstructionSounds = new StringBuilder();
				// Marks the first element not consumed by this call; everything from it onward is
				// written back to demoSequence after the loop.
				int leftOverIndex = 0;

				// Consecutive '@' entries build one join demo and consecutive '%' entries build
				// one blend demo. Meeting the other kind, or a '#', ends the current demo and
				// stops the loop.
				for (int i = 0; i < demoSequences.Length && !gotDemoData; ++i)
				{
					string sequenceVal = demoSequences[i];
					// Each element is a one-character token followed by its data. An empty
					// element, as from '||' or a trailing '|', has no character at index 0 and
					// throws IndexOutOfRangeException here.
					var symbol = sequenceVal[0];
					string d = sequenceVal.Substring(1);

					switch (symbol)
					{
						case '@':
                            // A '@' after blend entries belongs to the next demo, so it is left
                            // unconsumed. This break only leaves the switch; gotDemoData is what
                            // ends the loop.
                            if (sbBlend.Length > 0)
                            {
	                            if (sbInstructionSounds.Length == 0)
		                            leftOverIndex = i;
	                            gotDemoData = true;
	                            break;
                            }

                            if (sbJoin.Length > 0)
	                            sbJoin.Append('|');

                            // Pending '$' sounds go in front of this join entry, each prefixed
                            // with '$' and separated by commas. Example: '$s1|$s2|@ab' gives
                            // sbJoin '$s1,$s2,ab'.
                            if (sbInstructionSounds.Length > 0)
                            {
                                // Add instructions to previous level
                                if (sbInstructionSounds.Contains(','))
                                {
                                    string[] instructionSounds = sbInstructionSounds.ToString().Split(new char[]{ ',' });
                                    for (int j = 0; j < instructionSounds.Length; ++j)
                                    {
                                        var s = instructionSounds[j];
                                        sbJoin.Append('$');
                                        sbJoin.Append(s);
                                        if (j < instructionSounds.Length - 1)
                                            sbJoin.Append(',');
                                    }
                                }
                                else
                                {
		                            sbJoin.Append('$');
                                    sbJoin.Append(sbInstructionSounds);
                                }
                                sbInstructionSounds.Length = 0;
                                sbJoin.Append(',');
                            }

                            sbJoin.Append(d);

	                        leftOverIndex = i+1;
                            break;

                        case '%':
                            // Mirrors the '@' case: a '%' after join entries starts the next demo
                            // and is left for the next call.
                            if (sbJoin.Length > 0)
                            {
	                            if (sbInstructionSounds.Length == 0)
		                            leftOverIndex = i;
	                            gotDemoData = true;
	                            break;
                            }

                            if (sbBlend.Length > 0)
	                            sbBlend.Append('|');

                            // Here pending sounds become their own '|' element in front of the
                            // entry. Example: '$s1|%xy' gives sbBlend '$s1|xy'.
                            if (sbInstructionSounds.Length > 0)
                            {
                                // Add instructions to previous level
                                sbBlend.Append('$');
                                sbBlend.Append(sbInstructionSounds);
                                sbInstructionSounds.Length = 0;
                                sbBlend.Append('|');
                            }

                            sbBlend.Append(d);
	                        leftOverIndex = i+1;

                            break;

						case '$':
							// NOTE! This only suports specifying one level! No LevelSelector support!
							if (newLevel != null)
							{
								leftOverIndex = i;
								gotDemoData = true;
								break;
							}

							// '$' only collects sounds and leaves leftOverIndex where it was. The
							// sounds are attached when a following '@', '%' or '#' entry is read.
							if (sbInstructionSounds.Length > 0)
								sbInstructionSounds.Append(',');

							sbInstructionSounds.Append(d);

							break;

						case '#':
							// '#' names a whole level to play as the demo and always ends the
							// loop. Any pending sounds replace that level's instruction sounds.
							newLevel = GameLevels.Instance.GetLevel(d, true);
							if (sbInstructionSounds.Length > 0) // Handle instructions specified in demo
								newLevel.settings.instructionSettings.instructionSounds = sbInstructionSounds.ToString();

							leftOverIndex = i+1;
							gotDemoData = true;
							break;

						default:
							throw new ArgumentException("Parse error in demosequence element: invalid token '"+symbol+d+"'");
					}
				}

				// Re-store rest of the sequence
				if (leftOverIndex >= demoSequences.Length)
				{
					level.settings.demoSettings.demoSequence = null;
				}
				else
				{
					StringBuilder left_demoSequence = new StringBuilder();
					for (int i = leftOverIndex; i < demoSequences.Length; ++i)
					{
						left_demoSequence.Append(demoSequences[i]);
						if (i < demoSequences.Length-1)
							left_demoSequence.Append('|');
					}
					level.settings.demoSettings.demoSequence = left_demoSequence.ToString();
				}

				if (sbJoin.Length > 0)
				{
					if (Game.IsDebugBuild)
						UnityEngine.Debug.Log("Add join demos: " + sbJoin);
					// A join demo replaces any level set by '#'. Instructions are passed as null
					// because sounds collected before join entries are already in the raw data.
					newLevel = CreateJoinDemo(level, sbJoin.ToString(), null);
				}

				if (sbBlend.Length > 0)
				{
					// Only one demo comes out of a call. If a level was already produced, the
					// blend data is not used and that level is returned.
					if (newLevel != null)
					{
						UnityEngine.Debug.LogError("Already have demo level, cannot have multiple demos at once!");
                        return newLevel;
					}

					if (Game.IsDebugBuild)
						UnityEngine.Debug.Log("Add blending demos: " + sbBlend);
					newLevel = CreateBlendingDemo(level, sbBlend.ToString(), null);
				}
			}
			else if (!String.IsNullOrEmpty(level.settings.demoSettings.demoLevel))
			{
				if (Game.IsDebugBuild)
					UnityEngine.Debug.Log("Add demo level: " + level.settings.demoSettings.demoLevel);
                newLevel = GameLevels.Instance.GetLevel(level.settings.demoSettings.demoLevel, true);
                // Clearing demoLevel makes the next call fall through to joinDemo, or throw when
                // that is empty too.
                level.settings.demoSettings.demoLevel = null;
			}
			else if (!String.IsNullOrEmpty(level.settings.demoSettings.joinDemo))
			{
				if (Game.IsDebugBuild)
					UnityEngine.Debug.Log("Add join demo: " + level.settings.demoSettings.joinDemo);
				newLevel = CreateJoinDemo(level, level.settings.demoSettings.joinDemo, level.settings.demoSettings.demoInstructions);
                level.settings.demoSettings.joinDemo = null;
			}
            else
            {
                throw new InvalidOperationException("No demo defined");
            }

			return newLevel;
		}

		private static GameLevel CreateJoinDemo(GameLevel level, string joinDemo, string instructions)
		{
			// Both builders copy only the sound folder and font from the source level; the demo's
			// content comes from the raw data string.
			var joinedLevel = new GameLevel("JoinDemo");
			joinedLevel.settings.trialSettings.soundFolder = level.settings.trialSettings.soundFolder;
			joinedLevel.settings.itemSettings.font = level.settings.itemSettings.font;
			joinedLevel.AddContentRawData(joinDemo);
			joinedLevel.settings.instructionSettings.instructionSounds = instructions;
			return joinedLevel;
		}

		private static GameLevel CreateBlendingDemo(GameLevel level, string blendingDemo, string instructions)
		{
			var blendingLevel = new GameLevel("BlendingDemo");
			blendingLevel.settings.trialSettings.soundFolder = level.settings.trialSettings.soundFolder;
			blendingLevel.settings.itemSettings.font = level.settings.itemSettings.font;
			blendingLevel.AddContentRawData(blendingDemo);
			blendingLevel.settings.instructionSettings.instructionSounds = instructions;
			return blendingLevel;
		}
	}
}
