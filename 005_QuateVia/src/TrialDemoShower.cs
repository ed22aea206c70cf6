/*
 * Runs a demonstration of one trial. RunDemo records the view in player progress, fades in a
 * dimmed canvas and starts RunDemoInternal, then polls DemoRunning until the continue button
 * clears it, fades out and destroys the word box. RunDemoInternal builds a text box for the target
 * item and lays out the other items as letters separated by TextMeshPro space tags. It sounds the
 * letters twice while MoveLetters closes the gaps, then plays the whole target word twice.
 * SpaceText rebuilds the text from the shared spacingOriginal and highlightedIndex fields on every
 * step, and MoveLetters speeds up once LetterSoundsPlayed reaches 1.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using QuateVia.adaptation;
using QuateVia;
using QuateVia.ingame;
using QuateVia.player;
using QuateVia.sound;
using SoundListener = System.Action<QuateVia.sound.QueuedSound>;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TrialDemoShower : MonoBehaviour
{
    public Image backGround;
    public GameObject trialDemoItem;
    public Canvas canvas;
    /// <summary>
    /// Completed letter-sound passes in the current run; MoveLetters reads it to choose its easing
    /// rate.
    /// </summary>
    int LetterSoundsPlayed = 0;
    /// <summary>
    /// Current gap between letters in TextMeshPro space units; it only shrinks toward 0, and
    /// MoveLetters stops when it reaches 0.
    /// </summary>
    float spacingOriginal = 0f;
    /// <summary>
    /// Index of the letter that SpaceText wraps in a color tag; -1 highlights nothing.
    /// </summary>
    int highlightedIndex = 0;
    public GameObject continueButton;
    public GameObject replayButton;
    /// <summary>
    /// True from the start of RunDemo until ContinueButtonPressed; RunDemo polls it every 0.2 s,
    /// and the whole-word playback checks it before queuing sound.
    /// </summary>
    bool DemoRunning = false;

    Trial trialDemo = null;
    TextMeshProUGUI text = null;
    GameObject target = null;
    /// <summary>
    /// Kept so ReplayButtonPressed can stop the current run before restarting it.
    /// </summary>
    Coroutine RunningDemo = null;
    public AudioSource DemoEndSoundEffect;
    BaseSoundEngine soundEngine;

    int SeenDemosCount = 0;

    protected internal virtual IEnumerator RunDemo(Trial trialDemo)
    {
        // The stored counter goes up by one on every demo start, and the value read before the
        // increment stays in SeenDemosCount.
        SeenDemosCount = PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.SeenDemosCount, 0);
        PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.SeenDemosCount, SeenDemosCount + 1);
        // The sound engine comes from the first BaseTrialGame in the scene, and
        // ContinueButtonPressed and both playback paths use it, so RunDemo must run first.
        soundEngine = FindObjectOfType<BaseTrialGame>().trialSoundEngine;
        this.trialDemo = trialDemo;
        continueButton.SetActive(true);
        replayButton.SetActive(false);
        // The alpha is snapped to 0 and then faded to 0.8 over 0.5 s, so every demo starts from a
        // transparent backdrop; the following wait matches that fade.
        backGround.CrossFadeAlpha(0, 0, true);
        backGround.CrossFadeAlpha(0.8f,0.5f, true);
        DemoRunning = true;
        canvas.enabled = true;
        // With a GUI camera the canvas renders through it one unit in front; without one, the
        // canvas keeps its current render mode.
        Camera guiCamera = Game.GetGUICamera();
        if (guiCamera != null)
        {
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = guiCamera;
            canvas.planeDistance = 1f;
        }
        yield return new WaitForSeconds(0.5f);
        RunningDemo = StartCoroutine(RunDemoInternal());
        // Control stays here until the continue button clears DemoRunning, whether or not the
        // internal routine has finished.
        while (DemoRunning)
        {
            yield return new WaitForSeconds(0.2f);
        }
        if (DemoEndSoundEffect != null)
            DemoEndSoundEffect.Play();
        // The 0.25 s fades finish inside the 0.5 s wait, so the canvas is hidden only after they
        // end.
        text.CrossFadeAlpha(0, 0.25f, true);
        backGround.CrossFadeAlpha(0, 0.25f, true);
        yield return new WaitForSeconds(0.5f);
        canvas.enabled = false;
        Destroy(target);
        target = null;

        yield return new WaitForSeconds(0.75f);
    }

    protected internal virtual IEnumerator RunDemoInternal()
    {
        // On replay the previous word box is destroyed before a new one is made.
        if(target!=null)
        {
            Destroy(target);
            target = null;
        }
        highlightedIndex = -1;
        LetterSoundsPlayed = 0;
        continueButton.SetActive(true);
        Rect canvasR = canvas.GetComponent<RectTransform>().rect;
        List<TrialItem> items = new List<TrialItem>();
        TrialItem targetItem = null;
        // Non-target items become the letters in their original order, and the target item
        // supplies the word box and the whole-word sound.
        for (int i = 0; i < trialDemo.Items.Count; ++i)
        {
            TrialItem item = trialDemo.Items[i];
            if (!item.isTarget)
            {
                items.Add(item);
            }
            else
            {
                GameObject go = Create(item.PlainText);
                target = go;
                targetItem = item;
            }
        }
        
        text = target.GetComponentInChildren<TextMeshProUGUI>();
        // The letters span a width equal to the canvas height, and 20% of each share becomes the
        // gap: a height of 1000 with 5 letters gives 4 gaps of 250, times 0.2 is 50.
        float first = canvasR.center.x - canvasR.height * 0.5f;
        float last = canvasR.center.x + canvasR.height * 0.5f;
        spacingOriginal = 0.2f * ((last - first) / (items.Count - 1));
        text.text = SpaceText(spacingOriginal, items);
        // MoveLetters runs alongside the sounds. The first pass starts 0.4 s later with an extra
        // 0.5 s after each clip, and its end sets LetterSoundsPlayed to 1. The second pass waits
        // until the letters have closed, and its -0.2 s gap starts each clip 0.2 s before the
        // previous one ends.
        Coroutine LetterMover = StartCoroutine(MoveLetters(text, items));
        yield return new WaitForSeconds(0.4f);
        yield return StartCoroutine(PlayLetterSounds(text, items, targetItem, soundEngine, 0.5f));
        LetterSoundsPlayed++;
        yield return LetterMover;
        yield return StartCoroutine(PlayLetterSounds(text, items, targetItem, soundEngine, -0.2f));
        LetterSoundsPlayed++;
        // The whole word is played twice, each time after a 1 s pause; it is colored while queued
        // and plain again in the callback.
        for (int playID = 0; playID < 2; playID++) 
        {
            yield return new WaitForSeconds(1f);
            bool playedTarget = false;
            // A destroyed TextMeshPro object compares equal to null in Unity, so this ends the
            // routine once RunDemo has destroyed the word box.
            if (text == null)
            {
                yield break;
            }
            text.text = "<#FF8000>" + targetItem.PlainText + "</color>";
            if (DemoRunning)
            {
                soundEngine.LoadAndQueueSounds(targetItem.ItemSounds, delegate (QueuedSound sound)
                {
                    playedTarget = true;
                    if (text == null)
                    {
                        return;
                    }
                    text.text = targetItem.PlainText;
                }, null, 0f, 0f);
                // The first callback passed above sets playedTarget; the loop checks it every 0.2
                // s.
                while (!playedTarget)
                {
                    yield return new WaitForSeconds(0.2f);
                }
                continueButton.SetActive(true);
                replayButton.SetActive(true);
            }
        }
        if (DemoRunning)
        {
            continueButton.SetActive(true);
            replayButton.SetActive(true);
        }
    }

    /// <summary>
    /// Builds the rich text. For example, items c, a and t with spacing 12.5 and highlightedIndex 1
    /// give c&lt;space=12.5&gt;&lt;#FF8000&gt;a&lt;/color&gt;&lt;space=12.5&gt;t. Gaps of 0.01 or
    /// less add no space tags.
    /// </summary>
    private string SpaceText(float spacingOriginal, List<TrialItem> items)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < items.Count; i++)
        {
            if (i > 0 && spacingOriginal > 0.01f)
            {
                sb.Append("<space=" + spacingOriginal.ToString(System.Globalization.CultureInfo.InvariantCulture) + ">");
            }
            if (highlightedIndex == i) sb.Append("<#FF8000>");
            sb.Append(items[i].PlainText);
            if (highlightedIndex == i) sb.Append("</color>");
        }
        return sb.ToString();
    }
    /// <summary>
    /// During the first pass the speed eases toward 0.7 very slowly, at deltaTime*0.047, and after
    /// that pass it eases toward 10. The spacing lerps toward 0 at deltaTime*speed. Below 10 it
    /// also drops linearly by 10 units per second, so it reaches exactly 0 and ends the loop
    /// instead of approaching 0 forever.
    /// </summary>
    protected internal virtual IEnumerator MoveLetters(TextMeshProUGUI text, List<TrialItem> items)
    {
        float speed = 0f;
        while (spacingOriginal > 0)
        {
            if (LetterSoundsPlayed == 1)
            {
                speed = Mathf.Lerp(speed, 10f, Time.deltaTime * 2f);
            }
            else
            {
                speed = Mathf.Lerp(speed, 0.7f, Time.deltaTime * 0.047f);
            }

            spacingOriginal = Mathf.Lerp(spacingOriginal, 0, Time.deltaTime * speed);
            if(spacingOriginal < 10)
            {
                spacingOriginal -= Time.deltaTime * 10;
                if (spacingOriginal < 0)
                    spacingOriginal = 0;
            }

            if (text == null)
                yield break;
            text.text = SpaceText(spacingOriginal, items);
            yield return null;
        }
    }

    /// <summary>
    /// The new box is parented under the canvas, then its scale is reset and it is centered.
    /// ForceMeshUpdate fills textInfo so the first line's length can be read. Its height is the
    /// font size plus 40 and its width is the line length plus half the height: font size 60 and
    /// length 200 give 100 by 250.
    /// </summary>
    private GameObject Create(string textToShow)
    {
        GameObject myDemoTextBox = Instantiate(trialDemoItem);
        myDemoTextBox.SetActive(true);
        TextMeshProUGUI text = myDemoTextBox.GetComponentInChildren<TextMeshProUGUI>();
        RectTransform textRT = myDemoTextBox.GetComponent<RectTransform>();
        textRT.SetParent(canvas.transform, true);
        text.text = textToShow;
        text.ForceMeshUpdate();
        textRT.localScale = Vector3.one;
        textRT.anchoredPosition = Vector2.zero;
        float length = text.textInfo.lineInfo[0].length;
        float height = text.fontSize + 40;
        float margin = length;
        textRT.sizeDelta = new Vector2(margin + height * 0.5f, height);
        return myDemoTextBox;
    }

    /// <summary>
    /// Every item's first sound is loaded up front. If all clips have positive length, each one is
    /// played independently and highlighted for its length plus the gap: a 0.6 s clip with gap 0.5
    /// holds for 1.1 s, and with gap -0.2 for 0.4 s. Otherwise each item's full sounds are queued
    /// in turn; the second callback highlights the item, and the first clears the highlight and
    /// lets the loop move on.
    /// </summary>
    protected internal virtual IEnumerator PlayLetterSounds(TextMeshProUGUI text, List<TrialItem> items, TrialItem targetItem, BaseSoundEngine soundEngine, float timeInBetweenSounds)
    {
        List<float> clipLengths = new List<float>();
        List<AudioClip> clips = new List<AudioClip>();
        bool allClipsHaveLength = true;
        for (int i = 0; i < items.Count; i++)
        {
            AudioClip clip = BaseSoundEngine.LoadClip(items[i].FirstItemSound);
            float clipLength = clip.length;
            if (clipLength <= 0)
                allClipsHaveLength = false;
            clipLengths.Add(clipLength);
            clips.Add(clip);
        }
        if (allClipsHaveLength)
        {
            for (int i = 0; i < items.Count; i++)
            {
                highlightedIndex = i;
                if (text == null)
                {
                    yield break;
                }
                text.text = SpaceText(spacingOriginal, items);
                soundEngine.PlayIndependent(clips[i]);
                yield return new WaitForSeconds(clipLengths[i] + timeInBetweenSounds);
                highlightedIndex = -1;
                if (text == null)
                {
                    yield break;
                }
                text.text = SpaceText(spacingOriginal, items);
            }
            yield break;
        }
        for (int i = 0; i < items.Count; i++)
        {
            TrialItem item = items[i];
            bool played = false;
            soundEngine.LoadAndQueueSounds(item.ItemSounds, delegate (QueuedSound sound)
            {
                highlightedIndex = -1;
                text.text = SpaceText(spacingOriginal, items);
                played = true;
            }, delegate (QueuedSound sound)
            {
                highlightedIndex = i;
                text.text = SpaceText(spacingOriginal, items);
            }, 0f, 1.5f);
            while (!played)
            {
                yield return new WaitForSeconds(0.2f);
            }
        }
        yield break;
    }

    /// <summary>
    /// Clearing DemoRunning lets RunDemo's polling loop finish and fade the demo out.
    /// </summary>
    public void ContinueButtonPressed()
    {
        continueButton.SetActive(false);
        replayButton.SetActive(false);
        DemoRunning = false;
        soundEngine.StopAllSounds(true);
    }
    /// <summary>
    /// Only the stored internal routine is stopped; the restarted RunDemoInternal destroys the old
    /// word box and resets the counters and highlight.
    /// </summary>
    public void ReplayButtonPressed()
    {
        if (RunningDemo != null)
            StopCoroutine(RunningDemo);
        RunningDemo = StartCoroutine(RunDemoInternal());
    }
}
