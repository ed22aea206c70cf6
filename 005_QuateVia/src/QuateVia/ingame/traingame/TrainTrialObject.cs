/*
 * Animates one cart as it moves: wheel spin and a slight sway tied to its x position, plus either
 * a steady pulse after a correct mark or a 1 second swing after a wrong one. MarkAnswer picks the
 * effect, and ResetTrialObject clears the marks when the cart goes back to the pool.
 */
using QuateVia.game;
using UnityEngine;

namespace QuateVia.ingame.traingame
{
    public class TrainTrialObject : SimpleTrialObject
    {
        [Header("Train Trial Object")]
        [SerializeField]
        private GameObject correctMarker;
        [SerializeField]
        private GameObject wrongMarker;
        [SerializeField]
        private ScriptableCurve swingAnimCurve;
        [SerializeField]
        private Transform[] wheels;

        public bool Marked { get; set; }

        public float WheelRotation { get; set; }

        public bool Pulsing { get; set; }

        public bool IsShortCart
        {
            set
            {
                swayPhaseMul = value ? 1f : 0.85f;
            }
        }

        private float time;

        private bool wrongAnswerAnim;

        private float swayPhaseMul;

        /// <summary>
        /// Takes the distance moved this frame. Wheels turn 50 degrees per unit of distance and are
        /// kept under 360 by one subtraction.
        /// </summary>
        public void AnimateTrainCart(float trainSpeed)
        {
            WheelRotation += 50f * trainSpeed;
            if (WheelRotation > 360f)
            {
                WheelRotation -= 360f;
            }

            foreach (var wheelTransform in wheels)
            {
                wheelTransform.eulerAngles = new Vector3(0f, 0f, WheelRotation);
            }

            // Sway is at most 1 degree around x and depends on position, so carts at different x
            // sway out of phase; the multiplier is 1 for short carts and 0.85 for long ones.
            transform.localEulerAngles = new Vector3(Mathf.Sin((transform.position.x + 100f) * swayPhaseMul) * 1f, 0f, 0f);

            if (Pulsing)
            {
                // Pulse is ±2.5% scale at 10 radians per second, one beat about every 0.63
                // seconds.
                time += Time.deltaTime * 10f;
                float scale = 1f + Mathf.Sin(time) * 0.025f;
                transform.localScale = new Vector3(scale, scale, scale);
            }
            else if (wrongAnswerAnim)
            {
                // For 1 second the wrong swing overrides the sway with 5 times the curve value,
                // then the rotation snaps back to none.
                time += Time.deltaTime;
                if (time >= 1f)
                {
                    wrongAnswerAnim = false;
                    transform.localRotation = Quaternion.identity;
                }
                else
                {
                    transform.localEulerAngles = new Vector3(swingAnimCurve.Evaluate(time) * 5f, 0f, 0f);
                }
            }
        }

        public void MarkAnswer(bool correct)
        {
            Marked = true;
            correctMarker.SetActive(correct);
            wrongMarker.SetActive(!correct);
            Pulsing = correct;
            if (!correct)
            {
                time = 0f;
                wrongAnswerAnim = true;
            }
        }

        public override void ResetTrialObject()
        {
            base.ResetTrialObject();

            correctMarker.SetActive(false);
            wrongMarker.SetActive(false);

            Marked = false;
            Pulsing = false;
            wrongAnswerAnim = false;
            time = 0f;
        }
    }
}
