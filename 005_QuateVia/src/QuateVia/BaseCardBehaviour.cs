/*
 * Base class for the behaviour component that sits next to a Card. Card asks it for the category,
 * the permanence and the sorting group, and calls Use when the player uses the card. A true result
 * from Use makes Card.Use treat the card as used, which means removing it from the inventory if it
 * is not permanent and then notifying listeners.
 */
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia
{
    namespace ingame
    {
        [RequireComponent(typeof(Card))]
        public abstract class BaseCardBehaviour : MonoBehaviour
        {
            /// <summary>
            /// Usage of the card 
            /// </summary>
            /// <returns>Skip default usage</returns>
            public abstract bool Use();
            /// <summary>
            /// By default the behaviour has no extra condition beyond the card being in the
            /// inventory.
            /// </summary>
            public virtual bool CanUse()
            {
                return true;
            }

            private Card card;
            /// <summary>
            /// Looks up the sibling Card on first access and caches it; the setter replaces the
            /// cached card.
            /// </summary>
            public Card Card
            {
                get
                {
                    if (card == null)
                    {
                        card = GetComponent<Card>();
                    }
                    return card;
                }
                set
                {
                    card = value;
                }
            }
            public abstract CardCategory GetCategory();
            /// <summary>
            /// NOT_PERMANENT makes Card.Use remove the card from the inventory after a successful
            /// use.
            /// </summary>
            public virtual CardPermanentType GetPermanentType()
            {
                return CardPermanentType.NOT_PERMANENT;
            }
            // This method should not be overridden
            // This method identifies the Sorting category instead of overriding. And I am not very sure, what was the reason, it was not acceptable.
            public string GetSortingCategory()
            {
                // Uses the runtime class name, so every card of one concrete type shares a group;
                // for example, a CoinsCard gives "CoinsCard".
                return this.GetType().Name;
            }
        }
    }
}
