/*
 * Animates a gem reward on the map. SpawnCollectibles creates gem objects at a level position, and
 * each gem flies along a curve to a landing spot near the avatar. Landed gems hover and spin. Once
 * the avatar has moved away from where it stood, nearby gems are pulled in and picked up. Each
 * pickup advances the coin counter toward the player's real coin count, pops the fading counter
 * and plays a rising-pitch sound. A small state machine (Waiting, CollectingRewards, Finishing,
 * Deactivating) driven from Update turns the component off after the counter has hidden twice, and
 * disabling it destroys every child gem.
 */
using System.Collections.Generic;
using QuateVia.sound;
using TMPro;
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap
{
    public class CollectibleRewards : MonoBehaviour
    {
        /// <summary>
        /// Hashed once so each animator call skips the string lookup.
        /// </summary>
        private static readonly int ANIM_PARAM_VISIBLE = Animator.StringToHash("Visible");

        /// <summary>
        /// Seconds the fading counter stays visible after the last pickup; it is also the extra
        /// wait in Deactivating before the component turns itself off.
        /// </summary>
        private const float COIN_COUNTER_TIME_TO_HIDE = 2f;
        /// <summary>
        /// Caps only visualGems, the denominator of the counter and pitch ramps; every spawned gem
        /// is still created.
        /// </summary>
        private const int MAX_GEM_OBJECTS = 150;
        /// <summary>
        /// Minimum seconds between two sounds; a gap over ten times this (1 s) restarts the pitch
        /// ramp.
        /// </summary>
        private const float SOUND_SPACING = 0.1f;

        [SerializeField]
        private GameObject collectiblePrefab = null;
        [SerializeField]
        private ParticleSystem avatarEffectPrefab = null;

        private ParticleSystem avatarEffect = null;

        /// <summary>
        /// Waiting is the spawn delay, when Update does nothing. CollectingRewards simulates the
        /// gems. Finishing means every gem is taken and the counter is waiting to hide.
        /// Deactivating is a second hide period, after which the component disables itself.
        /// </summary>
        private enum State { Waiting, CollectingRewards, Finishing, Deactivating }

        [Header("Coin counter")]
        [SerializeField]
        private CoinCounterNew coinCounter = null;
        [SerializeField]
        private Transform fadingCoinCounter = null;

        private TMP_Text fadingCounterText = null;
        private Animator fadingCounterAnimator = null;

        /// <summary>
        /// Both materials come from Renderer.material, so they are per-renderer instances; Update
        /// copies the canvas group's alpha into them so the 3D gem fades with the counter UI.
        /// </summary>
        private Material fadingGemOutlineMat = null;
        private Material fadingGemMat = null;
        private static readonly int fadeParamID = Shader.PropertyToID("_Fade");

        [Header("Sounds")]
        [SerializeField]
        private SoundSet collectSounds;
        [SerializeField]
        private SoundSet landingSounds;
        /// <summary>
        /// Shared by landing and pickup sounds, so the two kinds also keep SOUND_SPACING from each
        /// other.
        /// </summary>
        private float lastSoundTime = 0f;
        /// <summary>
        /// Counts pickups, including silent ones, and is divided by visualGems to move the pitch
        /// from startPitch to endPitch.
        /// </summary>
        private int soundPitchCounter = 0;

        [SerializeField]
        private Vector3 rotationSpeed = Vector3.zero;
        [SerializeField]
        private float collectDistance = 5f;
        [SerializeField]
        private float collectPower = 3f;
        [SerializeField]
        private LayerMask terrainLayer = new LayerMask();
        [SerializeField]
        private float heightOffset = 0.5f;

        [SerializeField]
        AnimationCurve flightCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        [SerializeField]
        AnimationCurve hoverCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        [SerializeField]
        float startPitch = 1f, endPitch = 2f;

        /// <summary>
        /// Created lazily in SpawnCollectibles; an empty list there marks the start of a new batch.
        /// </summary>
        private List<Collectible> collectibles = null;

        /// <summary>
        /// Per-gem state. During flight, flightTimer counts up to flightDuration. On landing it is
        /// reset to a random value in [-1, 0], which delays hovering and pickup. After that it
        /// wraps through [0, 1) as the hover-curve phase.
        /// </summary>
        private class Collectible
        {
            public Vector3 spawnPos, landingPos;
            public float flightTimer, flightDuration, flightHeight;
            public GameObject go = null;
            /// <summary>
            /// transform sits on the flight path or landing spot and is what attraction measures;
            /// graphicsTr is child 0, which gets the hover offset and the spin.
            /// </summary>
            public Transform transform = null, graphicsTr = null;
            public TrailRenderer trails = null;
            public bool landed = false;
        }

        private int walkableMask;
        private AvatarNavigator avatarNav = null;
        /// <summary>
        /// Pickup is gated on the avatar having moved more than 0.4 units from avatarStartPos, so
        /// gems landing around a standing avatar are not swallowed at once.
        /// </summary>
        private bool avatarHasMoved = false;
        private Vector3 avatarStartPos;

        private State currentState = State.Waiting;
        private int previousPlayerMoney = 0;
        private int collectedRewards = 0;
        /// <summary>
        /// Total gems in the current batch (capped at MAX_GEM_OBJECTS), used as the denominator of
        /// the counter and pitch ramps.
        /// </summary>
        private int visualGems = 0;

        /// <summary>
        /// SmoothDamp velocity for the counter's scale; zeroed each time the counter pops to 1.333.
        /// </summary>
        private Vector3 scaleAnimVel = Vector3.zero;
        /// <summary>
        /// Counts down the counter's visible time and is refreshed on every pickup.
        /// </summary>
        private float hideTimer = 0f;

        private CanvasGroup canvasGroup = null;

        private void Awake()
        {
            // NavMesh area mask for SamplePosition: the bit of the "Walkable" area ORed with the
            // value 16.
            walkableMask = (1 << NavMesh.GetAreaFromName("Walkable")) | 16;
            // Starts disabled; SpawnCollectibles enables it.
            this.enabled = false;

            if (coinCounter != null)
            {
                coinCounter.counterType = CoinCounterNew.CounterType.Static;

                if (AdventureMapLevelSelector.HasInstance)
                {
                    // When a level selector exists, the static counter starts from the stored last
                    // coin count, so pickups can count up from there.
                    coinCounter.CoinCount = serialization.AdventureState.Instance.LastCoinCount;
                }
            }

            if (fadingCoinCounter != null)
            {
                fadingCounterAnimator = fadingCoinCounter.GetComponent<Animator>();
                fadingCounterText = fadingCoinCounter.GetComponentInChildren<TMP_Text>();

                fadingCoinCounter.gameObject.SetActive(false);  // To force Coincounter to update correctly once re-activated by moving count-up.
                UpdateFadingCounter();

                canvasGroup = fadingCoinCounter.GetComponent<CanvasGroup>();

                // The gem has an outline renderer and a child renderer; both move to the GUI
                // sorting layer, and their material instances are kept for the fade.
                Transform gemTr = fadingCoinCounter.FindTransformInChildren("Gem");
                Renderer rend = gemTr.GetComponent<Renderer>();
                rend.sortingLayerName = "GUI";
                fadingGemOutlineMat = rend.material;

                rend = gemTr.GetChild(0).GetComponent<Renderer>();
                rend.sortingLayerName = "GUI";
                fadingGemMat = rend.material;
            }
        }

        private void OnDisable()
        {
            DestroyCollectibles();
        }

        /// <summary>
        /// Gems are parented to this object, so destroying every child removes them all. The avatar
        /// effect is parented to the avatar and is not touched here.
        /// </summary>
        private void DestroyCollectibles()
        {
            if (collectibles != null)
                collectibles.Clear();

            // Destroy all clone objects
            for (int i = transform.childCount - 1; i >= 0; --i)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Aborts a reward. Disabling the component triggers OnDisable as well, and the counter
        /// jumps to the player's current coin count. The cached avatar references are dropped, so
        /// the next spawn fetches them again.
        /// </summary>
        internal void ResetCollectibles()
        {
            this.enabled = false;
            DestroyCollectibles();

            if (coinCounter != null)
            {
                coinCounter.CoinCount = player.PlayerHandler.CurrentPlayer.progress.CoinCount;
            }

            fadingCoinCounter.gameObject.SetActive(false);

            avatarNav = null;
            avatarEffect = null;
        }

        private void Update()
        {
            // Clamped to 0.1 s so a long frame cannot move gems too far in one step.
            float deltaTime = Mathf.Min(Time.deltaTime, 0.1f);

            if (currentState == State.Waiting)
            {
                // Do nothing
                return;
            }

            // The counter keeps animating in every active state except Deactivating once its timer
            // has run out.
            if (currentState != State.Deactivating || hideTimer > 0f)
            {
                // Update fading coincounter scale and alpha
                if (fadingCoinCounter != null && fadingCoinCounter.gameObject.activeSelf)
                {
                    // Unscaled time keeps the pop working when timeScale is 0. The scale eases
                    // from 1.333 back to 1 over about 0.25 s, at no more than 1 unit per second.
                    fadingCoinCounter.localScale = Vector3.SmoothDamp(fadingCoinCounter.localScale, Vector3.one, ref scaleAnimVel, 0.25f, 1f, Time.unscaledDeltaTime);

                    if (fadingGemOutlineMat != null)
                    {
                        Color c = fadingGemOutlineMat.color;
                        c.a = canvasGroup.alpha;
                        fadingGemOutlineMat.color = c;
                    }

                    if (fadingGemMat != null)
                    {
                        fadingGemMat.SetFloat(fadeParamID, canvasGroup.alpha);
                    }
                }
            }

            // avatarNav is set in SpawnCollectibles before the component is enabled.
            Vector3 playerPos = avatarNav.transform.position;
            float collectSquared = collectDistance * collectDistance;

            if (!avatarHasMoved)
            {
                Vector3 startDistance = playerPos - avatarStartPos;

                if (startDistance.sqrMagnitude > 0.4f * 0.4f)
                {
                    avatarHasMoved = true;
                }
            }

            if (currentState == State.CollectingRewards)
            {
                SimulateCollectibles(deltaTime, playerPos, collectSquared);
            }

            // The first expiry in Finishing hides the counter and starts a second 2 s countdown in
            // Deactivating. Expiry in Deactivating turns everything off. While collecting, expiry
            // only hides the counter until the next pickup.
            if (hideTimer > 0f)
            {
                hideTimer -= deltaTime;

                if (hideTimer <= 0f)
                {
                    fadingCounterAnimator.SetBool(ANIM_PARAM_VISIBLE, false);

                    if (currentState == State.Finishing)
                    {
                        currentState = State.Deactivating;
                        hideTimer = COIN_COUNTER_TIME_TO_HIDE;
                    }
                    else if (currentState == State.Deactivating)
                    {
                        this.enabled = false;

                        if (avatarEffect != null)
                        {
                            avatarEffect.gameObject.SetActive(false);
                        }

                        fadingCoinCounter.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Iterates backwards because a pickup removes index c from the list.
        /// </summary>
        private void SimulateCollectibles(float deltaTime, Vector3 avatarPos, float collectDistanceSq)
        {
            for (int c = collectibles.Count - 1; c >= 0; --c)
            {
                Collectible col = collectibles[c];

                // Skips gems still hidden by the spawn delay and gems already picked up.
                if (!col.go.activeSelf)
                {
                    continue;
                }

                // Flying
                if (!col.landed)
                {
                    // The frame that reaches flightDuration still positions the gem, at d = 1,
                    // before the landed branch takes over next frame.
                    if (col.flightTimer < col.flightDuration)
                    {
                        col.flightTimer += deltaTime;

                        float time = col.flightTimer;

                        if (time >= col.flightDuration)
                        {
                            col.landed = true;
                            // The random negative start staggers the gems, so they do not bob in
                            // sync and each one waits up to a second before it can be attracted.
                            col.flightTimer = -Random.value;

                            // At most one landing sound per 0.1 s, however many gems land
                            // together.
                            if (Time.time - lastSoundTime > 0.1)
                            {
                                SoundEngine.Instance.Play(landingSounds, 0.5f, Random.Range(0.9f, 1.1f));
                                lastSoundTime = Time.time;
                            }
                        }

                        float d = Mathf.Clamp01(time / col.flightDuration);

                        // Allow custom animation curves to be used for gem movement.
                        Vector3 pos = Vector3.Lerp(col.spawnPos, col.landingPos, d);
                        // Horizontal and base height move linearly, and flightCurve adds the arc;
                        // with a linear curve and flightHeight 1, d = 0.5 puts the gem 0.5 above
                        // the midpoint.
                        pos.y += flightCurve.Evaluate(d) * col.flightHeight;
                        col.transform.position = pos;
                    }

                    continue;
                }

                // Rolling around, waiting for "collection"
                Vector3 colPos = col.transform.position;
                // Negative values count up to 0; after that the timer wraps inside [0, 1) and
                // loops the hover curve.
                col.flightTimer += deltaTime;

                if (col.flightTimer > 1f)
                    col.flightTimer--;

                if (col.flightTimer >= 0f)
                {
                    float y = hoverCurve.Evaluate(col.flightTimer);

                    // Only the graphic child bobs, so the transform used for distance stays at the
                    // landing spot.
                    col.graphicsTr.position = colPos + new Vector3(0f, y, 0f);

                    if (col.trails != null && col.trails.enabled)
                    {
                        // Trails are turned off once the gem hovers, leaving them only on the
                        // flight.
                        col.trails.enabled = false;
                    }
                }

                col.graphicsTr.Rotate(rotationSpeed * deltaTime);

                if (avatarHasMoved && col.flightTimer >= 0f)
                {
                    AttractAndPickupCollectible(c, col, colPos, deltaTime, avatarPos, collectDistanceSq);
                }
            }
        }

        /// <summary>
        /// Inside collectDistance the gem steps toward the avatar at speed (1 - d²/r²) *
        /// collectPower. With r = 5, d = 3 and power 3 that is 0.64 * 3 = 1.92 units per second. It
        /// is taken once within 0.5 units. Both tests use the distance from before this frame's
        /// step.
        /// </summary>
        private void AttractAndPickupCollectible(int i, Collectible col, Vector3 colPos, float deltaTime, Vector3 avatarPos, float collectDistanceSq)
        {
            Vector3 dir = avatarPos - colPos;
            float magn = dir.sqrMagnitude;

            // Collect
            if (magn < collectDistanceSq)
            {
                // Move towards avatar
                float speedMul = 1f - magn / collectDistanceSq;
                col.transform.position = col.transform.position + dir.normalized * speedMul * deltaTime * collectPower;

                // Collect when close enough
                if (magn < 0.5f * 0.5f)
                {
                    col.go.SetActive(false);

                    // Removing index i is valid only because SimulateCollectibles walks the list
                    // downward.
                    collectibles.RemoveAt(i);

                    collectedRewards++;

                    if (collectibles.Count <= 0)
                    {
                        // Last one was collected; wait for the coin counter to finish
                        currentState = State.Finishing;
                    }

                    if (avatarEffect != null)
                    {
                        avatarEffect.Emit(1);
                    }

                    // Update coin counter
                    if (coinCounter != null)
                    {
                        int realMoney = player.PlayerHandler.CurrentPlayer.progress.CoinCount;
                        // The counter value is lerped from previousPlayerMoney to the real count
                        // by collected / visualGems and rounded up. With 100 → 130 and 10 gems,
                        // the third pickup shows 109. Mathf.Lerp clamps t, so extra gems beyond
                        // the cap hold at the real count.
                        int currentMoney = Mathf.CeilToInt(Mathf.Lerp(previousPlayerMoney, realMoney, (float)collectedRewards / visualGems));

                        if (currentMoney > realMoney)
                        {
                            // this should never happen
                            Debug.LogError("Something wrong with gem counting? currentMoney: " + currentMoney + " vs real: " + realMoney);

                            currentMoney = realMoney;   // to prevent silly money reading
                        }

                        if (realMoney <= previousPlayerMoney)
                        {
                            // this should never happen
                            Debug.LogError("Something wrong with gem counting? realMoney: " + realMoney + " vs previous: " + previousPlayerMoney);
                        }

                        coinCounter.CoinCount = currentMoney;
                        UpdateFadingCounter(true);
                        // Each pickup restarts the counter's visible time.
                        hideTimer = COIN_COUNTER_TIME_TO_HIDE;
                    }

                    // Play sound
                    float timeSinceLastSound = Time.time - lastSoundTime;

                    if (timeSinceLastSound > SOUND_SPACING)
                    {
                        if (timeSinceLastSound > SOUND_SPACING * 10f)
                        {
                            // Reset pitch if too slow
                            soundPitchCounter = 0;
                        }

                        // With pitch 1 → 2 and 20 gems, the tenth pickup plays at 1.5; the lerp
                        // clamps, so later pickups stay at endPitch.
                        float pitch = Mathf.Lerp(startPitch, endPitch, soundPitchCounter / (float)visualGems);

                        SoundEngine.Instance.Play(collectSounds, 1f, pitch);
                        lastSoundTime = Time.time;
                    }

                    soundPitchCounter++;
                }
            }
        }

        /// <summary>
        /// previousPlayerMoney must be the coin count before the reward was credited. If gems from
        /// an earlier call are still out, the new ones join that batch, and only visualGems grows.
        /// With a delay, a fresh batch starts in Waiting and its gems stay inactive until
        /// MakeGemsVisible.
        /// </summary>
        public void SpawnCollectibles(int previousPlayerMoney, int count, Vector3 levelPos, Vector3 avatarPos, float delay = 0f)
        {
            if (collectibles == null)
                collectibles = new List<Collectible>();

            if (collectibles.Count == 0)
            {
                collectedRewards = 0;
                visualGems = 0;
                soundPitchCounter = 0;
                this.previousPlayerMoney = previousPlayerMoney;
                currentState = (delay > 0f) ? State.Waiting : State.CollectingRewards;
            }
            else
            {
                currentState = State.CollectingRewards;
            }

            // The number of gem objects is the count scaled by the settings multiplier and rounded
            // up: 25 × 0.5 gives 13.
            int rewardCount = Mathf.CeilToInt(count * game.GameSettings.adventureMapSettings.CollectibleGemsMultiplier);

            visualGems += rewardCount;
            visualGems = Mathf.Min(MAX_GEM_OBJECTS, visualGems);

            avatarNav = AvatarNavigator.Instance;
            // Every spawn call re-arms the movement gate at the avatar's current position.
            avatarHasMoved = false;
            avatarStartPos = avatarNav.transform.position;

            // The effect is created once, parented to the avatar and placed at the prefab's
            // position as an offset, then reused across batches.
            if (avatarEffect == null && avatarEffectPrefab != null)
            {
                avatarEffect = ParticleSystem.Instantiate(avatarEffectPrefab,
                    avatarNav.transform.position + avatarEffectPrefab.transform.position,
                    avatarEffectPrefab.transform.rotation, avatarNav.transform);
            }

            if (avatarEffect != null)
            {
                avatarEffect.gameObject.SetActive(true);
            }

            for (int i = 0; i < rewardCount; ++i)
            {
                SpawnCollectible(levelPos, avatarPos, delay);
            }

            this.enabled = true;

            if (delay > 0f)
            {
                // MakeGemsVisible checks enabled, so a ResetCollectibles during the delay leaves
                // nothing to show.
                EventScheduler.Instance.ScheduleEvent(MakeGemsVisible, delay);
            }
        }

        private void MakeGemsVisible()
        {
            if (collectibles != null && this.enabled)
            {
                foreach (var col in collectibles)
                {
                    if (col.go != null)
                    {
                        col.go.SetActive(true);
                    }
                }

                currentState = State.CollectingRewards;
            }
        }

        /// <summary>
        /// Picks a random point within 6 units horizontally of avatarPos. If walkable navmesh lies
        /// within 7 units, the point snaps to it, is raised by heightOffset and jittered up to 2
        /// units horizontally. Otherwise it drops onto the terrain by raycast.
        /// </summary>
        private void SpawnCollectible(Vector3 levelPos, Vector3 avatarPos, float delay)
        {
            Vector3 offsetPos = avatarPos + Random.insideUnitSphere * 6f;
            offsetPos.y = avatarPos.y;

            NavMeshHit meshHit;

            if (NavMesh.SamplePosition(offsetPos, out meshHit, 7f, walkableMask))
            {
                offsetPos = meshHit.position + Vector3.up * heightOffset;

                Vector3 rndOffset = offsetPos + Random.insideUnitSphere * 2f;

                offsetPos.x = rndOffset.x;
                offsetPos.z = rndOffset.z;
            }
            else
            {
                offsetPos = SampleTerrain(offsetPos) + Vector3.up * heightOffset;
            }

            // Spawned at levelPos as a child of this object, which is how DestroyCollectibles
            // finds it.
            GameObject go = Instantiate(collectiblePrefab, levelPos, collectiblePrefab.transform.rotation, transform);

            Collectible col = new Collectible()
            {
                go = go,
                transform = go.transform,
                graphicsTr = go.transform.GetChild(0),
                spawnPos = levelPos,
                landingPos = offsetPos,
                flightHeight = Random.Range(0.75f, 1.5f),
                trails = go.GetComponentInChildren<TrailRenderer>()
            };

            if (delay > 0f)
            {
                go.SetActive(false);
            }

            // A random starting angle keeps the gems from spinning in phase.
            col.graphicsTr.Rotate(rotationSpeed * Random.value * 2f);
            col.graphicsTr.GetComponent<MeshRenderer>().sortingOrder = 1000;
            col.graphicsTr.GetChild(0).GetComponent<MeshRenderer>().sortingOrder = 900;

            Vector3 dist = offsetPos - levelPos;
            dist.y = 0f;

            float mag = dist.magnitude;

            // Duration is 0.5 × arc height plus horizontal distance × a random 0.05–0.1. Height 1,
            // distance 10 and factor 0.08 give 1.3 s.
            col.flightDuration = 0.5f * col.flightHeight + mag * Random.Range(0.05f, 0.1f);
            collectibles.Add(col);
        }

        /// <summary>
        /// With animate set, the counter pops: it is activated, Visible is set true to restart the
        /// fade, and the scale jumps to 1.333, which Update eases back to 1.
        /// </summary>
        private void UpdateFadingCounter(bool animate = false, bool updateText = true)
        {
            if (fadingCounterText != null && coinCounter != null)
            {
                if (updateText)
                {
                    fadingCounterText.SetText("{0}", coinCounter.CoinCount);
                }

                if (animate)
                {
                    fadingCoinCounter.gameObject.SetActive(true);  // To force Coincounter to update correctly once re-activated by moving count-up.
                    fadingCounterAnimator.SetBool(ANIM_PARAM_VISIBLE, true);    // To "ReSTART" the fade.

                    fadingCoinCounter.localScale = new Vector3(1.333f, 1.333f, 1.333f);
                    scaleAnimVel = Vector3.zero;
                }
            }
        }

        private Vector3 SampleTerrain(Vector3 pos)
        {
            RaycastHit hit;

            // Casts from 10 units above pos, down to 50 units, against terrainLayer; on a miss,
            // pos comes back unchanged.
            if (Physics.Raycast(pos + new Vector3(0, 10, 0), Vector3.down, out hit, 50f, terrainLayer))
            {
                pos = hit.point;
            }

            return pos;
        }
    }
}
