/*
 * Moves a small helper object toward a target that the active trial behaviour chooses, and adds a
 * looping hover offset and a side-to-side tilt on top of that motion. When it is enabled, it looks
 * up the module's trial and item behaviours and subscribes to trial start, trial end and item
 * selection. It then starts a coroutine that asks the trial behaviour for a target every half
 * second until it gets one. When a trial ends, the search stops and the target is cleared. When an
 * item is selected, the current target is dropped and a new search starts. If the target goes
 * away, its last position is kept, so the object drifts to where the target was instead of
 * jumping. Expire shrinks the object with a tween and then destroys it, leaving its burst effect
 * to play on its own.
 */
using UnityEngine;
using System.Collections;
using Prime31.GoKitLite;

namespace QuateVia.ingame
{
    /// <summary>
    /// Wisp flies around the scene with randomish patterns, but tries to follow a target. 
    /// </summary>
    public class Wisp : MonoBehaviour
    {

        /// <summary>
        /// Radius range for the hover offset. FindTargetAnswer replaces both values with the ones
        /// from each target it finds.
        /// </summary>
        public float hoverMinDistance = 0.05f;
        public float hoverMaxDistance = 0.2f;

        /// <summary>
        /// hoverSpeed is the upper bound for the per-axis speeds chosen in Awake. followSpeed is
        /// the share of the remaining offset covered per second.
        /// </summary>
        public float hoverSpeed = 5f;
        public float followSpeed = 1f;
        /// <summary>
        /// Upper limit on the length of the step vector used in Update, so a distant target is
        /// approached at a capped speed.
        /// </summary>
        public float maxDistance = 1.25f;

        public int maxStars = 5;
        public GameObject starPrefab;
        /// <summary>
        /// Stays null when no starPrefab is assigned, because stars are only created in Awake when
        /// the prefab is set.
        /// </summary>
        GameObject[] stars;
        public GameObject starBurstEffect;
        GameObject burst;

        float hoverDistance;
        float hoverSpeedX;
        float hoverSpeedY;

        float hoverCounterX;
        float hoverCounterY;
        float swayCounter;

        int activeStars;
        public int ActiveStars
        {
            get { return activeStars; }
            set
            {
                // The value is clamped to the number of stars, and the first activeStars stars are
                // shown. For example, with 5 stars a value of 7 becomes 5 and shows all of them,
                // and a value of 2 shows only stars 0 and 1.
                activeStars = Mathf.Clamp(value, 0, stars.Length);
                for (int i = 0; i < stars.Length; ++i)
                {
                    stars[i].SetActive(i < activeStars);
                }
            }
        }

        const float TARGET_SEARCH_INTERVAL = 0.5f;
        /// <summary>
        /// A single cached wait object is reused for every polling step of TryToFindTargetAnswer.
        /// </summary>
        WaitForSeconds wait = new WaitForSeconds(TARGET_SEARCH_INTERVAL);
        public WispTarget target;
        public Vector3 targetOffset = new Vector3();
        bool searchingForTarget;

        /// <summary>
        /// Writing this only steers the object while no target is set. Otherwise Update overwrites
        /// lastTargetPos with the target's position every frame.
        /// </summary>
        public Vector3 TargetPosOverride
        {
            get { return lastTargetPos; }
            set { lastTargetPos = value; }
        }
        Vector3 lastTargetPos;

        bool isExpiring;
        int expireTweenId = -1;

        Transform _transform;
        BaseTrialBehaviour trialBehaviour;
        BaseItemBehaviour itemBehaviour;

        void Awake()
        {
            _transform = transform;
            lastTargetPos = _transform.position;
            // The speeds, directions and start phases are randomized per instance, so each one
            // traces its own hover loop. Each axis speed falls between half of hoverSpeed and all
            // of it, with a random sign.
            hoverDistance = Random.Range(hoverMinDistance, hoverMaxDistance);
            hoverSpeedX = Random.Range(hoverSpeed * 0.5f, hoverSpeed);
            hoverSpeedY = Random.Range(hoverSpeed * 0.5f, hoverSpeed);
            if (Random.value < 0.5f) hoverSpeedX = -hoverSpeedX;
            if (Random.value < 0.5f) hoverSpeedY = -hoverSpeedY;
            hoverCounterX = Random.value;
            hoverCounterY = Random.value;

            if (starPrefab != null)
            {
                stars = new GameObject[maxStars];
                for (int i = 0; i < maxStars; ++i)
                {
                    stars[i] = Instantiate(starPrefab, _transform.position, Quaternion.identity);
                    stars[i].transform.parent = _transform;
                    stars[i].layer = gameObject.layer;
                }
                // Goes through the setter, so every created star starts out active.
                ActiveStars = maxStars;
            }
        }

        void OnEnable()
        {
            if (starBurstEffect != null)
            {
                // The burst is placed at the offset point and parented with its world position
                // kept. It is stored so Expire can detach it and play it again.
                burst = Instantiate(starBurstEffect, _transform.position + targetOffset, Quaternion.identity);
                burst.transform.SetParent(_transform, true);
                burst.layer = gameObject.layer;
                burst.GetComponent<ParticleSystem>().Play();
            }
            // The lookups may still fail here. The coroutine calls FindBehaviourComponents again
            // on every attempt until both behaviours are found.
            FindBehaviourComponents();
            StartCoroutine(TryToFindTargetAnswer());
        }

        void FindBehaviourComponents()
        {
            // Init references if null - the base modules are not initialized immediately
            if (trialBehaviour == null)
            {
                // Events are subscribed only when a component is found. After that the field stays
                // set, so later calls do not subscribe a second time.
                trialBehaviour = GameModule.FindModule().GetComponent<BaseTrialBehaviour>();
                if (trialBehaviour != null)
                {
                    trialBehaviour.trialEvents.TrialActiveEvent += TrialStarted;
                    trialBehaviour.trialEvents.TrialEndingEvent += TrialEnd;
                }
            }
            if (itemBehaviour == null)
            {
                itemBehaviour = GameModule.FindModule().GetComponent<BaseItemBehaviour>();
                if (itemBehaviour != null)
                {
                    itemBehaviour.itemEvents.ItemSelectedEvent += ItemSelected;
                }
            }
        }

        void ItemSelected(BaseTrialObject trialObject, bool correct)
        {
            UpdateWispTarget();
        }

        /// <summary>
        /// Makes the Wisp look for a new target.
        /// </summary>
        public void UpdateWispTarget()
        {
            // The old target's position is kept as the fallback. A new search starts only if none
            // is running, so two polling coroutines never run side by side.
            ResetTarget();
            if (!searchingForTarget)
                StartCoroutine(TryToFindTargetAnswer());
        }

        void OnDisable()
        {
            // Components are found when enabled. When disabled, remove the same listeners.
            if (trialBehaviour)
            {
                trialBehaviour.trialEvents.TrialActiveEvent -= TrialStarted;
                trialBehaviour.trialEvents.TrialEndingEvent -= TrialEnd;
            }
            if (itemBehaviour)
            {
                itemBehaviour.itemEvents.ItemSelectedEvent -= ItemSelected;
            }
        }

        public void TrialStarted()
        {
            if (!searchingForTarget)
                StartCoroutine(TryToFindTargetAnswer());
        }

        public void TrialEnd()
        {
            // Stopping all coroutines ends the search. The flag must be reset as well, or the next
            // TrialStarted or UpdateWispTarget would think a search is still running and start
            // nothing.
            StopAllCoroutines();
            searchingForTarget = false;
            ResetTarget();
        }

        /// <summary>
        /// Resets the target. Called from the target when it's disabled.
        /// </summary>
        public void ResetTarget()
        {
            if (target)
            {
                // Keeps the object heading toward where the target last was, rather than toward an
                // older position.
                lastTargetPos = target.transform.position;
            }
            target = null;
        }

        /// <summary>
        /// Slowly shrink Wisp to zero size and remove it from the scene.
        /// </summary>
        public void Expire()
        {
            // Later calls are ignored, so only one shrink tween and one destroy ever happen.
            if (isExpiring) return;
            isExpiring = true;
            ResetTarget();
            // Scales toward 0.1 on every axis after a 0.25 second delay, with a back ease-in. The
            // completion handler hides the object and destroys it shortly after.
            var tween = GoKitLite.instance.scaleTo(_transform, 1, new Vector3(0.1f, 0.1f, 0.1f));
            tween.setDelay(0.25f).setEaseFunction(GoKitLiteEasing.Back.EaseIn);
            tween.setCompletionHandler(t =>
            {
                gameObject.SetActive(false);
                // The burst is detached before the object is destroyed, so it outlives it. It
                // plays once more and is removed 1.75 seconds later.
                burst.transform.parent = null;
                burst.GetComponent<ParticleSystem>().Play();
                Destroy(burst, 1.75f);
                Destroy(gameObject, 0.1f);
            });
            expireTweenId = tween.getId();
        }

        void OnDestroy()
        {
            // Stops a pending expire tween, so its completion handler does not run on a destroyed
            // object. This is skipped while the game is exiting or when no GoKitLite instance
            // exists.
            if (!Game.Exited && GoKitLite.HasInstance)
                GoKitLite.instance.stopTween(expireTweenId, true);
        }

        IEnumerator TryToFindTargetAnswer(float delay = 0)
        {
            searchingForTarget = true;
            // The first attempt always waits one frame. After that, a failed attempt waits
            // TARGET_SEARCH_INTERVAL before trying again.
            yield return null;

            while (searchingForTarget)
            {
                if (FindTargetAnswer())
                {
                    searchingForTarget = false;
                }
                else
                {
                    yield return wait;
                }
            }
        }

        /// <summary>
        /// Finds the current target for Wisp.
        /// </summary>
        bool FindTargetAnswer()
        {
            // An expiring object ends the search with no target, which leaves it moving toward
            // lastTargetPos.
            if (isExpiring)
            {
                target = null;
                return true;
            }

            if (trialBehaviour == null || itemBehaviour == null)
                FindBehaviourComponents();
            if (trialBehaviour == null || itemBehaviour == null)
                return false;

            // The trial behaviour decides what to follow. A found target also supplies its own
            // hover range and position offset, and a new hover radius is drawn from that range.
            target = trialBehaviour.GetWispTarget();

            if (target != null)
            {
                hoverMaxDistance = target.wispHoverMaxDistance;
                hoverMinDistance = target.wispHoverMinDistance;
                hoverDistance = Random.Range(hoverMinDistance, hoverMaxDistance);
                targetOffset = target.positionOffset;
                return true;
            }
            return false;
        }

        void Update()
        {
            // An inactive target is dropped and this frame's movement is skipped. From the next
            // frame on, the object moves toward the target's saved position.
            if (target && !target.gameObject.activeSelf)
            {
                ResetTarget();
                return;
            }

            Vector3 targetPos = target ? target.transform.position : lastTargetPos;
            lastTargetPos = targetPos;

            targetPos += targetOffset;

            Vector3 pos = _transform.position;
            // Cosine and sine with separately advancing counters give a looping path of radius
            // hoverDistance around the followed point. The path turns into an ellipse-like curve
            // whenever the two speeds differ.
            float hoverX = hoverDistance * Mathf.Cos(hoverCounterX);
            float hoverY = hoverDistance * Mathf.Sin(hoverCounterY);
            hoverCounterX += Time.deltaTime * hoverSpeedX;
            hoverCounterY += Time.deltaTime * hoverSpeedY;
            targetPos.x += hoverX;
            targetPos.y += hoverY;
            Vector3 toTarget = (targetPos - pos);
            // Example with followSpeed 1 and maxDistance 1.25 at 60 fps. A point 3 units away is
            // clamped to 1.25, so the step is about 0.021. A point 0.5 away gives a step of about
            // 0.0083, so the object slows down as it gets close.
            if (toTarget.sqrMagnitude > maxDistance * maxDistance)
            {
                toTarget = toTarget.normalized * maxDistance;
            }
            _transform.position = pos + toTarget * followSpeed * Time.deltaTime;
            swayCounter += Time.deltaTime*2.5f;
            // Tilts up to 30 degrees either way around Z, repeating about every 2.5 seconds (2π /
            // 2.5).
            _transform.localEulerAngles = new Vector3(0, 0, Mathf.Sin(swayCounter) * 30);
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.cyan;
            // Marks the followed point, without the hover offset, in the editor.
            Gizmos.DrawWireSphere(lastTargetPos + targetOffset, 0.075f);
        }
    }
}
