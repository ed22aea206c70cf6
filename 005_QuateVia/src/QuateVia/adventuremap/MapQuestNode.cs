/*
 * Links a map trigger node to a MapQuest: on activation it starts the quest unless it has already
 * started or completed, then deactivates its own GameObject so the node cannot start it again. The
 * node saves no data of its own, and PostponeLevelCreation always returns true.
 */
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
	/// <summary>
	/// This quest node is used to tie up quests with the quest trigger framework.
	/// </summary>
	[DisallowMultipleComponent]
	public class MapQuestNode : MapNodeState
	{
		[SerializeField] private MapQuest quest;

		public override NodeType Type => NodeType.MapQuestNode;

		public override void OnActivate()
		{
			base.OnActivate();
			if (quest == null)
			{
				Debug.LogError($"MapQuest is null on {gameObject.name}, cannot start it!", gameObject);
				return;
			}

			if (quest.QuestCompleted || quest.QuestStarted)
				return;
			
			quest.BeginQuest(GetComponent<MapNode>());
			
			// also prevent the quest being started again
			gameObject.SetActive(false);
		}

		public override bool PostponeLevelCreation() => true;

		public override byte[] SerializeBytes() => null;

		public override void DeserializeBytes(byte[] bytes) { }
	}
}
