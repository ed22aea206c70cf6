/*
 * Runs one train trial: GenerateTrial lays out an engine and a row of pooled carts from the trial
 * items, Update scrolls them toward -x each frame and recycles the lead cart to the back with the
 * next item from a shuffled queue, and ItemClicked, called from the item behaviour, moves a fill
 * counter up or down across the marker row. Train speed grows with each counted correct answer. An
 * unmarked target that scrolls past itemCutoffPoint is handled as a wrong click. The trial ends
 * once correctAnswersRequired markers are filled, after which the train speeds off until its last
 * cart is gone.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using Prime31.GoKitLite;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.traingame
{
    public class TrainGame : BaseTrialGame
    {
        private const float GATE_ANIM_DURATION = 2f;

        [Header("TrainGame")]
        [SerializeField]
        private Transform trainWrapper;
        [SerializeField]
        private GameObject trainEngine;
        [SerializeField]
        private Transform[] trainWheels;
        [SerializeField]
        private ParticleSystem trainSmokeParticles;

        [SerializeField]
        private Vector3 cameraStartPos = Vector3.zero;

        [Space]
        [SerializeField]
        private Transform gateBeamFront;
        [SerializeField]
        private Transform gateBeamBack;

        [SerializeField]
        private AudioClip trainIncomingSound;

        [SerializeField]
        private Transform sunLight;
        [SerializeField]
        private Transform trainLight;

        [Space]
        [SerializeField]
        private float itemCutoffPoint;
        [SerializeField]
        private float trainSpeed = 1f;
        /// <summary>
        /// Added once per counted correct answer, e.g. base 1 and 0.1 with 3 filled markers gives
        /// 1.3 units per second; wrong answers lower the count, so the speed drops too.
        /// </summary>
        [SerializeField]
        private float trainSpeedUpPerAnswer = 0.1f;
        [SerializeField]
        private float trainStartX;
        /// <summary>
        /// Speed saved in Start, since the ending animation raises trainSpeed and GenerateTrial
        /// restores it from here.
        /// </summary>
        private float originalTrainSpeed;

        /// <summary>
        /// Carts ordered front to back: index 0 is the lead cart, and the last entry sets where a
        /// recycled cart is placed.
        /// </summary>
        private List<TrainTrialObject> train = new List<TrainTrialObject>();

        private TrainGameItemFactory trainFactory;

        [Space]
        [SerializeField]
        private GameObject correctAnswerMarkerModel;
        [SerializeField]
        private Sprite filledSprite;
        [SerializeField]
        private Sprite emptySprite;
        [SerializeField]
        private Transform correctAnswerMarkersLayout;

        /// <summary>
        /// Width of one cart along x for the current cart size; carts are spaced at 95% of it, so
        /// neighbours overlap slightly.
        /// </summary>
        private float cartLength;
        private float trainEngineLength;

        public enum ModuleParams
        {
            [Template(typeof(int))]
            correctAnswersRequired,
            [Template(typeof(bool))]
            repeatTargetSoundAfterWrong
        }

        /// <summary>
        /// Defaults used when the level gives no module parameter; the marker row is built for this
        /// count once in Start.
        /// </summary>
        private int correctAnswersRequired = 5;
        private bool repeatTargetSoundAfterWrong = true;
        /// <summary>
        /// Number of filled markers: starts at 0 each trial, never goes below 0, and doubles as the
        /// marker child index.
        /// </summary>
        private int correctAnswersInTrial;

        private List<TrialItem> itemQueue = new List<TrialItem>();

        /// <summary>
        /// Seconds left during which the whole train stands still after a missed target.
        /// </summary>
        private float wrongAnswerPause;

        /// <summary>
        /// Set when a target scrolled past unclicked, so the following wrong-answer handling
        /// replays the target sound without delay; cleared at the end of every ItemClicked.
        /// </summary>
        private bool targetWasMissed;
        
        /// <summary>
        /// Uses the named testing level in the train game test mode, otherwise builds a
        /// pseudo-random level with one of two fixed content sets chosen at 50% chance.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = null;
            if (LaunchConfig.Instance.gameID == GameID.Test_TrainGame)
            {
                level = GameLevels.Instance.GetLevel("Testing:TrainGame", true);
            }
            if (level == null)
            {
                level = new GameLevel("TrainGame");
                level.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
                if (Random.value < 0.5f)
                {
                    level.AddContentRawData("A");
                    level.AddContentRawData("E");
                    level.AddContentRawData("I");
                    level.AddContentRawData("U");
                }
                else
                {
                    level.AddContentRawData("mato");
                    level.AddContentRawData("susi");
                    level.AddContentRawData("aasi");
                }
            }
            ApplyFeedbackTestSettings(level);
            return level;
        }

        protected override void Start()
        {
            base.Start();

            // Module parameters must be read before the marker row below is built, because its
            // size comes from correctAnswersRequired.
            correctAnswersRequired   = GetModuleParam(ModuleParams.correctAnswersRequired, correctAnswersRequired);
            repeatTargetSoundAfterWrong = GetModuleParam(ModuleParams.repeatTargetSoundAfterWrong, repeatTargetSoundAfterWrong);
     
            sunLight.rotation = trainLight.rotation;

            trainFactory = trialItemFactory as TrainGameItemFactory;

            // Engine length is measured while the engine is still active; it offsets the first
            // cart and decides when the engine has left the screen.
            trainEngineLength = trainEngine.GetBounds(true, true).size.x;
            trainEngine.SetActive(false);

            trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;

            originalTrainSpeed = trainSpeed;

            // One marker per required correct answer; later code reads markers with GetChild
            // starting from index 1.
            for (int i = 0; i < correctAnswersRequired; i++)
            {
                Instantiate(correctAnswerMarkerModel, correctAnswerMarkersLayout);
            }
            correctAnswerMarkerModel.SetActive(false);
            correctAnswerMarkersLayout.gameObject.SetActive(false);

            // Camera moves from cameraStartPos to its scene position over 4 seconds after a 0.5
            // second delay, while both gate beams swing to -90 degrees.
            GoKitLite.instance.positionFrom(Camera.main.transform, 4f, cameraStartPos)
                .setDelay(0.5f)
                .setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);

            GoKitLite.instance.localRotationTo(gateBeamFront, GATE_ANIM_DURATION, new Vector3(0f, 0f, -90f))
                .setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
            GoKitLite.instance.localRotationTo(gateBeamBack, GATE_ANIM_DURATION, new Vector3(0f, 0f, -90f))
                .setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);

            if (trainIncomingSound)
            {
                SoundEngine.Instance.QueueSound(trainIncomingSound, null, null, 0.5f);
            }

            PlayLevelInstructionsAndStartTrial(GATE_ANIM_DURATION);
        }

        /// <summary>
        /// Hides the marker row once the gates have had time to animate. For a canceled trial,
        /// setting trialAnimPlaying keeps the ending branch of Update running so the train still
        /// drives off.
        /// </summary>
        private void OnTrialEnding()
        {
            EventScheduler.Instance.ScheduleEvent(new ScheduledEventMethod(() =>
            {
                correctAnswerMarkersLayout.gameObject.SetActive(false);
            }), GATE_ANIM_DURATION);

            if (trialResult == TrialResult.Canceled || trialResultBefore == TrialResult.Canceled)
            {
                trialBehaviour.trialAnimPlaying = true;
            }
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            // Copy of the items, so extra carts can be appended to the returned list without
            // adding them through this list to activeTrial.Items.
            List<TrialItem> trialItems = new List<TrialItem>(activeTrial.Items);
            List<TMP_Text> texts = new List<TMP_Text>();

            activeTrial.IsMultipleChoice = true;

            // Longest rich text decides the cart size: at most 2 characters gives short carts, and
            // any longer word switches to long carts.
            int longestWord = 0;
            foreach (var item in trialItems)
            {
                if (item.RichText.Length > longestWord)
                {
                    longestWord = item.RichText.Length;
                }
            }

            bool originalUseShortTrainCarts = trainFactory.UseShortTrainCarts;
            trainFactory.UseShortTrainCarts = longestWord <= 2;
            // Pooled carts are instances of the previous size's prefabs, so the pool is emptied
            // when the size changes.
            if (originalUseShortTrainCarts != trainFactory.UseShortTrainCarts)
            {
                trainFactory.ClearPooledItemObjects();
            }

            trainWrapper.position = trainWrapper.position.WithX(trainStartX);

            trainEngine.transform.localPosition = Vector3.zero;
            trainEngine.SetActive(true);
            trainSmokeParticles.Play();
            trainSpeed = originalTrainSpeed;

            correctAnswersInTrial = 0;
            // Empties markers from child 1 onward; since the count restarts at 0, the first
            // correct answer fills child 1.
            for(int i = 1; i < correctAnswerMarkersLayout.childCount; i++)
            {
                correctAnswerMarkersLayout.GetChild(i).GetComponent<Image>().sprite = emptySprite;
            }
            correctAnswerMarkersLayout.gameObject.SetActive(true);

            train.Clear();
            var trainStartPos = trainEngine.transform.position;
            // The first cart sits 85% of an engine length along +x from the engine, and each next
            // cart 95% of a cart length further.
            float currentCartX = trainStartPos.x + (trainEngineLength * 0.85f);
            cartLength = trainFactory.GetCurrentCartLength();

            trialItems.Shuffle();

            foreach (var item in trialItems)
            {
                CreateTrainCart(item, new Vector3(currentCartX, trainStartPos.y, trainStartPos.z), texts, trainFactory.UseShortTrainCarts);
                currentCartX += cartLength * 0.95f;
            }

            // Minimum train length: 9 short or 7 long carts. With 3 items on long carts, 4 clones
            // are added cycling through the items (0, 1, 2, then 0 again) and appended to the
            // returned list.
            int itemsInTrainPerCycle = trainFactory.UseShortTrainCarts ? 9 : 7;

            var targets = activeTrial.Items;
            if (train.Count < itemsInTrainPerCycle)
            {
                targets.Shuffle();
            }

            int count = 0;
            while (train.Count < itemsInTrainPerCycle)
            {
                var extraCart = CreateTrainCart(targets[(count++) % targets.Count].Clone(), new Vector3(currentCartX, trainStartPos.y, trainStartPos.z), texts, trainFactory.UseShortTrainCarts);
                trialItems.Add(extraCart.Item);
                currentCartX += cartLength * 0.95f;
            }

            itemQueue.Clear();
            itemQueue.AddRange(activeTrial.Items);
            itemQueue.Shuffle();

            // Text sizes are normalized across all initial carts together; recycled carts later
            // copy the lead cart's font settings instead.
            ItemTextResizer.NormalizeTextSizeTMP(texts, true);

            SetTrialInstruction();
            PlayTrialInstruction();

            return trialItems;
        }

        /// <summary>
        /// Takes a pooled or new cart from the factory, positions it and appends it to the back of
        /// train. The click listener is added only once per object because pooled carts keep it.
        /// With texts null, the lead cart's font settings are copied, so train must already hold a
        /// cart.
        /// </summary>
        private TrainTrialObject CreateTrainCart(TrialItem item, Vector3 pos, List<TMP_Text> texts, bool shortTrainCarts)
        {
            var trainCart = trialItemFactory.CreateItem(item) as TrainTrialObject;
            trainCart.transform.position = pos;
            trainCart.IsShortCart = shortTrainCarts;
            if (!trainCart.gameObject.ExistsEventListener<MouseClickedEvent>())
            {
                trainCart.gameObject.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
            }

            if (texts != null)
            {
                texts.Add(trainCart.text);
            }
            else
            {
                trainCart.text.enableAutoSizing = false;
                trainCart.text.fontSize = train[0].text.fontSize;
                trainCart.text.enableWordWrapping = train[0].text.enableWordWrapping;
            }

            train.Add(trainCart);

            return trainCart;
        }

        protected override void Update()
        {
            base.Update();

            // Nothing moves while time is paused or before a trial has built a train.
            if (Time.deltaTime <= 0f || train.Count == 0)
            {
                return;
            }

            if (wrongAnswerPause > 0f)
            {
                wrongAnswerPause -= Time.deltaTime;
                if (wrongAnswerPause > 0f)
                {
                    return;
                }
            }

            // Distance for this frame, negative so the train moves toward -x; e.g. speed 1.3 at 60
            // fps moves about 0.022 units.
            var actualMoveSpeed = trainSpeed + (trainSpeedUpPerAnswer * correctAnswersInTrial);
            float amount = -actualMoveSpeed * Time.deltaTime;

            if (trainEngine.activeSelf)
            {
                var engPos = trainEngine.transform.position;
                engPos.x += amount;
                if (engPos.x < itemCutoffPoint - trainEngineLength)
                {
                    trainEngine.SetActive(false);
                    trainSmokeParticles.Stop();
                }
                trainEngine.transform.position = engPos;

                // Engine wheels reuse the lead cart's wheel angle so they turn in step with the
                // carts.
                var rotation = new Vector3(0f, 0f, train[0].WheelRotation);
                foreach (var wheelTransform in trainWheels)
                {
                    wheelTransform.eulerAngles = rotation;
                }
            }

            bool trialActive = trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active;
            foreach (var trainCart in train)
            {
                var pos = trainCart.transform.position;
                pos.x += amount;
                trainCart.transform.position = pos;

                trainCart.AnimateTrainCart(actualMoveSpeed * Time.deltaTime);

                // An unmarked target crossing the cutoff counts as a wrong click. WrongItemClicked
                // marks the cart so it isn't counted again, and clearing trialActive limits this
                // to one miss per frame.
                if (trialActive && !trainCart.Marked && trainCart.Item != null && trainCart.Item.isTarget && pos.x < itemCutoffPoint)
                {
                    targetWasMissed = true;
                    itemBehaviour.WrongItemClicked(trainCart.gameObject);
                    wrongAnswerPause = 1f;
                    trialActive = false;
                }
            }

            if (trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active)
            {
                var firstCart = train[0];
                var pos = train[0].transform.position;
                // The lead cart is recycled once it is 1.1 cart lengths past the cutoff: its
                // object returns to the pool after 0.1 seconds, and a new cart with the next
                // queued item goes 0.95 cart lengths behind the current last cart.
                if (pos.x < itemCutoffPoint - cartLength * 1.1f)
                {
                    train.RemoveAt(0);
                    ResetTrialItemAfterDelay(firstCart.gameObject, 0.1f);

                    pos.x = train[train.Count - 1].transform.position.x + (cartLength * 0.95f);

                    // On refill firstTarget is added once more, so each cycle holds the target one
                    // extra time.
                    if (itemQueue.Count == 0)
                    {
                        itemQueue.AddRange(activeTrial.Items);
                        itemQueue.Add(activeTrial.firstTarget);
                        itemQueue.Shuffle();
                    }

                    var item = itemQueue[0].Clone();
                    itemQueue.RemoveAt(0);

                    CreateTrainCart(item, pos, null, trainFactory.UseShortTrainCarts);
                }
            }
            else if (trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Ending && trialBehaviour.trialAnimPlaying)
            {
                // During the ending the speed rises by 7 units per second every second; the
                // animation is reported finished once the last cart is 1.1 cart lengths past the
                // cutoff.
                trainSpeed += 7f * Time.deltaTime;
                //end trial anim playing until last item of train reaches cutoff
                var pos = train[train.Count - 1].transform.position;
                if(pos.x < itemCutoffPoint - cartLength * 1.1f)
                {
                    trialBehaviour.trialAnimPlaying = false;
                }
            }
        }

        /// <summary>
        /// Called by the item behaviour after it has marked the cart. Correct answers fill the next
        /// marker and raise speed; wrong ones empty the marker at the current count and step the
        /// count back, so progress can fall.
        /// </summary>
        internal void ItemClicked(GameObject item, bool correct)
        {
            if (correct)
            {
                CorrectClicked(item);

                correctAnswersInTrial++;
                var marker = correctAnswerMarkersLayout.GetChild(correctAnswersInTrial);
                marker.GetComponent<Image>().sprite = filledSprite;
                GoKitLite.instance.scaleFrom(marker, 0.5f, new Vector3(1.3f, 1.3f, 1.3f))
                    .setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);

                //full marks
                if (correctAnswersInTrial >= correctAnswersRequired)
                {
                    // No becomes CorrectOnFirst, and Wrong also becomes CorrectOnFirst when fewer
                    // than 2 wrong clicks happened in the trial; e.g. a single wrong click still
                    // scores as correct on first.
                    if (trialResult == TrialResult.No)
                    {
                        trialResult = TrialResult.CorrectOnFirst;
                    }

                    if (trialResult == TrialResult.Wrong
                        && wrongAnswerClickedTimesOnTrial < 2)
                    {
                        //count as correct on first if at most one wrong answer has been picked
                        trialResult = TrialResult.CorrectOnFirst;
                    }

                    trialBehaviour.trialAnimPlaying = true;
                    trialBehaviour.EndTrial();

                    // Remaining unmarked target carts are shown as correct, and every cart is made
                    // unclickable, so no answers arrive during the ending.
                    foreach (var cart in train)
                    {
                        if (!cart.Marked && cart.Item != null && cart.Item.isTarget)
                        {
                            cart.Marked = true;
                            cart.MarkAnswer(true);
                        }
                        cart.gameObject.SetClickable(false);
                    }
                }
            }
            else
            {
                // The target sound is replayed only when nothing else is queued: at once after a
                // missed target, after 1.5 seconds after a wrong tap.
                if (repeatTargetSoundAfterWrong && trialSoundEngine.IsQueueEmpty())
                {
                    PlayTrialInstruction(targetWasMissed ? 0f : 1.5f, null, false);
                }
                
                WrongClicked(item);

                // The marker at the current count is emptied before the decrement; e.g. with 3
                // filled, child 3 is emptied and the count becomes 2.
                var marker = correctAnswerMarkersLayout.GetChild(correctAnswersInTrial);
                marker.GetComponent<Image>().sprite = emptySprite;
                GoKitLite.instance.scaleFrom(marker, 1f, new Vector3(1.4f, 1.4f, 1.4f))
                    .setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);

                if (correctAnswersInTrial > 0)
                {
                    correctAnswersInTrial--;
                }

                // Any wrong answer sets Wrong; the correct branch can still upgrade it when the
                // row is filled.
                trialResult = TrialResult.Wrong;
            }

            targetWasMissed = false;
        }

        /// <summary>
        /// Returns the cart to the pool at once; the fade and wait arguments are not used.
        /// </summary>
        protected internal override void FadeAndResetTrialItem(GameObject item, bool destroy = false, float fadeTime = 0.6f, float waitTime = 0)
        {
            trialItemFactory.ResetItemObject(item.GetComponent<BaseTrialObject>());
        }

        /// <summary>
        /// Unless the level was skipped, turns the player avatar and swings both gate beams back to
        /// zero rotation before the base ending routine runs.
        /// </summary>
        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            if (!levelWasSkipped)
            {
                GoKitLite.instance.rotationTo(playerAvatar.transform, 2f, new Vector3(0f, -105f, 0f))
                    .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);

                GoKitLite.instance.localRotationTo(gateBeamFront, GATE_ANIM_DURATION, Vector3.zero)
                    .setDelay(0.5f).setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
                GoKitLite.instance.localRotationTo(gateBeamBack, GATE_ANIM_DURATION, Vector3.zero)
                    .setDelay(0.5f).setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
            }

            return base.PlayEndingAnimationRoutine();
        }
    }
}
