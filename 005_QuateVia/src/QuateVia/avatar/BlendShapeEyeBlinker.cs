/*
 * Animates eye blinks by driving one blend shape weight on a set of skinned meshes. LateUpdate
 * alternates between a random open interval and a fixed-length blink whose weight follows a curve.
 * OpenEyes and CloseEyes can override both for a given number of seconds. Awake validates the
 * setup and disables the component if anything is missing, and OnEnable restarts the cycle with
 * the eyes open.
 */
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.avatar
{
    public class BlendShapeEyeBlinker : MonoBehaviour
    {
        [SerializeField]
        private float blinkIntervalMin = 0.5f;
        [SerializeField]
        private float blinkIntervalMax = 3.0f;
        [SerializeField]
        private float blinkDuration = 0.25f;
        /// <summary>
        /// Index of the blend shape to drive; the same index is used on every listed mesh.
        /// </summary>
        [SerializeField]
        private int blendShapeIndex;
        [SerializeField]
        private SkinnedMeshRenderer[] skins;
        [SerializeField]
        private ScriptableCurve blinkCurve;

        private float timer;
        private bool isBlinking;


        private void Awake() {

            // Any invalid mesh disables the component, but the loop goes on so that every problem
            // is logged.
            try
            {
                foreach(SkinnedMeshRenderer skin in skins) {
                    if(skin == null) {
                        Debug.LogError("Null skinned mesh in " + gameObject.name + "!", gameObject);
                        enabled = false;
                    }
                    else
                    { 
                        if(skin.sharedMesh == null || skin.sharedMesh.blendShapeCount < 1) {
                            Debug.LogError("Skinned mesh '" + skin.gameObject.name + "' does not have blend shapes!");
                            enabled = false;
                        }
                    }
                }
            }
            catch(System.Exception ex)
            {
                Debug.LogError("Error with blend shapes!");
                Debug.LogException(ex);
                enabled = false;
            }

            if(blinkCurve == null) {
                Debug.LogError("Blink curve is not assigned!");
                enabled = false;
            }
        }

        private void OnEnable() {
            // Each enable starts a fresh random wait before the first blink.
            timer = Random.Range(blinkIntervalMin, blinkIntervalMax);
            isBlinking = false;
            SetBlendShapes(0.0f);
        }

        /// <summary>
        /// While holdTimer is positive, holdValue replaces the blink weight and the blink timer is
        /// paused.
        /// </summary>
        private float holdTimer;
        private float holdValue;

        /// <summary>
        /// Forces eyes open for specific amount of seconds indepedently of the blinking feature.
        /// </summary>
        public void OpenEyes(float holdForSeconds) {
            holdValue = 0.0f;
            holdTimer = holdForSeconds;
        }

        /// <summary>
        /// Forces eyes closed for specific amount of seconds indepedently of the blinking feature.
        /// </summary>
        public void CloseEyes(float holdForSeconds) {
            // Weights use the 0 to 100 scale, so 100 means fully closed.
            holdValue = 100.0f;
            holdTimer = holdForSeconds;
        }

        private void SetBlendShapes(float value) {
            foreach(SkinnedMeshRenderer skin in skins) {
                if(skin != null && skin.gameObject.activeInHierarchy) {
                    skin.SetBlendShapeWeight(blendShapeIndex, value);
                }
            }
        }

        private void LateUpdate() {

            if(holdTimer > 0.0f) {
                holdTimer -= Time.deltaTime;
                SetBlendShapes(holdValue);
            }
            else {

                if(timer > 0.0f) {
                    timer -= Time.deltaTime;

                    if(timer <= 0.0f) {
                        // When the timer runs out the state flips. An open wait gets a new random
                        // length between the min and max, and a blink lasts blinkDuration.
                        isBlinking = !isBlinking;
                        if(isBlinking) {
                            timer = blinkDuration;
                        }
                        else {
                            timer = Random.Range(blinkIntervalMin, blinkIntervalMax);
                        }
                    }
                }

                if(isBlinking) {
                    // Progress through the blink runs from 0 to 1. With blinkDuration 0.25 and 0.1
                    // s left, val is 1 − 0.4 = 0.6, and the curve value at that point is scaled to
                    // 0 to 100.
                    float val = 1.0f - Mathf.Clamp01(timer / blinkDuration);
                    SetBlendShapes(blinkCurve.Evaluate(val) * 100.0f);
                }
                else {
                    SetBlendShapes(0.0f);
                }
            }
        }
    }
}
