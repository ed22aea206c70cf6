/*
 * Base of the behaviour on a custom stat row prefab of the player manager's expanded card: the
 * row fills itself from its CustomStatRow, and its tooltip trigger shows the row's tooltip, or is
 * hidden when the row has none.
 */
using UnityEngine;

public abstract class CustomStatRowBehaviour : MonoBehaviour
{
    [SerializeField]
    private TouchTooltipTrigger tooltip;

    public abstract void PopulateWithData(PlayerManagerExpandedElement.CustomStatRow statRow);

    public virtual void SetTooltip(string tip)
    {
        if (tooltip != null)
        {
            tooltip.gameObject.SetActive(!string.IsNullOrEmpty(tip));
            tooltip.tooltipText = tip;
        }
    }
}
