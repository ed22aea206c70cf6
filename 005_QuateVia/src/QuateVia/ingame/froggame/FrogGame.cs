/*
 * Runs one trial of the frog game on top of BaseTrialGame. GenerateTrial creates one flower per
 * target and kept distractor at random points in a spawn area off-screen to the right. MoveInPlace
 * then slides those flowers in while the frog hops, the grounds scroll and the character advances,
 * and it turns on the flowers' text and colliders only after the move. Clicks go to
 * itemBehaviour.ItemClicked, and the correct and wrong flower routines share
 * flowerAnimationsRunning to decide when trialAnimPlaying may be cleared. Update turns frogFrame
 * into the frog's sprite, pulls bees toward the tongue and drives the hop physics. Resized must
 * run before any trial because it sets the spawn area and the scroll distance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using Prime31.GoKitLite;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.froggame
{
    public class FrogGame : BaseTrialGame
    {
        /// <summary>
        /// Prefab used to create flowers
        /// </summary>
        [Header("FrogGame")]
        public GameObject prefabFlower;

        /// <summary>
        /// Taken from the same GameObject in Start when left unassigned; PlayEndingAnimationRoutine
        /// awaits its end cinematic.
        /// </summary>
        public FrogGameCinematic cinematic;

        /// <summary>
        /// Total amount of flowers to spawn
        /// </summary>
        public int totalAmountOfFlowers = 10;

        /// <summary>
        /// How many seconds the flower movement animation will be
        /// </summary>
        public float movementDuration = 2f;

        /// <summary>
        /// Should the intro cinematic be shown?
        /// </summary>
        public bool showStartCinematic = true;

        /// <summary>
        /// Speed at which bees are pulled towards the tongue
        /// </summary>
        public float tongueSpeed = 8f;
        /// <summary>
        /// Length in seconds of each trial transition: the frog's hopping, the ground and flower
        /// scrolling, and the character's move all last this long.
        /// </summary>
        public float frogHoppingTime = 3f;
        /// <summary>
        /// Upward velocity given to frogMoveDirection.y each time the hopping frog is at or below
        /// its resting height; the end cinematic raises it.
        /// </summary>
        public float jumpSpeed = 5f;
        /// <summary>
        /// Taken off the vertical velocity each second in ApplyNextFrogPosition; with jumpSpeed 5
        /// and gravity 2 the frog rises for 2.5 s before falling.
        /// </summary>
        public float hoppingGravity = 2f;
        /// <summary>
        /// Angular rate of the sine wobble that moves a wrong bee back and forth between the tongue
        /// and its flower.
        /// </summary>
        public float beeStruggleSpeed = 30f;
        public float characterIrisMovement = 0.05f;
        
        
        
        
        public GameObject frog;
        /// <summary>
        /// Indexed by the byte value of FrogFrames, so it needs a sprite for every enum value, in
        /// enum order.
        /// </summary>
        public Sprite[] frogSprites;
        private SpriteRenderer frogSpriteRenderer;
        public GameObject character;
        public GameObject flowerExplosionPrefab;
        /// <summary>
        /// Set by Resized to twice the visible half-width, i.e. one full screen width in world
        /// units.
        /// </summary>
        public float groundMoveAmount;
        
        /// <summary>
        /// Trials left when the level starts; MoveGrounds divides the current count by it to get
        /// the character's progress.
        /// </summary>
        private int totalAmountOfTrials = 0;
        private int correctAnswersInTrial = 0;
        /// <summary>
        /// X the character reaches when no trials are left; MoveGrounds interpolates between
        /// characterStartX and this value.
        /// </summary>
        internal float characterEndX = -1f;
        /// <summary>
        /// Resting position captured in Start; its y is the floor that hops land on and never step
        /// below.
        /// </summary>
        private Vector3 frogPosition;
        private Vector3 tongueOffset;
        /// <summary>
        /// Velocity used by ApplyNextFrogPosition; this class only changes y, so the frog moves
        /// sideways only when the cinematic sets x.
        /// </summary>
        internal Vector3 frogMoveDirection = Vector3.zero;
        private Rect flowerSpawnArea;
        internal FrogFrames frogFrame = FrogFrames.IDLE;
        internal bool frogHopping = false;
        private CharacterController frogController;
        internal float characterStartX;
        internal Vector3 characterRotationInGame = Vector3.zero;
        internal Vector3 characterScaleInGame = Vector3.zero;
        /// <summary>
        /// Bees currently pulled toward the frog in Update; the tongue is drawn to the last entry.
        /// </summary>
        internal List<Transform> beesBeingEaten = new List<Transform>();
        private LineRenderer tongue;
        internal List<GameObject> flowers;
        internal List<GameObject> previousFlowers;
        /// <summary>
        /// This field and the Y, rotation and scale fields around it are read by the cinematic's
        /// skip routine to restore in-game poses.
        /// </summary>
        internal float characterYInGame;
        internal float frogYInGame;

        /// <summary>
        /// Multiplier on groundMoveAmount, so the front ground and the flowers scroll 2.5 screen
        /// widths per transition.
        /// </summary>
        private float frontSpeed = 2.5f;
        /// <summary>
        /// Makes the boing play once per landing instead of every frame the frog sits at rest
        /// height.
        /// </summary>
        private bool soundPlaying = false;
        private Camera mainCam;
        /// <summary>
        /// Offset applied to every flower per transition, computed in Resized from frontSpeed and
        /// groundMoveAmount.
        /// </summary>
        private Vector3 frontGroundMove;
        public GameObject frontGround;
        public GameObject bgGrass;
        internal float frontGroundY;
        internal float bgGrassY;

        [Header("Sounds")] 
        public AudioClip boingSound;
        public AudioClip croakSound;
        public AudioClip burb;
        public AudioClip munch;

        /// <summary>
        /// Cached so Croak's eight waits reuse one instance.
        /// </summary>
        private WaitForSeconds croakWait = new WaitForSeconds(0.1f);
        /// <summary>
        /// Count of correct and wrong flower routines in progress; trialAnimPlaying is cleared only
        /// when it drops back to zero.
        /// </summary>
        private int flowerAnimationsRunning;

        protected override void Start()
        {
            base.Start();
            if (cinematic == null)
                cinematic = GetComponent<FrogGameCinematic>();
            
            // Must be set before Resized, which reads the camera's size and aspect.
            mainCam = Camera.main;

            Resized();
            
            // Read before any movement starts, so it is the character's starting point for
            // MoveGrounds and for the cinematic skip.
            characterStartX = character.transform.position.x;

            flowers = new List<GameObject>();
            previousFlowers = new List<GameObject>();
            beesBeingEaten = new List<Transform>();
            
            
            frogPosition = frog.transform.position;
            frogController = frog.GetComponent<CharacterController>();
            frogSpriteRenderer = frog.GetComponent<SpriteRenderer>();
            tongue = frog.GetComponent<LineRenderer>();
            frogMoveDirection = Vector3.zero;
            tongueOffset = new Vector3(0.03f, 0.06f, 0.2f);

            // MoveGrounds divides by this value.
            totalAmountOfTrials = trialCountBehaviour.GetTrialsLeft(true);
            
            ResolutionChange.Instance.AttachListener(Resized, true);
            
            
            
            StartCoroutine(StartFirstTrial());
        }

        /// <summary>
        /// Croaks with sound, then starts the instructions and the first trial one second later;
        /// the 0.8 s croak has ended by then.
        /// </summary>
        IEnumerator StartFirstTrial()
        {

            StartCoroutine(Croak(0f, true));
            yield return new WaitForSeconds(1f);
            PlayLevelInstructionsAndStartTrial(0.2f);
        }

        protected override void OnDestroy()
        {
            // Detached before the coroutines stop so a resolution change can no longer call
            // Resized on a destroyed object.
            ResolutionChange.DetachListener(Resized);

            StopAllCoroutines();
            base.OnDestroy();
        }

        /// <summary>
        /// Example: orthographicSize 5 and aspect 16/9 give width 8.89, groundMoveAmount 17.78 and
        /// frontGroundMove (-44.4, 0, 0). The spawn area then spans x 40.0 to 48.9 and y -1.25 to
        /// 3.75, so flowers moved by frontGroundMove land between x -4.44 and 4.44, the middle half
        /// of the screen.
        /// </summary>
        void Resized()
        {
            var orthographicSize = mainCam.orthographicSize;
            var width = orthographicSize * mainCam.aspect;
            
            groundMoveAmount = width * 2f;
            frontGroundMove = (Vector3.left * frontSpeed) * groundMoveAmount;
          
            flowerSpawnArea = new Rect(groundMoveAmount * frontSpeed - width * 0.5f, -orthographicSize * 0.25f, width * 1f, orthographicSize * 1f);
            // The scene must contain objects with these exact names; Find returns null otherwise
            // and the position access below throws.
            var leftWall = GameObject.Find("LeftWall");
            var rightWall = GameObject.Find("RightWall");
            var leftSpawn = GameObject.Find("LeftSpawnWall");
            var rightSpawn = GameObject.Find("RightSpawnWall");
            Vector3 pos = leftWall.transform.position;
            pos.x = -width;
            leftWall.transform.position = pos;
            // Each spawn wall sits at its wall's position shifted by the spawn area's centre.
            leftSpawn.transform.position = new Vector3(flowerSpawnArea.center.x, flowerSpawnArea.center.y, 0)+pos;
            pos = rightWall.transform.position;
            pos.x = width;
            rightWall.transform.position = pos;
            rightSpawn.transform.position = new Vector3(flowerSpawnArea.center.x, flowerSpawnArea.center.y, 0)+pos;
            
            
        }
        
        /// <summary>
        /// Runs two cycles of HAPPY, CROAK_1, CROAK_2, CROAK_1 at 0.1 s per frame, 0.8 s after the
        /// delay, then ends on IDLE. Any frame set elsewhere meanwhile is overwritten at the next
        /// step.
        /// </summary>
        internal IEnumerator Croak(float delay = 0, bool playSound = true)
        {
            if (delay > 0)
                yield return new WaitForSeconds(delay);


            if(playSound)
                SoundEngine.Instance.Play(croakSound);
            
            for (int i = 0; i < 2; i++)
            {
                frogFrame = FrogFrames.HAPPY;
                yield return croakWait;
                frogFrame = FrogFrames.CROAK_1;
                yield return croakWait;
                frogFrame = FrogFrames.CROAK_2;
                yield return croakWait;
                frogFrame = FrogFrames.CROAK_1;
                yield return croakWait;
                
            }
            
            frogFrame = FrogFrames.IDLE;
        }

        protected override void Update()
        {
            base.Update();
            if (Game.Paused)
                return;

            // The sprite is refreshed from frogFrame every frame, so other code only has to change
            // frogFrame.
            frogSpriteRenderer.sprite = frogSprites[(byte) frogFrame];

            for (int i = 0; i < beesBeingEaten.Count; i++)
            {
                Transform beehead = beesBeingEaten[i];
                if (beehead != null)
                {
                    
                    var parent = beesBeingEaten[i].parent;
                    if (parent != null)
                    {
                        // The bee's parent must carry an ItemHolder; its item decides whether the
                        // bee is swallowed or struggles.
                        var isTarget = parent.GetComponent<ItemHolder>().item.isTarget;

                        if (isTarget)
                        {
                            // The Lerp factor is tongueSpeed * deltaTime; at 60 fps that is about
                            // 0.13, so each frame closes about 13% of the remaining gap to the
                            // tongue tip.
                            beehead.position = Vector3.Lerp(beehead.position, frog.transform.position + tongueOffset, tongueSpeed * Time.deltaTime);
                        }
                        else
                        {
                            // The value runs from -1 to 1, so the divisor runs from 2.5 to 5.5.
                            // The bee is held between 1/5.5 and 1/2.5 of the way from the tongue
                            // tip to its flower and bobs between those points.
                            float value = Mathf.Sin(Time.timeSinceLevelLoad * beeStruggleSpeed);
                            beehead.position = Vector3.Lerp(beehead.position, frog.transform.position + tongueOffset + (parent.position - (frog.transform.position + tongueOffset)) / (4f+value*1.5f), tongueSpeed * Time.deltaTime);

                        }
                    }
                }
                
            }

            // EAT is forced every frame while any bee is held, but the hop code below runs later
            // and overrides it while the frog is in the air.
            if (beesBeingEaten.Count > 0)
            {

                    tongue.enabled = true;
                    frogFrame = FrogFrames.EAT;
                    tongue.SetPosition(0, frog.transform.position + tongueOffset);
                    

                    Transform bee = beesBeingEaten[beesBeingEaten.Count - 1];
                    if (bee != null)
                    {

                        tongue.SetPosition(1, bee.position + Vector3.forward * 0.1f);

                        // The tongue narrows with distance. At a distance of 1 the width is (2.5 -
                        // 1) * 0.02 = 0.03, and from a distance of 1.875 on it stays at the 0.0125
                        // floor.
                        var width = Mathf.Max(0.0125f, (2.5f - Vector3.Distance(frog.transform.position, bee.position)) * 0.02f);

                        tongue.startWidth = width;
                        tongue.endWidth = width;
                    }
                    else
                        tongue.enabled = false;

                
            }
            else
                tongue.enabled = false;
            
            // While hopping, the frog gets jumpSpeed again each time it reaches rest height, so it
            // keeps bouncing.
            if (frogHopping)
            {
                if (frog.transform.position.y <= frogPosition.y)
                {
                    if (!soundPlaying)
                    {
                        SoundEngine.Instance.Play(boingSound);
                        soundPlaying = true;
                    }

                    frogMoveDirection.y = jumpSpeed;
                }
                else
                    soundPlaying = false;


                if (frogMoveDirection.y > frog.transform.position.y)
                {
                    frogFrame = FrogFrames.JUMP;
                }
                else
                {
                    frogFrame = FrogFrames.IDLE;
                }
                
                ApplyNextFrogPosition();
            }
            else if (frog.transform.position.y > frogPosition.y)
            {

                // ended
                ApplyNextFrogPosition();

                 
                if (frogMoveDirection.y > frog.transform.position.y)
                {
                    frogFrame = FrogFrames.JUMP;
                }
                else
                {
                    frogFrame = FrogFrames.IDLE;
                }
            }
            
   


        }

        /// <summary>
        /// Applies gravity to the velocity, then moves by one frame's step. Example: with the frog
        /// 0.05 above rest and a step of -0.1, Max clamps the step to -0.05, so the frog lands
        /// exactly at rest height.
        /// </summary>
        void ApplyNextFrogPosition()
        {
            frogMoveDirection.y -= hoppingGravity * Time.deltaTime;
                                
            Vector3 move = frogMoveDirection * Time.deltaTime;
            var y = Mathf.Max(frogPosition.y - frog.transform.position.y, move.y);
            move.y = y;
            frogController.Move(move);
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            
            // A trial starting while flower routines still run would leave the counter too high,
            // and trialAnimPlaying would never clear, so it is reset here.
            if (flowerAnimationsRunning != 0)
            {
                //reset
                Debug.LogError($"There were {flowerAnimationsRunning} animations running when tried to start a new trial!");
                flowerAnimationsRunning = 0;
            }

            correctAnswersInTrial = 0;

            // combine items in TrialInstance and create flowers
            List<TrialItem> itemList = new List<TrialItem>();
            var targets = activeTrial.GetTargets();
            var distractors = activeTrial.GetDistractors();
            itemList.AddRange(targets);
            int distractorCount = distractors.Count;
            var maxItemsOnScreen = currentLevel.settings.moduleSettings.maxItemsOnScreen;
            // All targets are kept and only distractors are cut, always from the end of the list.
            // Example: 3 targets, 5 distractors and a maximum of 6 keep the first 3 distractors.
            // If the targets alone exceed the maximum, the count goes negative and no distractors
            // are added.
            if (distractorCount + targets.Count > maxItemsOnScreen)
            {
                distractorCount = maxItemsOnScreen - targets.Count;
                Debug.LogWarning($"FrogGame can only show {maxItemsOnScreen} items, reducing distactor count from {distractors.Count} to {distractorCount}");
            }
           
            for (int i = 0; i < distractorCount; i++)
            {
                itemList.Add(distractors[i]);    
            }

            
            for (int i = 0; i < itemList.Count; i++)
            {
                // Random point inside the off-screen spawn area; flowers may overlap.
                Vector3 position = new Vector3(UnityEngine.Random.Range(flowerSpawnArea.x, flowerSpawnArea.x + flowerSpawnArea.width), UnityEngine.Random.Range(flowerSpawnArea.y, flowerSpawnArea.y + flowerSpawnArea.height), 0);
                GameObject flower = Instantiate(prefabFlower, position, prefabFlower.transform.rotation);
                flowers.Add(flower);

                trialItemFactory.SetTrialItemParent(flower.transform);
                
                ItemHolder holder = flower.AddComponent<ItemHolder>();
                holder.item = itemList[i];
                flower.name = holder.item.name;

                // on flower clicked event:
                flower.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
            }

            // update flowers
            List<TextMeshPro> textMeshProsList = new List<TextMeshPro>();
            for (var i = 0; i < flowers.Count; i++)
            {
                // update text on flowers
                var flower = flowers[i];
                ItemHolder holder = flower.GetComponent<ItemHolder>();
                
                // update texts
                var center = flower.transform.Find("Center");
                
                var tMesh = flower.GetComponentInChildren<TextMeshPro>();
                textMeshProsList.Add(tMesh);
                ItemFactory.SetOverrideFont(tMesh, activeTrial.OverrideFont);
                tMesh.text = holder.item.RichText;
				
                // Hides Center's first child; SetFlowerTextVisible shows the same child again
                // after the flowers arrive.
                var bee = center.GetChild(0);
                bee.gameObject.SetActive(false);
            }

            // Gives all flower texts one common size so longer items don't look different from
            // shorter ones.
            ItemTextResizer.NormalizeTextSize<TextMeshPro>(textMeshProsList);
            
            
            SetTrialInstruction();
            
            // Not awaited: the items are returned while the flowers are still off-screen and not
            // clickable.
            StartCoroutine(MoveInPlace(0.25f));
            return itemList;
        }

        /// <summary>
        /// Timeline: after timeBeforeStart, the flowers, frog, grounds and character all move for
        /// frogHoppingTime, and only then are the texts and colliders enabled. levelAnimPlaying
        /// stays true throughout and is cleared only if the level hasn't ended and a trial is
        /// active.
        /// </summary>
        internal IEnumerator MoveInPlace(float timeBeforeStart)
        {
            levelAnimPlaying = true;

            yield return new WaitForSeconds(timeBeforeStart);

            MoveFlowersInPlace();
            
            // start hopping
            StartCoroutine(StartFrogHopping());

            MoveGrounds();

            
            yield return new WaitForSeconds(frogHoppingTime);

            for (int i = 0; i < flowers.Count; i++)
            {
                GameObject flower = flowers[i];

                // The loop stops at the first destroyed flower, leaving any later ones untouched.
                if (!flower)
                    break;

                SetFlowerTextVisible(flower, true);
                flower.GetComponent<Collider2D>().enabled = true;
            }

            
            if (!levelEnded && activeTrial != null)
            {
                levelAnimPlaying = false;
                
                
                // The routine finishes only once the trial state becomes Active.
                while (trialBehaviour.trialState != BaseTrialBehaviour.TrialState.Active)
                {
                    yield return null;
                }
            }
        }

        private void MoveGrounds()
        {
            
            bgGrass.GetComponent<MovingBackgroundMesh>().MoveGround(0.5f, frogHoppingTime);
            frontGround.GetComponent<GroundAnimScript>().MoveGround(frontSpeed * groundMoveAmount, frogHoppingTime);

            // Places the character by the fraction of trials left. Example: with start x -5, end x
            // -1 and 4 of 10 trials left, curX = -1 + 0.4 * (-4) = -2.6; with no trials left it
            // reaches -1.
            var curX = characterEndX + (
                           trialCountBehaviour.GetTrialsLeft(true) / (float) totalAmountOfTrials * 1f
                       ) * 1f * (characterStartX - characterEndX);
            
            Vector3 end = new Vector3(curX, character.transform.position.y, character.transform.position.z);
            
            GoKitLite.instance.positionTo(character.transform, frogHoppingTime, end)
                .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            
            for (int i = 0; i < previousFlowers.Count; i++)
            {
                GameObject flower = previousFlowers[i];

                if (!flower)
                    break;

                // Old flowers scroll left by the same offset as the new ones, so they leave the
                // screen as the new ones arrive; each is destroyed when its move ends.
                flower.GetComponent<ScriptFlower>().MoveFlower(flower.transform.position + (frontGroundMove), frogHoppingTime);
                flower.GetComponent<Collider2D>().enabled = false;
                Destroy(flower, frogHoppingTime);
            }
        }

        private void MoveFlowersInPlace()
        {
            
            for (int i = 0; i < flowers.Count; i++)
            {
                GameObject flower = flowers[i];

                if (!flower)
                    break;

                flower.GetComponent<ScriptFlower>().MoveFlower(flower.transform.position + (frontGroundMove), frogHoppingTime);
                // Colliders stay off during the move so flowers can't be tapped in transit;
                // MoveInPlace turns them back on.
                flower.GetComponent<Collider2D>().enabled = false;
                
            }
        }


        /// <summary>
        /// Takes 0.8 s: the flower vanishes into an explosion that is removed after 1 s, and the
        /// character looks at it. After 0.3 s the bee is hidden and dropped from beesBeingEaten,
        /// which ends the tongue drawing. The frog then croaks silently. correctAnswersInTrial is
        /// reset by GenerateTrial.
        /// </summary>
        internal IEnumerator CorrectFlowerAnimRoutine(GameObject flower)
        {
            trialBehaviour.trialAnimPlaying = true;
            flowerAnimationsRunning++;
            correctAnswersInTrial++;

            flower.GetComponent<Renderer>().enabled = false;

            Destroy(Instantiate(flowerExplosionPrefab, flower.transform.position + Vector3.forward * 0.01f, flowerExplosionPrefab.transform.rotation), 1f);

            character.GetComponent<EyeFollower>().lookAt = flower.transform;
            
            yield return new WaitForSeconds(0.3f);
            

            // The flower may have been destroyed during the wait; Unity's null comparison skips
            // the bee step in that case.
            if (flower != null)
            {

                SoundEngine.Instance.Play(munch);
                var bee = flower.transform.Find("Bee");
                bee.gameObject.SetActive(false);
                beesBeingEaten.Remove(bee);
            }
              
            frogFrame = FrogFrames.HAPPY;
         
          
            StartCoroutine( Croak(0f, false));
            yield return new WaitForSeconds(0.5f);

            // Only the last running flower routine clears trialAnimPlaying.
            if (--flowerAnimationsRunning == 0)
            {
                trialBehaviour.trialAnimPlaying = false;
            }
            
            character.GetComponent<EyeFollower>().lookAt = frog.transform;
        }

        /// <summary>
        /// Lasts about 2.55 s: 1 s looking at the flower, then the bee escapes and the frog turns
        /// SAD, then 0.5 s, then a croak with sound after a 0.25 s delay, which is awaited.
        /// </summary>
        internal IEnumerator WrongFlowerAnimRoutine(GameObject flower)
        {
            trialBehaviour.trialAnimPlaying = true;
            flowerAnimationsRunning++;
            
            character.GetComponent<EyeFollower>().lookAt = flower.transform;
            yield return new WaitForSeconds(1f);

            beesBeingEaten.Remove(flower.transform.Find("Bee"));
            flower.GetComponent<ScriptFlower>().BeeEscape();
            
            character.GetComponent<EyeFollower>().lookAt = frog.transform;
            frogFrame = FrogFrames.SAD;
            
            
            yield return new WaitForSeconds(0.5f);
            yield return StartCoroutine( Croak(0.25f));

            // With EndShowCorrect feedback, trialAnimPlaying is left set here even when this is
            // the last routine.
            if (--flowerAnimationsRunning == 0 && trialBehaviour.feedback.wrong != TrialWrongFeedback.EndShowCorrect)
            {
                trialBehaviour.trialAnimPlaying = false;
            }
        }


        /// <summary>
        /// Does nothing when Center has no children.
        /// </summary>
        internal void SetFlowerTextVisible(GameObject flower, bool value)
        {
            var center = flower.transform.Find("Center");
            if (center.childCount > 0)
                center.GetChild(0).gameObject.SetActive(value);
        }


        /// <summary>
        /// Only sets the flag for frogHoppingTime seconds; Update performs the actual hops while it
        /// is set.
        /// </summary>
        IEnumerator StartFrogHopping()
        {
     
            frogHopping = true;
            
            yield return new WaitForSeconds(frogHoppingTime);

            frogHopping = false;
        }

        public override GameLevel GetLevelForTesting()
        {
            GameLevel g;
            QuateVia.adaptation.AdaptationType adaptation;

            
            GameID id = LaunchConfig.Instance.gameID;
            // Every game ID except Frog2 gets a minimal level with the default sound folder and an
            // item-occurrence count of 2. Frog2 gets grouped-sets adaptation, no timeout, faded
            // texts and fixed content rows.
            if (id != GameID.Frog2)
            {
                g = new GameLevel("FrogGame");
            
                g.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
                g.settings.adaptationSettings.AddAdaptationParam(QuateVia.adaptation.PseudoRandomAdaptation.AdaptationParams.itemOccurs, 2);
            }
            else
            {
                g = new GameLevel("FrogGame");
                var adaptationSettings = g.settings.adaptationSettings;
                var trialSettings = g.settings.trialSettings;
                
                trialSettings.trialTimeout = 0f;
                trialSettings.adaptiveTimeout = false;
                trialSettings.trialTimeoutDelay = 0.5f;
                trialSettings.fadeTexts = true;
                adaptation = QuateVia.adaptation.AdaptationType.GroupedSetsAdaptation;
                adaptationSettings.adaptation = adaptation;
                adaptationSettings.AddAdaptationParam(QuateVia.adaptation.GroupedSetsAdaptation.AdaptationParams.itemOccurs, 2);
                adaptationSettings.AddAdaptationParam(QuateVia.adaptation.GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                

                
                g.AddContentRawData("Hase[] | Bruder Onkel Vater");
                g.AddContentRawData("Kind[] | Igel Bär Vogel");
                g.AddContentRawData("Vater[] | Ananas Banane Birne");
                g.AddContentRawData("Brot[] | Finger Hand Nase");
                g.AddContentRawData("Onkel[] | Besen Nadel Nagel");
                g.AddContentRawData("Berg[] | Mama Papa Kind");
                
                g.AddContentRawData("Biber[] | Adler Rabe Vogel");
                g.AddContentRawData("Tante[] | Birne Brot Quark");
                g.AddContentRawData("Abend[] | Onkel Tante Vater");
                g.AddContentRawData("Bruder[] | Bad Bild Boden");
                
                
            }
            ApplyFeedbackTestSettings(g);
            return g;
        }

        /// <summary>
        /// The explicit byte values index frogSprites in Update, so they must stay in step with the
        /// sprite array's order.
        /// </summary>
        internal enum FrogFrames : byte
        {
            IDLE = 0,
            EAT = 1,
            SAD = 2,
            HAPPY = 3,
            JUMP = 4,
            CROAK_1 = 5,
            CROAK_2 =6
        }
        
        /// <summary>
        /// Awaits the end cinematic when one is present, then holds for one more second before the
        /// base class continues.
        /// </summary>
        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            // play ending cinematic
            if (cinematic != null)
            {
                yield return StartCoroutine(cinematic.LevelEndCinematic());
            }

            yield return new WaitForSeconds(1f);
        }
    }
}
