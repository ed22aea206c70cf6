/*
 * Runs the bubble round. After the level instructions, each trial spawns rising bubbles that carry
 * clones of the trial's items. Spawning runs for a timed window, and the trial ends once that
 * timer has run out and every bubble is gone. Bubbles rise because Start turns global 2D gravity
 * upward; ChangeGravity raises or lowers that speed within a fixed range as the child hits or
 * misses targets, and the trial behaviour uses the saved gravity between trials. Clicks arrive
 * through BubbleGameItemBehaviour, which calls ItemClicked: correct bubbles are burst or drawn
 * into the funnel, which drops a collected bubble, and wrong ones burst and slow the flow. Global
 * physics settings changed in Start are put back in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using QuateVia.utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.bubblegame
{
    public class BubbleGame : BaseTrialGame
    {
        //Testing, indev
        public override GameLevel GetLevelForTesting()
        {
            // Uses the stored testing level when the launch config targets this game, with a
            // 30-second level timeout. Otherwise, or if none is found, it builds a level in code
            // with five content lines, no timeout, grouped-set adaptation and a 10-second bubbling
            // window.
            GameLevel testLevel = null;
            if (LaunchConfig.Instance.gameID == GameID.BubbleGame)
            {
                testLevel = GameLevels.Instance.GetLevel("Testing:" + GameID.BubbleGame, true);
                
                if (testLevel != null)
                {
                    testLevel.settings.passSettings.levelTimeOut = 30;
                }
            }
            
            if (testLevel == null)
            {
                testLevel = new GameLevel(GameID.BubbleGame.ToString());
                
                testLevel.settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                testLevel.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
                
                testLevel.AddContentRawData("myös | möys vain niin näin");
                testLevel.AddContentRawData("l | i j");
                testLevel.AddContentRawData("a | u i o");
                testLevel.AddContentRawData("m | n l k");
                testLevel.AddContentRawData("voin | vian vain niin");
                testLevel.settings.passSettings.levelTimeOut = 0;
                
                testLevel.settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 2);
                
                testLevel.settings.adaptationSettings.minItems = 3;
                testLevel.settings.adaptationSettings.itemCountMultiplier = 1;
                
                // bubbling duration
                testLevel.moduleSettings.AddModuleParam(ModuleParams.bubblingDuration, 10f);
            }
            
            // Feedback test settings are applied to either kind of level built above.
            ApplyFeedbackTestSettings(testLevel);
            
            return testLevel;
        }
        
        /// <summary>
        /// Bounds for the upward y gravity that moves the bubbles; ChangeGravity clamps every
        /// adjustment into this range, so y always stays positive and bubbles keep rising.
        /// </summary>
        internal const float MIN_GRAVITY = 0.0981f;
        internal const float MAX_GRAVITY = 0.4f;
        
        /// <summary>
        /// Per-level options read in Start; each Template attribute names the value type, and the
        /// matching field's current value is the fallback when a level does not set the option.
        /// </summary>
        public enum ModuleParams
        {
            [Template(typeof(float))]bubblingDuration,
            [Template(typeof(bool))]repeatTargetSoundAfterWrong,
            [Template(typeof(float))]flowSpeedMultiplier,
            [Template(typeof(bool))]highlightMissedBubbles,
            [Template(typeof(bool))]allowFontChange
        }
        
        /// <summary>
        /// Seconds between spawned bubbles; ItemClicked shrinks it by 4% per correct click and
        /// restores the Start value on a wrong click.
        /// </summary>
        [Header("BubbleGame")]
        [SerializeField]
        [Range(0f, 5f)]
        private float bubbleAppearInterval = 1f;
        
        /// <summary>
        /// Chance that a non-forced spawn uses the target while fewer than
        /// MINIMUM_AVAILABLE_TARGETS targets are live; other spawns draw any trial item at random,
        /// which can still be the target.
        /// </summary>
        [SerializeField]
        [Range(0.1f, 1f)]
        private float targetProbability = 0.7f;
        
        /// <summary>
        /// Update stops spawning while this many bubbles are live.
        /// </summary>
        [SerializeField]
        [Range(3, 30)]
        private int maxBubbles = 10;
        
        public Color correctBubbleColor = Color.green;
        public Color wrongBubbleColor = Color.red;
        
        /// <summary>
        /// Spawn positions are drawn uniformly between these corners, then shifted up by the
        /// caller's offsetY.
        /// </summary>
        [SerializeField]
        private Vector2 bubbleSpawnAreaMin = -Vector2.one;
        [SerializeField]
        private Vector2 bubbleSpawnAreaMax = Vector2.one;
        /// <summary>
        /// Y line around which rising bubbles are highlighted and beyond which they leave play; see
        /// the loop at the end of Update.
        /// </summary>
        [SerializeField]
        private float topMargin = 1;

        private const int MINIMUM_AVAILABLE_TARGETS = 3;

        /// <summary>
        /// Bubbles live in the current trial; every removal path must take a bubble out of this
        /// list, because the trial only ends when it is empty.
        /// </summary>
        private List<BubbleTrialObject> bubbles = new List<BubbleTrialObject>();
        
        [Header("Fonts")]
        [SerializeField]
        private FontDef[] fonts;
        [SerializeField]
        private TMP_ColorGradient[] gradients;
        [SerializeField]
        private Gradient textColors;
        
        /// <summary>
        /// Prefab and parent for the bubble dropped after each vacuumed bubble; Start makes its
        /// layer ignore collisions with the Default layer.
        /// </summary>
        [Header("Collected bubbles")]
        [SerializeField]
        private GameObject collectedBubble;
        [SerializeField]
        private Transform collectedBubbleHolder;
        
        [System.Serializable]
        private class FontDef
        {
            public TMP_FontAsset font;
            public Material[] materials;
        }
        
        /// <summary>
        /// Default layer index and whether it already ignored the collected-bubble layer, saved so
        /// OnDestroy can restore the global setting.
        /// </summary>
        private int defaultLayer;
        private bool ignoreCollisionsDefault;
        
        /// <summary>
        /// Bodies of spawned collected bubbles; FixedUpdate pushes them down and destroys them once
        /// they fall below the screen.
        /// </summary>
        private List<Rigidbody2D> collectedBubbles = new List<Rigidbody2D>();
        
        /// <summary>
        /// Start value of bubbleAppearInterval, restored after a wrong click.
        /// </summary>
        private float defaultBubbleAppearInterval;
        private float bubblingDuration = 30;
        
        /// <summary>
        /// bubblingTimer counts down from bubblingDuration while the trial is active;
        /// newBubbleTimer counts down to the next spawn.
        /// </summary>
        private float bubblingTimer;
        private float newBubbleTimer;
        
        /// <summary>
        /// Scales every in-trial gravity change, so a value of 2 doubles both the speed-ups and the
        /// slow-downs.
        /// </summary>
        private float flowSpeedMultiplier = 1f;
        
        private bool repeatTargetSoundAfterWrong = true;
        
        public Sprite burstingBubbleSprite;
        public Sprite highlightedBubbleSprite;
        
        [Header("Funnel")]
        [SerializeField]
        private Transform funnelTransform;
        [SerializeField]
        private ParticleSystem funnelParticles;
        
        /// <summary>
        /// Running clear-out coroutine. It is kept so Update starts it only once per trial and so
        /// GenerateTrial and OnDestroy can stop it.
        /// </summary>
        private Coroutine removeBubblesRoutine;
        
        /// <summary>
        /// Global physics values captured in Start and written back in OnDestroy.
        /// </summary>
        private Vector2 defaultGravity;
        private float defaultTimeToSleep;
        
        private bool highlightMissedBubbles;
        private bool allowFontChange = true;

        /// <summary>
        /// When set, RandomizeTextAppearance leaves letter case and small caps alone; recomputed in
        /// GenerateTrial.
        /// </summary>
        private bool dontChangeCase;
		
        /// <summary>
        /// Reads module parameters before anything uses them, then starts the instructions and the
        /// trial. Physics2D gravity, timeToSleep and layer collisions are global, so their previous
        /// values are saved first. Gravity is set to MIN_GRAVITY pointing up, and that value is
        /// stored on the trial behaviour as the base for later speed-ups. The short sleep time lets
        /// resting bodies sleep sooner, after which FixedUpdate stops pushing them.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            
            bubblingDuration = GetModuleParam<float>(ModuleParams.bubblingDuration, bubblingDuration);
            repeatTargetSoundAfterWrong = GetModuleParam<bool>(ModuleParams.repeatTargetSoundAfterWrong, repeatTargetSoundAfterWrong);
            flowSpeedMultiplier = GetModuleParam<float>(ModuleParams.flowSpeedMultiplier, flowSpeedMultiplier);
            highlightMissedBubbles = GetModuleParam<bool>(ModuleParams.highlightMissedBubbles, highlightMissedBubbles);
            allowFontChange = GetModuleParam<bool>(ModuleParams.allowFontChange, allowFontChange);
            
            defaultBubbleAppearInterval = bubbleAppearInterval;
            
            PlayLevelInstructionsAndStartTrial(0.2f);
            
            defaultGravity = Physics2D.gravity;
            Physics2D.gravity = new Vector2(0, MIN_GRAVITY);
            
            (trialBehaviour as BubbleGameTrialBehaviour).LastTrialGravity = Physics2D.gravity;
            
            defaultLayer = LayerMask.NameToLayer("Default");
            defaultTimeToSleep = Physics2D.timeToSleep;
            Physics2D.timeToSleep = 0.1f;
            
            ignoreCollisionsDefault = Physics2D.GetIgnoreLayerCollision(defaultLayer, collectedBubble.layer);
            // Objects on the Default layer and collected bubbles pass through each other.
            Physics2D.IgnoreLayerCollision(defaultLayer, collectedBubble.layer, true);
            
            trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;
        }
        
        /// <summary>
        /// Stops the clear-out coroutine and restores the global physics settings changed in Start,
        /// which would otherwise stay in effect after this game is gone.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (removeBubblesRoutine != null)
            {
                StopCoroutine(removeBubblesRoutine);
                removeBubblesRoutine = null;
            }
            
            Physics2D.gravity = defaultGravity;
            Physics2D.IgnoreLayerCollision(defaultLayer, collectedBubble.layer, ignoreCollisionsDefault);
            Physics2D.timeToSleep = defaultTimeToSleep;
        }
        
        /// <summary>
        /// Only canceled trials are cleared here. RemoveBubble is told not to touch the list
        /// because removing from a List inside foreach throws, so the list is cleared once after
        /// the loop.
        /// </summary>
        private void OnTrialEnding()
        {
            if (trialResultBefore == TrialResult.Canceled || trialResult == TrialResult.Canceled)
            {
                Debug.Log("Trial canceled, removing bubbles..");
                
                foreach (BubbleTrialObject bubble in bubbles)
                {
                    RemoveBubble(bubble, false, false);
                }
                
                bubbles.Clear();
            }
        }
        
        /// <summary>
        /// Resets per-trial state: clears the bubble list, makes the first active Update spawn at
        /// once, restarts the bubbling timer, drops queued trial sounds and stops a clear-out left
        /// from the previous trial so it cannot remove the new bubbles. Bubble creation runs as a
        /// coroutine, so the items are returned before any bubble exists.
        /// </summary>
        protected internal override List<TrialItem> GenerateTrial()
        {
            var trialItems = activeTrial.Items;

            bubbles.Clear();
            
            newBubbleTimer = 0f;
            
            bubblingTimer = bubblingDuration;
            
            trialSoundEngine.ClearQueue(true);
            
            if (removeBubblesRoutine != null)
            {
                StopCoroutine(removeBubblesRoutine);
                removeBubblesRoutine = null;
            }
            
            dontChangeCase = !adaptation.levelSettings.itemSettings.allowChangeItemCase;
            
            // The check compares each item's PlainText ignoring case, so lower-case items count as
            // well.
            if (!dontChangeCase)
            {
                // It does nothing on a real level if both I and L are present in the data.
                
                bool hasLArr = trialItems.CountHowMany(i => i.PlainText.EqualsIgnoreCase("I")) > 0;
                bool hasL = trialItems.CountHowMany(i => i.PlainText.EqualsIgnoreCase("L")) > 0;
                
                dontChangeCase = hasLArr && hasL;
            }

            SetTrialInstruction();
            
            PlayTrialInstruction(0f, null, false);

            // Six starting bubbles: the first is the target in the normal spawn area, and the
            // other five are raised 1.5 units, one per frame.
            StartCoroutine(CreateInitialBubblesRoutine(6));
            
            return trialItems;
        }
        
        /// <summary>
        /// Drops the references after the base cancel, so the top-margin loop, spawn limit and end
        /// check in Update all see an empty trial.
        /// </summary>
        protected override void CancelTrial()
        {
            base.CancelTrial();
            
            bubbles.Clear();
        }

        /// <summary>
        /// Spreads creation over frames, one bubble per yield. The raised bubbles start higher so
        /// the screen is not empty at the start, while the guaranteed target starts lowest and has
        /// the longest climb.
        /// </summary>
        private IEnumerator CreateInitialBubblesRoutine(int count)
        {
            // Guarantee one visible bubble for correct trial sound
            CreateBubble(0, true);
            
            yield return null;
            
            for (int i = 0; i < count - 1; i++)
            {
                CreateBubble(1.5f);
                
                yield return null;
            }
        }

        /// <summary>
        /// While the trial is active, spawning continues until bubblingTimer reaches zero, as long
        /// as fewer than maxBubbles are live. After the timer expires and no target bubbles remain,
        /// the leftover distractors are cleared after 2 seconds, and the trial ends when the list
        /// is empty. The top-margin loop below runs every frame whatever the trial state.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            
            if (activeTrial != null && trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active)
            {
                if (bubblingTimer > 0)
                {
                    bubblingTimer -= Time.deltaTime;
                }
                
                if (bubblingTimer > 0 && bubbles.Count < maxBubbles)
                {
                    newBubbleTimer -= Time.deltaTime;

                    if (newBubbleTimer <= 0)
                    {
                        // Adding the interval instead of assigning it keeps the average rate when
                        // a frame overshoots: with interval 1 and the timer at -0.02, the next
                        // spawn comes 0.98 s later.
                        newBubbleTimer += bubbleAppearInterval;
                        
                        CreateBubble();
                    }
                }
                
                if (bubblingTimer <= 0)
                {
                    if (bubbles.CountHowMany(b => b.Item.isTarget) == 0)
                    {
                        // removeBubblesRoutine stays set until the next GenerateTrial, so the
                        // clear-out starts at most once per trial.
                        if (removeBubblesRoutine == null)
                        {
                            removeBubblesRoutine = StartCoroutine(RemoveRemainingBubblesRoutine(2));
                        }
                    }
                    
                    if (bubbles.Count <= 0)
                    {
                        trialBehaviour.EndTrial();
                        
                        print("<color=lime>ENDING TRIAL: " + trialResult + "</color>");
                    }
                }
            }

            float top = topMargin;
            
            // Iterates backwards so RemoveAt does not skip a bubble. With topMargin 1 and scale
            // 0.8, a target is highlighted once y passes 0.8 and removed once y passes about 1.27.
            // A removed target counts as missed and lowers gravity by 0.05 times
            // flowSpeedMultiplier, slowing the flow.
            for (int i = bubbles.Count - 1; i >= 0; i--)
            {
                var bubble = bubbles[i];
                var pos = bubble.transform.position;

                if (pos.y > top + 0.333f * bubble.Scale)
                {
                    if (bubble.Item.isTarget)
                    {
                        (itemBehaviour as BubbleGameItemBehaviour).MissedTargets++;
                        
                        ChangeGravity(-0.05f * flowSpeedMultiplier);
                    }
                    
                    trialItemFactory.ResetItemObject(bubble);
                    bubbles.RemoveAt(i);
                    continue;
                }
                
                // Hilighted is what ItemClicked checks: a highlighted target is burst rather than
                // drawn into the funnel.
                if (!bubble.Hilighted && pos.y > top - 0.25f * bubble.Scale && bubble.Item.isTarget)
                {
                    bubble.Mark(highlightedBubbleSprite, highlightMissedBubbles);
                }
            }
        }
        
        /// <summary>
        /// Global gravity points up for the live bubbles, so each physics step gives every awake
        /// collected bubble a small constant downward force to make it fall. Any that drop below y
        /// -1.25 are destroyed and removed, iterating backwards so RemoveAt stays correct.
        /// </summary>
        private void FixedUpdate()
        {
            // Apply add constant gravity to all collected bubbles
            for (int i = collectedBubbles.Count - 1; i >= 0; i--)
            {
                var bubble = collectedBubbles[i];
                
                if (bubble.position.y < -1.25f)
                {
                    Destroy(bubble.gameObject);
                    collectedBubbles.RemoveAt(i);
                }
                else if (!bubble.IsSleeping())
                {
                    bubble.AddForce(new Vector2(0, -0.098f));
                }
            }
        }
        
        /// <summary>
        /// With forceTarget, the trial's first target is always used. Otherwise, while fewer than
        /// three target bubbles are live, the target is chosen with probability targetProbability,
        /// and every other spawn draws uniformly from all trial items. With 0.7 and four items, a
        /// spawn is a target about 0.7 + 0.3 × 0.25 = 77.5% of the time. The item is cloned so each
        /// bubble holds its own copy.
        /// </summary>
        private void CreateBubble(float offsetY = 0, bool forceTarget = false)
        {
            TrialItem item = null;
            
            if (forceTarget)
            {
                item = activeTrial.firstTarget;
            }
            else
            {
                int activeTargets = bubbles.CountHowMany(b => b.Item.isTarget);

                if (activeTargets < MINIMUM_AVAILABLE_TARGETS && Random.value < targetProbability)
                {
                    item = activeTrial.firstTarget;
                }
                else
                {
                    item = activeTrial.Items[Random.Range(0, activeTrial.Items.Count)];
                }
            }
            
            CreateBubbleObject(item.Clone(), offsetY);
        }
        
        /// <summary>
        /// Builds the bubble from the factory, styles its text, places it at a random point with a
        /// random scale from 0.5 to 1, and registers it in bubbles. Scale later sizes the
        /// top-margin thresholds and the explosion radius.
        /// </summary>
        private void CreateBubbleObject(TrialItem item, float offsetY = 0)
        {
            BubbleTrialObject bubbleObject = trialItemFactory.CreateItem(item) as BubbleTrialObject;
            bubbleObject.GameModule = this;
            
            RandomizeTextAppearance(bubbleObject.text);
            
            Vector3 pos = new Vector3(Random.Range(bubbleSpawnAreaMin.x, bubbleSpawnAreaMax.x), Random.Range(bubbleSpawnAreaMin.y, bubbleSpawnAreaMax.y) + offsetY, 0);

            float scale = Random.Range(0.5f, 1f);
            
            bubbleObject.AppearAt(pos, scale);
            
            bubbles.Add(bubbleObject);

            // The listener is added only when absent, so an object that comes back from the
            // factory with one already attached does not report a click twice.
            if (!bubbleObject.gameObject.ExistsEventListener<MouseClickedEvent>())
            {
                bubbleObject.gameObject.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
            }
        }
        
        /// <summary>
        /// A correct burst waits 0.7 s before exploding and fading, and the object is reset only
        /// after the 0.25 s fade ends. Pass removeFromList false when the caller is iterating the
        /// list or removing the bubble itself.
        /// </summary>
        private void RemoveBubble(BubbleTrialObject bubble, bool correct, bool removeFromList = true)
        {
            float delay = correct ? 0.7f : 0f;
            
            bubble.Explode(correct, delay);
            
            FadeItem(bubble.gameObject, false, 0.25f, delay);
            ResetTrialItemAfterDelay(bubble.gameObject, delay + 0.25f);
            
            if (removeFromList)
            {
                bubbles.Remove(bubble);
            }
        }
        
        /// <summary>
        /// Sets trialAnimPlaying so the trial end animation waits until the list is emptied.
        /// Bubbles are burst from the end of the list, 0.05 s apart when more than four remain at
        /// the start and 0.1 s apart otherwise, so six bubbles take 0.3 s after the initial delay.
        /// </summary>
        private IEnumerator RemoveRemainingBubblesRoutine(float delay)
        {
            trialBehaviour.trialAnimPlaying = true;
            
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            
            var wait = new WaitForSeconds(bubbles.Count > 4 ? 0.05f : 0.1f);
            
            while (bubbles.Count > 0)
            {
                var bubble = bubbles[bubbles.Count - 1];
                
                RemoveBubble(bubble, false, false);
                
                bubbles.RemoveAt(bubbles.Count - 1);
                
                yield return wait;
            }
            
            trialBehaviour.trialAnimPlaying = false;
        }

        /// <summary>
        /// Called when a bubble reaches the funnel: it leaves the live list, its object is reset,
        /// and one collected bubble drops into the holder.
        /// </summary>
        internal void BubbleVacuumed(BubbleTrialObject bubble)
        {
            bubbles.Remove(bubble);
            
            ResetTrialItemAfterDelay(bubble.gameObject);
            
            SpawnCollectedBubble();
        }
        
        /// <summary>
        /// A correct click on a highlighted bubble bursts it; otherwise the bubble is vacuumed into
        /// the funnel and gravity rises by 0.01 times flowSpeedMultiplier. Each correct click cuts
        /// the spawn interval by 4% (1 s, 0.96 s, 0.9216 s). A wrong click restores the interval,
        /// bursts the bubble, lowers gravity by 0.05 times the multiplier, and replays the target
        /// sound after 1.5 s only when nothing is queued, so replays do not pile up.
        /// </summary>
        internal void ItemClicked(GameObject itemObject, bool correct)
        {
            HandleFeedback(itemObject, correct);
            
            BubbleTrialObject bubble = itemObject.GetComponent<BubbleTrialObject>();
            
            if (correct)
            {
                if (bubble.Hilighted)
                {
                    // clicked a hilighted bubble, remove it
                    RemoveBubble(bubble, true);
                }
                else
                {
                    // didnt mark it, so it gets sucked into the funnel instead
                    
                    bubble.VacuumToFunnel(funnelTransform.position);
                    
                    funnelParticles.Play();
                    
                    ChangeGravity(0.01f * flowSpeedMultiplier);
                }
                
                bubbleAppearInterval *= 0.96f;
            }
            else
            {
                if (repeatTargetSoundAfterWrong && trialSoundEngine.IsQueueEmpty())
                {
                    PlayTrialInstruction(1.5f, null, false);
                }
                
                bubbleAppearInterval = defaultBubbleAppearInterval;
                RemoveBubble(bubble, correct);
                
                ChangeGravity(-0.05f * flowSpeedMultiplier);
            }
        }
        
        /// <summary>
        /// Click counters and the coin reward are updated on every click; sounds, point highlights
        /// and avatar expressions follow only when the feedback settings allow them. A wrong click
        /// is also passed to RecordItemMistake.
        /// </summary>
        private void HandleFeedback(GameObject itemObject, bool correct)
        {
            if (correct)
            {
                correctAnswerClickedTimesOnTrial++;
                GiveCoinsForCoinsReward(1);
                
                if (trialBehaviour.feedback.HasCorrectTrialFeedback)
                {
                    //Play correct sound
                    if (levelSounds.correctItemSound != null)
                    {
                        SoundEngine.Instance.Play(levelSounds.correctItemSound);
                    }

                    //Highlight point
                    HighlightPoint(itemObject, true);

                    if (playerAvatar != null)
                    {
                        PlayerAvatarExpressions.SetRandomHappyExpression(1.5f);
                    }
                }
            }
            else
            {
                RecordItemMistake();
                
                wrongAnswerClickedTimesOnTrial++;
                
                if (trialBehaviour.feedback.HasWrongTrialFeedback)
                {
                    //Highlight item
                    HighlightPoint(itemObject, false, true);

                    //Play incorrect sound
                    SoundEngine.Instance.Play(levelSounds.wrongItemSound);

                    if (playerAvatar != null)
                    {
                        PlayerAvatarExpressions.SetRandomSadExpression(1.5f);
                    }
                }
            }
        }

        /// <summary>
        /// Pushes every other live bubble within 0.75 times the exploding bubble's scale away from
        /// it. Strength falls with squared distance: at half the radius the ratio is 0.25 and force
        /// is 0.75, so a scale-1 bubble gives an impulse of 1.5 × 0.75 = 1.125. A bubble exactly at
        /// the centre normalizes to a zero direction and gets no push. The DrawLine calls show the
        /// radius in the Scene view for one second.
        /// </summary>
        public void HandleBubbleExplosion(BubbleTrialObject bubble)
        {
            Vector3 pos = bubble.transform.position;
            
            const float radius = 0.75f;
            
            float realRadius = radius * bubble.Scale;
            
            float realRadiusSqr = realRadius * realRadius;
            
            Debug.DrawLine(pos + Vector3.up * realRadius, pos - Vector3.up * realRadius, Color.red, 1f);
            Debug.DrawLine(pos + Vector3.left * realRadius, pos - Vector3.left * realRadius, Color.red, 1f);
            
            foreach (var other in bubbles)
            {
                if (other == bubble)
                {
                    continue;
                }
                
                Vector2 explosionDirection = (Vector2)(other.transform.position - pos);
                float sqrMagnitude = explosionDirection.sqrMagnitude;
                
                if (sqrMagnitude > realRadiusSqr)
                {
                    continue;
                }
                
                float force = 1f - (sqrMagnitude / realRadiusSqr);
                
                explosionDirection.Normalize();
                
                other.Body.AddForce(explosionDirection * bubble.Scale * bubble.Scale * 1.5f * force, ForceMode2D.Impulse);
                
            }
        }

        private void SpawnCollectedBubble()
        {
            // Up to 0.04 units of horizontal jitter keeps stacked collected bubbles from landing
            // exactly on top of each other.
            GameObject spawnedBubble = Instantiate(collectedBubble, collectedBubbleHolder.position + new Vector3(Random.Range(-0.04f, 0.04f), 0f, 0f), Quaternion.identity, collectedBubbleHolder);
            
            collectedBubbles.Add(spawnedBubble.GetComponent<Rigidbody2D>());
        }

        /// <summary>
        /// Counts the mistake against the trial's first target, keyed by its loggingName, not
        /// against the clicked bubble; practice trials record nothing. TryGetValue leaves items at
        /// 0 for a new key, so the first mistake stores 1. BubbleGameTrialBehaviour.EndTrial
        /// compares this count with the level's limit.
        /// </summary>
        protected override void RecordItemMistake()
        {
            if (activeTrial == null)
            {
                Debug.LogError("activeTrial is null");
                return;
            }
            
            if (activeTrial.practiceTrial)
                return;

            if (activeTrial.firstTarget != null)
            {
                string mistakenItem = activeTrial.firstTarget.loggingName;

                int items;
                itemMistakes.TryGetValue(mistakenItem, out items);
                items++;
                itemMistakes[mistakenItem] = items;
            }
            else
            {
                Debug.LogWarning("No target in trial, can't record mistake!");
            }
        }

        public override bool SupportsCustomFonts()
        {
            return false;
        }

        /// <summary>
        /// Adds delta to the upward gravity and clamps the result. From 0.12, a missed target with
        /// multiplier 1 gives 0.07, which is clamped to 0.0981; from 0.395, adding 0.01 stays at
        /// 0.4. It is static because the trial behaviour calls it as well.
        /// </summary>
        internal static void ChangeGravity(float delta)
        {
            Vector2 g = Physics2D.gravity;
            
            g.y = Mathf.Clamp(g.y + delta, MIN_GRAVITY, MAX_GRAVITY);
            
            Physics2D.gravity = g;
        }
        
        /// <summary>
        /// Gives each bubble a random font, material, colouring, spacing and style. Every property
        /// is assigned on every path, including the explicit resets of spacing, style and position,
        /// so nothing carries over from earlier styling of the same text object.
        /// </summary>
        private void RandomizeTextAppearance(TMP_Text text)
        {
            FontDef fd;
            
            if (allowFontChange)
            {
                fd = fonts[Random.Range(0, fonts.Length)];
            }
            else
            {
                fd = fonts[0];
            }
            
            text.font = fd.font;
            text.fontSharedMaterial = fd.materials[Random.Range(0, fd.materials.Length)];
            
            // Random gradient or random color
            if (Random.value < 0.5f)
            {
                if (Random.value < 0.5f)
                {
                    text.colorGradientPreset = gradients[Random.Range(0, gradients.Length)];
                }
                else
                {
                    text.colorGradientPreset = null;

                    Color topColor = textColors.Evaluate(Random.value);
                    Color bottomColor = textColors.Evaluate(Random.value);
                    
                    text.colorGradient = new VertexGradient(topColor, topColor, bottomColor, bottomColor);
                }
                
                text.enableVertexGradient = true;
            }
            else
            {
                text.colorGradientPreset = null;
                text.enableVertexGradient = false;
            }
            
            text.color = textColors.Evaluate(Random.value);
            
            // character spacing
            if (Random.value < 0.333f)
            {
                text.characterSpacing = Random.Range(5f, 15f);
            }
            else
            {
                text.characterSpacing = 0;
            }
            
            var value = text.text;
            var capitalize = false;
            
            text.transform.localPosition = Vector3.zero;
            
            text.fontStyle = 0;
            
            // Random.Range with ints excludes 7, so 0 and 6 keep the plain style, 1 and 2 give
            // bold (2 in 7), and 3, 4 and 5 each come up 1 time in 7. Italic text is moved 0.0125
            // units left.
            switch (Random.Range(0, 7))
            {
                //bold
                case 1:
                case 2:
                    text.fontStyle = FontStyles.Bold;
                    break;
                
                //italic
                case 3:
                    text.fontStyle = FontStyles.Italic;
                    text.transform.localPosition = new Vector3(-0.0125f, 0, 0);
                    break;
                
                //bold italic
                case 4:
                    text.fontStyle = FontStyles.Italic | FontStyles.Bold;
                    text.transform.localPosition = new Vector3(-0.0125f, 0, 0);
                    break;
                
                //small caps
                case 5:
                    // Small caps only when case changes are allowed; otherwise this roll stays
                    // plain.
                    if (!dontChangeCase)
                    {
                        text.fontStyle = FontStyles.SmallCaps;
                        capitalize = true;
                    }
                    
                    break;
            }
            
            // Without small caps, each third goes to forced lower case, forced upper case, or
            // unchanged case, and the unchanged third is capitalized 1 time in 3, about 1 in 9
            // overall. LowerCase and UpperCase only change rendering, while capitalize rewrites
            // the text itself.
            if (!dontChangeCase)
            {
                if ((text.fontStyle & FontStyles.SmallCaps) == 0)
                {
                    switch (Random.Range(0, 3))
                    {
                        case 1:
                            text.fontStyle |= FontStyles.LowerCase;
                            break;
                        
                        case 2:
                            text.fontStyle |= FontStyles.UpperCase;
                            break;
                        
                        default:
                            if (Random.value < 0.333f)
                            {
                                capitalize = true;
                            }
                            
                            break;
                    }
                }
            
                if (capitalize)
                {
                    // Single-character items are left unchanged, even after a small caps roll.
                    if (value.Length > 1)
                    {
                        value = value.Substring(0, 1).ToUpperInvariant() + value.Substring(1);
                        text.text = value;
                    }
                }
            }
        }
    }
}
