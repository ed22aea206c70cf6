/*
 * Map pawn that only accepts content carrying a treasure chest; any other content clears it. An
 * accepted chest loses its ChestClicked component, has its clicks forwarded to this pawn's event
 * dispatcher, and is moved to the world origin.
 */
namespace QuateVia.levelselector.map
{
	/// <summary>
	/// Pawn for treasure chest, only place the chest can be is in second world.
	/// </summary>
	public class TreasureChestPawn : Map3DPawn
	{
		public override UnityEngine.GameObject Content
		{
			get
			{
				return base.Content;
			}
			set
			{	
				if(value != null && value.GetComponent<QuateVia.treasure.TreasureChest>() != null)
				{
					//We expect chest to handle its own clicks
					base.Content = value;
					if(value != null)
					{
						// Only the first ChestClicked found among the chest's children is
						// destroyed.
						var removeClick = value.GetComponentInChildren<QuateVia.treasure.ChestClicked>();
						if(removeClick != null)
						{
							//Destroyin click component as it was added from toolgame prefabs..
							Destroy(removeClick);
						}
						//to prevent default map pawn click listener to interfere so forword default click events directly to toolchest logic
						value.GetComponentInChildren<EventDispatcher>().gameObject.AddEventListener<QuateVia.game.MouseClickedEvent>(ForwardClickEvent);


						//All all chests need to be positioned into 0,0.
						var treasureChest = value.GetComponent<QuateVia.treasure.TreasureChest>();
						treasureChest.transform.position = UnityEngine.Vector3.zero;
					}
				}
				else
				{
					//Chest wasn't found, we don't try templated scroll thing with this.
					base.Content = null;
				}
			}
		}

		/// <summary>
		/// Needs an EventDispatcher on this pawn's own GameObject. Clicks on the chest arrive here
		/// and are sent on from that dispatcher.
		/// </summary>
		private void ForwardClickEvent(QuateVia.game.MouseClickedEvent e)
		{
			//Forward click event to real toolchess.
			GetComponent<EventDispatcher>().NotifyMouseClicked();
		}
	}
}
