/*
 * Runs one spelling trial at a time. GenerateTrial splits the trial's items into a target word,
 * word-part blocks and an optional icon, lays out a centred row of answer slots and a row of
 * physics blocks, and pre-fills the preview parts. Blocks enter slots through MoveToAnswerSlot,
 * which HandleCharacter calls for typed letters, and leave through FreeSlot. These two keep the
 * parallel answer and answerSlots lists, the choiceObjects list and the backspace stack in step.
 * Once every slot holds a block, CheckAnswer runs at once or from the apply button, reports to the
 * adaptation and queues spoken feedback. Wrong blocks are then sent home by WrongAnswerEvent, or
 * the trial ends with the correct word shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.sound;
using QuateVia.game;
using UnityEngine.UI;
using TMPro;

namespace QuateVia.ingame {

    /*
     * Writing game core logic.
     */
    public class BaseWritingGame : BaseTrialGame{
        // toggle-able settings
        public enum ModuleParams {
            /// <summary>
            /// Awake reads RightToLeft, lockCorrectWordParts, playWrongWordSound, letsPlaySound and
            /// applyAnswerAutomatically through GetModuleParam, using the type named in each
            /// Template attribute; when a value is not set in the level, the default passed there
            /// applies.
            /// </summary>
            [Template(typeof(bool))] RightToLeft,               // automatically fill from right to left side
            [Template(typeof(bool))] lockCorrectWordParts,      // locks correct word parts to their slots
            [Template(typeof(bool))] playWrongWordSound,        // play sound of the incorrectly formed word
            [Template(typeof(string))] letsPlaySound,           // path to sound played before instruction
	    [Template(typeof(bool))] applyAnswerAutomatically,  // apply answer instantly (as soon as it can be evaluated as either correct or wrong)
            [Template(typeof(bool))] increasedAnswerSpace,      // adds some extra room for answer item to be dragged into    
            [Template(typeof(bool))] removeAnswerDashes,
        }

        /// <summary>
        /// Reads the answer directly from free answer slots. Readily available during the trial.
        /// </summary>
        public readonly IList<GameObject> answerSlots = new List<GameObject>();

        /// <summary>
        /// Current answer in the form of WordFormingItems.
        /// </summary>
        public readonly IList<WordFormingItem> answer = new List<WordFormingItem>();
        /// <summary>
        /// Expected block for each answer slot, matched to answer and answerSlots by index.
        /// GenerateTrial builds it, and it is used to judge single parts, to fill empty slots with
        /// the right blocks and to find the first wrong part.
        /// </summary>
        private List<TrialItem> correctPartsOrder;

        protected internal double backSpaceDelay = 0.5;

        /// <summary>
        /// Flags from the previous keyboard frame. HandleKeyboard clears them whenever a different
        /// kind of input arrives, and the end of a trial also clears lastKeyWasBackSpace.
        /// </summary>
        protected internal bool lastKeyWasBackSpace;
        protected internal bool lastKeyWasEnter;
        /// <summary>
        /// Free-lying blocks use trialItemsLayer and blocks held in a slot switch to
        /// slotItemsLayer; both are resolved from layer names in Awake.
        /// </summary>
        internal int trialItemsLayer;
        internal int slotItemsLayer;

        /// <summary>
        /// Blocks still available to pick. MoveToAnswerSlot removes a block from this list,
        /// FreeSlot appends it again, and HandleCharacter searches it in order.
        /// </summary>
        public readonly IList<WordFormingItem> choiceObjects = new List<WordFormingItem>();
        public WordFormingItem lastChosenObject{ get; set;}

        [Header("BaseWritingGame")]
        public GameObject emptySlotPrefab;

        /// <summary>
        /// Parent of the slot row, found by name or created on first use and then kept across
        /// trials.
        /// </summary>
        private GameObject slotHolder;
        /// <summary>
        /// Reusable answer slots: an inactive pooled slot is reused before a new one is
        /// instantiated, while the icon slot bypasses the pool.
        /// </summary>
        private List<GameObject> slotPool;

        /// <summary>
        /// Set for each trial to 1.25 seconds, or 2.5 when the trial has a postview item.
        /// </summary>
        protected internal double startTrialWait = 0f;
        /// <summary>
        /// Undo stack for backspace: every block placed with answer checking on is pushed, FreeSlot
        /// removes a block from wherever it sits, and HandleBackSpace pops the newest.
        /// </summary>
        private readonly IList<WordFormingItem> lastChosenObjects = new List<WordFormingItem>();
        /// <summary>
        /// Logical y of the slot row; blocks in the choice row are placed at logical y 0.1.
        /// </summary>
        private const float SLOT_Y_POSITION = -0.4f;
        private const float BLOCK_OFFSET = 0.5f;

        public Sprite iconBackground;
        public Color previewBlockColor = Color.grey;
        public GameObject iconHolder;

        protected const string OBJECT_TEXT = "text";
        private const string SLOT_HOLDER_NAME = "SlotHolder";
        /// <summary>
        /// While true, HandleBackSpace does not pop the undo stack; successful and ended trials
        /// reset it to false.
        /// </summary>
        private bool dontAllowBackSpace;
        private bool rightToLeft;
        private bool lockCorrectWordParts, playWrongWordSound;
        /// <summary>
        /// Delegate created once in Awake, so that OnDisable detaches the same instance OnEnable
        /// attached.
        /// </summary>
        private DefaultDelegate resolutionChangeDelegate;
        /// <summary>
        /// Camera aspect at the last layout; ResolutionChanged scales by the new aspect divided by
        /// this value and then stores the new one.
        /// </summary>
        private float previousAspectRatio;
        /// <summary>
        /// Real time at trial start; CheckAnswer passes the seconds elapsed since then to the
        /// adaptation.
        /// </summary>
        private float trialStartTime;

        /// <summary>
        /// Spoken parts of wrong-answer feedback, created in Awake only when playWrongWordSound is
        /// set.
        /// </summary>
        RandomSound wrongSoundInstructionPart1, wrongSoundInstructionPart2, wrongSoundCannotPlayWord;
        public RandomSound correctInstruction;
        public RandomSound onCorrectSound;

        AudioClip letsplaySound;
        /// <summary>
        /// When true, the answer is checked the moment the last slot fills. When false, the apply
        /// button is shown and is enabled only while every slot holds a block.
        /// </summary>
        bool applyAnswerAutomatically = true;

        /// <summary>
        /// Gates keyboard input. GenerateTrial sets it true when setup is complete, checking an
        /// answer sets it false, and AllowInteractionAfterDelay restores it after wrong feedback.
        /// </summary>
        public bool AllowInteraction { get; private set; }
        public TrialItem Instruction {get; private set;}
        /// <summary>
        /// Text components of the new blocks, collected so their font sizes are normalised together
        /// and then emptied.
        /// </summary>
        private List<TMP_Text> tmpList = new List<TMP_Text>();

	[Space]
        public Button applyButton;

        [Header("Walls")]
        public Transform leftWall;
        public Transform rightWall;

        /// <summary>
        /// Resolves layers and module settings before any trial; the defaults are left-to-right
        /// filling, locking correct parts, no wrong-word sound and automatic checking. slotPool is
        /// created here, so Awake has to run before GenerateTrial.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            trialItemsLayer = LayerMask.NameToLayer("Trial Items");
            slotItemsLayer = LayerMask.NameToLayer("Clipped");

            resolutionChangeDelegate = ResolutionChanged;
            previousAspectRatio = Camera.main.aspect;

            rightToLeft = GetModuleParam(ModuleParams.RightToLeft, false);
            lockCorrectWordParts = GetModuleParam(ModuleParams.lockCorrectWordParts, true);
            playWrongWordSound = GetModuleParam(ModuleParams.playWrongWordSound, playWrongWordSound);
            applyAnswerAutomatically = GetModuleParam (ModuleParams.applyAnswerAutomatically, applyAnswerAutomatically);

            // The apply button is visible only in manual mode.
            if (applyAnswerAutomatically) {
                applyButton.gameObject.SetActive(false);
            } else {
                applyButton.gameObject.SetActive(true);
            }

            if (playWrongWordSound) {
                // correctInstruction is replaced only here; without playWrongWordSound it keeps
                // whatever the component was given.
                correctInstruction = QuateVia.game.SoundInstructor.CreateInstruction(InstructionSound.wordFormCorrect);
                wrongSoundInstructionPart1 = SoundInstructor.CreateInstruction(InstructionSound.WFButYouWrote);
                wrongSoundInstructionPart2 = SoundInstructor.CreateInstruction(InstructionSound.WFCorrectWordWas);
                wrongSoundCannotPlayWord = SoundInstructor.CreateInstruction(InstructionSound.WFNotQuite);
                // When no separate sound exists for a word that cannot be played back, the
                // correct-word-was part is reused for that case.
                if (wrongSoundCannotPlayWord == null) {
                    wrongSoundCannotPlayWord = wrongSoundInstructionPart2;
                }
            }

            string audioFile = null;
            audioFile = GetModuleParam(ModuleParams.letsPlaySound, audioFile);
            // The clip is loaded once and then queued before the instruction of every trial.
            if (audioFile != null) {
                letsplaySound = sound.BaseSoundEngine.LoadClip(audioFile);
            }
            slotPool = new List<GameObject>(4);
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            // Empties the pools held by WordFormifyTool when this game object is destroyed.
            WordFormifyTool.ClearPools();
        }

        /// <summary>
        /// Builds a fixed level chosen by LaunchConfig's game id; each case sets adaptation, sound
        /// and content settings, and ApplyFeedbackTestSettings then adds the feedback settings
        /// before the level is returned.
        /// </summary>
        public override GameLevel GetLevelForTesting() {
            GameLevel level = null;
            switch(LaunchConfig.Instance.gameID){

            case GameID.WordFormingSyllableDuration:

                level = new GameLevel("WordForming");
                level.settings.instructionSettings.instructionSounds = "sound/kirjoitetaan sound/kestotehtävä/instruction";
                level.settings.trialSettings.soundFolder =  "sound";
                level.settings.adaptationSettings.adaptation = AdaptationType.AuditoryDurationWritingAdaptation;
                level.settings.trialSettings.imageFolder = "kestokuvat";
                level.settings.adaptationSettings.AddAdaptationParam(AuditoryDurationWritingAdaptation.AdaptationParams.endInstructionSound, "sound/kestotehtävä/end_instruction");
                level.settings.moduleSettings.AddModuleParam(ModuleParams.playWrongWordSound, true);
                level.AddContentRawData("file:levels/kestoerottelu");
                break;

            case GameID.WordFormingMissingSyllableA:
            case GameID.WordFormingMissingSyllableB:

                level = new GameLevel("WordForming_MissingSyllable");
                level.settings.adaptationSettings.adaptation = AdaptationType.WritingMissingPartAdaptation;
                level.settings.adaptationSettings.AddAdaptationParam(WritingMissingPartAdaptation.AdaptationParams.missingPartType, "syllable");
                level.settings.adaptationSettings.AddAdaptationParam(EkapeliAlkuWordAdaptation.AdaptationParams.indexName, "MissingSyllableWriting");
                level.settings.adaptationSettings.AddAdaptationParam(EkapeliAlkuWordAdaptation.AdaptationParams.maxDistractors, 0);

                level.contentRawData.Add("hy-vä");
                level.contentRawData.Add("tul-li");
                level.contentRawData.Add("öi-sin");
                level.contentRawData.Add("touk-ka");
                level.contentRawData.Add("pa-ka-ta");
                level.contentRawData.Add("po-ruk-ka");
                level.contentRawData.Add("pui-ja-ta");
                level.contentRawData.Add("tie-työ-maa");

                break;

            case GameID.WordForm:
            case GameID.WordFormingProto:

                level = new GameLevel("WordForming-Game");
                level.contentRawData.Add("ech* e ll e*");
                level.contentRawData.Add("ech* e ll e*");
                level.contentRawData.Add("ech* e ll e*");
                level.contentRawData.Add("i t* e mi* t");
                level.contentRawData.Add("i t* e mi* t");
                level.contentRawData.Add("i t* e mi* t");
                level.contentRawData.Add("il* ador* e[il_adore] | es ent");
                level.contentRawData.Add("il* ador* e | es ent");
                level.contentRawData.Add("il* ador* e | es ent");
                level.contentRawData.Add("ch a r |");

                break;

            default:

                // general test level for WordForming game
                level = new GameLevel("WordForming");
                level.settings.trialSettings.soundFolder = QuateVia.game.GameSettings.defaultSoundFolder;
	    	// The default test level turns automatic checking off, so its answers are checked only
	    	// through the apply button.
	    	level.settings.moduleSettings.AddModuleParam(ModuleParams.applyAnswerAutomatically, false);
                level.contentRawData.Add("v,e,r,w,a,n,d,t|b");
                level.contentRawData.Add("ch a r |");
                level.contentRawData.Add("n a t u* r* e* | u");
                level.contentRawData.Add("p,u,u | b,n");
                level.contentRawData.Add("vank,ku,rit | van,vak,ri");// Add these to encourage to read until the end of the word
                level.contentRawData.Add("su si");
                level.contentRawData.Add("aa si");
                level.contentRawData.Add("ai sa");
                level.contentRawData.Add("si su");
                level.contentRawData.Add("su si koi ra");
                break;
            }
            ApplyFeedbackTestSettings(level);
            return level;
        }

        /*
         * Runs a Trial that has been setup to this point. 
         * */
        protected internal override List<TrialItem> GenerateTrial() {
            // Choices from the previous trial are dropped, and the time stamp here is the start of
            // the response time reported later.
            choiceObjects.Clear();
            trialStartTime = Time.realtimeSinceStartup;

	    // In manual mode the button is shown disabled; MoveToAnswerSlot enables it once every slot
	    // is filled.
	    if (!applyAnswerAutomatically) {
      		applyButton.interactable = false;
      		applyButton.gameObject.SetActive(true);
	    }
            startTrialWait = 1.25f;

            // Removes soundInstructions from trials using onCorrect property. Those instructions get played in (CheckAnswer).
            foreach (TrialItem item in activeTrial.Items) {
                // At most one ON_CORRECT item is pulled out; its text names the sound played after
                // a correct answer. The loop breaks right after RemoveAt because changing a List
                // during foreach makes the enumerator throw on its next step.
                if (item.itemType == ItemType.ON_CORRECT) {
                    onCorrectSound = ResourceList.Instance.GetRandomSound(adaptation.levelSettings.trialSettings.soundFolder, item.PlainText);
                    activeTrial.Items.RemoveAt(activeTrial.Items.IndexOf(item));
                    break;
                }
            }

            activeTrial = WordFormifyTool.WordFormifyTrial (activeTrial, null);
            // Items[0] is the fallback word item for a trial with no MODEL item.
            TrialItem firstItem = activeTrial.Items[0];
            TrialItem postViewItem = null;
            List<TrialItem> trialItems = new List<TrialItem>();

            foreach (var item in activeTrial.Items) {

                // MODEL becomes the word item, POSTVIEW is remembered, and PREVIEW or untyped
                // items become the word parts the slots are counted from.
                if (item.itemType == ItemType.MODEL) {

                    firstItem = item;

                } else if (item.itemType == ItemType.POSTVIEW) {

                    postViewItem = item;

                } else if (item.itemType == ItemType.PREVIEW || item.itemType == 0) { //Zero is default item type

                    trialItems.Add(item);
                }

                // Preview parts are placed for the learner, so they cannot be clicked.
                if (item.itemType == ItemType.PREVIEW) {
                    item.canClick = false;
                }
            }

            if (!firstItem.isTarget) {
                firstItem.isTarget = true;
            }

            // Get the correct items to fill the slots with in the right order
            correctPartsOrder = WordFormifyTool.SortCorrectItemOrder(activeTrial.firstTarget.PlainText, trialItems, 0);
            // SortCorrectItemOrder returns null when it finds no order of the parts matching the
            // target text; a warning and the part list are logged.
            if (correctPartsOrder == null) {
                Debug.LogWarning("Didn't find correct order for items:");
                trialItems.PrintList(",");
            }

            // A trial without instruction sounds uses the word item's own sound from the level's
            // sound folder; when that sound is missing, a warning is logged and no instruction is
            // added.
            if (activeTrial.GetInstructionCount () == 0) {
                firstItem.SoundFolder = adaptation.levelSettings.trialSettings.soundFolder;
                firstItem.InitItemSound (true);
                if (!firstItem.HasItemSound) {
                    Debug.LogWarning("Could not find sound for " + firstItem.PlainText);
                } else {
                    activeTrial.AddSoundInstruction (firstItem.ItemSounds);
                }
            }

            // The instruction starts from the completion callback of the let's-play clip, so the
            // two play one after the other.
            if (letsplaySound != null) {
                trialSoundEngine.QueueSound(letsplaySound, (QueuedSound sound) => {
                    PlayTrialInstruction(0f);
                });
            } else {
                PlayTrialInstruction (0f);
            }

            // Check what is the item for the iconholder
            Instruction = null;
            Sprite iconSprite = null;
            Trial templateTrial = new Trial ();
            // MODEL supplies the icon sprite and INSTRUCTION is kept in Instruction; every other
            // item goes into templateTrial, which the blocks are generated from. MODEL and
            // INSTRUCTION items therefore never become blocks.
            for (int j = 0; j < activeTrial.Items.Count; j++) {

                if (activeTrial.Items[j].itemType == ItemType.MODEL) {

                    if (!string.IsNullOrEmpty (activeTrial.Items [j].Image)) {
                        iconSprite = ResourceList.Instance.GetSprite (activeTrial.Items [j].Image);
                    }

                } else if (activeTrial.Items[j].itemType == ItemType.INSTRUCTION) {

                    Instruction = activeTrial.Items[j];

                }else{
                    templateTrial.AddItem (activeTrial.Items [j]);
                }
            }

            // Generate item behaviors for the items
            List<BaseTrialObject> objectItems = ((PositioningItemFactory)trialItemFactory).GenerateLineTrial(templateTrial, 0, 
                    itemBehaviour.ItemClicked, true);

            // correct items with preview type may need switching places in the order
            for (int i = 0; correctPartsOrder != null && i < correctPartsOrder.Count; i++) {
                // Moves each preview part back to its own index. For example, a preview entry at
                // index 2 with originalIndex 0 swaps entries 0 and 2, so the preview lands in slot
                // 0.
                var item = correctPartsOrder [i];
                if (item.itemType == ItemType.PREVIEW) {
                    if (i != item.originalIndex) {
                        var itemtoSwitch = correctPartsOrder [i];
                        correctPartsOrder [i] = correctPartsOrder [item.originalIndex];
                        correctPartsOrder [item.originalIndex] = itemtoSwitch;
                    }
                }
            }

            // Setup the generated objectItems
            for (int i = 0; i < objectItems.Count; i++) {
                // Each generated block is reset to a free state, registered as a choice and has
                // its text queued for size normalisation.
                WordFormingItem wfitem = (WordFormingItem)objectItems [i];
                TrialItem blockTrialItem = wfitem.Item;
                InitBlockItem (wfitem, blockTrialItem);
                choiceObjects.Add (wfitem);
                tmpList.Add (wfitem.text);
                //Sort which blocks are on top when colliding
                wfitem.DefaultSortingOrder = i;
            }

            // Create container object for slots
            if (slotHolder == null) {
                // An existing SlotHolder in the scene is reused before a new one is created.
                slotHolder = GameObject.Find (SLOT_HOLDER_NAME);
                if (slotHolder == null) {
                    slotHolder = new GameObject (SLOT_HOLDER_NAME);
                }
            }

            // Below, answer gets one null for each normal slot, keeping answer.Count equal to
            // answerSlots.Count so that index i names the same slot in both; null marks an empty
            // slot.
            answerSlots.Clear ();
            answer.Clear ();

            // Number of visible items to be slotted
            var partsToBeFilledCount = new List<TrialItem>();
            // One slot is needed for each word part that is not a distractor, preview parts
            // included.
            foreach (var blockItem in trialItems) {
                if (blockItem.itemType != ItemType.DISTRACTOR) {
                    partsToBeFilledCount.Add(blockItem);
                }
            }

            // Create the slots, given answer length 
            int visibleSlots = partsToBeFilledCount.Count;
            // The icon slot takes a place in the row but is not an answer slot.
            int totalSlots = visibleSlots; // 1 more for icon
            if (iconSprite != null) {
                totalSlots ++;
            }

            // Width per slot: the row spans at most 1.7 units with 0.02 gaps, capped at 0.25 per
            // slot. Four slots give (1.7 − 3×0.02)/4 = 0.41, capped to 0.25; eight give (1.7 −
            // 0.14)/8 = 0.195.
            float SLOT_WIDTH = Mathf.Min ((1.7f - (totalSlots - 1) * 0.02f) / totalSlots, 0.25f);
            // Counts blocks beyond the slot count, up to 4. Two or more shrink the width by 0.01
            // per block, so 2 extra take off 0.02 and 4 take off 0.04.
            int extraDistractorsCount = Mathf.Min(4, choiceObjects.Count - visibleSlots);

            if (extraDistractorsCount > 1) {
                SLOT_WIDTH -= (extraDistractorsCount / 4f) * 0.04f;
            }

            // Centre of the first slot, chosen so the row is centred on 0. Four slots of 0.25 make
            // a row 1.06 wide: the first centre is −0.53 + 0.125 = −0.405, then −0.135, 0.135 and
            // 0.405 in steps of 0.27.
            float pos = (SLOT_WIDTH * totalSlots + 0.02f * (totalSlots - 1)) * -0.5f + SLOT_WIDTH * 0.5f;
            // Measured from the first slot and reused for every slot and block, so all of them
            // share one size.
            Vector3? slotScale = null;

            slotHolder.SetLogicalPosition (0f, SLOT_Y_POSITION);

            for (int i = 0; i < totalSlots; i++) {

                // Only the first slot can be the icon slot. It is created outside the pool and is
                // destroyed through iconHolder when the trial ends.
                bool ic = (i == 0 && iconSprite != null);
                GameObject slot = CreateSlot (slotHolder.transform, ic);
                // The scale is reset to one before the width is read, so a pooled slot's earlier
                // scale does not affect the measurement.
                slot.transform.localScale = Vector3.one;
                float sx = SLOT_WIDTH / slot.GetLogicalWidth ();
                if (slotScale == null) {
                    slotScale = new Vector3 (sx, sx, sx);
                }

                slot.transform.localScale = slotScale.Value;
                slot.SetLogicalPosition (pos, 0f);

                if (ic) {
                   
                    // Slot where model sound/image goes

                    GameObject icon = new GameObject ("icon");

                    SpriteRenderer slotImage = slot.GetComponent<SpriteRenderer>();

                    slotImage.sprite = iconBackground;

                    SpriteRenderer sr = icon.AddComponent<SpriteRenderer> ();
                    sr.sprite = iconSprite;

                    icon.transform.SetParent (slot.transform);
                    icon.transform.localScale = new Vector3 (sx, sx, sx);
                    icon.transform.localPosition = new Vector3 (0f, 0f, 0f);
                    icon.layer = slot.layer;
                    sr.sortingOrder = 4;
                    iconHolder = slot;

                } else {

                    // Normal answer slot

                    answerSlots.Add (slot);
                    // The null keeps answer aligned with answerSlots.
                    answer.Add (null);

                }

                pos += SLOT_WIDTH + 0.02f;
            }

            // Slot preview items
            for (int itemIndex = 0; itemIndex < visibleSlots; itemIndex++) {
                // itemIndex works for both lists because the icon slot is not in answerSlots.
                // Passing false for checkAnswer means the preview triggers no check and is not
                // pushed on the undo stack; the block and slot are then disabled and the
                // background hidden.
                if (correctPartsOrder != null && correctPartsOrder[itemIndex].itemType == ItemType.PREVIEW) {
                    
                    // Find item in choices and place it in correct slot
                    var blockItem = FindBlock(correctPartsOrder[itemIndex]);
                    var slot = answerSlots[itemIndex];

                    // PositionItem records the slot's position as the block's home, and the world
                    // position is then copied so the block sits exactly on the slot.
                    PositionItem(blockItem.gameObject, slot.GetLogicalPositionX(), slot.GetLogicalPositionY(), slotScale.Value);
                    blockItem.transform.position = slot.transform.position;

                    MoveToAnswerSlot(blockItem, itemIndex, false, false);
                    blockItem.gameObject.SetClickable(false);

                    blockItem.GetComponent<WordFormingItem>().enabled = false;
                    var slotComp = slot.GetComponent<Slot>();
                    slotComp.enabled = false;
                    slotComp.ShowBackground = false;
                }
            }

            // The choice row uses the same width and gap, centred on the number of choices.
            // Preview blocks are not moved but still use up a step, which leaves a gap in their
            // place.
            pos = (SLOT_WIDTH * choiceObjects.Count + 0.02f * (choiceObjects.Count - 1)) * -0.5f + SLOT_WIDTH * 0.5f;

            // Init and show the choice objects
            for (int i = 0; i < choiceObjects.Count; i++) {

                BaseTrialObject itemObject = choiceObjects [i];
                if (itemObject.Item.itemType != ItemType.PREVIEW) {
                    PositionItem (itemObject.gameObject, pos, 0.1f, slotScale.Value);
                }
                pos += SLOT_WIDTH + 0.02f;
            }

            ItemTextResizer.NormalizeTextSizeTMP (tmpList);
            tmpList.Clear ();

            // postview items
            if (postViewItem != null) {
                // A postview item doubles the start wait from 1.25 to 2.5 seconds.
                startTrialWait = 2.5f;
            }

            // Keyboard input is accepted only after all slots and blocks are in place.
            AllowInteraction = true;

            return activeTrial.Items;
        }

		/*
		 * Find the BaseTrialObject by the given item
		 * */
		private WordFormingItem FindBlock(TrialItem item) {
			// Returns the first choice whose Item equals the given item, or null when that block
			// is not among the choices, for example because it already sits in a slot.
			for(int j = 0; j < choiceObjects.Count; j++) {
				if (choiceObjects[j].Item.Equals(item)) {
					return choiceObjects [j];
				}
			}

			return null;
		}

        /// <summary>
        /// Pooled slots count as free while inactive. Every slot, pooled or not, passes through
        /// InitSlot, which activates it and clears its attached block.
        /// </summary>
        private GameObject CreateSlot(Transform parent, bool ignorePool) {
            GameObject answerslot = null;

            if (!ignorePool) {

                // Try to find free slot item from pool
                for (int i = 0; i < slotPool.Count; i++) {
                    if (!slotPool[i].activeSelf) {
                        answerslot = slotPool[i];
                        break;
                    }
                }

                // Not found, generate a new one
                if (answerslot == null) {
                    answerslot = GameObject.Instantiate<GameObject>(emptySlotPrefab);
                    answerslot.transform.parent = parent;
                    slotPool.Add(answerslot);
                }
            } else {
                answerslot = GameObject.Instantiate<GameObject>(emptySlotPrefab);
                answerslot.transform.parent = parent;
            }

            InitSlot(answerslot);

            return answerslot;
        }

        /// <summary>
        /// The world position after logical placement is stored as doubles under "oldx" and "oldy"
        /// and serves as the block's home position.
        /// </summary>
        private void PositionItem(GameObject blockItem, float x, float y, Vector3 slotScale) {
            blockItem.transform.localScale = slotScale;
            blockItem.SetLogicalPosition (x, y);
            blockItem.SetInternalData("oldx", (double)blockItem.transform.position.x);
            blockItem.SetInternalData("oldy", (double)blockItem.transform.position.y);
        }

        /// <summary>
        /// Resets a block to a free, unslotted state: falling physics (gravity 1, no velocity, drag
        /// 1), collider on, joint off with zeroed anchors, the factory's base sprite and a grey
        /// tint for previews. The text stored under OBJECT_TEXT is what answers and typed
        /// characters are compared with.
        /// </summary>
        private void InitBlockItem (BaseTrialObject blockItem, TrialItem item){
            WordFormingItem wfi = (WordFormingItem)blockItem;
            wfi.Game = this;
            wfi.enabled = true;
            blockItem.gameObject.SetInternalData(OBJECT_TEXT, item.PlainText);
            blockItem.gameObject.layer = trialItemsLayer;
            blockItem.gameObject.SetInternalData ("inslot", false);

            Rigidbody2D rb = blockItem.GetComponent<Rigidbody2D>();
            rb.gravityScale = 1f;
            rb.velocity = Vector2.zero;
            rb.drag = 1f;

            blockItem.GetComponent<Collider2D>().enabled = true;

            // reset joint2d values
            AnchoredJoint2D joint = blockItem.GetComponent<AnchoredJoint2D>();
            joint.enabled = false;
            joint.connectedAnchor = Vector2.zero;
            joint.anchor = Vector2.zero;

            SpriteRenderer sr = blockItem.GetComponent<SpriteRenderer>();
            sr.sprite = ((SpriteItemFactory)trialItemFactory).baseSprite;
            sr.color = item.itemType == ItemType.PREVIEW ? previewBlockColor : Color.white;
        }

        /// <summary>
        /// Makes a slot empty and visible again, whether it is new or reused.
        /// </summary>
        private void InitSlot(GameObject slot) {
            slot.SetActive(true);
            Slot slotScript = slot.GetComponent<Slot>();
            slotScript.AttachedBlock = null;
            slotScript.ShowBackground = true;
        }

        /*
		 *	Test if there is free answer slots, return index of first free slot if one exists
		 * */
        protected internal virtual int GetFreeAnswerSlot() {
            // Returns the first empty slot in fill order, or −1 when all slots are full. With
            // answer [X, null, null], left-to-right gives 1 and right-to-left gives 2.
            int answerSlotIndex = -1;
            int answerslotscount = 0;
            if (rightToLeft) {
                for (int j = answer.Count - 1; j >= 0; j--) {
                    if (answer [j] == null) {
                        answerSlotIndex = j;
                        break;
                    }
                }
            } else {
                foreach (WordFormingItem wfitem in answer) {
                    if (wfitem == null) {
                        answerSlotIndex = answerslotscount;
                        break;
                    }
                    answerslotscount++;
                }
            }
            return answerSlotIndex;
        }

        /*
         * This is accessed by the slotted object to inform that it has
         * been removed from the slot
         * */
        public void FreeSlot(WordFormingItem block) {
            // Undoes MoveToAnswerSlot: gravity and the free layer come back, the block rejoins the
            // choices and leaves the undo stack, its slot is emptied, and the joint that held it
            // is turned off.
            Rigidbody2D rb = block.GetComponent<Rigidbody2D>();
            rb.gravityScale = 1f;
            rb.velocity = Vector2.zero;
            block.gameObject.SetInternalData("inslot", false);
            block.gameObject.layer = trialItemsLayer;

            choiceObjects.Add (block);
            lastChosenObjects.Remove (block);
            for (int j = 0; j < answer.Count; j++) {
                if (answer[j] == block) {
                    answerSlots[j].GetComponent<Slot>().AttachedBlock = null;
                    answer[j] = null;
                    break;
                }
            }
            IgnoreBlockCollisions (block, true, true);
            block.GetComponent<Joint2D>().enabled = false;

            // The answer is no longer complete, so the apply button is disabled until the last
            // slot fills again.
            if (!applyAnswerAutomatically) {
              applyButton.interactable = false;
            }
        }

        /// <summary>
        /// A true flag makes the block pass through every other block in that list, and false
        /// restores collisions.
        /// </summary>
        internal void IgnoreBlockCollisions(WordFormingItem block, bool ignoreAnswers, bool ignoreChoices) {
            for (int j = 0; j < answer.Count; j++) {
                WordFormingItem item = answer[j];
                if (item != null) {
                    if (block != item) {
                        Physics2D.IgnoreCollision(block.coll2D, item.coll2D, ignoreAnswers);
                    }
                }
            }

            for (int j = 0; j < choiceObjects.Count; j++) {
                WordFormingItem item = choiceObjects[j];
                if (item != null && item != block) {
                    Physics2D.IgnoreCollision(block.coll2D, item.coll2D, ignoreChoices);
                }
            }
        }

        /// <summary>
        /// Takes a block out of the choices and into the given slot: gravity off, slot layer, no
        /// collisions with other blocks, and the joint pulls it to the slot. checkAnswer true is
        /// for learner moves: it pushes the block on the undo stack and checks or enables the apply
        /// button once no slot is empty. logAnswer is passed on to CheckAnswer.
        /// </summary>
        public void MoveToAnswerSlot(WordFormingItem block, int freeAnswerSlot, bool checkAnswer, bool logAnswer) {
            Rigidbody2D rb = block.GetComponent<Rigidbody2D>();
            rb.gravityScale = 0f;
            rb.velocity = Vector2.zero;
            rb.WakeUp();
            block.gameObject.layer = slotItemsLayer;

            IgnoreBlockCollisions(block, true, true);

            Slot slot = answerSlots[freeAnswerSlot].GetComponent<Slot>();
            slot.AttachedBlock = block;
            // SendToBack lowers the block's drawing order while it sits in a slot.
            block.GetComponent<WordFormingItem>().SendToBack();

            answer[freeAnswerSlot] = block;

            block.gameObject.SetInternalData("inslot", true);

            choiceObjects.Remove(block);

            if (checkAnswer) {
                HandleAnswerChanging();
                lastChosenObject = block;
                lastChosenObjects.Add(block);

                // main check
                bool hasFreeSlot = false;
                for (int i = 0; i < answer.Count; i++) {
                    if (answer[i] == null) {
                        hasFreeSlot = true;
                        break;
                    }
                }

                // Automatic mode turns input off before checking, so no further block can be
                // placed during feedback.
                if (!hasFreeSlot) {
		  if (applyAnswerAutomatically) {
		      AllowInteraction = false;
		      CheckAnswer(logAnswer);
		  } else {
		    applyButton.interactable = true;
		  }
                }
            }
	   
            // The joint is anchored at the slot's world position; ResolutionChanged later moves
            // this anchor when the aspect changes.
            AnchoredJoint2D joint = block.GetComponent<AnchoredJoint2D>();
            joint.connectedAnchor = answerSlots[freeAnswerSlot].transform.position;
            joint.enabled = true;
        }

        /// <summary>
        /// Concatenates the texts of the filled slots and skips empty ones. Right-to-left reads
        /// from the last slot to the first, so slots [b, a] give "ab".
        /// </summary>
        private string GetAnswer() {
            StringBuilder converter = new StringBuilder();
            if (rightToLeft) {
                for (int i = answer.Count - 1; i >= 0; i--) {
                    BaseTrialObject wfitem = answer[i];
                    if (wfitem != null) {
                        converter.Append(wfitem.gameObject.GetInternalData(OBJECT_TEXT));
                    }
                }
            } else {
                foreach (BaseTrialObject wfitem in answer) {
                    if (wfitem != null) {
                        converter.Append(wfitem.gameObject.GetInternalData(OBJECT_TEXT));
                    }
                }
            }
            return converter.ToString();
        }
        /// <summary>
        /// Hyphens in the target are removed and case is ignored, so a target "ab-c" accepts the
        /// answer "ABC".
        /// </summary>
        private bool IsAnswerCorrect()
        {
            if (GetAnswer().Equals(activeTrial.firstTarget.PlainText.Replace("-", string.Empty), StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports the assembled answer to the adaptation and trial result, and optionally logs the
        /// slot contents. A correct answer locks everything, queues praise and ends the trial. A
        /// wrong one either ends the trial through HandleWrongFeedbackAndEndTrial or plays wrong
        /// feedback and sends blocks home through WrongAnswerEvent.
        /// </summary>
        protected internal virtual void CheckAnswer(bool logAnswer) {

            if (activeTrial == null) {
                return;
            }

            bool isCorrect = IsAnswerCorrect();
            // correctAnswer holds the learner's assembled answer, the same string GetAnswer
            // returns.
            string correctAnswer = GetAnswer();

            List<string> playerAnswers = new List<string>();
            List<string> correctList = new List<string>();

            playerAnswers.Add(correctAnswer.ToString());

            // correctList receives the assembled answer once for each answer slot.
            for (int i = 0; i < answerSlots.Count; i++) {
                correctList.Add(correctAnswer);
            }
            adaptation.PlayerSelectedAnswer(GetAnswer(), isCorrect, 1f, playerAnswers, correctList, Time.realtimeSinceStartup - trialStartTime);

            UpdateTrialResult(isCorrect);

            if (logAnswer) {
                StringBuilder answerstring = new StringBuilder();
                for (int i = 0; i < answer.Count; i++) {
                    if (answerstring.Length > 0) {
                        answerstring.Append('|');
                    }
                    // Builds one entry per slot separated by '|', with '-' for an empty slot, for
                    // example "a|-|c".
                    answerstring.Append(answer[i] == null ? "-" : answer[i].GetComponent<ItemHolder>().item.loggingName);
                }

                ((WordFormingItemBehaviour)itemBehaviour).WordFormed(answerstring.ToString(), isCorrect);
            }

            // -------------------------------
            // the checking part starts here.
            // -------------------------------
            if (isCorrect) {

                // CORRECT!
                dontAllowBackSpace = false;
                // The loop below locks every answer block and slot; CorrectClicked runs only for
                // the block placed last.
                lastKeyWasBackSpace = false;

                for (int i = 0; i < answer.Count; i++) {
                    BaseTrialObject wfitem = answer[i];

                    if (wfitem.gameObject.activeSelf) {

                        wfitem.GetComponent<WordFormingItem>().enabled = false;
                        wfitem.gameObject.SetClickable(false);

                        answerSlots[i].GetComponent<Slot>().enabled = false;
                        wfitem.GetComponent<Rigidbody2D>().velocity = Vector2.zero;

                        if (wfitem == lastChosenObject) {
                            CorrectClicked(wfitem.gameObject, 1, true, new Vector3(), true);
                        }
                    }
                }
                lastChosenObjects.Clear();
                lastChosenObject = null;

                // With correctInstruction, the praise is queued after 0.5 seconds followed by the
                // trial's instructions; otherwise the on-correct sound plays after 0.3 seconds
                // when the feedback settings ask for a repeat.
                if (correctInstruction != null) {
                    float DELAY = 0.5f;
                    // correct (...instruction...) + correct sound + instruction sound
                    trialSoundEngine.LoadAndQueueSound(correctInstruction, null, null, DELAY);
                    trialSoundEngine.LoadAndQueueSounds(activeTrial.GetInstructions(), (QueuedSound sound) => {}, null, 0f);
                } else if (trialBehaviour.feedback.repeatSoundAfterCorrect) {
                    if (onCorrectSound != null) {
                        float DELAY = 0.3f;
                        trialSoundEngine.LoadAndQueueSound(onCorrectSound, null, null, DELAY);
                    }
                }
                applyButton.gameObject.SetActive(false);
                trialBehaviour.EndTrial();



            } else {

                // WRONG!
                WrongClicked(slotHolder, false, default(Vector3), true);

                // Both of these feedback modes hand over to the coroutine, which ends the trial
                // instead of letting the learner retry.
                if (trialBehaviour.feedback.wrong == TrialWrongFeedback.EndShowCorrect || trialBehaviour.feedback.wrong == TrialWrongFeedback.EndNoInstruction){

                    StartCoroutine(HandleWrongFeedbackAndEndTrial());

                } else {

                    // The 1 second delay applies only to the first sound queued, and later parts
                    // follow with no gap. When a sound for the assembled word exists, the order
                    // is: "but you wrote", the word itself (its callback sends blocks home), "the
                    // correct word was", then the instructions.
                    if (playWrongWordSound) {

                        float SOUND_PLAY_DELAY = 1f;
                        // Looks up a recorded sound for the learner's assembled word in the
                        // level's sound folder.
                        RandomSound instr = TrialItem.FindItemSound(correctAnswer, adaptation.levelSettings.trialSettings.soundFolder);
                        if (instr != null) {
                            if (wrongSoundInstructionPart1 != null) {
                                trialSoundEngine.LoadAndQueueSound(wrongSoundInstructionPart1, null, null, SOUND_PLAY_DELAY);
                                SOUND_PLAY_DELAY = 0f;
                            }
                            trialSoundEngine.LoadAndQueueSound(instr, (QueuedSound sound) => {
                                StartCoroutine(WrongAnswerEvent(0f));
                            }, null, SOUND_PLAY_DELAY);
                            SOUND_PLAY_DELAY = 0f;
                            if (wrongSoundInstructionPart2 != null) {
                                trialSoundEngine.LoadAndQueueSound(wrongSoundInstructionPart2, null, null, SOUND_PLAY_DELAY);
                                SOUND_PLAY_DELAY = 0f;
                            }

                        } else {
                            // Without a sound for that word, blocks go home after 1 second while
                            // the fallback sentence plays.
                            StartCoroutine(WrongAnswerEvent(1f));

                            if (wrongSoundCannotPlayWord != null) {
                                trialSoundEngine.LoadAndQueueSound(wrongSoundCannotPlayWord, null, null, SOUND_PLAY_DELAY);
                                SOUND_PLAY_DELAY = 0f;
                            }
                        }
                        trialSoundEngine.LoadAndQueueSounds(activeTrial.GetInstructions(), null, null, SOUND_PLAY_DELAY, 0f);

                    } else {
                        
                        StartCoroutine(WrongAnswerEvent(1f));
                    }

                    // disable clicking and collide with anything
                    for (int i = 0; i < answer.Count; i++) {
                        // Answer blocks and slots stay frozen until WrongAnswerEvent re-enables
                        // the ones it sends home.
                        BaseTrialObject answerItem = answer[i];
                        if (answerItem != null) {
                            answerItem.gameObject.SetClickable(false);
                            answerItem.GetComponent<WordFormingItem>().enabled = false;
                            answerSlots[i].GetComponent<Slot>().enabled = false;
                            answerItem.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Freezes the slotted blocks, destroys the icon slot, empties the answer and choice lists
        /// and the undo stack, then ends the trial as Canceled.
        /// </summary>
        protected override void CancelTrial() {
            dontAllowBackSpace = false;
            lastKeyWasBackSpace = false;

            for (int i = 0; i < answer.Count; i++) {
                answerSlots[i].GetComponent<Slot>().enabled = false;
                BaseTrialObject wfitem = answer[i];
                if (wfitem != null && wfitem.gameObject.activeSelf) {
                    wfitem.GetComponent<WordFormingItem>().enabled = false;
                    wfitem.gameObject.SetClickable(false);
                    wfitem.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                }
            }

            answer.Clear();
            Destroy(iconHolder);

            choiceObjects.Clear();
            lastChosenObjects.Clear();
            lastChosenObject = null;
            trialResult = TrialResult.Canceled;

            trialBehaviour.EndTrial();
        }

        /// <summary>
        /// With EndShowCorrect, wrong blocks are sent home with interaction kept off, and each slot
        /// still empty is then filled with its correct block, 0.1 seconds apart. With
        /// EndNoInstruction, that step is skipped. Both modes may replay the instruction and then
        /// end the trial as Wrong.
        /// </summary>
        IEnumerator HandleWrongFeedbackAndEndTrial(float delay = 1f) {

            trialBehaviour.SetTrialItemsClickable(false);

            if (trialBehaviour.feedback.wrong == TrialWrongFeedback.EndShowCorrect) {

                yield return StartCoroutine(WrongAnswerEvent(1f, false, delay));

                // slot items to be right
                for (int i = 0; i < answerSlots.Count; i++) {

                    var slot = answerSlots[i];
                    var itemObject = answer[i];
                    if (itemObject == null) {
                        itemObject = FindBlock(correctPartsOrder[i]);
		    
                        MoveToAnswerSlot(itemObject, i, false, false);
                        yield return new WaitForSeconds(0.1f);
                    }

                    itemObject.GetComponent<WordFormingItem>().enabled = false;
                    slot.GetComponent<Slot>().enabled = false;

                }
            } 

            // The coroutine waits, checking each frame, until the replayed instruction's callback
            // clears isPlaying, so the trial does not end while the instruction is still playing.
            if (trialBehaviour.feedback.repeatSoundAfterWrong) {
                if (activeTrial.GetInstructionCount() > 0) {
                    bool isPlaying = true;

                    PlayTrialInstruction (0.5f, (QueuedSound sound) => {
                        isPlaying = false;
                    });

                    while (isPlaying) {
                        yield return null;
                    }
                }
            }

            // Clear the game state
            dontAllowBackSpace = false;
            lastKeyWasBackSpace = false;

            // Disable things
            for (int i = 0; i < answer.Count; i++) {
                // Every slotted block and slot is locked before the lists are cleared and the
                // trial ends.
                BaseTrialObject wfitem = answer[i];
                if (wfitem.gameObject.activeSelf) {
                    wfitem.GetComponent<WordFormingItem>().enabled = false;
                    wfitem.gameObject.SetClickable(false);
                    answerSlots[i].GetComponent<Slot>().enabled = false;
                    wfitem.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                }
            }

            Destroy(iconHolder);
            answer.Clear();
            choiceObjects.Clear();
            lastChosenObjects.Clear();
            lastChosenObject = null;
            trialResult = TrialResult.Wrong;

            // Use the TrialBehavior function to properly end the trial
            trialBehaviour.EndTrial();

        }

        private void HandleAnswerChanging() {
            if (WispInstance != null) {
                WispInstance.UpdateWispTarget();
            }
        }


        /// <summary>
        /// After waitTime, returns blocks from the slots to their homes unless they are correct
        /// parts and locking is on. It then sets AllowInteraction to allowInteraction after
        /// delayBeforeInteractive + 0.5 seconds and updates the wisp. It stops early if the trial
        /// has ended during the wait.
        /// </summary>
        IEnumerator WrongAnswerEvent(float waitTime, bool allowInteraction = true, float delayBeforeInteractive = 0.5f) {
            yield return new WaitForSeconds(waitTime);

            if (activeTrial == null) {
                yield break;
            }

            int count = 0;
            int index = 0;
            bool noChoices = choiceObjects.Count == 0;

            for (int i = 0; i < answer.Count; i++) {

                WordFormingItem item = answer[i];
                if (item != null) {

                    // When no choices remain, the block's stored home x is overwritten with the x
                    // of the slot at the running index.
                    if (noChoices) {
                        item.gameObject.SetInternalData("oldx", (double)answerSlots[index].transform.position.x);
                    }

                    bool isCorrectPart = false;

                    // check if part of the word is correct (not just the whole answer)
                    string itemText = (string)item.gameObject.GetInternalData(OBJECT_TEXT);
                    // index counts occupied slots only, so each block is compared with
                    // correctPartsOrder at that running position; case is ignored.
                    if (correctPartsOrder != null && correctPartsOrder[index].PlainText.Equals(itemText, StringComparison.InvariantCultureIgnoreCase)) {
                        isCorrectPart = true;
                    }

                    count += itemText.Length;
                    index++;
                    bool itemlocked = isCorrectPart && lockCorrectWordParts;

                    // A correct part in a completely filled answer is dropped from the undo stack,
                    // so backspace does not pull it out.
                    if (isCorrectPart && !answer.Contains(null)) {

                        lastChosenObjects.Remove(item);
                        if (lastChosenObject == item) {
                            lastChosenObject = null;
                        }
                    }

                    // Unlocked blocks are re-enabled and sent home after 0.5 seconds, their slot
                    // component is disabled, and they become clickable again.
                    if (item != null && !itemlocked) {

                        var wfitem = item.GetComponent<WordFormingItem>();
                        wfitem.enabled = true;
                        wfitem.StartCoroutine(wfitem.RevertToHomeSlot(0.5f));

                        answerSlots[index - 1].GetComponent<Slot>().enabled = false;
                        item.gameObject.SetClickable(true);
                    }
                }
            }

            // With the default 0.5 delay, input returns 1 second after the blocks start moving.
            yield return StartCoroutine(AllowInteractionAfterDelay(allowInteraction, delayBeforeInteractive + 0.5f));

            HandleAnswerChanging();

        }

        /// <summary>
        /// Sets AllowInteraction after the delay; a delay of zero or less sets it immediately.
        /// </summary>
        IEnumerator AllowInteractionAfterDelay(bool allow, float delay) {

            if (delay > 0) {
                yield return new WaitForSeconds(delay);
            }

            AllowInteraction = allow;
        }

        protected override void Update() {

            if (!Game.Paused) {
                // Keyboard input runs before base.Update and is skipped while the game is paused.
                HandleKeyboard();
            }

            base.Update();

        }

        /// <summary>
        /// Reads one frame of keyboard input. Enter and backspace each end the frame's handling,
        /// typed characters are placed one by one, and any other frame clears both key flags.
        /// Nothing is read while AllowInteraction is false.
        /// </summary>
        protected internal virtual void HandleKeyboard() {

            if (!AllowInteraction) {
                return;
            }

            IList<char> chars = GInput.inputString.ToCharArray();

            // No input is processed while right Alt is held.
            if (GInput.GetKey(KeyCode.RightAlt)) {
                return;
            }

            // Enter only records itself in lastKeyWasEnter and places no block.
            if (GInput.GetKeyDown(KeyCode.Return) || GInput.GetKeyDown(KeyCode.KeypadEnter)) {
                if (!lastKeyWasEnter) {
                    lastKeyWasEnter = true;
                }
                lastKeyWasBackSpace = false;
                return;
            }

            if (GInput.GetKeyDown(KeyCode.Backspace)) {
                Debug.Log("backspace");
                HandleBackSpace();
                lastKeyWasEnter = false;
                return;
            }

            if (chars != null && chars.Count > 0) {
                for (int i = 0; i < chars.Count; i++) {
                    char c = chars[i];
                    HandleCharacter(c);
                }

                lastKeyWasBackSpace = false;
                lastKeyWasEnter = false;

                return;
            }

            lastKeyWasBackSpace = false;
            lastKeyWasEnter = false;
        }

		protected internal virtual void HandleBackSpace() {
			// First sends the last placed block home, if it is still in a slot. Otherwise, unless
			// dontAllowBackSpace is set, the newest block is popped from the undo stack and sent
			// home if it still sits in the answer.
			if (lastChosenObject != null && (bool)lastChosenObject.gameObject.GetInternalData ("inslot")) {
				WordFormingItem oldblock = lastChosenObject.GetComponent<WordFormingItem>();
				oldblock.StartCoroutine(oldblock.RevertToHomeSlot(0f));
				dontAllowBackSpace = false;
				return;
			}

            if (!dontAllowBackSpace && lastChosenObjects.Count > 0) {
                WordFormingItem oldblock = lastChosenObjects[lastChosenObjects.Count - 1];
                lastChosenObjects.RemoveAt(lastChosenObjects.Count - 1);

                if (answer.IndexOf(oldblock) > -1) {
                    WordFormingItem job = answer[answer.IndexOf(oldblock)].GetComponent<WordFormingItem>();
                    job.StartCoroutine(job.RevertToHomeSlot(0f));
                }
            }
        }

        /* for direct char access (keyboard input) */
        protected internal virtual void HandleCharacter(char c) {
            // Places the first choice whose whole text equals the typed character, ignoring case,
            // so blocks with longer texts never match a single key. Returning right after the move
            // avoids iterating choiceObjects after it has changed, and a full answer stops the
            // search.
            for (int i = 0; i < choiceObjects.Count; i++) {
                WordFormingItem wfitem = choiceObjects[i];
                if (((string)wfitem.gameObject.GetInternalData(OBJECT_TEXT)).Equals(c.ToString(), StringComparison.InvariantCultureIgnoreCase)) {
                    int freeAnswerSlot = GetFreeAnswerSlot();

                    if (freeAnswerSlot <= -1) {
                        break;
                    }
                    MoveToAnswerSlot(wfitem, freeAnswerSlot, true, true);
                    return;
                }
            }
        }
       
	public void ApplyButtonPressed() {
          // Button and input are disabled before the check, so the answer cannot change during
          // feedback.
          applyButton.interactable = false;
	  AllowInteraction = false;
	  CheckAnswer (logAnswer: true);
	}

        void OnEnable() {
            // The listener is attached while the component is enabled and detached with the same
            // cached delegate.
            ResolutionChange.Instance.AttachListener(resolutionChangeDelegate, true);
        }
        void OnDisable() {
            ResolutionChange.DetachListener(resolutionChangeDelegate);
        }
        /// <summary>
        /// Rescales slots and all active trial objects by the change in aspect ratio. Going from
        /// 1.5 to 2.0 multiplies scale by 2.0/1.5 ≈ 1.33. Each slotted block's joint anchor x is
        /// multiplied by the same factor, and the block is moved onto its anchor with velocity
        /// cleared.
        /// </summary>
        private void ResolutionChanged() {
            float curRatio = Camera.main.aspect;

            // Without slots there is nothing to rescale, and previousAspectRatio is left
            // unchanged.
            if (answerSlots == null || answerSlots.Count < 1) {
                return;
            }

            var slotScale = answerSlots[0].transform.localScale * curRatio / previousAspectRatio;
            for (int i = 0; i < answerSlots.Count; i++) {
                answerSlots[i].transform.localScale = slotScale;
            }

            for (int i = 0; i < trialItemFactory.activeTrialObjects.Count; i++) {
                trialItemFactory.activeTrialObjects[i].transform.localScale = slotScale;
            }

            for (int i = 0; i < answer.Count; i++) {
                BaseTrialObject wfitem = answer[i];
                if (wfitem != null) {
                    // Only blocks whose "inslot" data is set and not false are moved.
                    var inSlot = wfitem.gameObject.GetInternalData("inslot");
                    if (inSlot != null && !inSlot.Equals(false)) {
                        SpringJoint2D joint = wfitem.GetComponent<SpringJoint2D>();
                        if (joint.enabled) {
                            var hey = joint.connectedAnchor;
                            hey.x = hey.x * curRatio / previousAspectRatio;
                            joint.connectedAnchor = hey;
                        }

                        Rigidbody2D rb = wfitem.GetComponent<Rigidbody2D>();
                        rb.velocity = Vector2.zero;
                        rb.position = joint.connectedAnchor;
                    }
                }
            }

            previousAspectRatio = curRatio;
        }

        /// <summary>
        /// Returns early for a practice trial on its first try and when trialResultBefore is Wrong.
        /// </summary>
        protected override void RecordItemMistake()
        {
            if (activeTrial.practiceTrial && activeTrial.tryCount <= 1)
            {
                return;
            }
            if (trialResultBefore == TrialResult.Wrong)
            {
                return;
            }

            string loggingName = activeTrial.firstTarget.loggingName;
            int prev;
            // TryGetValue leaves prev at 0 for a name not yet counted, so the first mistake stores
            // 1.
            itemMistakes.TryGetValue(loggingName, out prev);
            prev++;
            itemMistakes[loggingName] = prev;
        }

        /// <summary>
        /// Returns the first slot that is empty or holds the wrong block, or null when every slot
        /// matches correctPartsOrder. For an empty slot it returns the correct block from the
        /// choices.
        /// </summary>
        internal BaseTrialObject GetTargetAnswerObject(bool target) {

            for (int i = 0; i < answer.Count; i++) {

                var itemObject = answer[i];

                if (itemObject == null) {
                    itemObject = FindBlock(correctPartsOrder[i]);

                    // If that correct block is not among the choices, a later slot holding a block
                    // other than its expected one is returned instead; when there is none, the
                    // result is null.
                    if (itemObject == null) {

                        // Missing part is not found in choices, the item is not correct
                        // Select any item with different text to inform of missing item
                        for (int j = i+1; j < answer.Count; j++) {
                            if (answer[j] != null && !correctPartsOrder[j].Equals(answer[j].Item)) {
                                itemObject = answer[j];
                                break;
                            }
                        }
                    }
                    return itemObject;

                } else if (!correctPartsOrder[i].Equals(itemObject.Item)) {
                    // An occupied slot whose block differs from the expected one is returned
                    // directly.
                    return itemObject;
                }
            }
            return null;
        }
    }
}
