/*
 * Asset that lists named facial expressions, each as a set of blend shape weights from 0 to 1.
 * Callers pick an expression by name or at random and get a full weight array filled from it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.avatar
{
    [CreateAssetMenu(menuName = "Avatar/Avatar expressions data")]
    public class AvatarExpressionsData : ScriptableObject
    {
        

        [System.Serializable]
        public struct BlendShapeValue
        {
            public BlendShape shape;
            [Range(0.0f, 1.0f)]
            public float value;
        }

        [System.Serializable]
        public struct ExpressionData
        {
            public string expression;
            public List<BlendShapeValue> shapeValues;
        }

        public List<ExpressionData> expressions;

        internal string GetRandomExpressionName()
        {
            // Requires at least one expression. Random.Range with integer bounds excludes the
            // upper bound, so every index it returns is valid.
            int randIndex = Random.Range(0, expressions.Count);
            return expressions[randIndex].expression;
        }

        /// <summary>
        /// Resets every slot to 0 first, so shapes the expression does not name end up neutral. An
        /// empty or null name returns true with all weights at zero. The first expression whose
        /// name matches ignoring case wins, and the method returns false when none matches.
        /// </summary>
        internal bool GetBlendShapeValues(string expressionName, ref float[] targetShapeValues, bool needToExist = true)
        {
            for(int i = 0; i < targetShapeValues.Length; ++i)
            {
                targetShapeValues[i] = 0.0f;
            }

            if(string.IsNullOrEmpty(expressionName))
                return true;

            foreach(ExpressionData expData in expressions)
            {
                if(expData.expression.EqualsIgnoreCase(expressionName))
                {
                    if(expData.shapeValues != null && expData.shapeValues.Count > 0)
                    {
                        foreach(BlendShapeValue val in expData.shapeValues)
                        {
                            // The slot is the enum value minus one, so a shape with value 1 writes
                            // slot 0.
                            targetShapeValues[(int)val.shape - 1] = val.value;
                        }
                    }

                    return true;
                }
            }

            if(needToExist)
            {
                Debug.LogWarning("Didn't find avatar expression named '" + expressionName + "'..");
            }

            return false;
        }
    }
}
