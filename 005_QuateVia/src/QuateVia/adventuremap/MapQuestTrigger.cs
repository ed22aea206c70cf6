/*
 * Starts a MapQuest on a later frame once the static CanTriggerQuests flag allows it, and keeps
 * that pending start across a save. BeginQuest records the quest and its map object ID and enables
 * the component; Update then waits for the flag, starts the quest once and disables itself. The
 * save holds the quest ID only while the quest is incomplete, and loading finds the quest again by
 * that ID and re-arms the start.
 */
using System.IO;
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
	[RequireComponent(typeof(SaveableMapObject))]
	public class MapQuestTrigger : SaveableScript
	{
		MapQuest quest;
		int questID;
		bool needToStartQuest;

		public static bool CanTriggerQuests { get; set; }

		void Awake()
		{
			// Disabled until BeginQuest or a load arms it, so Update does not run while idle.
			enabled = false;
			needToStartQuest = false;
		}

		public void BeginQuest(MapQuest quest)
		{
			this.quest = quest;
			questID = quest.GetComponent<IdentifiableMapObject>().mapObjectID;
			needToStartQuest = true;
			enabled = true;
		}
		
		void Update()
		{
			// Stays enabled while quests are blocked, so the start happens on the first frame they
			// are allowed.
			if (!CanTriggerQuests)
				return;
			if (needToStartQuest)
			{
				needToStartQuest = false;
				Debug.Log($"<color=orange>Quest Trigger will start quest {quest}</color>", quest);
				quest.BeginQuest();
			}
			enabled = false;
		}
		
		public override byte[] SerializeBytes()
		{
			using (var mStream = new MemoryStream())
			{
				using (var writer = new BinaryWriter(mStream))
				{
					// Layout: a leading zero byte, a bool telling whether a quest follows, then
					// the quest's Int32 map object ID. A completed quest is saved as no quest, so
					// it is not restarted on load.
					writer.Write((byte) 0);
					// Write existence of quest object ID
					var gotQuest = quest != null && !quest.QuestCompleted;
					writer.Write(gotQuest);
					if (gotQuest)
					{
						writer.Write(questID);
						Debug.Log($"<color=orange>Quest Trigger saved with quest {quest}</color>", quest);
					}
				}
				return mStream.ToArray();
			}
		}

		public override void DeserializeBytes(byte[] bytes)
		{
			// Reset these as needed.
			questID = 0;
			quest = null;
			needToStartQuest = true;
			enabled = false;
			
			using (var mStream = new MemoryStream(bytes))
			{
				using (var reader = new BinaryReader(mStream))
				{
					// Skips the leading byte written by SerializeBytes.
					reader.ReadByte();
					// Read quest object ID
					var gotQuestID = reader.ReadBoolean();
					if (gotQuestID)
					{
						questID = reader.ReadInt32();
						var questMapObject = AdventureMap.Instance.FindMapObjectByID(questID, false);
						if (questMapObject == null)
						{
							Debug.LogError($"MapQuestTrigger didn't find quest object with ID {questID}");
							return;
						}
						quest = questMapObject.GetComponent<MapQuest>();
						if (quest == null)
						{
							Debug.LogError($"MapQuestTrigger didn't find quest in {questMapObject.name}");
							return;
						}
						Debug.Log($"<color=orange>Quest Trigger loaded with quest {quest}, completed: {quest.QuestCompleted}</color>", quest);
						// Uncompleted quest; let's redo the trigger effect.
						if (!quest.QuestCompleted)
						{
							needToStartQuest = true;
							enabled = true;
						}
							
					}
				}
			}
		}
	}
}
