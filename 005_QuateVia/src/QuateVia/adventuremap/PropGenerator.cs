/*
 * Runs in edit mode but declares no members, so it does nothing.
 */
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap
{
    [ExecuteInEditMode]
    public class PropGenerator : MonoBehaviour
    {
        
    }
}
