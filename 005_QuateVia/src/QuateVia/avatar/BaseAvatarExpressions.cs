/*
 * Abstract base for facial expressions. Subclasses play an expression by name, with or without a
 * hold time. This class adds enum overloads that pass on the enum's name string, plus random picks
 * among happy, sad or angry faces.
 */
using Candlelight;
using UnityEngine;
using UnityEngine.Serialization;

namespace QuateVia.avatar
{
    public abstract class BaseAvatarExpressions : MonoBehaviour
    {
        public const float DEFAULT_EXPRESSION_DURATION = 1.5f;
        [SerializeField, PropertyBackingField("Happiness", typeof(RangeAttribute), -1f, 1f)]
        protected float _happiness;

        [FormerlySerializedAs("HoldExpression")]
        public bool holdExpression;

        public abstract void SetCurrentExpression(string expressionName, float holdForSeconds);
        public abstract void SetCurrentExpression(string expressionName);

        public void SetCurrentExpression(ExpressionName expression, float holdForSeconds)
        { SetCurrentExpression(expression.ToString(), holdForSeconds); }
        public void SetCurrentExpression(ExpressionName expressionName)
        { SetCurrentExpression(expressionName.ToString()); }
        /// <summary>
        /// Random.value lies in 0..1, so this picks smiley 70% of the time and laughing 30%. The
        /// sad pick is 50/50, and the angry pick is 70/30 between angry and angry2.
        /// </summary>
        public void SetRandomHappyExpression(float holdForSeconds = DEFAULT_EXPRESSION_DURATION) { SetCurrentExpression(UnityEngine.Random.value < .7f ? ExpressionName.smiley : ExpressionName.laughing, holdForSeconds); }
        public void SetRandomSadExpression(float holdForSeconds = DEFAULT_EXPRESSION_DURATION) { SetCurrentExpression(UnityEngine.Random.value < .5f ? ExpressionName.sad : ExpressionName.crying, holdForSeconds); }
        public void SetRandomAngryExpression(float holdForSeconds = DEFAULT_EXPRESSION_DURATION) { SetCurrentExpression(UnityEngine.Random.value < .7f ? ExpressionName.angry : ExpressionName.angry2, holdForSeconds); }

        public virtual float Happiness
        {
            get => _happiness;
            // Values outside the range are clamped, so 1.4 becomes 1. The serialized field carries
            // the same -1..1 range for the Inspector.
            set => _happiness = Mathf.Clamp(value, -1, 1);
        }
    }
}
