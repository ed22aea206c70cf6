/*
 * Shows a three-step countdown lasting countdownTime seconds: a radial fill drains, each digit
 * shrinks as its step passes, a tick plays on each new digit, and the object hides itself when
 * time runs out. Activate resets everything, and Update advances it only while the game is neither
 * exited nor paused.
 */
using QuateVia.sound;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/**
 * This is a utility class used to handle the countdown animation in the beginning of the exercises scenes.
 */
public class Countdown : MonoBehaviour {
    public float countdownTime = 1.5f;
    [SerializeField] private Image countdownImage;
    [SerializeField] private TMP_Text countdownText;
    [SerializeField] private AudioClip countdownTickSound;

    public void Activate(bool playSound = true) {
        gameObject.SetActive(true);
        countdownText.SetText("{0}", COUNTDOWN_NUM);
        countdownText.transform.localScale = Vector3.one;
        countdownImage.fillAmount = 1;
        countdownTimer = countdownTime;
        countdownPreviousNumber = COUNTDOWN_NUM;
        if (playSound) {
            PlayCountdownTick();
        }
    }

    private float countdownTimer;
    private const int COUNTDOWN_NUM = 3;
    private int countdownPreviousNumber;
    private void Update() {
        if (!QuateVia.Game.Exited && !QuateVia.Game.Paused) {
            countdownTimer -= Time.deltaTime;
            if (countdownTimer < 0) {
                gameObject.SetActive(false);
                return;
            }
            // The fill is the remaining fraction and scaledTime maps it onto 0..3; with
            // countdownTime 1.5 and 0.9 s left, the fill is 0.6, scaledTime is 1.8, the digit is 2
            // and the scale is Lerp(1, 0.3, 0.2) = 0.86.
            float scaledTime = (countdownImage.fillAmount = countdownTimer / countdownTime) * COUNTDOWN_NUM;
            int digit = Mathf.CeilToInt(scaledTime);
            // A tick plays only when the digit drops; Activate plays the first tick, for 3, itself
            // when asked to.
            if (digit < countdownPreviousNumber) {
                PlayCountdownTick();
            }
            countdownPreviousNumber = digit;
            float scale = Mathf.Lerp(1f, 0.3f, digit - scaledTime);
            countdownText.transform.localScale = new Vector3(scale, scale, scale);
            countdownText.SetText("{0}", digit);
        }
    }

    private void PlayCountdownTick() {
        if (countdownTickSound != null && SoundEngine.HasInstance) {
            SoundEngine.Instance.Play(this.countdownTickSound);
        }
    }
}
