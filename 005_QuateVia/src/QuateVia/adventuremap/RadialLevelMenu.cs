/*
 * Shows a ring of level buttons on a UI canvas around a point on the map, animates it in and out
 * with scale and fade, and reports the chosen level through a callback. PresentLevels reuses a
 * pool of buttons cloned from a hidden model, spaces them evenly on the circle, places the ring
 * over a world position and slows game time to a quarter. Close restores time, unhooks the escape
 * handler and animates the ring out. tweenID is nonzero while an open or close tween runs, and
 * both PresentLevels and Close return early in that state. LateUpdate keeps the ring over its
 * point as the camera moves.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Prime31.GoKitLite;
using QuateVia.levels;
using QuateVia.levelselector;

namespace QuateVia.adventuremap {
    public class RadialLevelMenu : MonoBehaviour {

        [SerializeField]
        private LineRenderer radialLine;
        [SerializeField]
        private float radius = 300f; // Matches blue ground decor line = 300
        [SerializeField]
        private GameObject levelButtonModel;
        [Space]
        [SerializeField]
        private RectTransform contents;
        [SerializeField]
        private Transform buttonsHolder;
        [SerializeField]
        private float animDuration = 1f;
        [SerializeField]
        private bool followCamera = false;

        public delegate void LevelChosen( GameLevel level );
        LevelChosen onLevelChosen;
        public DefaultDelegate onMenuClosing;

        void Awake() {

            // calculate points
            float angle = 0.0f;
            // The 48 vertices are spaced PI/24 (7.5 degrees) apart and cover the full circle; sin
            // for x and cos for y put the first vertex straight above the centre at (0, radius)
            // and run clockwise.
            Vector3[] lineVertices = new Vector3[48];

            for( int i = 0; i < lineVertices.Length; i++ ) {
                lineVertices[i] = new Vector3(Mathf.Sin( angle ) * radius, Mathf.Cos( angle ) * radius, 0);
                angle += (Mathf.PI/24f); // 2PI radians = 360 degrees
            }

            radialLine.positionCount = lineVertices.Length;
            radialLine.SetPositions( lineVertices );

            // Hide the sample level button instance
            levelButtonModel.SetActive( false );

        }

        List<GameObject> levelButtons = new List<GameObject>();

        /// <summary>
        /// Id of the running open or close tween, or 0 when none runs; PresentLevels and Close use
        /// it as a busy flag.
        /// </summary>
        private int tweenID = 0;
        private Canvas parentCanvas;
        
        private Camera mapCamera;
        private Transform followTransform;

        /// <summary>
        /// World point given to PresentLevels, which is tracked only when no follow transform is
        /// set.
        /// </summary>
        private Vector3 presentWorldPos;
        /// <summary>
        /// Camera position at the last alignment, used to skip realigning while the camera stays
        /// put.
        /// </summary>
        private Vector3 previousCameraPos;

        /// <summary>
        /// Subscribed to GInput's escape event in PresentLevels and removed in Close; it closes the
        /// menu when it is active.
        /// </summary>
        bool OnEscapePressed() {
            if( gameObject.activeSelf ) {
                Close();
                return true;
            }
            return true;
        }

        /// <summary>
        /// Calls Close without animation, then stops any tween still registered with GoKitLite,
        /// provided the tween system still exists.
        /// </summary>
        private void OnDestroy() {
            // just to be sure..
            if( tweenID != 0 && GoKitLite.HasInstance ) {
                GoKitLite.instance.stopTween( tweenID, false );
            }
            tweenID = 0;
            Close( false );
        }

        /// <summary>
        /// Calls made while an open or close tween runs are ignored; delay postpones both the
        /// scale-in and the fade-in.
        /// </summary>
        public void PresentLevels(List<GameLevel> levels, LevelChosen onLevelChosen, Vector3 worldPos, Camera mapCamera, Transform followTransform=null, float delay = 0f) {
            if( tweenID != 0 ) return;

            QuateVia.sound.SoundEngine.Instance.PlayClickEffect();
            // Game time runs at a quarter speed while the menu is open unless the test robot is
            // active, which is why the tweens and fades below are time-scale independent.
            if( Game.Instance != null && !Ekapeli.EkapeliInstance.testRobotActive ) {
                // Slow down time
                Time.timeScale = 0.25f;
            }

            // The pool only grows, and any buttons beyond the current level count are hidden.
            while( levelButtons.Count < levels.Count ) {
                AddLevelButton();
            }

            for( int i = levels.Count; i < levelButtons.Count; i++ ) {
                levelButtons[i].SetActive( false );
            }

            // Buttons are spaced evenly, starting at the top and going clockwise: with 4 levels
            // VAL is PI/2, placing them at (0, r), (r, 0), (0, -r) and (-r, 0) for r = radius.
            float VAL = Mathf.PI * 2 / levels.Count;
            float angle = 0;
            for( int i = 0; i < levels.Count; i++ ) {

                levelButtons[i].transform.localPosition = new Vector3( Mathf.Sin( angle ) * radius, Mathf.Cos( angle ) * radius, 0 );
                InitLevelButton( levelButtons[i], levels[i] );

                // next angle
                angle += VAL;
            }

            previousCameraPos = Vector3.zero;
            this.mapCamera = mapCamera;
            this.followTransform = followTransform;
            presentWorldPos = worldPos;
            AlignToWorldPos( worldPos, true );

            GInput.OnEscapePressedEvent += this.OnEscapePressed;

            CanvasGroup cg = contents.GetComponent<CanvasGroup>();
            GetComponent<EmptyBlockingGraphic>().enabled = true;

            this.onLevelChosen = onLevelChosen;
            gameObject.SetActive( true );
            // Scale is reset to one first because scaleFrom animates from zero back to the current
            // scale.
            contents.localScale = Vector3.one;

            // Raycasts stay blocked during the scale-in so no button can be clicked while the ring
            // grows; the completion handler turns them back on and clears tweenID.
            cg.blocksRaycasts = false;
            var tween = GoKitLite.instance.scaleFrom( contents, animDuration, Vector3.zero );
            tweenID = tween.getId();
            tween.setEaseFunction( GoKitLiteEasing.Back.EaseOut );
            tween.setTimeScaleIndependent();
            tween.setDelay(delay);
            tween.setCompletionHandler((tr) => {
                tweenID = 0;
                if( cg != null ) {
                     cg.blocksRaycasts = true;
                }
            });

            // Fade in as well since there is a sibling image on top of the radial deco which'll be fading in over time
            CanvasGroupFade fade = cg.gameObject.AddOrGetComponent<CanvasGroupFade>();
            cg.alpha = 0;
            fade.enabled = false;
            fade.delay = delay;
            fade.timeScaleIndependent = true;
            fade.targetAlpha = 1;
            fade.fadeTime = animDuration;
            fade.enabled = true;

        }

        /// <summary>
        /// Only acts with followCamera set: a follow transform is re-projected every frame because
        /// it may move by itself, while a fixed world point is re-projected only after the camera
        /// moves.
        /// </summary>
        void LateUpdate() {

            if( followCamera && mapCamera != null ) {

                if( followTransform != null ) {
                    AlignToWorldPos( followTransform.position, true );
                }
                else {
                    AlignToWorldPos( presentWorldPos, false );
                }
            }

        }

        /// <summary>
        /// Projects worldPos to screen pixels with the map camera, then divides by the canvas scale
        /// factor to get canvas units: pixel (800, 600) with scaleFactor 2 becomes anchoredPosition
        /// (400, 300). With alwaysUpdate false it returns early unless the camera has moved more
        /// than 0.01 units (0.0001 squared).
        /// </summary>
        void AlignToWorldPos(Vector3 worldPos, bool alwaysUpdate) {
            if( mapCamera == null ) {
                Debug.LogError( "No camera" );
                return;
            }
            if( contents == null ) {
                Debug.LogError( "No contents" );
                return;
            }

            var cameraTransformPosition = mapCamera.transform.position;

            if( !alwaysUpdate ) {

                if( (mapCamera.transform.position - previousCameraPos).sqrMagnitude < 0.0001f ) {
                    return;
                }

            }

            // The parent canvas is looked up once and then cached.
            if( parentCanvas == null ) {
                parentCanvas = GetComponentInParent<Canvas>();
            }
            if( parentCanvas == null ) {
                Debug.LogError( "No parent canvas" );
                return;
            }

            Vector2 screenPos = RectTransformUtility.WorldToScreenPoint( mapCamera, worldPos );
            screenPos.x /= parentCanvas.scaleFactor;
            screenPos.y /= parentCanvas.scaleFactor;

            contents.anchoredPosition = screenPos;

            previousCameraPos = cameraTransformPosition;
        }

        /// <summary>
        /// Ignored while any tween runs, the opening one included. onMenuClosing fires once and is
        /// then cleared. The animated path scales contents to zero and fades it out, deactivating
        /// the object when the scale tween completes; otherwise the object is deactivated at once.
        /// </summary>
        public void Close(bool animated = true) {
            if( tweenID != 0 ) return;

            if( Game.Instance != null && !Ekapeli.EkapeliInstance.testRobotActive ) {
                // Slow down time
                Time.timeScale = 1;
            }

            // Because the callback is cleared here, SelectLevel has to invoke it before calling
            // Close.
            onLevelChosen = null;
            GInput.OnEscapePressedEvent -= this.OnEscapePressed;

            if( onMenuClosing != null ) {
                onMenuClosing();
                onMenuClosing = null;
            }

            if( animated ) {
                CanvasGroup cg = contents.GetComponent<CanvasGroup>();
                GetComponent<EmptyBlockingGraphic>().enabled = false;
                contents.localScale = Vector3.one;

                cg.blocksRaycasts = false;
                var tween = GoKitLite.instance.scaleTo( contents, animDuration, Vector3.zero );
                tweenID = tween.getId();
                tween.setEaseFunction( GoKitLiteEasing.Back.EaseIn );
                tween.setTimeScaleIndependent();
                tween.setCompletionHandler( ( tr ) => {
                    tweenID = 0;
                    gameObject.SetActive( false );
                });

                // Fade out as well since there is a sibling image on top of the radial deco which'll be fading in over time
                CanvasGroupFade fade = cg.gameObject.AddOrGetComponent<CanvasGroupFade>();
                cg.alpha = 1;
                fade.enabled = false;
                fade.delay = 0f;
                fade.timeScaleIndependent = true;
                fade.targetAlpha = 0;
                fade.fadeTime = animDuration;
                fade.enabled = true;

            }
            else {
                gameObject.SetActive( false );
            }
        }

        /// <summary>
        /// A null level leaves an empty, disabled slot with no icon; a real level's button is
        /// clickable only when its module is not Game.State.None.
        /// </summary>
        void InitLevelButton( GameObject levelButton, GameLevel level ) {

            levelButton.SetActive( true );

            Button button = levelButton.GetComponent<Button>();
            var iconObject = button.transform.Find("Icon").gameObject;
            var overlayObject = button.transform.Find("Overlay").gameObject;

            if( level == null ) {
                button.interactable = false;
                iconObject.SetActive( false );
                overlayObject.SetActive( false );
            }
            else {
                button.interactable = ( level.moduleSettings.gameModule != QuateVia.ingame.IngameModule.None );

                // Pooled buttons are initialised again on every PresentLevels, so without clearing
                // the listeners one click would select every level the button has ever held.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener( () => {

                    // Instantiate a quick and dirty hierarchy copy of the button we're clicking at and
                    // let it fade out over time
                    // This has two advantages: would seem that the button is animating originally (and
                    // we're only adding another copy our menu hierarchy that is gonna fade out) and
                    // the button press doesn't seem to reset that it was clicked and isn't gone with
                    // it's overlay image done twice again - can see that it was clicked once but
                    // the second instance is fading out on top of it

                    Button fader = Instantiate( button );
                    // The clone is put directly under the canvas at the button's world position,
                    // so it stays visible after the original is hidden below.
                    fader.transform.SetParent( button.GetComponentInParent<Canvas>().transform, false );
                    fader.transform.position = button.transform.position;

                    Button oldTarget = fader.GetComponent<Button>();
                    var colors = oldTarget.colors;
                    // A non-interactable button is tinted with the disabled color, so white keeps
                    // the clone looking like the pressed button while it can't be clicked again.
                    colors.disabledColor = new Color(1,1,1,1);
                    oldTarget.colors = colors;
                    oldTarget.interactable = false;

                    fader.gameObject.AddComponent<CanvasGroup>();
                    // The fade waits 0.5 seconds and then runs for 0.5 seconds, so the clone
                    // reaches zero alpha about when it is destroyed after 1 second.
                    Destroy( fader.gameObject, 1f );
                    CanvasGroupFade fade = fader.gameObject.AddOrGetComponent<CanvasGroupFade>();
                    fade.enabled = false;
                    fade.delay = 0.5f;
                    fade.targetAlpha = 0;
                    fade.fadeTime = 0.5f;
                    fade.enabled = true;
                    fade.timeScaleIndependent = true;
                    
                    button.gameObject.SetActive( false );
 
                    SelectLevel( level );
                } );
                LevelIconCollection icons = AdventureMapLevelSelector.Instance.levelIcons;
                // The first sprite is the icon and an optional second one is the overlay; a
                // missing or null first sprite falls back to the collection's missingLevelIcon.
                Sprite[] sprites = level.GetLevelPicture(icons);
                if( sprites != null && sprites.Length > 0 && sprites[0] != null ) {
                    iconObject.SetActive( sprites[0] != null );
                    iconObject.GetComponent<Image>().sprite = sprites[0];
                    if( sprites.Length > 1 ) {
                        overlayObject.SetActive( true );
                        overlayObject.GetComponent<Image>().sprite = sprites[1];
                    }
                    else {
                        overlayObject.SetActive( false );
                    }
                }
                else {
                    iconObject.SetActive( true );
                    iconObject.GetComponent<Image>().sprite = icons.missingLevelIcon;
                    overlayObject.SetActive( false );
                }

                // Add a tooltip component in debug builds to display full level name in case it doesn't
                // fit the button
                if( Game.IsDebugBuild ) {
                    // The tooltip shows FullName, plus the description in brackets on a new line
                    // when one is set.
                    TouchTooltipTrigger tooltip = levelButton.AddOrGetComponent<TouchTooltipTrigger>();
                    tooltip.tooltipText = level.FullName;
                    tooltip.anchor = Tooltip.TooltipAnchor.BelowTargetCenter;
                    if( !string.IsNullOrEmpty( level.description ) ) {
                        tooltip.tooltipText += "\n(" + level.description + ")";
                    }
                }

            }

        }

        /// <summary>
        /// Invokes the callback before Close, since Close clears onLevelChosen.
        /// </summary>
        void SelectLevel(GameLevel level) {

            if( onLevelChosen != null ) {
                onLevelChosen( level );
            }

            Close();

        }

        /// <summary>
        /// Clones the hidden model under buttonsHolder and activates the clone, while the model
        /// itself stays inactive from Awake.
        /// </summary>
        void AddLevelButton() {
            GameObject g = GameObject.Instantiate( levelButtonModel, buttonsHolder, false );
            g.SetActive( true );
            levelButtons.Add( g );
        }

    }

}
