/*
 * Drives a balloon whose stub is kept pointing at the active player avatar's hanger hinge every
 * frame, at a distance that grows and shrinks with the balloon. Scale is a property so GoKitLite
 * can tween it by name in Inflate, and every change goes through SetScale, which scales both the
 * transform and the stub distance from values captured in Awake. Colour changes tint both
 * highlighters. The getter returns OriginalColor rather than the current tint, so the timed
 * ChangeColors always restores the colour picked in Awake.
 */
using Candlelight;
using QuateVia.avatar;
using Prime31.GoKitLite;
using UnityEngine;

namespace QuateVia.ingame.balloongame
{
    public class Balloon : MonoBehaviour 
    {

        private Transform stub;
        private Transform ropePosition;
        private float stubDistance;

        private Vector3 originalScale;
        private float originalStubDistance;
        
        
        public SpriteColorHighlighter hilighter;
        public SpriteColorHighlighter stubColor;

        [SerializeField, PropertyBackingField("Scale")]
        private float _scale = 1f;

        public float Scale {
            get {
                return _scale;
            }
            set {
                // Changes are ignored outside play mode, so SetScale only ever runs against the
                // originals captured in Awake.
                if (!Application.isPlaying)
                {
                    return;
                }
                // Changes smaller than the threshold are skipped, so the tween's tiny final steps
                // don't rescale needlessly.
                if (Mathf.Abs(value - _scale) > 0.0001f)
                {
                    SetScale(value);
                }
            }
        }
        
        /// <summary>
        /// -1 until Inflate starts a tween; OnDestroy stops whatever id is stored here.
        /// </summary>
        private int scaleTweenId = -1;

        public Color OriginalColor { get; set; }

        public Color Color
        {
            get
            {
                if(hilighter != null)
                    return OriginalColor;

                return Color.white;
            }
            set
            {
                if (hilighter != null)
                {
                    hilighter.SetSpriteColors(value);
                    stubColor.SetSpriteColors(value);
                }
            }
        }

        public System.Collections.IEnumerator Inflate(float fromScale, float toScale, float duration)
        {
            Scale = fromScale;
            // The tween sets the property by its name, so the string must stay "Scale" for the
            // setter and SetScale to run.
            scaleTweenId = GoKitLite.instance.propertyTween(new FloatTweenProperty(this, "Scale", toScale, false), duration).setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();
            // The HasInstance check ends the wait if the tween engine is gone, instead of touching
            // a missing instance.
            while (GoKitLite.HasInstance && GoKitLite.instance.isTweenActive(scaleTweenId))
            {
                yield return null;
            }
        }
		
        private void OnDestroy () {
            if (GoKitLite.HasInstance) {
                GoKitLite.instance.stopTween(scaleTweenId, false);
            }
        }

        private void Awake()
        {
            hilighter.baseColor = RandomItemColors.GetNiceRandomColor();
            hilighter.SetSpriteColors(hilighter.baseColor);
            OriginalColor = hilighter.baseColor;
            
            stub = transform.Find("Stub");

            GameObject avatar = PlayerAvatar.FindActivePlayerAvatar();
            ropePosition = avatar.GetComponentInChildren<CharacterHangerHinge>().transform;
            
            // Distances and scale are measured at the prefab's own size; SetScale multiplies from
            // these.
            stubDistance = Vector3.Distance(transform.position, stub.position);
            originalStubDistance = stubDistance;
            originalScale = transform.localScale;
            
            // Applies the serialized starting scale; with _scale 1.5 and a stub distance of 2, the
            // stub sits 3 units away.
            SetScale(_scale);
        }
        
        private void Update()
        {
            var ropeDirection = (ropePosition.position - transform.position).normalized;
            stub.position = transform.position + ropeDirection * stubDistance;
            float angle = Mathf.Atan2(ropeDirection.y, ropeDirection.x) * Mathf.Rad2Deg;
            // Adds 90 degrees to the direction angle: with the rope straight below, Atan2 gives
            // -90, so the stub's rotation is 0.
            stub.rotation = Quaternion.Euler(0, 0, angle+ 90);
        }
        
        public System.Collections.IEnumerator BalloonDownScaling()
        {
            // This local hides the field of the same name and holds the scalar Scale, e.g. 1.0
            // shrinks to 0.85 for 0.15 seconds, then returns.
            float originalScale = Scale;
            Scale *= 0.85f;
            yield return new WaitForSeconds(0.15f);
            Scale = originalScale;
        }

        public System.Collections.IEnumerator ChangeColors(Color color, float time)
        {
            var originalColor = Color;
            Color = color;
            yield return new WaitForSeconds(time);
            Color = originalColor;
        }
        
        public void ChangeColors(Color color)
        {
            Color = color;
        }

        private void SetScale(float value)
        {
            float multiplier = value;
            
            // Stub distance and size scale together: a multiplier of 0.5 halves both, so the
            // string still meets the balloon's edge.
            stubDistance = originalStubDistance * multiplier;
            transform.localScale = originalScale * multiplier;

            _scale = value;
        }
    }
}
