/*
 * Drives one answer stone in the climbing game: it picks a sprite variant, grows in, and either
 * shrinks away on a correct answer or cracks into two physics-driven pieces on a wrong one. Scale
 * animations run through GoKitLite, and the last tween id is kept so OnDestroy and
 * ResetTrialObject can stop it. WrongAnswer sets Falling at once but does the visual break on a
 * short scheduled delay. GetFallingPiecesY lets the owning game follow the pieces.
 * ResetTrialObject puts the pieces back, hidden, so the same object can be reused for another
 * trial.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using Prime31.GoKitLite;
using QuateVia.sound;

namespace QuateVia.ingame.climbinggame
{
    /// <summary>
    /// Object for climbing game.
    /// </summary>
    public class ClimbTrialObject : SpriteTrialObject
    {

        /// <summary>
        /// The ClimbingGame requires several graphical variants for its "rock" objects.
        /// We have chosen to cover this by assigning an array of structs here, so that
        /// each element has the normal, hover, pressed and cracked sprites.
        /// </summary>
        [System.Serializable]
        public struct StoneGraphics
        {
            public Sprite normal, hover, pressed;
            public Sprite cracked1, cracked2;
        }


        [Header("ClimbTrialObject")]
        public StoneGraphics[] graphics;

        // Game module that owns this object.
        public ClimbingGame GameModule { get; set; }

        // When answered incorrectly, we play falling sound for a while, but do not de-initialize.
        public bool Falling { get; private set; }

        [SerializeField] private SpriteRenderer crackedPart1, crackedPart2;
        [SerializeField] private ParticleSystem breakEffect;

        private SpriteItemHighlighter hilighter;

        // Reference id for scaling tween. Used to cancel tweens if object is destroyed.
        private int scaleTweenID;

        protected override void Awake()
        {
            base.Awake();
            hilighter = GetComponent<SpriteItemHighlighter>();

            // Make sure destructed parts of stone are not visible on the initial stone.
            crackedPart1.gameObject.SetActive(false);
            crackedPart2.gameObject.SetActive(false);

        }

        private void OnDestroy()
        {
            StopTweens();
        }

        /// <summary>
        /// An id of 0 means no tween is tracked. The HasInstance check keeps this from reaching
        /// GoKitLite when no instance exists, which matters because it also runs from OnDestroy.
        /// </summary>
        private void StopTweens()
        {
            if (GoKitLite.HasInstance && scaleTweenID != 0)
            {
                GoKitLite.instance.stopTween(scaleTweenID, false);
                scaleTweenID = 0;
            }
        }

        public void AppearAnimation(float duration)
        {
            // Scale is forced to one first, so scaleFrom always animates from near zero up to full
            // size even if an earlier shrink left the stone tiny. Back.EaseOut overshoots slightly
            // before settling.
            transform.localScale = Vector3.one;

            // Reverse of disappearing: appears from nothing, with a squashing/stretching animation.
            GoKitLite.Tween t = GoKitLite.instance.scaleFrom(
                transform, duration, new Vector3(0.001f, 0.001f, 0.001f)
                , false);
            t.setEaseFunction(GoKitLiteEasing.Back.EaseOut);
            scaleTweenID = t.getId();
        }

        public void SetGraphicsVariant(int g)
        {

            // The modulo wraps any non-negative index into the array; for example g=5 with 3
            // variants uses variant 2.
            StoneGraphics gr = graphics[g % graphics.Length];
            hilighter.baseSprite = gr.normal;
            hilighter.highlightSprite = gr.hover;
            hilighter.pressedSprite = gr.pressed;
            hilighter.disabledSprite = gr.normal;

            // Also assign base sprite for "BackSprite"
            BackSprite = gr.normal;

            // Initialise the invisible cracked pieces for falling animation as well.
            crackedPart1.sprite = gr.cracked1;
            crackedPart2.sprite = gr.cracked2;


            // Roughly half the stones are mirrored. The stone and both pieces are toggled together
            // rather than set, so they always stay mirrored alike.
            if (UnityEngine.Random.value < 0.5f)
            {
                m_backSpriteRenderer.flipX = !m_backSpriteRenderer.flipX;
                crackedPart1.flipX = !crackedPart1.flipX;
                crackedPart2.flipX = !crackedPart2.flipX;
            }
        }

        public void CorrectAnswer()
        {
            // Scale the object to zero size.
            GoKitLite.Tween t = GoKitLite.instance.scaleTo(
                transform, 1f, new Vector3(0.001f, 0.001f, 0.001f)
                , false);
            t.setEaseFunction(GoKitLiteEasing.Back.EaseIn);
            scaleTweenID = t.getId();
        }

        public void WrongAnswer()
        {
            // Break the stone apart

            Falling = true;

            // Falling is already true during the 0.1-second delay. Only after it do the pieces
            // appear, the whole stone and its text hide, and the effect and a randomly pitched
            // breaking sound play.
            EventScheduler.Instance.ScheduleEvent(()=> { 

                // Become visible
                crackedPart1.gameObject.SetActive(true);
                crackedPart2.gameObject.SetActive(true);

                // Hide main rock
                m_backSpriteRenderer.enabled = false;
                hilighter.enabled = false;
                TextEnabled = false;

                // Play destruct effect
                breakEffect.gameObject.SetActive(true);
                breakEffect.Play();
                SoundEngine.Instance.Play(GameModule.rockBreakingSounds, 1, UnityEngine.Random.Range(0.8f, 1.1f));

                // Which piece counts as front depends on the mirroring. The front piece gets a
                // leftward impulse (x between -2 and -1) and positive torque, while the other gets
                // a rightward one (1 to 2) and negative torque, so the pieces fly apart.
                SpriteRenderer front =  m_backSpriteRenderer.flipX ? crackedPart1 : crackedPart2;
                SpriteRenderer behind = m_backSpriteRenderer.flipX ? crackedPart2 : crackedPart1;

                var frontRb = front.GetComponent<Rigidbody2D>();
                var behindRb = behind.GetComponent<Rigidbody2D>();

                // Push the pieces apart in opposite directions.
                frontRb.AddForceAtPosition(new Vector2(UnityEngine.Random.Range(-2f, -1f), UnityEngine.Random.Range(-1f, 1f)), front.transform.position+new Vector3(-0.1f, UnityEngine.Random.Range(-0.2f, 0.2f)), ForceMode2D.Impulse);
                behindRb.AddForceAtPosition(new Vector2(UnityEngine.Random.Range(1f, 2f), UnityEngine.Random.Range(-1f, 1f)), behind.transform.position+new Vector3(0.1f, UnityEngine.Random.Range(-0.2f, 0.2f)), ForceMode2D.Impulse);

                // rotational force
                frontRb.AddTorque(UnityEngine.Random.value * 3, ForceMode2D.Impulse);
                behindRb.AddTorque(UnityEngine.Random.value * -3, ForceMode2D.Impulse);



            }, 0.1f);

        }

        /// <summary>
        /// Returns the world y of whichever piece is higher, so the value only drops once both
        /// pieces have fallen below it.
        /// </summary>
        public float GetFallingPiecesY()
        {
            float y = float.MinValue;
            if (crackedPart1.transform.position.y > y) y = crackedPart1.transform.position.y;
            if (crackedPart2.transform.position.y > y) y = crackedPart2.transform.position.y;
            return y;
        }

        public override void ResetTrialObject()
        {
            base.ResetTrialObject();

            // Hide pieces again
            crackedPart1.gameObject.SetActive(false);
            crackedPart2.gameObject.SetActive(false);
            // Physics moved and rotated the pieces during a fall, so their local position and
            // rotation are restored here to put them back inside the stone for reuse.
            crackedPart1.transform.localPosition = Vector3.zero;
            crackedPart1.transform.localRotation = Quaternion.identity;
            crackedPart2.transform.localPosition = Vector3.zero;
            crackedPart2.transform.localRotation = Quaternion.identity;
            var rb1 = crackedPart1.GetComponent<Rigidbody2D>();
            rb1.velocity = Vector2.zero;
            rb1.angularVelocity = 0f;
            var rb2 = crackedPart2.GetComponent<Rigidbody2D>();
            rb2.velocity = Vector2.zero;
            rb2.angularVelocity = 0f;
            breakEffect.gameObject.SetActive(false);
            Falling = false;
            // Stops any pending appear or shrink tween left over from the previous trial.
            StopTweens();
        }
    }
}
