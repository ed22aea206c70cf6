/*
 * Runs the end-of-level reward module. It shows the correct and wrong counts and builds a coin
 * stack of the coins earned this level, then counts them one at a time into the player's coin
 * counter while the avatar plays a counting animation. The static fields are read when the screen
 * starts, so they must hold this level's results before then. After counting, the avatar dances if
 * levelWasPassed, its Happiness is tweened to 1 and its eyes turn to the camera; three seconds
 * later ExitModule starts the next module. With no coins, a "+0" indicator is shown instead of the
 * counting.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using QuateVia;
using QuateVia.avatar;
using QuateVia.ingame;
using QuateVia.player;
using QuateVia.sound;

public class RewardScreen : GameModule
{
    public static int correctCount = 0;
    public static int wrongCount = 0;

    public static int coins = 0;

    public static bool levelWasPassed = false;

    [SerializeField]
    private Text correctCounterText;
    [SerializeField]
    private Text wrongCounterText;

    [SerializeField]
	private CoinStacker coinStacker;
    [SerializeField]
    private CoinCounterNew coinCounter;
    [SerializeField]
    private AudioClip[] coinSounds;
    [SerializeField]
    private PlayerAvatar avatar;

    private Animator avatarAnimator;

    /// <summary>
    /// Hashed once. The names must match bool parameters in the avatar's animator controller.
    /// </summary>
    private static readonly int avatarAnimatorCountingBooleanId = Animator.StringToHash("Counting Coins");
    private static readonly int avatarAnimatorDancingBooleanId = Animator.StringToHash("Dance After Coin Counting");

    public override bool ExitModule()
    {
        GameModule.DisableGUIButtons();
        GameHandler.Instance.StartNextModule();

        return true;
    }

    void Awake()
    {
        // References set in the Inspector take priority. A name lookup that finds no object leaves
        // null, and the GetComponent call on it then throws.
        if (correctCounterText == null) { correctCounterText = GameObject.Find("Correct Counter").GetComponent<Text>(); }
        if (wrongCounterText == null) { wrongCounterText = GameObject.Find("Wrong Counter").GetComponent<Text>(); }

        if (coinStacker == null) { coinStacker = GameObject.Find("Coins").GetComponent<CoinStacker>(); }
        if (coinCounter == null) { coinCounter = FindObjectOfType<CoinCounterNew>(); }

        if (avatar == null) { avatar = FindObjectOfType<PlayerAvatar>(); }
	}

    void Start()
	{
        // Needs the avatar found in Awake, with its model already instantiated.
        avatarAnimator = avatar.ModelInstance.GetComponent<Animator>();

        wrongCounterText.text = wrongCount.ToString();
        correctCounterText.text = correctCount.ToString();

        // The indicator is off while the stored total is written, so the starting value shows
        // without a change popup; it is switched back on before the per-coin increments.
        coinCounter.showChangeIndicator = false;
        coinCounter.CoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
        coinStacker.CoinCount = coins;
		Debug.Log ("Reward screen coin count: " + coins.ToString());
        StartCoroutine(PlayCoinCounting(1));
    }

    IEnumerator PlayCoinCounting(int coinCounterUpdateFrequency)
    {
        // Values below 1 become 1, which keeps the modulo below from dividing by zero.
        coinCounterUpdateFrequency = Mathf.Max(1, coinCounterUpdateFrequency);

        yield return new WaitForSeconds(1f);
        
        if (coins > 0) {
            avatarAnimator.SetBool(avatarAnimatorCountingBooleanId, true);
            coinCounter.showChangeIndicator = true;
            for (int i = 0; i < coins; ++i) {
                int countStep = 0;
                // Start passes 1, so every coin adds one. With frequency 3 and 7 coins, steps of 3
                // are added at i=2 and i=5, and the last coin adds 7 % 3 = 1.
                if (i == coins - 1 && coinCounterUpdateFrequency > 1) {
                    countStep = (i + 1) % coinCounterUpdateFrequency;
                } else if ((i + 1) % coinCounterUpdateFrequency == 0) {
                    countStep = coinCounterUpdateFrequency;
                }
                if (countStep != 0) {
                    coinCounter.ChangeCounter(countStep);
                }

                PlayCoinSound();
                // One coin fades over 0.2 s before the next coin is counted, which sets the
                // counting pace.
                yield return StartCoroutine(coinStacker.FadeCoins(1, 0.2f));
            }

            // The dance flag is written before counting is switched off, so it already holds its
            // final value when the counting state ends.
            avatarAnimator.SetBool(avatarAnimatorDancingBooleanId, levelWasPassed);
            avatarAnimator.SetBool(avatarAnimatorCountingBooleanId, false);

            AvatarExpressions avatarExpressions = avatar.GetComponent<AvatarExpressions>();
            if(avatarExpressions != null) {
                // The tween raises Happiness to 1 over 0.8 s, and the coroutine does not wait for
                // it.
                Prime31.GoKitLite.GoKitLite.instance.propertyTween(new Prime31.GoKitLite.FloatTweenProperty(avatarExpressions, "Happiness", 1f), 0.8f).setEaseFunction(Prime31.GoKitLite.GoKitLiteEasing.Linear.EaseNone);
            }
        } else {
            yield return StartCoroutine(coinCounter.ShowCoinIndicator(coinCounter.coinCounter.transform, "+0"));
        }

        EyeFollower eyeFollower = avatar.GetComponent<EyeFollower>();
        if(eyeFollower != null) {
            eyeFollower.lookAt = Camera.main.transform;
        }

        // Leaves the result visible for three seconds before moving on.
        yield return new WaitForSeconds(3f);
        this.ExitModule();
    }
    
    void PlayCoinSound()
    {
        if (coinSounds != null && coinSounds.Length > 0) {
            // A random clip is chosen from the array; an empty or missing array plays nothing.
            AudioClip clip = coinSounds [RandRange.RandInt (0, coinSounds.Length)];
            SoundEngine.Instance.Play (clip, 1f, 1f);
        }
    }

	internal override void SetTestRobotActive(bool testRobotActive)
	{
		base.SetTestRobotActive(testRobotActive);
		// When the test robot is active, the exit button's handler is triggered at once instead of
		// waiting for the counting to finish.
		if (testRobotActive) {
			ExitModule exitModule = exitButton.GetComponent<ExitModule>();
			if(exitModule != null) {
				exitModule.OnClick();
			}
		}
	}
}
