/*
 * Deactivates its object on enable in non-debug builds, unless cheatToo is set and cheats are
 * enabled.
 */
using UnityEngine;

public class DebugOnly : MonoBehaviour
{
    public bool cheatToo;

    public virtual void OnEnable()
    {
        if (!QuateVia.Game.IsDebugBuild)
        {
            if (!cheatToo || !QuateVia.Ekapeli.CheatsEnabled)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
