/*
 * Runs the end-of-trial display for the word-forming game. It hides the choice pieces and, on a
 * correct answer, whitens the answer pieces and slides them into a centred row at the answer
 * slots' height. After sounds finish, a first-try correct answer with an instruction item also
 * builds a second row of letters, with an optional icon, and alternates spoken model and item
 * sounds while highlighting each row. The running flag covers the whole end routine, and
 * MoveLetters stops when it clears.
 */
using QuateVia.adaptation;
using QuateVia.sound;
using QuateVia.game;
using QuateVia.Protobuf.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace QuateVia.ingame
{
    public class WordFormingTrialBehaviour : BaseTrialBehaviour
    {
        public Sprite whiteBackSprite;
        /// <summary>
        /// One shared 1.5-second wait object, reused by every instance.
        /// </summary>
        static WaitForSeconds waitFor = new WaitForSeconds(1.5f);
        /// <summary>
        /// MoveLetters keeps moving pieces only while this is true, so clearing it stops every
        /// running layout loop.
        /// </summary>
        private bool running = false;

        protected override IEnumerator PlayTrialEndAnimationRoutine()
        {
            BaseWritingGame game = (BaseWritingGame)baseModule;
            running = true;

            for (int i = 0; i < game.choiceObjects.Count; i++)
            {
                game.choiceObjects[i].gameObject.SetActive(false);
            }

            List<GameObject> answerO = new List<GameObject>();

            // Ends up holding the y of the last answer slot, or 0 with no slots, and becomes the
            // row's target height.
            float dummy = 0;
            if (feedback.HasCorrectTrialFeedback)
            {
                // flatten letters out
                for (int i = 0; i < game.answer.Count; i++)
                {
                    WordFormingItem item = game.answer[i];
                    if (item == null) continue;

                    // With the collider off and drag at 100, the rigidbody barely moves on its own
                    // while MoveLetters sets positions directly.
                    item.GetComponent<Collider2D>().enabled = false;

                    item.GetComponent<Rigidbody2D>().drag = 100;

                    item.BackSprite = whiteBackSprite;
                    answerO.Add(item.gameObject);
                }
            }

            for (int i = 0; i < game.answerSlots.Count; i++)
            {
                GameObject answerSlot = game.answerSlots[i];
                dummy = answerSlot.transform.position.y;
                answerSlot.SetActive(false);
            }

            // move letters
            if (answerO.Count > 0)
            {
                StartCoroutine(MoveLetters(answerO, dummy));
            }

            // wait for letters to settle
            if (game.correctInstruction == null)
            {
                // The fixed 1.5 s pause only applies when game.correctInstruction is null; in
                // every case the routine then waits until the trial sound engine is silent.
                yield return waitFor;
            }

            while (game.trialSoundEngine.IsPlaying())
            {
                yield return null;
            }


            // The spoken replay only follows a first-try correct answer that had pieces to flatten
            // and an instruction item.
            if (answerO.Count > 0 && game.Instruction != null
                && game.trialResult == TrialResult.CorrectOnFirst)
            {
                yield return StartCoroutine(CreateInstruction(game.Instruction, game, answerO));
            }

            ((ItemFactory)baseModule.trialItemFactory).ResetActiveTrialItems();


            GameObject.Destroy(game.iconHolder);
            game.answerSlots.Clear(); // not really deleted, just disabled, empty the deletion list


            // Clearing this also ends any MoveLetters loop still inside its 3 seconds.
            running = false;
        }


        /// <summary>
        /// Centres the pieces on x = 0. Each width is the text bounds width times the world x
        /// scale, plus a gap of 0.045 (increasedAnswerSpace) or 0.02. For example, widths 0.1 and
        /// 0.2 with gap 0.02 give a total of 0.34 and centres at -0.11 and 0.06. For up to 3
        /// seconds, each piece's local position then eases toward its target.
        /// </summary>
        IEnumerator MoveLetters(IList<GameObject> answer, float targetY)
        {
            // first calculate total width

            float xStart = 0;


            float width = 0;

            BaseWritingGame game = (BaseWritingGame)baseModule;
            float sep = game.GetModuleParam(BaseWritingGame.ModuleParams.increasedAnswerSpace, false) ? 0.045f : 0.02f;
            for (int i = 0; i < answer.Count; i++)
            {
                GameObject o = answer[i];
                TMPro.TextMeshPro text = o.GetComponentInChildren<TMPro.TextMeshPro>(true);

                // Dashes are removed before measuring, and ForceMeshUpdate refreshes the bounds at
                // once, so the width fits the text shown.
                if (game.GetModuleParam(BaseWritingGame.ModuleParams.removeAnswerDashes, false))
                {
                    text.text = text.text.Replace("-", "").Replace("‑", ""); // allow removing both tavuviiva and normal -
                    text.ForceMeshUpdate();
                }

                float w = text.bounds.size.x * text.transform.lossyScale.x + sep;
                width += w;
            }

            float cumulative = 0;
            for (int i = 0; i < answer.Count; i++)
            {
                GameObject o = answer[i];
                TMPro.TextMeshPro text = o.GetComponentInChildren<TMPro.TextMeshPro>(true);

                float w = text.bounds.size.x * text.transform.lossyScale.x + sep;

                SpringJoint2D j = o.GetComponent<SpringJoint2D>();
                j.frequency = 20;

                j.connectedAnchor = new Vector2(xStart - (width / 2) + cumulative + w / 2, targetY);
                // The joint only stores the target in connectedAnchor; while disabled it applies
                // no force.
                j.enabled = false;
                cumulative += w;
            }


            float startTime = Time.time;
            while ((Time.time - startTime < 3 && running))
            {
                for (int i = 0; i < answer.Count; i++)
                {
                    GameObject o = answer[i];
                    SpringJoint2D s = o.GetComponent<SpringJoint2D>();
                    Vector3 target = new Vector3(s.connectedAnchor.x, s.connectedAnchor.y, o.transform.localPosition.z);

                    float delta = Time.deltaTime;
                    // Each frame takes a small constant step, then a lerp of 10×deltaTime of the
                    // remaining gap. At 60 fps that is about 17% of the distance per frame.
                    o.transform.localPosition = Vector3.MoveTowards(o.transform.localPosition, target, delta * 0.025f);
                    o.transform.localPosition = Vector3.Lerp(o.transform.localPosition, target, delta * 10f);

                }
                yield return null;
            }

        }

        public override BaseTrialObject GetTargetAnswerObject(bool target = true)
        {
            return ((BaseWritingGame)baseModule).GetTargetAnswerObject(target);
        }

        public override WispTarget GetWispTarget()
        {
            BaseTrialObject targetObject = GetTargetAnswerObject();

            if (targetObject != null)
            {
                return targetObject.GetComponentInChildren<WispTarget>();
            }

            return null;
        }

        IEnumerator CreateInstruction(TrialItem trialItem, BaseWritingGame game, List<GameObject> answerO)
        {
            bool wait;

            string word = trialItem.PlainText;

            int len = word.Length;

            Sprite icon = null;

            if (!String.IsNullOrEmpty(trialItem.Image))
            {
                icon = ResourceList.Instance.GetSprite(trialItem.Image);
            }

            if (icon != null)
            {
                len++;
            }

            // len counts the letters plus one cell for an icon, and the row is capped near 1.6
            // wide with 0.02 gaps. For example, 5 letters give (1.6-0.08)/5 = 0.304, capped to
            // 0.25; 8 letters give (1.6-0.14)/8 = 0.1825.
            float size = Math.Min((1.6f - (len - 1) * 0.02f) / len, 0.25f);

            // Centre of the first cell; for 5 cells of 0.25 it is (1.25+0.08)*-0.5+0.125 = -0.54,
            // and each cell then advances by size + 0.02.
            float xStart = (size * len + 0.02f * (len - 1)) * -0.5f + size * 0.5f;

            Vector3? scale = null;

            GameObject instructionsHolder = new GameObject("instruction");
            instructionsHolder.SetLogicalPosition(0, 0);

            int i = 0;

            List<GameObject> objects = new List<GameObject>();
            float dummy = 0.1f;
            float realY = 0;

            for (int k = 0; k < len; k++)
            {
                bool isIcon = k == 0 && icon != null;

                // Every cell is a clone of the first answer piece. The scale that fits the first
                // clone to size is reused for all of them.
                GameObject letter = GameObject.Instantiate(game.answer[0].gameObject);
                letter.transform.parent = instructionsHolder.transform;
                letter.transform.localScale = Vector3.one;

                float iScale = size / letter.GetLogicalWidth();
                if (scale == null)
                {
                    scale = new Vector3(iScale, iScale, iScale);
                }
                letter.transform.localScale = scale.Value;

                letter.SetLogicalPosition(xStart, dummy);

                realY = letter.transform.position.y;

                GameObject o = letter.transform.GetChild(0).gameObject;
                // The icon cell loses its text child and gets a sprite at sorting order 4 on the
                // piece's sorting layer. It is left out of objects, so it neither moves nor
                // highlights. i walks the word separately from k, so the icon does not use up a
                // letter.
                if (isIcon)
                {
                    GameObject.Destroy(o);
                    GameObject icoObj = new GameObject("icon");
                    SpriteRenderer ico = icoObj.AddComponent<SpriteRenderer>();
                    ico.sprite = icon;
                    icoObj.transform.SetParent(letter.transform);
                    icoObj.transform.localScale = new Vector3(iScale, iScale, iScale);
                    icoObj.transform.localPosition = new Vector3(0, 0, 0);
                    icoObj.layer = letter.layer;
                    ico.sortingLayerID = letter.GetComponent<SpriteRenderer>().sortingLayerID;
                    ico.sortingOrder = 4;

                }
                else
                {
                    o.GetComponent<TMPro.TextMeshPro>().text = word[i].ToString();
                    objects.Add(letter);
                    i++;
                }

                xStart += size + 0.02f;
            }

            yield return null;
            StartCoroutine(MoveLetters(objects, realY));

            float extraWait = 0;
            // When the item has sounds, they play once first, and every later pause grows by 0.75
            // s.
            if (trialItem.HasItemSound)
            {
                extraWait = 0.75f;
                wait = true;
                // play item sound first
                game.trialSoundEngine.LoadAndQueueSounds(trialItem.ItemSounds, (sound) =>
               {
                   wait = false;
               });
                while (wait)
                {
                    yield return null;
                }
            }

            // select answers
            yield return new WaitForSeconds(1);

            // play first model sound
            wait = true;
            // Two rounds follow: the model instruction with the answer pieces highlighted, then
            // the item sounds with the new row highlighted. Each wait ends only when the
            // completion callback clears the flag and the highlight.
            HighlightObjects(answerO, true);
            game.PlayTrialInstruction(0, sound => { wait = false; HighlightObjects(answerO, false); });

            while (wait)
            {
                yield return null;
            }

            // wait a bit
            yield return new WaitForSeconds(0.5f + extraWait);
            HighlightObjects(objects, true);

            // play one time piece per piece with graph
            trialItem.InitItemSound();
            wait = true;
            game.trialSoundEngine.LoadAndQueueSounds(trialItem.ItemSounds, (sound) => { wait = false; HighlightObjects(objects, false); });
            while (wait)
            {
                yield return null;
            }

            yield return new WaitForSeconds(0.5f + extraWait);

            // play first model sound
            wait = true;
            HighlightObjects(answerO, true);
            game.PlayTrialInstruction(0, sound => { wait = false; HighlightObjects(answerO, false); });

            while (wait)
            {
                yield return null;
            }

            // wait a bit
            yield return new WaitForSeconds(0.5f + extraWait);

            // play one time piece no graph
            wait = true;
            HighlightObjects(objects, true);
            game.trialSoundEngine.LoadAndQueueSounds(trialItem.ItemSounds, sound => { wait = false; HighlightObjects(objects, false); });
            while (wait)
            {
                yield return null;
            }



            yield return new WaitForSeconds(2 + extraWait);
            // Destroying the holder also removes every cloned letter and the icon under it.
            GameObject.Destroy(instructionsHolder);
        }

        /// <summary>
        /// Each object needs a SpriteRenderer; highlighted pieces are tinted light yellow, and the
        /// others are set back to plain white.
        /// </summary>
        private void HighlightObjects(List<GameObject> objects, bool highlight)
        {
            foreach (GameObject o in objects)
            {
                SpriteRenderer sr = o.GetComponent<SpriteRenderer>();
                if (highlight)
                {
                    sr.color = new Color32(255, 252, 143, 255);
                }
                else
                {
                    sr.color = new Color32(255, 255, 255, 255);
                }
            }
        }
    }
}
