/*
 * Builds a grid of background tiles, scatters the level's pictures into random empty tiles, and
 * then runs trials in which the player must bring the target picture onto the target background.
 * Items report every drop to LocateItem, which moves or swaps them between tiles, checks the
 * result against the active trial's target names, and drives the avatar reaction, scoring, item
 * locking and the tutorial arrow. State shared across these steps is the backs list, each item's
 * slot, movable and done flags, mistakesCount and the TutorialRoutine handle. Start shows the
 * intro, ContinueClicked runs LevelStart once, and GenerateTrial resets per-trial state before
 * each trial.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using QuateVia.adaptation;
namespace QuateVia.ingame
{
    public class PictureLocationGame : BaseTrialGame
    {
        [Header("PictureLocationGame")]

        public RectTransform contentGrid;
        public PictureLocationContents contentFitter;

        public GameObject BackgroundElement;
        public GameObject ItemElement;

        public GameObject trialInstructionBack;

        public Canvas levelCanvas;

        public TMPro.TextMeshProUGUI trialInstruction;


        //--------ANIMATING AND JEST STUFF HERE
        public QuateVia.avatar.EyeFollower eyes;
        public GameObject SpeechBubble;
        public GameObject blueCircle;
        public GameObject tutorialArrow;
        public GameObject intro;
        public TMPro.TextMeshProUGUI introText;

        /// <summary>
        /// Wrong placements in the current trial. GenerateTrial resets it to zero, and at four or
        /// more ShowTutorial starts the arrow demonstration.
        /// </summary>
        int mistakesCount;




        QuateVia.adaptation.PictureLocationGameAdaptation locationAdaptation;

        public GameObject hostAvatar;
        QuateVia.avatar.BaseAvatarExpressions expressions;

        Animator avatarAnimator;
        /// <summary>
        /// PlayAvatarReaction picks one trigger from these at random for each reaction, so the
        /// avatar's response varies.
        /// </summary>
        string[] correctAnimationTriggers = { "Correct1", "Correct2", "Correct3", "Correct4" };
        string[] wrongAnimationTriggers = { "Wrong1", "Wrong2", "Wrong3" };

        /// <summary>
        /// The item currently held, either by a drag or by a click-pick. It is null when nothing is
        /// held, and items read it through GetPickedItem so that a click can only pick up an item
        /// while no other item is held.
        /// </summary>
        PictureLocationGameItem movingItem;

        /// <summary>
        /// One entry per instantiated background tile. FindSuitableRandomBackground shuffles this
        /// list in place, so its order changes over the level.
        /// </summary>
        public List<PictureLocationGameBackground> backs = new List<PictureLocationGameBackground>();




        /// <summary>
        /// Builds a standalone level that names the background and item content lists. For the
        /// DynamoDots game it uses the alternate lists and also adds a fixedProgress adaptation
        /// parameter.
        /// </summary>
        public override QuateVia.levels.GameLevel GetLevelForTesting()
        {
            QuateVia.levels.GameLevel testing_level = new QuateVia.levels.GameLevel("PictureLocationGame");
            testing_level.settings.trialSettings.soundFolder = QuateVia.game.GameSettings.defaultSoundFolder;

            if (LaunchConfig.Instance.gameID == GameID.DynamoDots)
            {
                testing_level.contentRawData.Add("backgrounds=levels/placement_task_backgrounds_1");
                testing_level.contentRawData.Add("items=levels/placement_task_items_1");
                testing_level.adaptationSettings.AddAdaptationParam(QuateVia.adaptation.PictureLocationGameAdaptation.AdaptationParams.fixedProgress, 25);
            }
            else
            {
                testing_level.contentRawData.Add("backgrounds=levels/placement_task_backgrounds");
                testing_level.contentRawData.Add("items=levels/placement_task_items");
            }
            return testing_level;
        }

        /// <summary>
        /// The templates are hidden here because LevelStart clones them and activates only the
        /// clones. The intro stays visible until ContinueClicked starts the level.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            expressions = hostAvatar.GetComponentInChildren<QuateVia.avatar.BaseAvatarExpressions>();
            locationAdaptation = this.adaptation as QuateVia.adaptation.PictureLocationGameAdaptation;

            BackgroundElement.SetActive(false);
            ItemElement.SetActive(false);
            this.trialInstructionBack.SetActive(false);

            this.intro.SetActive(true);
            introText.text = locationAdaptation.GetIntroText();

            tutorialArrow.SetActive(false);


        }
        /// <summary>
        /// Stretches the instruction banner horizontally to span the gap between the exit button
        /// and the score bar. Both edges are worked out in the level canvas's local space from the
        /// world corners of those two objects.
        /// </summary>
        void PositionTrialInfo()
        {
            // This needs an object named LevelExitButton in the scene.
            RectTransform exitButton = GameObject.Find("LevelExitButton").transform as RectTransform;
            RectTransform levelCanvasTransform = this.levelCanvas.transform as RectTransform;

            RectTransform backTransform = trialInstructionBack.transform as RectTransform;

            Vector3[] v = new Vector3[4];
            exitButton.GetWorldCorners(v);

            // The start value is far below any real offset, so the first corner always replaces
            // it.
            float leftMostPoint = -100000;

            for (int i = 0; i < 4; ++i)
            {
                Vector3 localPos = levelCanvasTransform.InverseTransformPoint(v[i]);
                // Keeps the greatest distance from the canvas's left edge to any button corner,
                // which is the button's right edge. For example, with a canvas xMin of -960 and a
                // rightmost corner at x -800, the offset is 160.
                leftMostPoint = Mathf.Max(leftMostPoint, localPos.x - levelCanvasTransform.rect.xMin);
            }

            backTransform.offsetMin = new Vector2(leftMostPoint, backTransform.offsetMin.y);



            (this.scoreBarObj.transform.GetChild(0).transform as RectTransform).GetWorldCorners(v);

            float rightMostPoint = -100000;

            for (int i = 0; i < 4; ++i)
            {
                Vector3 localPos = levelCanvasTransform.InverseTransformPoint(v[i]);
                // Keeps the greatest distance from the canvas's right edge to any corner, which
                // belongs to the score bar child's leftmost corner.
                rightMostPoint = Mathf.Max(rightMostPoint, levelCanvasTransform.rect.xMax - localPos.x);
            }

            // offsetMax is measured from the right anchor, so the distance is negated to pull the
            // banner's right edge inward.
            backTransform.offsetMax = new Vector2(-rightMostPoint, backTransform.offsetMax.y);

        }
        /// <summary>
        /// The Animator is looked up lazily on first use and then cached. It is shared with
        /// PlayEndingAnimationRoutine, which caches it the same way.
        /// </summary>
        public void PlayAvatarReaction(bool answerCorrect)
        {
            if (avatarAnimator == null)
            {
                avatarAnimator = hostAvatar.GetComponentInChildrenRecursive<Animator>();
            }

            string[] triggers = answerCorrect ? correctAnimationTriggers : wrongAnimationTriggers;

            // The integer overload of Random.Range excludes its upper bound, so every index from 0
            // to Length-1 can be chosen.
            string gestureTrigger = triggers[UnityEngine.Random.Range(0, triggers.Length)];

            avatarAnimator.ResetTrigger(gestureTrigger);
            avatarAnimator.SetTrigger(gestureTrigger);
        }
        /// <summary>
        /// Returns a rect with a top-left origin. The y value is flipped through Screen.height, and
        /// both coordinates are shifted by the pivot so that x and y mark the corner. For example,
        /// a 200x100 rect with pivot (0.5, 0.5) at (400, 300) on a 1080-high screen gives x 300 and
        /// y 730. The transform position is treated as screen pixels.
        /// </summary>
        public static Rect RectTransformToScreenSpace(RectTransform transform)
        {
            Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
            Rect rect = new Rect(transform.position.x, Screen.height - transform.position.y, size.x, size.y);
            rect.x -= (transform.pivot.x * size.x);
            rect.y -= ((1.0f - transform.pivot.y) * size.y);
            return rect;
        }
        /// <summary>
        /// Guards ContinueClicked so that LevelStart runs only once, however many times Continue is
        /// pressed.
        /// </summary>
        bool LevelStarted = false;
        public void ContinueClicked()
        {
            if (!LevelStarted)
            {
                LevelStarted = true;
                LevelStart();
                this.intro.SetActive(false);
            }
        }

        /// <summary>
        /// Handle to the running MoveArrow coroutine. Because MoveArrow loops forever, the
        /// coroutine must be stopped through this handle, which ShowTutorial and LocateItem both
        /// do.
        /// </summary>
        Coroutine TutorialRoutine;


        /// <summary>
        /// Fills the grid and places the items. GuessGridCount chooses columns and rows for the
        /// background count, and random backgrounds pad the list until every cell is filled. For
        /// example, five backgrounds in a 3x2 grid get one extra. Each tile and each item shows a
        /// randomly chosen picture variant, and each item goes into a random empty tile without
        /// scoring. Fit receives the unpadded count maxBGs.
        /// </summary>
        void LevelStart()
        {
            List<PictureLocationGameAdaptation.LocationBackground> bgs = new List<PictureLocationGameAdaptation.LocationBackground>(locationAdaptation.GetBackgrounds());

            List<PictureLocationGameAdaptation.LocationItem> items = locationAdaptation.GetLocationItems();

            int contWidth;
            int contHeight;
            int maxBGs = bgs.Count;

            contentFitter.GuessGridCount(maxBGs, out contWidth, out contHeight);

            while (bgs.Count < contWidth * contHeight)
            {
                bgs.Add(locationAdaptation.GetRandomBackground());
            }

            bgs.Shuffle();

            foreach (PictureLocationGameAdaptation.LocationBackground bg in bgs)
            {
                GameObject newLG = GameObject.Instantiate(BackgroundElement);

                // The first child of the background template holds the Image that shows the scene.
                newLG.transform.GetChild(0).GetComponent<Image>().sprite = ResourceList.Instance.GetSprite(bg.pictures[UnityEngine.Random.Range(0, bg.pictures.Count)]);

                newLG.transform.SetParent(this.contentGrid);
                // SetParent keeps the world transform by default, so the scale is reset to make
                // the clone match the grid's own scale.
                newLG.transform.localScale = new Vector3(1, 1, 1);
                newLG.SetActive(true);
                PictureLocationGameBackground newBack = new PictureLocationGameBackground();
                newBack.model = bg;
                newBack.o = newLG;
                backs.Add(newBack);
            }

            items.Shuffle();

            foreach (PictureLocationGameAdaptation.LocationItem loc in items)
            {
                GameObject itemGO = GameObject.Instantiate(ItemElement);
                PictureLocationGameItem item = itemGO.GetComponent<PictureLocationGameItem>();
                item.itemImage.sprite = item.shadowImage.sprite = ResourceList.Instance.GetSprite(loc.pictures[UnityEngine.Random.Range(0, loc.pictures.Count)]);
                item.itemModel = loc;

                // Returns the first empty tile after shuffling the list, or null when every tile
                // is occupied.
                PictureLocationGameBackground background = FindSuitableRandomBackground(backs, loc);
                // Passing checkCorrect false snaps the item straight into the tile and skips all
                // scoring.
                LocateItem(background, itemGO, false);
            }

            contentFitter.Fit(maxBGs);
            PositionTrialInfo();
            PlayLevelInstructionsAndStartTrial(0.2f);
        }

        IEnumerator Test()
        {
            yield return new WaitForSeconds(1.0f);
            PlayEndingAnimationRoutine();
        }

        /// <summary>
        /// Moves itemObject onto back, swapping with the tile's current item if there is one. When
        /// checkCorrect is true, the result is then judged against the active trial. Nothing
        /// happens while the trial is starting, ending or finished. Any placement hides the
        /// tutorial arrow and stops its coroutine, and ShowTutorial may restart it after a
        /// non-correct drop.
        /// </summary>
        public void LocateItem(PictureLocationGameBackground back, GameObject itemObject, bool checkCorrect)
        {

            if (trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Ending || trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Finished || trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Starting)
                return;

            tutorialArrow.SetActive(false);
            if (TutorialRoutine != null)
            {
                StopCoroutine(TutorialRoutine);
                TutorialRoutine = null;
            }
            // With no active trial, a scored drop only hides the arrow and leaves the slots
            // untouched.
            if (checkCorrect && activeTrial == null)
                return;


            PictureLocationGameItem item = itemObject.GetComponent<PictureLocationGameItem>();
            PictureLocationGameItem switchedWithOtherItem = null;

            PictureLocationGameBackground oldSlot = item.slot;

            // The occupant of a tile is locked in place when it is not movable, for example after
            // it has been placed correctly. In that case the dragged item goes back to where it
            // was.
            if (back.itemInSlot != null)
            {
                switchedWithOtherItem = back.itemInSlot;
                if (!switchedWithOtherItem.movable)
                {
                    RevertBackToOwnSlot(itemObject);
                    return;
                }
            }



            // Keeping the world position leaves the item exactly where it was dropped, now as a
            // child of the new tile.
            item.transform.SetParent(back.o.transform, true);

            // Unscored placements snap to the centre at once. Scored drops keep their offset, and
            // PictureLocationGameItem.Update then eases the item's local position to zero.
            if (!checkCorrect)
            {
                item.transform.localPosition = new Vector3(0, 0, 0);
            }
            item.transform.localScale = new Vector3(1, 1, 1);
            RectTransform trans = item.transform as RectTransform;
            // Zero offsets with anchors from 0 to 1 stretch the item to fill its tile's rect.
            trans.offsetMin = new Vector2(0, 0);
            trans.offsetMax = new Vector2(0, 0);
            trans.anchorMin = new Vector2(0, 0);
            trans.anchorMax = new Vector2(1, 1);
            trans.pivot = new Vector2(0.5f, 0.5f);

            itemObject.SetActive(true);

            // item.slot, the model's CurrentlyOnBackground and back.itemInSlot must all agree, and
            // these three assignments keep them in step.
            item.slot = back;
            item.itemModel.CurrentlyOnBackground = back.model;
            back.itemInSlot = item;

            // A drop onto the item's own tile also passes through here, because the occupant is
            // the item itself. It is simply re-snapped into the same tile.
            if (switchedWithOtherItem != null)
            {
                switchedWithOtherItem.transform.SetParent(oldSlot.o.transform);
                switchedWithOtherItem.transform.localPosition = new Vector3(0, 0, 0);
                switchedWithOtherItem.slot = oldSlot;
                switchedWithOtherItem.itemModel.CurrentlyOnBackground = oldSlot.model;
                oldSlot.itemInSlot = switchedWithOtherItem;
            }
            else
            {
                if (oldSlot != null)
                {
                    oldSlot.itemInSlot = null;
                }
            }

            // Each target TrialItem name is compared with the tile's background name, the dragged
            // item's name and the name of the tile the item came from. A drop succeeds when both
            // the target background and the target item names match.
            if (checkCorrect)
            {
                bool correctItem = false;
                bool correctSlot = false;
                bool correctOldSlot = false;
                foreach (TrialItem ti in activeTrial.Items)
                {
                    if (ti.isTarget)
                    {
                        if (ti.name == back.model.name)
                        {
                            correctItem = true;
                        }
                        if (ti.name == item.itemModel.name)
                        {
                            correctSlot = true;
                        }
                        if (ti.name == oldSlot.model.name)
                        {
                            correctOldSlot = true;
                        }
                    }
                }

                // A swap can also succeed. If the item came from the target tile and the item it
                // displaced is the target item, the swap has just put the target onto its
                // background. For example, dragging any picture from the target tile onto the tile
                // that holds the target picture completes the trial. The variables are then
                // exchanged so the rewards go to the target item, and the dragged item stays
                // movable.
                if (correctOldSlot && switchedWithOtherItem != null)
                {
                    foreach (TrialItem ti in activeTrial.Items)
                    {
                        if (ti.isTarget && ti.name == switchedWithOtherItem.itemModel.name)
                        {
                            correctItem = true;
                            correctSlot = true;

                            PictureLocationGameItem c = item;
                            item = switchedWithOtherItem;
                            switchedWithOtherItem = c;
                            switchedWithOtherItem.movable = true;
                            itemObject = item.gameObject;
                        }
                    }
                }

                if (correctItem && correctSlot)
                {
                    expressions.SetRandomHappyExpression(2f);
                    PlayAvatarReaction(true);
                    // The target's tile (after a swap, the one it was swapped onto) is marked usedUp
                    // and the item is locked and marked done, so later swaps and unlocks leave this
                    // pair alone.
                    item.slot.model.usedUp = true;
                    UpdateTrialResult(true);
                    CorrectClicked(item.gameObject, 1, true, new Vector3(), true);
                    trialBehaviour.EndTrial();
                    item.movable = false;
                    item.done = true;
                    itemObject.GetComponentInChildren<Animator>().SetTrigger("correct");
                    StartCoroutine(CorrectClick(item));
                }
                else
                {
                    // An item dropped back on its own tile lands in the final else branch, with no
                    // penalty.
                    if (oldSlot != item.slot)
                    {
                        // Moving an item away from the target tile is not counted as a mistake.
                        if (correctOldSlot)
                        {
                            HighlightActiveItems();
                        }
                        else
                        {
                            mistakesCount++;
                            expressions.SetRandomSadExpression(2f);
                            PlayAvatarReaction(false);
                            UpdateTrialResult(false);
                            WrongClicked(item.gameObject, true, new Vector3(), true);


                            itemObject.GetComponentInChildren<Animator>().SetTrigger("wrong");
                            StartCoroutine(afterWrong());

                            // Reports the wrong pairing as "itemName|backgroundName" with false.
                            itemBehaviour.itemEvents.InvokeTrialSelectedEvent(item.itemModel.name + "|" + item.slot.model.name, false);
                            // Greys out and locks every movable item. afterWrong restores them two
                            // seconds later.
                            foreach (PictureLocationGameItem pi in UnityEngine.Object.FindObjectsOfType<PictureLocationGameItem>())
                            {
                                if (pi.movable)
                                {
                                    pi.itemImage.GetComponentInChildren<Image>().color = new Color(0.75f, 0.75f, 0.75f);
                                    pi.movable = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        HighlightActiveItems();
                    }

                    // Runs after every non-correct scored drop. ShowTutorial only shows the arrow
                    // when its own conditions are met.
                    ShowTutorial();
                }
            }
        }
        /// <summary>
        /// Called at the start of a drag or a click-pick. ItemDropped clears the held item after
        /// DropDown or on pause.
        /// </summary>
        internal void ItemPicked(PictureLocationGameItem item)
        {
            movingItem = item;
        }
        internal void ItemDropped()
        {
            movingItem = null;
        }
        internal PictureLocationGameItem GetPickedItem()
        {
            return movingItem;
        }

        /// <summary>
        /// Reparents the item to its recorded slot and puts it on the slot's pivot position.
        /// item.slot must be set, which LevelStart ensures for every item.
        /// </summary>
        public void RevertBackToOwnSlot(GameObject itemObject)
        {
            PictureLocationGameItem item = itemObject.GetComponent<PictureLocationGameItem>();
            itemObject.transform.SetParent(item.slot.o.transform, true);
            itemObject.transform.position = itemObject.transform.parent.position;
            HighlightActiveItems();
        }

        /// <summary>
        /// Runs alongside the victory sequence. Over 1.5 s it tweens the circle to a point half the
        /// canvas width across and 0.85 of its height down, reshapes it to twice the width and 0.6
        /// of the height, and moves the avatar to sit on it. For example, a 300x300 circle becomes
        /// 600x180, and the avatar goes to y 81.
        /// </summary>
        IEnumerator MoveBlueCircle()
        {
            blueCircle.transform.SetParent(levelCanvas.transform);
            RectTransform circleTransform = blueCircle.transform as RectTransform;

            RectTransform levelCanvasRect = levelCanvas.transform as RectTransform;
            Vector3 target = new Vector3(levelCanvasRect.rect.width * 0.5f, -levelCanvasRect.rect.height * 0.85f, 0);
            GoKitLite.instance.rectTransformPositionTo(circleTransform, 1.5f, target).setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
            Vector2 targetCircleSize = new Vector2(circleTransform.sizeDelta.x * 2, circleTransform.sizeDelta.y * 0.6f);
            Vector2 targetCircleSizeVelocity = new Vector2(0,0);
            RectTransform avatarTransform = hostAvatar.transform as RectTransform;
            Vector3 targetAvatarPosition = new Vector3(0,targetCircleSize.y * 0.45f, avatarTransform.anchoredPosition3D.z);
            GoKitLite.instance.rectTransformPositionTo(avatarTransform, 1.5f, targetAvatarPosition).setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);

            float time = 1.5f;
            while (time > 0)
            {
                time -= Time.deltaTime;
                // The remaining time is used as the smooth time, so it shrinks every frame and
                // pushes the size to converge by the end of the 1.5 s. Speed is capped at 1000
                // units per second.
                Vector2 newSize = Vector2.SmoothDamp(circleTransform.sizeDelta, targetCircleSize, ref targetCircleSizeVelocity, time, 1000f, Time.deltaTime);
                circleTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newSize.x);
                circleTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newSize.y);
                yield return null;
            }
        }

        /// <summary>
        /// Reports the correct pairing as "itemName|backgroundName" and locks every item for one
        /// second. It then hides the placed item's shadow, unlocks every item that is not done, and
        /// refreshes the highlights.
        /// </summary>
        IEnumerator CorrectClick(PictureLocationGameItem item)
        {
            itemBehaviour.itemEvents.InvokeTrialSelectedEvent(item.itemModel.name + "|" + item.slot.model.name, true);
            var locs = FindObjectsOfType<PictureLocationGameItem>();
            foreach (var loc in locs)
                loc.movable = false;

            yield return new WaitForSeconds(1f);
            item.shadowImage.gameObject.SetActive(false);
            foreach (var loc in locs)
                if (!loc.done)
                    loc.movable = true;
            HighlightActiveItems();
        }
        /// <summary>
        /// Undoes the greying and locking applied after a wrong drop, but only for items not marked
        /// done. It then refreshes the highlights.
        /// </summary>
        IEnumerator afterWrong()
        {
            yield return new WaitForSeconds(2f);


            foreach (PictureLocationGameItem pi in UnityEngine.Object.FindObjectsOfType<PictureLocationGameItem>())
            {
                if (!pi.done)
                {
                    pi.itemImage.GetComponentInChildren<Image>().color = new Color(1f, 1f, 1f);
                    pi.movable = true;
                }
            }

            HighlightActiveItems();
        }
        IEnumerator enableMoving(PictureLocationGameItem item)
        {
            yield return new WaitForSeconds(2f);
            item.movable = true;
            item.itemImage.GetComponentInChildren<Image>().color = new Color(1f, 1f, 1f);
        }


        /// <summary>
        /// Unless the level was skipped, the avatar dances facing the camera, the circle animation
        /// starts in parallel, and the victory sequence plays for four seconds before the base
        /// ending runs. A skipped level goes straight to the base ending.
        /// </summary>
        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            if (!levelWasSkipped)
            {
                if (avatarAnimator == null)
                {
                    avatarAnimator = hostAvatar.GetComponentInChildrenRecursive<Animator>();
                }

                avatarAnimator.SetTrigger("Dance");
                eyes.lookAt = Camera.main.transform;
                this.SpeechBubble.SetActive(false);

                StartCoroutine(MoveBlueCircle());


                PlayVictorySequence(true, animationTriggerName: "Dance");

                yield return new WaitForSeconds(4);
            }
            yield return base.PlayEndingAnimationRoutine();
        }

        /// <summary>
        /// Shuffles the shared list in place and then returns its first empty tile. This gives a
        /// random empty tile, or null when every tile is occupied.
        /// </summary>
        PictureLocationGameBackground FindSuitableRandomBackground(List<PictureLocationGameBackground> backgrounds, PictureLocationGameAdaptation.LocationItem item)
        {
            backgrounds.Shuffle();

            for (int i = 0; i < backgrounds.Count; ++i)
            {
                if (backgrounds[i].itemInSlot == null)
                {
                    return backgrounds[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Shows the trial's instruction text, resets the mistake count, refreshes the highlights
        /// and possibly starts the tutorial. The trial's own Items are returned unchanged as the
        /// trial list.
        /// </summary>
        protected internal override List<QuateVia.adaptation.TrialItem> GenerateTrial()
        {
            trialInstruction.text = activeTrial.TextInstruction;
            trialInstructionBack.SetActive(true);

            mistakesCount = 0;

            List<QuateVia.adaptation.TrialItem> targets = activeTrial.Items;

            HighlightActiveItems();

            ShowTutorial();


            return targets;
        }

        /// <summary>
        /// Produces "itemName -&gt; backgroundName" from the scene objects whose names match a
        /// target TrialItem. When several match, the last one wins. Either part is left out when
        /// nothing matches.
        /// </summary>
        protected override string GetTrialInfoString()
        {
            PictureLocationGameItem[] items = GameObject.FindObjectsOfType<PictureLocationGameItem>();
            PictureLocationGameItem target = null;
            PictureLocationGameBackground correctBack = null;

            foreach (QuateVia.adaptation.TrialItem ti in activeTrial.Items)
            {
                if (ti.isTarget)
                {
                    foreach (var item in items)
                    {
                        if (item.itemModel.name == ti.name)
                            target = item;
                    }
                    foreach (var back in backs)
                    {
                        if (back.model.name == ti.name)
                            correctBack = back;
                    }
                }
            }

            string res = string.Empty;
            if (target != null)
            {
                res += target.itemModel.name;
                res += " -> ";
            }

            if (correctBack != null)
                res += correctBack.model.name;

            return res;
        }

        /// <summary>
        /// Always stops the arrow first. It restarts the arrow when there have been four or more
        /// mistakes in this trial, or when the player has never tried this level and has had no
        /// correct trial in it yet. The target item and background are found by the same name match
        /// as GetTrialInfoString.
        /// </summary>
        void ShowTutorial()
        {
            if (TutorialRoutine != null)
            {
                StopCoroutine(TutorialRoutine);
                TutorialRoutine = null;
            }
            if (mistakesCount >= 4 || (QuateVia.player.PlayerHandler.CurrentPlayer.playedLevels.GetTimesTried(currentLevel.FullName) <= 0 && correctTrialsInLevel <= 0))
            {
                PictureLocationGameItem[] items = GameObject.FindObjectsOfType<PictureLocationGameItem>();
                PictureLocationGameItem target = null;
                PictureLocationGameBackground correctBack = null;

                foreach (QuateVia.adaptation.TrialItem ti in activeTrial.Items)
                {
                    if (ti.isTarget)
                    {
                        foreach (var item in items)
                        {
                            if (item.itemModel.name == ti.name)
                                target = item;
                        }
                        foreach (var back in backs)
                        {
                            if (back.model.name == ti.name)
                                correctBack = back;
                        }
                    }
                }


                // MoveArrow reads positions from both objects, so both the target item and the
                // target background must exist in the scene.
                TutorialRoutine = StartCoroutine(MoveArrow(target, correctBack));
            }
        }

        /// <summary>
        /// Loops until it is stopped. Each cycle puts the arrow on the item, waits 0.6 s, moves it
        /// along a cubic Bezier to the background over 2 s of unscaled time, and then waits 1 s.
        /// Both handles are pulled 10% toward the world origin, which bends the path. For example,
        /// a start of (4, 2, 0) gives a fromHandle of (3.6, 1.8, 0). The endpoints are captured
        /// once, when the routine starts.
        /// </summary>
        IEnumerator MoveArrow(PictureLocationGameItem targetItem, PictureLocationGameBackground targetBack)
        {
            Vector3 from = targetItem.transform.position;
            Vector3 to = targetBack.o.transform.position;

            Vector3 controlPoint = new Vector3(0, 0, 0) ;
            Vector3 fromHandle = (from * 0.9f) + (controlPoint * 0.1f);
            Vector3 toHandle = (to * 0.9f) + (controlPoint * 0.1f);

            tutorialArrow.transform.position = from;
            tutorialArrow.SetActive(true);
            float maxTime = 2.0f;
            while (true)
            {
                tutorialArrow.transform.position = from;
                yield return new WaitForSeconds(0.6f);
                // The parameter runs from 0 up to just under 1, so the last frame stops near to
                // but not exactly on the end point.
                for (float t = 0; t < maxTime; t += Time.unscaledDeltaTime)
                {
                    float nowT = t / maxTime;
                    tutorialArrow.transform.position = BezierUtil.GetBezierPoint(from, fromHandle, toHandle, to, nowT);
                    yield return null;
                }
                yield return new WaitForSeconds(1.0f);
            }
        }

        /// <summary>
        /// Hides the instruction text while paused and shows it again on resume.
        /// </summary>
        protected override void OnPauseInternal(bool value, PauseCause cause)
        {
            trialInstruction.gameObject.SetActive(!value);
        }

        /// <summary>
        /// Mirrors each item's movable flag into its Animator's "selectable" bool. Call it after
        /// any change to movable so the highlight matches which items can be moved.
        /// </summary>
        public void HighlightActiveItems()
        {
            PictureLocationGameItem[] items = UnityEngine.Object.FindObjectsOfType<PictureLocationGameItem>();

            foreach (PictureLocationGameItem loc in items)
            {
                if (loc.movable)
                {
                    loc.GetComponent<Animator>().SetBool("selectable", true);
                }
                else
                {
                    loc.GetComponent<Animator>().SetBool("selectable", false);
                }
            }
        }
        /// <summary>
        /// Clears the highlight on every item. DropDown calls this before the drop is judged.
        /// </summary>
        public void StopHighlightingItems()
        {
            PictureLocationGameItem[] items = UnityEngine.Object.FindObjectsOfType<PictureLocationGameItem>();

            foreach (PictureLocationGameItem loc in items)
            {
                loc.GetComponent<Animator>().SetBool("selectable", false);
            }
        }
        internal void HighlightAll()
        {
        }
        /// <summary>
        /// Data for one grid tile: its background model, its instantiated object and its occupant.
        /// itemInSlot is null when the tile is empty, and LocateItem keeps it matched to the
        /// occupant's slot.
        /// </summary>
        public class PictureLocationGameBackground
        {
            public PictureLocationGameAdaptation.LocationBackground model;
            public GameObject o;
            public PictureLocationGameItem itemInSlot;
        }
    }
}
