/*
 * Drives a gauge. Setting Value clamps it to minValue..maxValue, recolours the needle and fill
 * from a gradient, and writes the text. Each frame, Update eases a shown value toward Value with
 * SmoothDamp (or copies it when animate is off) and adds a small sine jitter. It maps the result
 * to 0–1 for the fill amount and the needle angle.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace QuateVia.ingame
{
    
    public class Speedometer : MonoBehaviour
    {
        [Header("Needle")]
        [SerializeField] private Transform needle = null;
        [SerializeField] private Image needleImage = null;
        [SerializeField] private Gradient needleGradient = null;
        [SerializeField] private bool colorizeNeedle = true;
        [SerializeField] [Range(0f, 360f)] private float needleArcAngle = 180f;
        [Header("Fill")]
        [SerializeField] private Image meterFill = null;
        /// <summary>
        /// Remaps the 0–1 position to a fill amount; the default straight line from (0,0) to (1,1)
        /// leaves it unchanged.
        /// </summary>
        [SerializeField] private AnimationCurve meterFillRemap = AnimationCurve.Linear(0f, 0, 1f, 1);
        /// <summary>
        /// The fill's starting alpha is kept so that recolouring from the gradient never changes
        /// its transparency.
        /// </summary>
        private float meterFillAlpha;
        [SerializeField] private bool colorizeFill = true;
        [Header("Text")]
        [SerializeField] private TMP_Text valueText = null;
        [SerializeField] private string valueTextFormat = "{0}";
        [Header("Settings")]
        public float minValue = 0f;
        public float maxValue = 1f;
        public bool animate = true;
        public bool jitter = true;
        [SerializeField] private float animatedNeedleSmooth = .1f;
        [SerializeField] private bool continuousColoring = true;

        private float _value;
        public float Value 
        {
            get => _value;
            set
            {
                _value = Mathf.Clamp(value, minValue, maxValue);

                // InverseLerp clamps its result to 0–1, so the colour matches the clamped value.
                float val01 = Mathf.InverseLerp(minValue, maxValue, value);

                Colorize(val01);
                SetTextualValue(_value);
            }
        }

        public Color NeedleColor => needleImage.color;

        private void Awake()
        {
            if (meterFill != null)
            {
                meterFillAlpha = meterFill.color.a;
            }

            Value = minValue;
            animatedValue = Value;
            // A random starting phase keeps several gauges from jittering in step.
            jitterTimer = Random.value * Mathf.PI;
        }

        private float animatedValue;
        private float animatedValueVelocity;
        private float jitterTimer = 0;

        private void Update()
        {
            float value;

            if (animate)
            {
                animatedValue = Mathf.SmoothDamp(animatedValue, Value, ref animatedValueVelocity, animatedNeedleSmooth);
                value = animatedValue;
            }
            else
            {
                value = this.Value;
                animatedValue = value;
            }

            if (jitter)
            {
                jitterTimer += Time.deltaTime * Random.value * 3f;
                // The jitter's peak is 0.333% of the range; for example, a 0–100 range swings by
                // about ±0.333. The timer advances at a random 0–3 times deltaTime.
                value += (maxValue - minValue) * Mathf.Sin((jitterTimer) * 5f) * 0.00333f;
            }

            float val01 = Mathf.InverseLerp(minValue, maxValue, value);

            if (meterFill != null)
            {
                meterFill.fillAmount = meterFillRemap.Evaluate(val01);
            }
            // Without continuousColoring, the colour only changes when Value is set, so it ignores
            // the easing and jitter.
            if (continuousColoring)
            {
                Colorize(val01);
            }

            float arc = needleArcAngle * .5f;
            float startAngle = arc;
            float endAngle = -arc;
            // Rotation runs from +arc/2 at the minimum to -arc/2 at the maximum; for example, a
            // 180° arc at val01 0.25 gives 45°.
            float rot = Mathf.Lerp(startAngle, endAngle, val01);
            needle.eulerAngles = new Vector3(0, 0, rot);
        }

        public void SetTextualValue(float value)
        {
            if (valueText != null && !string.IsNullOrEmpty(valueTextFormat))
            {
                valueText.SetText(valueTextFormat, value);
            }
        }

        private void Colorize(float t)
        {
            if (colorizeNeedle)
            {
                needleImage.color = needleGradient.Evaluate(t);
            }
            if (colorizeFill && meterFill != null)
            {
                // The fill reuses the needle gradient but keeps its own stored alpha.
                var color = needleGradient.Evaluate(t);
                color.a = meterFillAlpha;
                meterFill.color = color;
            }
        }
    }

}
