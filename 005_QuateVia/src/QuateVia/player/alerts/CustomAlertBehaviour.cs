/*
 * Base for alert views: each subclass fills itself from an Alert. SetIcon does nothing unless
 * overridden, and SetTooltip shows the tooltip with the given text or hides it when the text is
 * empty.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace QuateVia.player.alerts {
public abstract class CustomAlertBehaviour : MonoBehaviour {
    [SerializeField]
    private TouchTooltipTrigger tooltip;
    
    public abstract void PopulateWithAlert(Alert alert);

    public virtual void SetIcon(Sprite icon, Color iconColor) {

    }

    public virtual void SetTooltip(string tip) {
        if ( tooltip != null ) {
            if ( string.IsNullOrEmpty(tip) ) {
                tooltip.gameObject.SetActive(false);
            } else {
                tooltip.gameObject.SetActive(true);
                tooltip.tooltipText = tip;
            }
        }
    }
}
}
