/*
 * Fills one row of the expanded card with a name, an optional value, an optional icon and an
 * optional tooltip. Each part is null-checked, so one script serves both stat and text prefabs.
 * The icon and tooltip start hidden and appear only when real content is given.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PlayerManagerStatRow : MonoBehaviour
{
    [SerializeField] public TMP_Text statName;
    [SerializeField] public TMP_Text statValue;
    [SerializeField] public Image icon;
    [SerializeField] public TouchTooltipTrigger tooltip;

    /// <summary>
    /// For an active prefab, Awake runs during Instantiate, before the first SetText or SetTooltip,
    /// so this hiding never undoes their work.
    /// </summary>
    private void Awake()
    {
        if( icon != null )
            icon.gameObject.SetActive( false );
        if ( tooltip != null )
            tooltip.gameObject.SetActive( false );
    }

    public void SetIconColor( Color col )
    {
        if( icon != null )
            icon.color = col;
    }

    public void SetTooltip( string tip )
    {
        if( tooltip != null )
        {
            // A null or empty tip hides the trigger, so no empty tooltip can open.
            if( string.IsNullOrEmpty( tip ) )
            {
                tooltip.gameObject.SetActive( false );
                return;
            }

            tooltip.gameObject.SetActive( true );
            tooltip.tooltipText = tip;
        }
    }

    public void SetText( string stat, string value, Sprite icon = null )
    {
        if( statName != null )
            statName.text = stat;
        if( statValue != null )
            statValue.text = value;

        // Passing no sprite hides the icon, so a reused row loses an icon it showed before.
        if( this.icon != null )
        {
            if( icon != null )
            { 
                this.icon.gameObject.SetActive( true );
                this.icon.sprite = icon;
            }
            else
                this.icon.gameObject.SetActive( false );
        }
    }
}
