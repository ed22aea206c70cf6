/*
 * Runs one cooking level. In each trial the ingredient and tool panels are filled from the active
 * trial, the Done button grades the picks against the current recipe step, and a chain of
 * coroutines plays the avatar's cooking timeline followed by a correct or wrong reaction. Start
 * schedules the level instructions, an optional chef dialogue and then the first trial; after
 * that, GenerateTrial and DoneButtonClicked alternate. The soup is driven by shared state: the
 * cooking routines raise soupLevel and Update eases toward it, while AddColorToSoup overwrites
 * four shader colour layers in turn. Every timeline goes through BindAvatarTimelineAndPlay, so a
 * tool must be worn before its timeline is bound, and at the end the ratio of correct trials picks
 * one of three tasting scenes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Prime31.GoKitLite;
using TMPro;
using UnityEngine.Playables;
using QuateVia.levels;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.sound;
using QuateVia.adventuremap.conversation;
using QuateVia.game;
using QuateVia.game.Logging;

namespace QuateVia.ingame.cookinggame
{
    public class CookingGame : BaseTrialGame
    {
        /// <summary>
        /// Children of this group are made interactable in GenerateTrial and locked in
        /// DoneButtonClicked, so the player cannot change a choice while its animation runs.
        /// </summary>
        [Header("CookingGame")]
        [SerializeField] private CanvasGroup levelCanvasGroup = null;
        
        [SerializeField] private GameObject banner = null;
        [SerializeField] private TMP_Text bannerText = null;

        [SerializeField] private GameObject itemsPanel = null;
        [SerializeField] private GameObject ingredientsPanel = null;
        [SerializeField] private GameObject toolsPanel = null;
        [SerializeField] private GameObject thoughtBubblesPanel = null;

        [SerializeField] private Color currentStepColor = Color.white;
        [SerializeField] private Color correctStepColor = Color.green;
        [SerializeField] private Color wrongStepColor = Color.red;

        [SerializeField] private Button doneButton = null;

        [Space]
        [SerializeField] private GameObject recipeStepDotModel = null;
        [SerializeField] private Transform recipeSteps = null;

        [Space]
        [SerializeField] private GameObject ingredientButtonPrefab = null;
        [SerializeField] private GameObject toolButtonPrefab = null;
        [SerializeField] private CookingTools cookingTools = null;
        [SerializeField] private float ingredientSpriteScale = 1f;

        [Header("Animations")]
        [SerializeField] private TimelineAsset addIngredientPlayable = null;
        [SerializeField] private GameObject ingredientPlaceholder = null;
        [SerializeField] private TimelineAsset throwIngredientsPlayable = null;
        [SerializeField] private TimelineAsset stirThePotPlayable = null;
        [SerializeField] private TimelineAsset grateIngredientPlayable = null;
        [SerializeField] private SoundSet splashSounds = null;
        /// <summary>
        /// Armed once per ingredient drop and cleared by Update after one splash, so each thrown
        /// sprite makes exactly one sound and one ripple.
        /// </summary>
        private bool needToPlaySplashSound = false;

        /// <summary>
        /// The wearable instance currently in the avatar's hand; BindAvatarTimelineAndPlay binds it
        /// to any track named "Tool", so it must be set before that call and is cleared after the
        /// item is unworn.
        /// </summary>
        private GameObject currentToolObject = null;

        /// <summary>
        /// wrongAnimations is indexed with the same index as wrongEffects, so those two arrays must
        /// line up entry for entry; entries of wrongAnimations may be null.
        /// </summary>
        [SerializeField] private TimelineAsset[] correctAnimations = null;
        [SerializeField] private TimelineAsset[] wrongAnimations = null;
        [SerializeField] private TimelineAsset[] endingAnimations = null;

        [SerializeField] private WearableItem spoonItem = null;

        [Header("Chef")]
        [SerializeField] private GameObject chefAvatar = null;
        private BaseAvatarExpressions chefExpressions = null;

        [Header("Soup")]
        [SerializeField] private Renderer soupRenderer = null;
        [SerializeField] private AudioClip cookingSound = null;
        /// <summary>
        /// Target fill of the pot from 0 (empty) to 1 (full); each recipe step adds 1 / step count,
        /// and the drawn level only follows it through the smoothing in Update.
        /// </summary>
        [Range(0f, 1f)]
        public float soupLevel = 1f;
        [SerializeField] private Transform soupLevelTransform = null;
        [SerializeField] private float soupMinY = 0f;
        /// <summary>
        /// Captured in Start from the soup transform's editor position, so the scene must be
        /// authored with the pot full; soupMinY is the empty height.
        /// </summary>
        private Vector3 soupMaxPosition;

        /// <summary>
        /// Maps fill level to uniform scale, so a pot that narrows toward the bottom can shrink the
        /// surface as it drops.
        /// </summary>
        [SerializeField] private AnimationCurve soupScaleCurve = AnimationCurve.Constant(0, 1, 1);
        [SerializeField] private ParticleSystem rippleParticles = null;

        /// <summary>
        /// Displayed level and its SmoothDamp velocity; both must persist between frames for the
        /// damping to stay continuous.
        /// </summary>
        private float currentSoupLevel = 0f;
        private float soupLevelVelo = 0f;

        //Helper vars
        private List<CookingTrialObject> trialItems = new List<CookingTrialObject>();
        /// <summary>
        /// ingredients holds only the text-type buttons and is what enables the Done button; tools
        /// holds the toggle-group buttons; both are rebuilt in every trial.
        /// </summary>
        private List<CookingTrialObject> ingredients = new List<CookingTrialObject>();
        private List<CookingTrialObject> tools = new List<CookingTrialObject>();

        [Header("Effects")]
        [SerializeField] private ParticleSystem maskingParticles = null;
        [SerializeField] private ParticleSystem choppingParticles = null;
        [SerializeField] private ParticleSystem gratingParticles = null;
        [SerializeField] private PlayableDirector[] wrongEffects = null;
        [SerializeField] private Color sicklyGreenColor = Color.green;
        [SerializeField] private Color burntColor1 = Color.black;
        [SerializeField] private Color burntColor2 = Color.black;
        [SerializeField] private NamedColors namedColors = null;
        [SerializeField] private AudioSource effectAudioSource = null;
        [SerializeField] private Projector splatProjector = null;
        /// <summary>
        /// A per-instance copy of the projector material, so tinting the splat never changes the
        /// shared asset; it is destroyed in OnDestroy.
        /// </summary>
        private Material splatMaterial = null;
        [SerializeField] private ParticleSystem soupSplashParticles = null;
        /// <summary>
        /// Cycling counters: each starts at a random offset in Start and is advanced with modulo,
        /// so consecutive reactions differ and the four soup colour layers are filled round-robin.
        /// </summary>
        private int wrongEffectIndex = 0;
        private int correctAnimIndex = 0;
        private int colorAddIndex = 0;

        private PlayableDirector avatarDirector = null;

        private CookingGameAdaptation cookingAdaptation = null;
        /// <summary>
        /// The step-dot bar is built once per level, not per trial, because GenerateTrial runs for
        /// every step.
        /// </summary>
        private bool recipeStepsCreated = false;

        public override GameLevel GetLevelForTesting()
        {
            return new GameLevel("CookingGame");
        }

        protected override void Start()
        {
            base.Start();

            //Initial UI
            SetBannerVisible(false, true);
            // Done stays disabled until ItemSelected sees at least one ingredient toggled on.
            doneButton.interactable = false;
            doneButton.onClick.AddListener(DoneButtonClicked);

            // All cooking and reaction timelines play on this director, which is driven by game
            // time so it pauses with the game.
            avatarDirector = playerAvatar.GetComponentInChildren<PlayableDirector>();
            avatarDirector.timeUpdateMode = DirectorUpdateMode.GameTime;

            ingredientPlaceholder.SetActive(false);

            splatProjector.gameObject.SetActive(false);

            // Instantiate copies the material so that later colour changes affect only this
            // level's splat.
            splatMaterial = Instantiate(splatProjector.material);
            splatProjector.material = splatMaterial;

            //Set random indexes for animations etc.
            wrongEffectIndex = UnityEngine.Random.Range(0, wrongEffects.Length);
            // colorAddIndex is drawn from 0 to 3 because the soup shader has four colour layers,
            // _Color1 to _Color4.
            correctAnimIndex = UnityEngine.Random.Range(0, correctAnimations.Length);
            colorAddIndex = UnityEngine.Random.Range(0, 4);

            cookingAdaptation = adaptation as CookingGameAdaptation;

            // The soup starts empty; soupMaxPosition keeps the full height for the lerp in
            // UpdateSoupLevel.
            soupMaxPosition = soupLevelTransform.localPosition;
            currentSoupLevel = soupLevel = 0f;

            foreach (PlayableDirector wrongEffect in wrongEffects) {
                wrongEffect.gameObject.SetActive(false);
            }

            chefExpressions = chefAvatar.GetComponent<BaseAvatarExpressions>();

            PlayLevelInstructionsAndStartTrial();

            // The subscription hides the panels when a trial ends by cancellation.
            trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;
        }

        protected override void OnDestroy() {
            Destroy(splatMaterial);

            base.OnDestroy();
        }

        protected internal override void PlayLevelInstructionsAndStartTrial(float delay = 0.2f) {
            
            //Don't let time out timer to go off during level instructions
            pauseTimeOutTimer = true;

            // The time-out timer stays paused through the instructions and the intro dialogue;
            // every path that starts the trial in DisplayIntroAndStartTrial clears the pause
            // again.
            EventScheduler.Instance.ScheduleEvent(() => {
                PlayLevelInstructions(() => {

                    // The end event is logged only while the instruction flag is still set and
                    // full logging is on, and the flag is then cleared.
                    if (playingLevelInstructions && GameSettings.logging.fullLogs) {
                        GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionEnd);
                    }

                    playingLevelInstructions = false;

                    DisplayIntroAndStartTrial();
                });
            }, delay);
        }

        private void DisplayIntroAndStartTrial() {
            // The intro dialogue runs only when intro texts exist and a conversation system is
            // present; otherwise the trial starts at once.
            if (cookingAdaptation.IntroTexts != null && cookingAdaptation.IntroTexts.Count > 0 && ConversationSystem.HasInstance) {
                ConversationSystem conversation = ConversationSystem.Instance;

                string introText = cookingAdaptation.IntroTexts[UnityEngine.Random.Range(0, cookingAdaptation.IntroTexts.Count)];
                // The literal token RECIPE in the chosen intro text is replaced by the recipe's
                // partitive name, for example "Today we cook RECIPE" gets the recipe name
                // inserted.
                introText = introText.Replace("RECIPE", cookingAdaptation.CurrentRecipe.partitiveName);

                //Hide exit button just before conversation start to prevent it from showing up in the dialog
                EventScheduler.Instance.ScheduleNextFrame(() => {
                    exitButton.SetActive(false);
                });

                // After 0.5 seconds the dialogue is parsed with the recipe name as its title; if
                // parsing fails, the same restore steps as the conversation-end callback run, so
                // the trial still starts and the exit button comes back.
                EventScheduler.Instance.ScheduleEvent(() => {
                    if (!conversation.ParseDialogue("(title=" + cookingAdaptation.CurrentRecipe.name + ") " + introText)) {
                        pauseTimeOutTimer = false;
                        exitButton.SetActive(true);
                        trialBehaviour.StartTrial();
                        return;
                    }
                    conversation.SetParticipantPortraits(chefAvatar, playerAvatar.gameObject);
                    conversation.BeginConversation(() => {
                        pauseTimeOutTimer = false;
                        exitButton.SetActive(true);
                        trialBehaviour.StartTrial();
                    });
                }, 0.5f);

                return;
            }

            pauseTimeOutTimer = false;

            trialBehaviour.StartTrial();
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            GameObject stepObj;

            //Create recipe step dots just once
            if (!recipeStepsCreated) { 
                //Build recipe step "progress bar"
                for (int i = 0; i < cookingAdaptation.CurrentRecipe.steps.Count; i++) {
                    // One dot is added per recipe step, and then the first child is destroyed. If
                    // the container starts with one child, 5 steps give 6 children and then 5, one
                    // per step, which is the layout the step-index lookups rely on.
                    stepObj = Instantiate(recipeStepDotModel, recipeSteps);
                }

                DestroyImmediate(recipeSteps.GetChild(0).gameObject);
                recipeStepsCreated = true;
            }

            //Indicate current step
            stepObj = recipeSteps.GetChild(cookingAdaptation.CurrentRecipeStepIndex).gameObject;
            // The dot at the current step index is tinted as the active step; DoneButtonClicked
            // later recolours it as right or wrong.
            if (stepObj != null) {
                stepObj.GetComponent<Image>().color = currentStepColor;
            }

            //Destroy old one and clear list
            Transform ingredientsTr = ingredientsPanel.transform;
            // Children are destroyed from the last index down so the remaining indices stay valid.
            // DestroyImmediate empties the panels in this frame, before the new buttons are added.
            for (int i = ingredientsTr.childCount - 1; i >= 0; i--) {
                DestroyImmediate(ingredientsTr.GetChild(i).gameObject);
            }
            Transform toolsTr = toolsPanel.transform;
            for (int i = toolsTr.childCount - 1; i >= 0; i--) {
                DestroyImmediate(toolsTr.GetChild(i).gameObject);
            }

            //Instantiate trial items
            List<TrialItem> trialItems = activeTrial.Items;
            // Tool buttons share this toggle group, so at most one tool can be on at a time;
            // ingredient buttons are independent toggles.
            var toggleGroup = toolsPanel.GetComponent<ToggleGroup>();
            // The local trialItems shadows the field, so the field is named with this. when it is
            // cleared and filled.
            this.trialItems.Clear();
            ingredients.Clear();
            tools.Clear();

            // Text-type trial items become ingredient buttons with the item's own image;
            // model-type items become tool buttons whose icon comes from the cooking tool
            // catalogue via the recipe item's toolID. A button without an icon shows the item name
            // as text instead.
            foreach (TrialItem item in trialItems) {
                GameObject trialItemObj = null;
                CookingTrialObject trialItem = null;

                CookingGameAdaptation.RecipeItem recipeItem = cookingAdaptation.GetRecipeItem(item.name);

                switch (item.itemType) {
                    case ItemType.TEXT:
                        trialItemObj = Instantiate(ingredientButtonPrefab, ingredientsTr);
                        trialItem = trialItemObj.GetComponent<CookingTrialObject>();
                        ingredients.Add(trialItem);
                        trialItem.SetIcon(item.Image);
                        break;

                    case ItemType.MODEL:
                        trialItemObj = Instantiate(toolButtonPrefab, toolsTr);
                        trialItem = trialItemObj.GetComponent<CookingTrialObject>();
                        trialItem.toggle.group = toggleGroup;
                        tools.Add(trialItem);
                        CookingTool cookingTool = cookingTools.Get(recipeItem.toolID);
                        if (cookingTool != null) {
                            trialItem.SetIcon(cookingTool.buttonSprite);
                        }
                        break;
                }
                trialItemObj.name = item.name;
                trialItem.Item = item;                

                if (trialItem.HasIcon) {
                    trialItem.TextEnabled = false;
                } else {
                    trialItem.text.text = item.name;
                    trialItem.TextEnabled = true;
                }

                this.trialItems.Add(trialItem);

                //Re-attach listeners
                trialItem.toggle.onValueChanged.RemoveAllListeners();
                // trialItem is declared inside the loop, so each listener captures its own button
                // rather than the last one created.
                trialItem.toggle.onValueChanged.AddListener((bool selected) => {
                    ItemSelected(trialItem, selected);
                });

                // RecipeItem links the button to the recipe definition, which grading, colour
                // lookup and tool choice all read later.
                trialItem.RecipeItem = cookingAdaptation.GetRecipeItem(item.name);
            }

            //Disable all wrong effects
            foreach (PlayableDirector wrongEffect in wrongEffects) {
                // Wrong-answer effects from the previous trial are switched off before the new
                // instruction is shown.
                wrongEffect.gameObject.SetActive(false);
            }

            bannerText.text = activeTrial.TextInstruction;
            SetBannerVisible(true, true);

            levelCanvasGroup.interactable = true;
            doneButton.interactable = false;
            // Unlike the field, this returns the active trial's item list.
            return trialItems;
        }

        protected override void Update() {
            base.Update();

            // SmoothDamp with a 0.5-second smoothing time moves the drawn level toward soupLevel,
            // and the whole update is skipped on frames where game time does not advance.
            if (Time.deltaTime > 0f) {
                currentSoupLevel = Mathf.SmoothDamp(currentSoupLevel, soupLevel, ref soupLevelVelo, 0.5f);
                UpdateSoupLevel(currentSoupLevel);

                // The first second of the drop timeline is ignored; after that, once the falling
                // placeholder is within 0.1 units of the soup surface, one splash sound at a
                // random pitch from 0.9 to 1.1 and one white ripple are produced.
                if (needToPlaySplashSound && ingredientPlaceholder.activeSelf && avatarDirector.time > 1.0) {
                    if (ingredientPlaceholder.transform.position.y < soupLevelTransform.position.y + 0.1f) {
                        needToPlaySplashSound = false;
                        SoundEngine.Instance.Play(splashSounds, 1f, UnityEngine.Random.Range(0.9f, 1.1f));

                        ParticleSystem.EmitParams emission = new ParticleSystem.EmitParams();
                        Vector3 rPos = ingredientPlaceholder.transform.position;
                        rPos.y = soupLevelTransform.position.y + 0.01f;
                        rPos.z -= 0.1f;
                        // The ripple is placed just above the surface and 0.1 units nearer on z,
                        // then converted into the ripple system's local space before emitting.
                        emission.position = rippleParticles.transform.InverseTransformPoint(rPos);
                        emission.startSize = 0.7f;
                        emission.startLifetime = 1f;
                        emission.startColor = Color.white;
                        rippleParticles.Emit(emission, 1);
                    }
                }
            }
        }
        
        private void UpdateSoupLevel(float level) {
            // Only y changes between the levels: level 0 puts the surface at soupMinY, 1 at the
            // authored position, and 0.5 halfway between. The scale comes from the curve at the
            // same level.
            Vector3 minPosition = new Vector3(soupMaxPosition.x, soupMinY, soupMaxPosition.z);
            soupLevelTransform.localPosition = Vector3.Lerp(minPosition, soupMaxPosition, level);
            float scale = soupScaleCurve.Evaluate(level);
            soupLevelTransform.localScale = new Vector3(scale, scale, scale);
        }

        private void OnTrialEnding() {
            // The panels are hidden only when the trial result before or after is Canceled; other
            // endings leave hiding to the animation routines.
            if (trialResultBefore == TrialResult.Canceled || trialResult == TrialResult.Canceled) {
                SetBannerVisible(false, true);
            }
        }

        private void ItemSelected(CookingTrialObject trialObject, bool isSelected) {
            //Enable/disable done button (at least one ingredient needs to be selected)
            int selectedItemsCount = 0;
            // Only ingredient buttons count, so a tool alone never enables Done.
            selectedItemsCount = ingredients.CountHowMany(it => it.toggle.isOn);

            doneButton.interactable = (selectedItemsCount > 0);

            // The selected button pulses while it is on.
            trialObject.GetComponentInChildren<PulseAnimation>().enabled = isSelected;

            // The cooking routines switch toggles off while an animation plays, and that fires
            // this handler; the click sound is skipped then so that only real taps click.
            if (!trialBehaviour.trialAnimPlaying) {
                SoundEngine.Instance.PlayClickEffect();
            }
        }

        public void DoneButtonClicked() {
            bool correct = true;
            // Grading has two parts: any selected non-target fails the step; otherwise every
            // required target must be selected and, if the step has optional targets, at least one
            // of them must be. For example, with required A and B and optional C and D, picking A,
            // B and C passes, while A and B alone fail.
            CookingGameAdaptation.RecipeStep recipeStep = cookingAdaptation.CurrentRecipeStep;

            //Check distractors
            int distractorsSelected = trialItems.CountHowMany(it => !it.Item.isTarget && it.IsSelected);
            print(" distractors selected: " + distractorsSelected);
            // One selected distractor is enough to skip the target check and mark the answer
            // wrong.
            if (distractorsSelected > 0) {
                correct = false;
            }

            if (correct) {

                // Optional targets are counted and always pass one by one; required targets must
                // be selected and listed in the step's targets. A target in neither list fails and
                // ends the loop early.
                bool allTargetsOk = true;
                int optionalTargetCount = 0;
                int optionalTargetSelected = 0;

                //Check targets
                foreach (CookingTrialObject item in trialItems) {
                    if (item.Item.isTarget) {
                        bool ok = false;
                        if (recipeStep.optionalTargets.Contains(item.RecipeItem)) {
                            optionalTargetCount += 1;
                            if (item.IsSelected) optionalTargetSelected += 1;
                            ok = true;

                        } else if (item.IsSelected && recipeStep.targets.Contains(item.RecipeItem)) {
                            ok = true;
                        }

                        print(" target: " + item.RecipeItem + ", OK: " + ok + ", optional: " + recipeStep.optionalTargets.Contains(item.RecipeItem));
                        if (!ok) {
                            allTargetsOk = false;
                            break;
                        }
                    }
                }

                // If the step has optional targets and none was picked, the answer is wrong even
                // when all required targets were selected.
                if (optionalTargetCount > 0 && optionalTargetSelected <= 0) {
                    allTargetsOk = false;
                }

                print("All targets OK: " + allTargetsOk + ", optional targets: " + optionalTargetSelected + "/" + optionalTargetCount);

                correct = allTargetsOk;
            }

            // Input stays locked and trialAnimPlaying stays true until the answer routine
            // finishes; the next GenerateTrial re-enables the panel.
            levelCanvasGroup.interactable = false;
            trialBehaviour.trialAnimPlaying = true;

            if (correct) {
                //Play approve tone when Done-button is pressed
                CorrectClicked(doneButton.gameObject, 1, false, default(Vector3), false);
                //DoneButtonClicked always highlights selected items
                foreach (CookingTrialObject trialItem in trialItems) {
                    // On a correct answer each selected button is highlighted after the approve
                    // tone.
                    if (trialItem.IsSelected) {
                        HighlightPoint(trialItem.gameObject, true);
                    }
                }
            }
            else {
                WrongClicked(doneButton.gameObject, true);
            }

            if (chefExpressions != null) {
                if (!correct) {
                    chefExpressions.SetRandomAngryExpression(2f);
                }
                else {
                    chefExpressions.SetRandomHappyExpression(2f);
                }
            }

            // The result is recorded before the selection event and EndTrial, so both see the
            // graded outcome.
            UpdateTrialResult(correct);

            // The logging names of all selected buttons, ingredients and tools alike, are joined
            // into the selection event.
            List<string> itemNames = new List<string>();
            foreach (CookingTrialObject trialItem in trialItems) {
                if (trialItem.IsSelected) {
                    itemNames.Add(trialItem.Item.loggingName);
                }
            }
            itemBehaviour.itemEvents.InvokeTrialSelectedEvent(itemNames.ListToString(), correct);

            trialBehaviour.EndTrial();

            //Color panel for the recipe step
            Transform stepTr = recipeSteps.GetChild(cookingAdaptation.CurrentRecipeStepIndex - 1);
            // The step index is read after EndTrial, and one is subtracted to reach the dot of the
            // step just answered; this relies on the index having moved on by then.
            if (stepTr != null) {
                stepTr.GetComponent<Image>().color = correct ? correctStepColor : wrongStepColor;
            }

            //Play tool sound, if there was tool in trial items
            CookingTrialObject toolObj = trialItems.Find(i => i.RecipeItem.type == CookingGameAdaptation.RecipeItemType.Tool && i.IsSelected);
            if (toolObj != null) {
                CookingTool cookingTool = cookingTools.Get(toolObj.RecipeItem.toolID);
                if (cookingTool != null && cookingTool.audio != null) {
                    SoundEngine.Instance.Play(cookingTool.audio);
                }
            }

            // Either routine plays the cooking first and then the reaction; both clear
            // trialAnimPlaying when done.
            if (!correct) {
                StartCoroutine(WrongAnswerAnimationRoutine(toolObj));
            } else {
                StartCoroutine(CorrectAnswerAnimationRoutine(toolObj));
            }
        }

        /// <summary>
        /// Used when the tool is neither knife nor grater, or when no tool was picked. Ingredients
        /// drop one by one and then the tool stirs; with no tool, only the cooking sound plays.
        /// </summary>
        private IEnumerator AddIngredientsRoutine(CookingGameAdaptation.RecipeItem tool) {

            // A step is worth 1 / step count of the pot, split evenly over the dropped
            // ingredients. With 4 steps and 2 ingredients, each drop adds 0.125; with no droppable
            // ingredient the whole 0.25 is added at once.
            float soupDelta = 1f / cookingAdaptation.CurrentRecipe.steps.Count;

            // Only selected ingredients that have an icon are dropped, because the placeholder
            // needs a sprite to show.
            int count = trialItems.CountHowMany(i => 
                i.IsSelected && 
                i.HasIcon && 
                i.RecipeItem.type == CookingGameAdaptation.RecipeItemType.Ingredient
            );

            if (count <= 0) {
                soupLevel += soupDelta;
            }

            foreach (CookingTrialObject trialItem in trialItems) {
                // Items that are skipped, if they are ingredients, are switched off so no
                // ingredient stays selected after the step.
                if (!trialItem.IsSelected || !trialItem.HasIcon || trialItem.RecipeItem.type != CookingGameAdaptation.RecipeItemType.Ingredient) {
                    if (trialItem.RecipeItem.type == CookingGameAdaptation.RecipeItemType.Ingredient) {
                        trialItem.toggle.isOn = false;
                    }

                    continue;
                }

                SpriteRenderer sr = ingredientPlaceholder.GetComponentInChildren<SpriteRenderer>(true);
                sr.sprite = trialItem.GetIcon();
                // Scales the sprite so its longer side equals ingredientSpriteScale; a 2 by 1 unit
                // sprite with a setting of 1 gets a scale of 0.5.
                float scale = ingredientSpriteScale / Mathf.Max(sr.sprite.bounds.size.x, sr.sprite.bounds.size.y);
                sr.transform.localScale = new Vector3(scale, scale, scale);
                sr.gameObject.SetActive(true);

                AutoRotation ar = sr.GetComponent<AutoRotation>();
                sr.transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-15f, 15f));
                if (ar != null) {
                    ar.autoRotationSpeed = new Vector3(0, 0, UnityEngine.Random.Range(-15f, 15f));
                }

                // This arms Update to play one splash when the placeholder reaches the surface
                // during this drop.
                needToPlaySplashSound = true;

                // The coroutine waits the full timeline length so drops never overlap on the
                // shared placeholder.
                BindAvatarTimelineAndPlay(avatarDirector, addIngredientPlayable);

                yield return new WaitForSeconds((float)addIngredientPlayable.duration);

                // Turning the toggle off here fires ItemSelected, whose click sound is suppressed
                // while trialAnimPlaying is set.
                trialItem.toggle.isOn = false;

                //Set soup color
                Color ingColor = namedColors.ParseColor(trialItem.RecipeItem.color);
                AddColorToSoup(ingColor);

                if (count > 0) {
                    soupLevel += soupDelta / count;
                }
            }

            // The tool is worn before binding so the timeline's Tool track gets the new instance,
            // and it is removed from the left hand after stirring.
            if (tool != null) {
                CookingTool cookingTool = cookingTools.Get(tool.toolID);
                if (cookingTool != null && cookingTool.wearableItem != null) {
                    currentToolObject = playerAvatar.WearItem(cookingTool.wearableItem.gameObject, false, false);
                }

                BindAvatarTimelineAndPlay(avatarDirector, stirThePotPlayable);
                yield return new WaitForSeconds((float)stirThePotPlayable.duration);

                playerAvatar.UnWearItem(AvatarSlot.leftHandItem, false, false);
                currentToolObject = null;

            } else {
                SoundEngine.Instance.Play(cookingSound);
                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Runs when the tool ID is grater. For each selected ingredient the grater timeline plays
        /// and grated particles in the ingredient's colour start 60 % of the way in. The tool
        /// argument must be non-null.
        /// </summary>
        private IEnumerator GrateIngredientsRoutine(CookingGameAdaptation.RecipeItem tool) {
            
            float soupDelta = 1f / cookingAdaptation.CurrentRecipe.steps.Count;

            int count = trialItems.CountHowMany(i =>
                i.IsSelected &&
                i.HasIcon &&
                i.RecipeItem.type == CookingGameAdaptation.RecipeItemType.Ingredient
            );

            if (count <= 0) {
                soupLevel += soupDelta;
            }

            // The grater stays in the hand through all ingredients and is taken from the right
            // hand at the end.
            CookingTool cookingTool = cookingTools.Get(tool.toolID);
            if (cookingTool != null && cookingTool.wearableItem != null) {
                currentToolObject = playerAvatar.WearItem(cookingTool.wearableItem.gameObject, false, false);
            }

            var colors = new List<Color>();
            var particleMain = maskingParticles.main;
            // The masking particles wait 1.5 seconds after each Play before emitting.
            particleMain.startDelay = 1.5f;
            foreach (CookingTrialObject trialItem in trialItems) {
                if (!trialItem.IsSelected || !trialItem.HasIcon || trialItem.RecipeItem.type != CookingGameAdaptation.RecipeItemType.Ingredient) {
                    if (trialItem.RecipeItem.type == CookingGameAdaptation.RecipeItemType.Ingredient) {
                        trialItem.toggle.isOn = false;
                    }

                    continue;
                }

                maskingParticles.gameObject.SetActive(true);
                maskingParticles.Play();
                colors.Clear();
                colors.Add(namedColors.ParseColor(trialItem.RecipeItem.color));
                // Grating particles (chop is false) run for 0.8 seconds, one burst every 0.07
                // seconds, starting at 60 % of the grate timeline.
                StartCoroutine(ChoppingParticlesRoutine(colors, 0.8f, 0.07f, (float)grateIngredientPlayable.duration * 0.6f, false));

                SpriteRenderer sr = ingredientPlaceholder.GetComponentInChildren<SpriteRenderer>(true);
                sr.sprite = trialItem.GetIcon();
                float scale = ingredientSpriteScale / Mathf.Max(sr.sprite.bounds.size.x, sr.sprite.bounds.size.y);
                sr.transform.localScale = new Vector3(scale, scale, scale);
                sr.gameObject.SetActive(true);

                AutoRotation ar = sr.GetComponent<AutoRotation>();
                sr.transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-15f, 15f));
                if (ar != null) {
                    ar.autoRotationSpeed = new Vector3(0, 0, UnityEngine.Random.Range(-15f, 15f));
                }

                BindAvatarTimelineAndPlay(avatarDirector, grateIngredientPlayable);

                yield return new WaitForSeconds((float)grateIngredientPlayable.duration);

                //Set soup color
                Color ingColor = namedColors.ParseColor(trialItem.RecipeItem.color);
                AddColorToSoup(ingColor);

                trialItem.toggle.isOn = false;

                if (count > 0) {
                    soupLevel += soupDelta / count;
                }
            }

            playerAvatar.UnWearItem(AvatarSlot.rightHandItem, false, false);
            currentToolObject = null;
        }

        /// <summary>
        /// Runs when the tool ID is knife. All selected ingredients are thrown together as one
        /// sprite group in a single timeline, the first four ingredient colours are added
        /// afterwards, and one full step of soup level is added at the very end.
        /// </summary>
        private IEnumerator ThrowIngredientsRoutine(CookingGameAdaptation.RecipeItem tool) {
            maskingParticles.gameObject.SetActive(true);
            var particleMain = maskingParticles.main;
            // The masking particles wait 2.05 seconds after Play, a different delay from the
            // grater's 1.5.
            particleMain.startDelay = 2.05f;
            maskingParticles.Play();

            SpriteRenderer sr = ingredientPlaceholder.GetComponentInChildren<SpriteRenderer>(true);
            // The sprite group shows every chosen ingredient together, so the single placeholder
            // sprite is hidden for this animation.
            var spriteGroup = ingredientPlaceholder.GetComponentInChildren<SpriteGroup>(true);

            var sprites = new List<Sprite>(trialItems.Count);
            foreach (CookingTrialObject trialItem in trialItems) {
                if (!trialItem.IsSelected || !trialItem.HasIcon || trialItem.RecipeItem.type != CookingGameAdaptation.RecipeItemType.Ingredient) {
                    continue;
                }

                sprites.Add(trialItem.GetIcon());
            }
            spriteGroup.SetSprites(sprites);

            spriteGroup.gameObject.SetActive(true);
            sr.gameObject.SetActive(false);

            // After 0.7 seconds the avatar's eyes follow the bowl, and the target is cleared once
            // the timeline ends.
            EventScheduler.Instance.ScheduleEvent(() => {
                //Avatar looks at the bowl
                playerAvatar.GetComponent<EyeFollower>().lookAt = ingredientPlaceholder.transform;
            }, 0.7f);

            AutoRotation ar = sr.GetComponent<AutoRotation>();
            sr.transform.localEulerAngles = Vector3.zero;
            if (ar != null) {
                ar.autoRotationSpeed = Vector3.zero;
            }

            var colors = new List<Color>();
            // Colours are taken only from selected ingredients that have a colour name; unselected
            // items and tools add none.
            foreach (CookingTrialObject trialItem in trialItems) {
                if (!trialItem.IsSelected) continue;
                CookingGameAdaptation.RecipeItem recipeItem = trialItem.RecipeItem;
                if (recipeItem.type == CookingGameAdaptation.RecipeItemType.Ingredient &&
                    !string.IsNullOrEmpty(recipeItem.color)) {
                    colors.Add(namedColors.ParseColor(recipeItem.color));
                }
            }
            if (colors.Count > 0) {
                StartCoroutine(ChoppingParticlesRoutine(colors, 0.7f, 0.07f, (float)throwIngredientsPlayable.duration * 0.675f, true));
            }

            // The knife is worn before binding so the Tool track receives it.
            CookingTool cookingTool = cookingTools.Get(tool.toolID);
            if (cookingTool != null && cookingTool.wearableItem != null) {
                currentToolObject = playerAvatar.WearItem(cookingTool.wearableItem.gameObject, false, false);
            }

            BindAvatarTimelineAndPlay(avatarDirector, throwIngredientsPlayable);
            
            yield return new WaitForSeconds((float)throwIngredientsPlayable.duration);

            playerAvatar.GetComponent<EyeFollower>().lookAt = null;

            spriteGroup.gameObject.SetActive(false);

            // Selected ingredients are switched off only after the throw, so their sprites stay
            // valid while the group is shown.
            foreach (CookingTrialObject trialItem in trialItems) {
                if (trialItem.IsSelected && trialItem.RecipeItem.type == CookingGameAdaptation.RecipeItemType.Ingredient) {
                    trialItem.toggle.isOn = false;
                }
            }
           
            playerAvatar.UnWearItem(AvatarSlot.leftHandItem, false, false);
            currentToolObject = null;

            if (colors.Count > 0) {
                // At most four colours are added because the soup has four layers; a fifth would
                // overwrite a layer already changed in this step.
                for (int i = 0; i < colors.Count; i++) { 
                    if (i >= 4) break;

                    AddColorToSoup(colors[i]);
                }
            }

            // After all add soup level
            SoundEngine.Instance.Play(cookingSound);
            // The level is raised once after the whole throw, by 1 / step count, rather than per
            // ingredient.
            soupLevel += 1f / cookingAdaptation.CurrentRecipe.steps.Count;
        }

        /// <summary>
        /// Sets the Cooking animator flag, waits half a second, runs the routine that matches the
        /// tool, and then clears the flag.
        /// </summary>
        private IEnumerator TriggerCookAnimationRoutine(CookingTrialObject currentTool) {
            playerAvatar.GetAnimator().SetBool("Cooking", true);

            yield return new WaitForSeconds(0.5f);

            bool animPlayed = false;
            if (currentTool != null) {
                string toolId = currentTool.RecipeItem.toolID;

                // Tool IDs are compared without regard to case; knife and grater have their own
                // routines, and anything else, including no tool at all, falls back to
                // AddIngredientsRoutine.
                if (toolId.EqualsIgnoreCase("knife")) {
                    animPlayed = true;
                    yield return StartCoroutine(ThrowIngredientsRoutine(currentTool.RecipeItem));
                } else if (toolId.EqualsIgnoreCase("grater")) {
                    animPlayed = true;
                    yield return StartCoroutine(GrateIngredientsRoutine(currentTool.RecipeItem));
                }

            }
            if (!animPlayed) {
                yield return StartCoroutine(AddIngredientsRoutine(currentTool != null ? currentTool.RecipeItem : null));
            }

            playerAvatar.GetAnimator().SetBool("Cooking", false);
        }

        private IEnumerator CorrectAnswerAnimationRoutine(CookingTrialObject currentTool) {
            yield return StartCoroutine(TriggerCookAnimationRoutine(currentTool));

            // The minimum expression duration is set to 0 so the reaction's quick expression
            // changes apply at once, and it is restored after the animation.
            NewAvatarExpressions expressions = PlayerAvatarExpressions as NewAvatarExpressions;
            float minTime = expressions.minExpressionDuration;
            expressions.minExpressionDuration = 0f;
            var blinker = playerAvatar.GetComponentInChildren<BlendShapeEyeBlinker>();

            //Play success animation
            int index = correctAnimIndex++ % correctAnimations.Length;
            // Reactions rotate from a random starting index, so a level plays them in a different
            // order each time.
            TimelineAsset anim = correctAnimations[index];
            BindAvatarTimelineAndPlay(avatarDirector, anim);

            // Each index has its own face: 0 sticks the tongue out at 40 % of the timeline; 1 and
            // 2 smile with eyes closed for 80 % of it and sniff four times, 0.75 seconds apart;
            // any other index gets a random happy face.
            switch (index) {
                case 0:
                    EventScheduler.Instance.ScheduleEvent(() => {
                        PlayerAvatarExpressions.SetCurrentExpression("TongueOut");
                    }, (float)anim.duration * 0.4f);
                    break;

                case 1:
                case 2:
                    PlayerAvatarExpressions.SetCurrentExpression(ExpressionName.Smile);
                    blinker.CloseEyes((float)anim.duration * 0.8f);
                    StartCoroutine(SniffRoutine(expressions, 4));
                    break;

                default:
                    PlayerAvatarExpressions.SetRandomHappyExpression(1.5f);
                    break;
            }

            // The panels are hidden and trialAnimPlaying is cleared only after the whole timeline,
            // which lets the next trial begin.
            yield return new WaitForSeconds((float)anim.duration);

            expressions.minExpressionDuration = minTime;
            SetBannerVisible(false, true);
            trialBehaviour.trialAnimPlaying = false;
        }

        private IEnumerator WrongAnswerAnimationRoutine(CookingTrialObject currentTool) {
            yield return StartCoroutine(TriggerCookAnimationRoutine(currentTool));

            // The effect index also selects the matching avatar timeline, so the effect and the
            // animation stay in sync.
            int index = wrongEffectIndex++ % wrongEffects.Length;
            // Holding LeftControl forces index 1, the spill-over effect.
            if (GInput.GetKey(KeyCode.LeftControl)) {
                index = 1; //Force spill over to be shown
            }
            PlayableDirector effect = wrongEffects[index];
            effect.gameObject.SetActive(true);
            effect.Play();

            TimelineAsset anim = wrongAnimations[index];
            if (anim != null) {
                BindAvatarTimelineAndPlay(avatarDirector, anim);
            }

            // Index 0 burns the soup: after 1 second it adds four colours between the two burnt
            // tones, which overwrites all four layers because AddColorToSoup moves through them in
            // turn.
            switch (index) {
                case 0:
                    PlayerAvatarExpressions.SetCurrentExpression(UnityEngine.Random.value < 0.6f ? ExpressionName.Dislike : ExpressionName.Disgust, 5f);
                    EventScheduler.Instance.ScheduleEvent(() => {
                        PlayerAvatarExpressions.SetCurrentExpression("Sigh");
                    }, (anim != null ? (float)anim.duration : (float)effect.duration) * 0.6f);

                    EventScheduler.Instance.ScheduleEvent(() => {
                        AddColorToSoup(Color.Lerp(burntColor1, burntColor2, UnityEngine.Random.value));
                        AddColorToSoup(Color.Lerp(burntColor1, burntColor2, UnityEngine.Random.value));
                        AddColorToSoup(Color.Lerp(burntColor1, burntColor2, UnityEngine.Random.value));
                        AddColorToSoup(Color.Lerp(burntColor1, burntColor2, UnityEngine.Random.value));
                    }, 1f);
                    break;
                case 1:
                    PlayerAvatarExpressions.SetCurrentExpression("Perplexed");
                    EventScheduler.Instance.ScheduleEvent(() => {
                        PlayerAvatarExpressions.SetCurrentExpression("Shout");
                    }, 1f);
                    EventScheduler.Instance.ScheduleEvent(() => {
                        PlayerAvatarExpressions.SetCurrentExpression("Sigh");
                    }, 3f);
                    // Index 1 spills: the splat takes the average of all four soup layers, and the
                    // splash particles blend from the average of layers 1 and 2 to that of layers
                    // 3 and 4.
                    splatMaterial.color = GetSoupColorAverage(0, 4);
                    var particleMain = soupSplashParticles.main;
                    particleMain.startColor = new ParticleSystem.MinMaxGradient(GetSoupColorAverage(0, 2), GetSoupColorAverage(2, 4));
                    break;
                case 2:
                    PlayerAvatarExpressions.SetCurrentExpression(ExpressionName.Disappointed, 5f);
                    EventScheduler.Instance.ScheduleEvent(() => {
                        PlayerAvatarExpressions.SetCurrentExpression("Sigh");
                    }, (anim != null ? (float)anim.duration : (float)effect.duration) * 0.6f);
                    break;

                default:
                    PlayerAvatarExpressions.SetRandomSadExpression(1.5f);
                    break;
            }

            //Wait 
            float time = 0f;
            // The wait lasts as long as the longer of the effect and the avatar timeline, and the
            // panels are hidden halfway through.
            float duration = (float) effect.duration;
            if (anim != null && anim.duration > duration) duration = (float)anim.duration;

            bool uiHidden = false;
            while (time < duration) {
                yield return null;
                time += Time.deltaTime;

                if (!uiHidden && time >= duration * 0.5f) {
                    SetBannerVisible(false, true);
                    uiHidden = true;
                }
            }

            // The effect object is switched off only after the wait, so the next trial begins with
            // no wrong effect showing.
            trialBehaviour.trialAnimPlaying = false;
            effect.gameObject.SetActive(false);
        }

        /// <summary>
        /// Averages the shader properties _Color(layerStart+1) up to _Color(layerEnd), with
        /// layerEnd excluded; for example (0, 2) averages _Color1 and _Color2. Alpha is always 1.
        /// </summary>
        private Color GetSoupColorAverage(int layerStart, int layerEnd) {
            var material = soupRenderer.material;
            float r = 0f;
            float g = 0f;
            float b = 0f;
            for (int i = layerStart; i < layerEnd; i++) {
                Color c = material.GetColor("_Color" + (i+1));
                r += c.r;
                g += c.g;
                b += c.b;
            }
            float cnt = layerEnd - layerStart;
            r = r / cnt;
            g = g / cnt;
            b = b / cnt;
            return new Color(r, g, b, 1f);
        }

        /// <summary>
        /// Writes the colour into the next of the four layers in turn. Saturation is scaled by 0.8
        /// and lightness by a random factor from 0.7 to 0.9, and the result is blended 60 % over
        /// the layer's current colour, then tweened over 0.5 seconds.
        /// </summary>
        private void AddColorToSoup(Color color) {
            // Taking the counter modulo 4 wraps it, so after _Color4 the next call writes _Color1
            // again.
            int colorIndex = (colorAddIndex++) % 4;
            ColorExtensions.ToHSL(color, out float H, out float S, out float L);
            S = S * 0.8f;
            L = L * UnityEngine.Random.Range(0.7f, 0.9f);
            string shaderParamName = "_Color" + (colorIndex + 1);

            // The start point is the layer's value at this moment, which may be partway through an
            // earlier tween.
            Color newColor = Color.Lerp(soupRenderer.material.GetColor(shaderParamName), ColorExtensions.HSLToColor(H, S, L), 0.6f);
            GoKitLite.instance.colorTo(soupRenderer.transform, 0.5f, newColor, shaderParamName);
        }

        /// <summary>
        /// Binds each track of the timeline by output type or stream name, then plays it on the
        /// director. Tracks that match none of the rules keep whatever binding they already had.
        /// </summary>
        private void BindAvatarTimelineAndPlay(PlayableDirector director, TimelineAsset timeline) {
            foreach (PlayableBinding track in timeline.outputs) {
                // An Animator track is bound to the avatar only when its stream is named
                // AvatarAnimator, and any AudioSource track goes to the effect source whatever its
                // name.
                if (track.outputTargetType == typeof(Animator) && track.streamName.Equals("AvatarAnimator")) {
                    director.SetGenericBinding(track.sourceObject, playerAvatar.GetAnimator()); 
                } else if (track.outputTargetType == typeof(AudioSource)) {
                    director.SetGenericBinding(track.sourceObject, effectAudioSource);
                } else if (track.streamName.Equals("Avatar")) {
                    director.SetGenericBinding(track.sourceObject, playerAvatar.gameObject);
                } else if (track.streamName.Equals("Target")) {
                    director.SetGenericBinding(track.sourceObject, ingredientPlaceholder);
                } else if (track.streamName.Equals("Tool")) {
                    // currentToolObject may be null here, which leaves the Tool track bound to
                    // nothing.
                    director.SetGenericBinding(track.sourceObject, currentToolObject);
                }
            }

            director.Play(timeline);
        }

        /// <summary>
        /// Emits particles in each colour every interval seconds until about duration seconds have
        /// passed. chop selects the chopping system; otherwise the grating system is used.
        /// </summary>
        private IEnumerator ChoppingParticlesRoutine(List<Color> colors, float duration, float interval, float initialDelay = 0, bool chop = true) {
            if (initialDelay > 0) {
                yield return new WaitForSeconds(initialDelay);
            }
            ParticleSystem system = chop ? choppingParticles : gratingParticles;
            var emission = new ParticleSystem.EmitParams();
            var wait = new WaitForSeconds(interval);

            float time = 0f;
            while (time < duration) {
                foreach (Color color in colors) {
                    emission.startColor = color;
                    // The integer Range excludes its maximum, so each colour emits one or two
                    // particles per burst.
                    system.Emit(emission, UnityEngine.Random.Range(1, 3));
                }
                // Elapsed time is estimated as interval plus one frame per burst; with 0.8, 0.07
                // and 16 ms frames that is about 0.086 per loop, so 10 bursts.
                time += (interval + Time.deltaTime);

                yield return wait;
            }
        }

        /// <summary>
        /// The tasting scene is chosen from this level's correct and wrong counts, then the avatar
        /// eats with the spoon, and the routine holds for two more seconds.
        /// </summary>
        protected override IEnumerator PlayEndingAnimationRoutine() {
            SetBannerVisible(false, true);

            // A skipped level only hides the panels and plays no tasting scene.
            if (levelWasSkipped) {
                yield break;
            }

            // The minimum expression duration is set to 0 and is not restored, because the level
            // ends after this routine.
            NewAvatarExpressions expressions = PlayerAvatarExpressions as NewAvatarExpressions;
            expressions.minExpressionDuration = 0f;
            currentToolObject = playerAvatar.WearItem(spoonItem.gameObject, false, false);

            //Get correct ratio with selection and play ending animation
            int totalCount = correctTrialsInLevel + wrongTrialsInLevel;
            // The ratio is the share of correct trials; with no trials at all it is 0, which leads
            // to the worst ending.
            float correctRatio = totalCount > 0 ? (correctTrialsInLevel / (float)totalCount) : 0f;
            int animIndex = 1;
            // Ending 2 needs at least 80 % correct and at most one wrong (4 of 5 qualifies, but 8
            // of 10 does not); ending 0 is below 40 % (1 of 3); everything else gets ending 1.
            if (correctRatio >= 0.8f && wrongTrialsInLevel <= 1) {
                animIndex = 2;
            } else if (correctRatio < 0.4f) {
                animIndex = 0;
            }

            TimelineAsset timeline = endingAnimations[animIndex];
            BindAvatarTimelineAndPlay(avatarDirector, timeline);

            EventScheduler.Instance.ScheduleEvent(() => {
                expressions.SetCurrentExpression("Taste", 0.6f);
            }, 2.5f);

            if (animIndex == 0) {
                // In the worst ending the head and ears are tinted 65 % toward sickly green over 1
                // second after a 4-second delay, and a puke face follows at the same moment.
                Color skinColorGreen = Color.Lerp(playerAvatar.GetNewAvatarSkinMaterial().GetColor("_ColorBase"), sicklyGreenColor, 0.65f);

                GoKitLite.instance.colorTo(playerAvatar.GetHeadModel().transform, 1f, skinColorGreen, "_ColorBase").setDelay(4f);
                GoKitLite.instance.colorTo(playerAvatar.ModelInstance.GetComponentInChildren<NewAvatarCustomization>().GetActiveEars().transform, 1f, skinColorGreen, "_ColorBase").setDelay(4f);
                EventScheduler.Instance.ScheduleEvent(() => {
                    expressions.expressionTransitionTime = 0.5f;
                    expressions.SetCurrentExpression("Puke", 4f);
                }, 4f);
            } else if (animIndex == 1) {
                EventScheduler.Instance.ScheduleEvent(() => {
                    expressions.expressionTransitionTime = 1f;
                    expressions.SetCurrentExpression("Perplexed", 3f);
                    playerAvatar.GetComponent<EyeFollower>().lookAtPosition = Camera.main.transform.position + (new Vector3(0.2f, 0, 0));
                }, 5.5f);
            } else if (animIndex == 2) {
                StartCoroutine(EatFastRoutine(expressions, 5));
            }

            yield return new WaitForSeconds((float)timeline.duration);

            //Keep eyes half-closed
            if (animIndex == 0) {
                // Disabling the animator freezes the final pose of the worst ending, keeping the
                // eyes half-closed.
                playerAvatar.GetAnimator().enabled = false;
            }

            // The spoon is taken from the right hand once the tasting timeline has finished.
            playerAvatar.UnWearItem(AvatarSlot.rightHandItem, false, false);
            currentToolObject = null;

            //Leave food showing a little bit more
            yield return new WaitForSeconds(2f);                
        }

        /// <summary>
        /// Hiding always turns off the banner and tools panel, but the items panel and thought
        /// bubbles only when hideIngredients is true. Showing runs a coroutine that turns on all
        /// four.
        /// </summary>
        public void SetBannerVisible(bool visible, bool hideIngredients = true) {

            if (!visible) {
                banner.SetActive(false);
                if (hideIngredients) {                    
                    itemsPanel.SetActive(false);
                    thoughtBubblesPanel.SetActive(false);
                }
                toolsPanel.SetActive(false);
            } else {
                StartCoroutine(ActivateBannerRoutine());
            }
        }

        IEnumerator ActivateBannerRoutine() {
            banner.SetActive(true);
            itemsPanel.SetActive(true);
            toolsPanel.SetActive(true);
            thoughtBubblesPanel.SetActive(true);

            //Banner anim
            CanvasGroup canvasGroup = banner.GetComponentInParent<CanvasGroup>();
            // The parent canvas group stays fully transparent for one frame after activation and
            // then becomes fully visible.
            canvasGroup.alpha = 0f;
            yield return null;
            canvasGroup.alpha = 1f;
        }

        /// <summary>
        /// In the best ending, after 4.1 seconds the avatar takes quick bites every 0.4 seconds; 5
        /// bites lower soupLevel by 0.5 in total, and Update smooths the drop. A laugh follows.
        /// </summary>
        private IEnumerator EatFastRoutine(NewAvatarExpressions expressions, int repeats) {
            var wait = new WaitForSeconds(0.4f);
            yield return new WaitForSeconds(4.1f);
            expressions.expressionTransitionTime = 0.1f;
            for (int i = 0; i < repeats; i++) {
                expressions.SetCurrentExpression("Eat1", 0.17f);
                soupLevel -= 0.1f;
                yield return wait;
            }
            expressions.expressionTransitionTime = 1f;
            expressions.SetCurrentExpression(ExpressionName.Laugh, 3f);
        }

        /// <summary>
        /// Plays a short sniff expression every 0.75 seconds; 4 repeats take about 3 seconds.
        /// </summary>
        private IEnumerator SniffRoutine(NewAvatarExpressions expressions, int repeats) {
            var wait = new WaitForSeconds(0.75f);            
            for (int i = 0; i < repeats; i++) {
                expressions.SetCurrentExpression("Sniff", 0.2f);
                yield return wait;
            }
        }
    }
}
