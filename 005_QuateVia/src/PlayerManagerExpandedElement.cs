/*
 * Builds, fills and animates the enlarged card for one player. SetupExpandedCard copies the
 * display state of a list card and then rebuilds the scroll content from empty: shared info, basic
 * play-time rows, an optional play-time bar graph, rows supplied by the game's stats provider, and
 * an alerts section. The row classes carry data from the provider into the card. Rows with a
 * prefab name load that prefab from Resources and fill it through its behaviour script. AnimateIn
 * and AnimateOut run scale, fade and position tweens. isAnimating blocks a second close until the
 * scale tween ends, and only then is the manager told that no card is expanded and
 * OnExpandedCardClosed raised.
 */
using QuateVia;
using QuateVia.player.alerts;
using QuateVia.player.stats;
using Prime31.GoKitLite;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class PlayerManagerExpandedElement : PlayerManagerElement
{
    /// <summary>
    /// Length in seconds of the scale tweens. The fade-in uses 90% of it and both position tweens
    /// use 80%, so a close reaches its start position at about 0.27 s, before the scale completion
    /// fires.
    /// </summary>
    private const float ANIM_DURATION = 0.333f;
    /// <summary>
    /// The card grows from a fifth of its size when opening and shrinks back to a fifth when
    /// closing.
    /// </summary>
    private static readonly Vector3 ANIM_SCALE = new Vector3(0.2f, 0.2f, 0.2f);

    /// <summary>
    /// SetupExpandedCard draws a row whose statValue is null as a heading, with its tooltip. Any
    /// other row becomes a name/value row with an optional tooltip and icon.
    /// </summary>
    public class BasicStatRow
    {
        public string statName;
        public string statValue;
        public string tooltip = null;
        public Sprite icon = null;

        public BasicStatRow( string name, string value, string tooltip = null, Sprite icon = null )
        {
            this.statName = name;
            this.statValue = value;
            this.tooltip = tooltip;

            this.icon = icon;
        }
    }

    /// <summary>
    /// Has no name or value of its own. Its look comes from a prefab loaded by name from Resources,
    /// and its extra data travels in customParams to the prefab's CustomStatRowBehaviour.
    /// </summary>
    public class CustomStatRow : BasicStatRow
    { 
        protected string prefabName;
        protected Dictionary<string, object> customParams;

        public CustomStatRow( string prefabName, string tooltip = null ) : base( null, null, tooltip )
        {
            this.prefabName = prefabName;
        }

        /// <summary>
        /// The dictionary is created on the first call. Dictionary.Add throws on a key that is
        /// already present, so each parameter name can be added only once per row.
        /// </summary>
        public void AddCustomParam( string param, object value )
        {
            if (customParams == null)
                customParams = new Dictionary<string, object>();

            customParams.Add( param, value );
        }

        /// <summary>
        /// Returns null when no parameter has ever been added.
        /// </summary>
        public Dictionary<string, object> GetCustomParams()
        {
            return customParams;
        }

        /// <summary>
        /// Gives null both when the key is missing and when no parameters exist. On a miss,
        /// TryGetValue sets result to its default, which is null.
        /// </summary>
        public object GetCustomParam( string param )
        {
            object result = null;

            if( customParams != null )
                customParams.TryGetValue( param, out result );

            return result;
        }

        /// <summary>
        /// Returns null if the prefab cannot be loaded. Otherwise it returns the new instance,
        /// filled and given its tooltip only when the instance's root object carries a
        /// CustomStatRowBehaviour; child objects are not searched.
        /// </summary>
        public virtual GameObject Instantiate()
        {
            GameObject templateObject = Resources.Load<GameObject>( prefabName );
            if (templateObject == null )
            {
                Debug.LogError( "Failed to load custom row prefab from resources: " + prefabName );
                return null;
            }

            GameObject rowObject = GameObject.Instantiate( templateObject );
            if (rowObject == null)
            {
                Debug.LogError( "Failed to instantiate custom row prefab: " + templateObject, templateObject );
            }
            else
            {
                CustomStatRowBehaviour rowBehaviour = rowObject.GetComponent<CustomStatRowBehaviour>();
                if( rowBehaviour != null )
                {
                    rowBehaviour.PopulateWithData( this );
                    rowBehaviour.SetTooltip( this.tooltip );
                }
            }

            return rowObject;
        }
    }

    //Row that presents a graph
    public class GraphRow : CustomStatRow
    {
        GraphData graph;
        float height;

        /// <summary>
        /// No tooltip is passed, so graph rows never get one through the base class.
        /// </summary>
        public GraphRow( string prefabName, GraphData graph, float height ) : base( prefabName )
        {
            this.graph = graph;
            this.height = height;
        }

        /// <summary>
        /// Unlike the base class, this searches the whole hierarchy for GraphRowBehaviour. If none
        /// is found it logs an error and returns the unfilled object.
        /// </summary>
        public override GameObject Instantiate()
        {
            GameObject go = base.Instantiate();
            GraphRowBehaviour graphRow = go.GetComponentInChildren<GraphRowBehaviour>();
            if( graphRow == null )
            {
                Debug.LogError( "Graph prefab " + prefabName + " does not contain GraphRowBehaviour!" );
                return go;
            }

            graphRow.PopulateWithGraph( graph, height );
            return go;
        }
    }
}

public partial class PlayerManagerExpandedElement
{
    /// <summary>
    /// Copies the level, the detailed level and the timestamp out of the Alert when the row is
    /// built. These are value types, so later changes to the Alert do not reach the row.
    /// </summary>
    public class AlertRow
    {
        public string alertText;
        public PlayerAlertLevel alertLevel;
        public DateTime timestamp;
        public string tooltip;
        public int alertLevelDetailed;

        public AlertRow( string alertText, Alert alert, string tooltip = null )
        {
            this.alertText = alertText;
            this.alertLevel = alert.AlertLevel;
            this.alertLevelDetailed = alert.GetDetailedAlertLevel();
            this.timestamp = alert.Timestamp;
            this.tooltip = tooltip;
        }
    }

    //session alert
    public class CustomAlertRow : AlertRow
    {
        /// <summary>
        /// Kept so Instantiate can pass the whole alert to the prefab. alertText stays null for
        /// these rows.
        /// </summary>
        public Alert alert;
        public string alertPrefabName;

        public CustomAlertRow( Alert alert, string alertPrefabName, string tooltip = null ) : base( null, alert, tooltip )
        {
            this.alert = alert;
            this.alertPrefabName = alertPrefabName;
        }

        /// <summary>
        /// The icon and its colour come from the caller, which picks them by alert level. The
        /// behaviour is searched for among the children, and a prefab without one comes back
        /// unfilled.
        /// </summary>
        public GameObject Instantiate( Sprite icon, Color iconColor )
        {
            GameObject templateObject = Resources.Load<GameObject>( alertPrefabName );
            if( templateObject == null )
            {
                Debug.LogError( "Failed to load alert prefab from resources: " + alertPrefabName );
                return null;
            }

            GameObject alertObject = GameObject.Instantiate( templateObject );
            CustomAlertBehaviour alertBehaviour = alertObject.GetComponentInChildren<CustomAlertBehaviour>();
            if (alertBehaviour == null)
            {
                Debug.LogError( "Alert prefab " + alertPrefabName + " does not contain CustomAlertBehaviour derived script!" );
                return alertObject;
            }

            alertBehaviour.PopulateWithAlert( alert );
            alertBehaviour.SetIcon( icon, iconColor );
            alertBehaviour.SetTooltip( tooltip );

            return alertObject;
        }
    }
}

public partial class PlayerManagerExpandedElement : PlayerManagerElement
{
    /// <summary>
    /// Reused buffer for Scrolled. The List overload of GetComponentsInChildren clears the list and
    /// refills it, so no new list is made on each scroll event.
    /// </summary>
    List<GraphRowBehaviour> graphList = new List<GraphRowBehaviour>();

    [Header( "Expanded card" )]
    [SerializeField] private Transform statAreaContent;
    [SerializeField] private RectTransform scrollArea;
    [SerializeField] private GameObject statRowPrefab;
    [SerializeField] private GameObject headingPrefab;
    [SerializeField] private GameObject textRowPrefab;
    [Space]
    public PlayerManagerElement dummyPlayerCard;

    /// <summary>
    /// Set at the start of each animation and cleared only in the scale tween's completion handler.
    /// While it is set, CloseExpandedCard does nothing.
    /// </summary>
    private bool isAnimating;
    /// <summary>
    /// Saved by AnimateIn so that AnimateOut can send the card back to the spot it grew from.
    /// </summary>
    private Vector3 expandedFromPosition;
    public event DefaultDelegate OnExpandedCardClosed;

    /// <summary>
    /// Kept so that OnDestroy can stop tweens that would otherwise keep driving this destroyed
    /// transform.
    /// </summary>
    int scaleTweenId, fadeTweenId, positionTweenId;

    /// <summary>
    /// Hides the dummy card so it never shows on its own.
    /// </summary>
    protected override void Awake()
    {
        if (dummyPlayerCard != null)
            dummyPlayerCard.gameObject.SetActive( false );
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Tweens are stopped only when a GoKitLite instance exists, so no tween manager is needed
        // during teardown.
        if (GoKitLite.HasInstance)
        {
            GoKitLite.instance.stopTween( scaleTweenId, false );
            GoKitLite.instance.stopTween( fadeTweenId, false );
            GoKitLite.instance.stopTween( positionTweenId, false );
        }
    }

    /// <summary>
    /// Must run before AnimateIn. It sets manager, which AnimateIn uses to dim the background.
    /// Without it, the card would open over an undimmed list.
    /// </summary>
    public void SetupExpandedCard( PlayerManager manager, PlayerManagerElement card )
    {
        this.manager = manager;

        this.playerRef = card.playerRef;
        this.isShared = card.isShared;
        this.playerName = card.playerName;
        this.SetID( card.playerID );
        this.icon.texture = card.icon.texture;
        this.icon.enabled = card.icon.enabled;
        this.contentLanguageText.text = card.contentLanguageText.text;
        this.playerSettingsButton.SetActive( QuateVia.ui.menus.PlayerSettingsMenu.HaveSettingsForPlayer( playerRef ) );

        //set toggleable
        Button button = GetComponent<Button>();
        // Clearing the listeners first keeps repeated setups from stacking handlers. A click on
        // the expanded card goes to CardClicked, which closes it.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener( () => CardClicked( false ) );

        this.ProgressValue = card.ProgressValue;
        this.ProgressBarVisible = card.ProgressBarVisible;
        this.progressTextStr = card.progressTextStr;
        // The progress text is shown only when the bar is visible and the text is non-empty. With
        // the bar hidden, the text object keeps whatever active state it had.
        if (this.ProgressBarVisible && this.progressText != null)
        {
            if (string.IsNullOrEmpty( this.progressTextStr ))
                this.progressText.gameObject.SetActive( false );
            else
            {
                this.progressText.text = this.progressTextStr;
                this.progressText.gameObject.SetActive( true );
            }
        }

        // Moves the bottom edge of the scroll area: 28 units up with no progress bar, 95 with one,
        // which leaves room below for the bar.
        if (!this.ProgressBarVisible)
        {
            Vector2 offsetMin = scrollArea.offsetMin;
            offsetMin.y = 28.0f;
            scrollArea.offsetMin = offsetMin;
        }
        else
        {
            Vector2 offsetMin = scrollArea.offsetMin;
            offsetMin.y = 95.0f;
            scrollArea.offsetMin = offsetMin;
        }

        this.AlertLevel = card.AlertLevel;

        // Lightens the card's own current colour by 5%, clamped to 1. For example, a lightness of
        // 0.6 becomes 0.63, and 0.98 becomes 1.0.
        Image img = GetComponent<Image>();
        img.color.ToHSL( out float h, out float s, out float l );
        img.color = ColorExtensions.HSLToColor( h, s, Mathf.Clamp01( l * 1.05f ) );

        ///
        /// Stats for player
        ///

        //empty content
        for (int i = statAreaContent.childCount - 1; i >= 0; i--)
            DestroyImmediate( statAreaContent.GetChild( i ).gameObject );

        // Whether the text says group or player depends on this element's own groupRef, which this
        // method does not copy from the card. The info row takes the place of the small shared
        // icon, so that icon is hidden.
        if( this.isShared )
        {
            if( this.groupRef != null )
                AddTextRow( Language.Get( "sharing_sharedGroupInfo" ), null, sharedIcon.sprite, sharedIcon.color );
            else
                AddTextRow( Language.Get( "sharing_sharedPlayerInfo" ), null, sharedIcon.sprite, sharedIcon.color );

            sharedIcon.gameObject.SetActive( false );
        }

        AddStatHeading( Language.Get( "playerManager_basicInfo" ) );
        AddStatRow( Language.Get( "playerManager_time" ), GetPlayTimeString( card.playTimeValue ) );
        AddStatRow( Language.Get( "playerManager_levelTime" ), card.levelPlayTime.text );

        GraphData lettersLearnedGraph = QuateVia.player.stats.ReadingLevelGraph.GetTimesGraphDataFromPlayer( card.playerRef );
        // The graph is drawn as bars of minutes played, and only when there are at least two
        // points. A single point would give no useful graph.
        if( lettersLearnedGraph != null && lettersLearnedGraph.graphPoints.Count >= 2 )
        {
            lettersLearnedGraph.graphType = GraphData.GraphType.bars;
            lettersLearnedGraph.yName = Language.Get( "playerManager_minutesPlayed" );
            // The graph row has height 1.0 and no tooltip, and it is added to the content between
            // the basic time rows and the date rows.
            GameObject graphObject = new PlayerManagerExpandedElement.GraphRow( "LetterLearningGraph", lettersLearnedGraph, 1.0f ).Instantiate();
            graphObject.transform.SetParent( statAreaContent, false );
        }

        AddStatRow( Language.Get( "playerManager_playedDate" ), card.lastPlayedTimeStr);
        AddStatRow( Language.Get( "playerManager_createdDate" ), card.createdTimeStr);

        // When there is no stats provider, neither the provider rows nor the alerts section,
        // including its heading, are added.
        if (QuateVia.game.GameSettings.PlayerStatsProvider != null)
        {
            List<BasicStatRow> statRows = QuateVia.game.GameSettings.PlayerStatsProvider.GetBasicStatRows( card.playerRef );
            if (statRows != null)
            {
                for (int i = 0; i < statRows.Count; i++)
                {
                    BasicStatRow curStatRow = statRows[i];
                    // The custom type is checked first because custom rows also have a null
                    // statValue. Checked in the other order, they would be drawn as empty
                    // headings.
                    if (curStatRow is CustomStatRow)
                    {
                        CustomStatRow customRow = (CustomStatRow) curStatRow;
                        AddCustomStatRow( customRow );
                    }
                    else if (curStatRow.statValue == null)
                    {
                        AddStatHeading( curStatRow.statName, curStatRow.tooltip );
                    }
                    else
                    {
                        AddStatRow( curStatRow.statName, curStatRow.statValue, curStatRow.tooltip, curStatRow.icon );
                    }
                }
            }

            ///
            /// Alerts
            ///

            AddStatHeading( Language.Get( "playerManager_alerts" ) );

            // With no alert on the card, a single "no alerts" row is shown and the provider is not
            // asked for alert rows.
            if (AlertLevel == PlayerAlertLevel.NoAlert)
            {
                AddTextRow( Language.Get( "playerManager_noAlerts" ), null, alertIcons.noAlert.icon, alertIcons.noAlert.color );
            }
            else
            {
                List<AlertRow> alertRows = QuateVia.game.GameSettings.PlayerStatsProvider.GetAlertRows( card.playerRef );
                if( alertRows != null ) 
                { 
                    for (int i = 0; i < alertRows.Count; i++)
                    {
                        AlertRow alert = alertRows[i];
                        // The default branch gives the low-alert icon to any level not listed,
                        // including a provider row marked NoAlert. A HighAlert row gets the
                        // high-alert icon and colour.
                        AlertIconInfo iconInfo = alertIcons.noAlert;
                        switch( alert.alertLevel )
                        { 
                        case PlayerAlertLevel.LowAlert: default: iconInfo = alertIcons.lowAlert; break;
                        case PlayerAlertLevel.MediumAlert: iconInfo = alertIcons.mediumAlert; break;
                        case PlayerAlertLevel.HighAlert: iconInfo = alertIcons.highAlert; break;
                        }

                        // Custom alerts get their own prefab. All other alerts become text rows
                        // with the chosen icon and colour.
                        if( alert is CustomAlertRow )
                        { 
                            CustomAlertRow customAlert = (CustomAlertRow)alert;
                            AddCustomAlertRow( customAlert, iconInfo.icon, iconInfo.color );
                        }
                        else
                        {
                            AddTextRow( alert.alertText, alert.tooltip, iconInfo.icon, iconInfo.color );
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Calls are ignored while a tween runs or when the card is inactive. The tooltip is hidden
    /// before the close tween starts.
    /// </summary>
    public void CloseExpandedCard()
    {
        if (isAnimating || !this.gameObject.activeSelf)
            return;

        MenuManager.Instance.HideTooltip();
        AnimateOut();
    }

    /// <summary>
    /// Hides the shared tooltip and each graph's own tooltip whenever the content scrolls.
    /// </summary>
    public void Scrolled()
    {
        MenuManager.Instance.HideTooltip();

        this.transform.GetComponentsInChildren<GraphRowBehaviour>( graphList );
        foreach( GraphRowBehaviour graph in graphList )
        {
            graph.HideTooltip();
        }
    }

    #region Animations

    /// <summary>
    /// Runs three tweens at once. Scale goes from 0.2 to full size with a slight Back overshoot,
    /// alpha goes from 0 to 1, and position goes from fromPos to the card's final place. All of
    /// them ignore time scale, so the card opens even while the game is paused by time scale.
    /// </summary>
    public void AnimateIn( Vector3 fromPos )
    {
        isAnimating = true;

        expandedFromPosition = fromPos;

        // Resetting to full size first makes scaleFrom end at full size, even if an earlier close
        // left the card at 0.2.
        transform.localScale = Vector3.one;

        scaleTweenId = GoKitLite.instance.scaleFrom(transform, ANIM_DURATION, ANIM_SCALE)
            .setEaseFunction( GoKitLiteEasing.Back.EaseOut )
            .setTimeScaleIndependent()
            .setCompletionHandler( ( t ) =>
                {
                    this.isAnimating = false;
                } )
            .getId();

        // Starting at zero keeps the first frame from drawing the card fully opaque before the
        // fade begins.
        CanvasGroup.alpha = 0.0f;
        FloatTweenProperty tweenProp = new FloatTweenProperty( CanvasGroup, "alpha", 1.0f );

        fadeTweenId = GoKitLite.instance.propertyTween(tweenProp, ANIM_DURATION * 0.9f)
            .setEaseFunction( GoKitLiteEasing.Cubic.EaseOut )
            .setTimeScaleIndependent()
            .getId();

        // Zero offsets make the rect match its anchors. That is done before positionFrom captures
        // the current position as the tween's end point.
        RectTransform _rt = transform as RectTransform;
        _rt.offsetMax = Vector2.zero;
        _rt.offsetMin = Vector2.zero;

        positionTweenId = GoKitLite.instance.positionFrom(transform, ANIM_DURATION * 0.8f, fromPos)
            .setEaseFunction( GoKitLiteEasing.Cubic.EaseOut )
            .setTimeScaleIndependent()
            .getId();

        if (manager != null)
            manager.DimBackground();
    }

    /// <summary>
    /// The manager reset and OnExpandedCardClosed run only in the scale completion handler, so
    /// listeners hear of the close after the full 0.333 s, not when the card is merely hidden.
    /// </summary>
    public void AnimateOut()
    {
        isAnimating = true;

        // Shrinking always starts from full size, whatever scale the card had.
        transform.localScale = Vector3.one;

        scaleTweenId = GoKitLite.instance.scaleTo(transform, ANIM_DURATION, ANIM_SCALE)
            .setEaseFunction( GoKitLiteEasing.Cubic.EaseOut )
            .setTimeScaleIndependent()
            .setCompletionHandler( ( t ) =>
            {
                this.isAnimating = false;

                if (manager != null)
                    manager.ExpandCard( null );

                if (OnExpandedCardClosed != null)
                    OnExpandedCardClosed();
            } )
            .getId();

        CanvasGroup.alpha = 1.0f;
        FloatTweenProperty tweenProp = new FloatTweenProperty( CanvasGroup, "alpha", 0.0f );
        fadeTweenId = GoKitLite.instance.propertyTween( tweenProp, ANIM_DURATION )
            .setEaseFunction( GoKitLiteEasing.Cubic.EaseOut )
            .setTimeScaleIndependent()
            .getId();

        positionTweenId = GoKitLite.instance.positionTo(transform, ANIM_DURATION * 0.8f, expandedFromPosition)
            .setEaseFunction( GoKitLiteEasing.Cubic.EaseOut )
            .setTimeScaleIndependent()
            .getId();

        if (manager != null)
            manager.RestoreBackground();
    }

    #endregion

    #region UI utils

    /// <summary>
    /// Expects statRowPrefab to carry PlayerManagerStatRow on its root. Passing false to SetParent
    /// keeps the prefab's local layout values, not its world position.
    /// </summary>
    GameObject AddStatRow( string stat, string value, string tooltip = null, Sprite icon = null )
    {
        GameObject rowObject = Instantiate( statRowPrefab );
        PlayerManagerStatRow row = rowObject.GetComponent<PlayerManagerStatRow>();
        row.SetText( stat, value, icon );
        row.SetTooltip( tooltip );

        rowObject.transform.SetParent( this.statAreaContent, false );

        return rowObject;
    }

    /// <summary>
    /// Leaves the icon with the prefab's colour. The overload below also sets the colour, and calls
    /// that pass a colour as the fourth argument pick that one.
    /// </summary>
    GameObject AddTextRow( string text, string tooltip = null, Sprite icon = null )
    {
        GameObject rowObject = Instantiate( textRowPrefab );
        PlayerManagerStatRow row = rowObject.GetComponent<PlayerManagerStatRow>();
        row.SetText( text, null, icon );
        row.SetTooltip( tooltip );

        rowObject.transform.SetParent( this.statAreaContent, false );

        return rowObject;
    }

    GameObject AddTextRow( string text, string tooltip, Sprite icon, Color iconColor )
    {
        GameObject rowObject = Instantiate( textRowPrefab );
        PlayerManagerStatRow row = rowObject.GetComponent<PlayerManagerStatRow>();
        row.SetText( text, null, icon );
        row.SetIconColor( iconColor );
        row.SetTooltip( tooltip );

        rowObject.transform.SetParent( this.statAreaContent, false );

        return rowObject;
    }

    GameObject AddCustomStatRow( CustomStatRow customRow )
    {
        GameObject rowObject = customRow.Instantiate();
        rowObject.transform.SetParent( this.statAreaContent, false );

        return rowObject;
    }

    GameObject AddCustomAlertRow( CustomAlertRow customAlert, Sprite icon, Color iconColor )
    {
        GameObject rowObject = customAlert.Instantiate( icon, iconColor );
        rowObject.transform.SetParent( this.statAreaContent, false );

        return rowObject;
    }

    /// <summary>
    /// The tooltip trigger is turned on for any non-null tooltip, even an empty string. Stat rows
    /// differ here, since they hide empty tooltips too.
    /// </summary>
    GameObject AddStatHeading( string title, string tooltip = null )
    {
        GameObject rowObject = Instantiate( headingPrefab );
        rowObject.GetComponentInChildren<TMP_Text>().text = title;
        TouchTooltipTrigger tp = rowObject.GetComponentInChildren<TouchTooltipTrigger>();
        if (tooltip != null && tp != null)
        {
            tp.tooltipText = tooltip;
            tp.gameObject.SetActive( true );
        }
        else if (tooltip == null && tp != null)
        {
            tp.gameObject.SetActive( false );
        }
        rowObject.transform.SetParent( this.statAreaContent, false );

        return rowObject;
    }

    #endregion

    /// <summary>
    /// When a tooltip is open, a click only dismisses it. A second click then closes the card.
    /// </summary>
    protected override void CardClicked( bool forceExpand )
    {
        if (Tooltip.TooltipActive)
        {
            MenuManager.Instance.HideTooltip();
            return;
        }

        CloseExpandedCard();
    }
}
