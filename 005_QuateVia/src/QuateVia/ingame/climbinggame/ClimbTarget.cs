using UnityEngine;

namespace QuateVia.ingame.climbinggame
{
    /// <summary>
    /// This class is used to mark targets in the climbing game.
    /// </summary>
    public class ClimbTarget : MonoBehaviour
    {
        /// <summary>
        /// Each target game object may be attached to some other gameobject, e.g. a rock.
        /// The rock is referenced here using a property.
        /// </summary>
        public Transform AttachedRock { get; set; }
    }
}
