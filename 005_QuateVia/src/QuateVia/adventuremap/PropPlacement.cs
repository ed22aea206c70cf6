/*
 * An edit-mode component with no members or behaviour of its own.
 */
using UnityEngine;

namespace QuateVia.adventuremap
{
    [ExecuteInEditMode]
    public class PropPlacement : MonoBehaviour
    {
      
    }
}
