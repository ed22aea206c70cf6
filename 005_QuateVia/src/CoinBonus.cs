/*
 * Shows a bonus coin marker on a score bar at the position of the bonus limit. Reaching the limit
 * with a correct answer plays a sound and flies the marker up and away; reaching it on a wrong
 * answer plays the lost sound and removes the marker at once. Either way the bonus can trigger
 * only once. GetCoinScore turns a correct count into coins, adding a remainder once the limit is
 * reached.
 */
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.sound;

public class CoinBonus : MonoBehaviour
{
	[SerializeField]
	private RectTransform coinMarker;
	[SerializeField]
	private AudioClip bonusSound;
	[SerializeField]
	private AudioClip bonusLostSound;
	private Text bonusText = null;
	private int coinBonusValue = 20;
	private int _bonusLimit = 2;
	private bool bonusAvailable = true;

	private void Awake()
	{
		if (coinMarker == null)
		{
			coinMarker = (RectTransform)transform.Find("CoinMarker");
		}
		
		coinMarker.gameObject.SetActive(true);
		// bonusText is found here, so the CoinBonusValue and BonusLimit setters need Awake to have
		// run first.
		bonusText = coinMarker.Find("Text").GetComponent<Text>();
	}

	public int CoinBonusValue
	{
		get { return coinBonusValue; }
		set
		{
			coinBonusValue = value;
			bonusText.text = "+" + coinBonusValue;
		}
	}

	public void PositionCoin(int maxValue)
	{
		if (bonusAvailable)
		{
			int clampedBonusLimit = Mathf.Clamp(_bonusLimit, 0, maxValue);
			float parentBarMaxLength = ((RectTransform)transform).rect.width;
			Vector2 pos = coinMarker.anchoredPosition;
			// The marker sits at the limit's share of the bar width. For example, limit 2,
			// maxValue 10 and width 300 give x = 60.
			pos.x = clampedBonusLimit / (float)(maxValue) * parentBarMaxLength;
			coinMarker.anchoredPosition = pos;
		}
	}

	public bool ShowBonusValue
	{
		get
		{
			return bonusText.gameObject.activeSelf;
		}
		set
		{
			bonusText.gameObject.SetActive(value);
		}
	}

	public int BonusLimit
	{
		get { return _bonusLimit; }
		set
		{
			_bonusLimit = value;
			// The displayed bonus is the coin gain from the final correct answer. For limit 2,
			// that is GetCoinScore(2,2) = 30 minus GetCoinScore(1,2) = 10, which gives 20.
			CoinBonusValue = GetCoinScore(value, value) - GetCoinScore(value - 1, value);

		}
	}

	public void UpdateCorrect(int CurrentValue)
	{
		if (CurrentValue == BonusLimit && bonusAvailable)
		{
			bonusAvailable = false;
			if (bonusSound != null)
			{
				SoundEngine.Instance.Play(bonusSound);
			}
			float time = 1.0f;
			GoKitLite.instance.localPositionTo(coinMarker, time, coinMarker.localPosition + Vector3.up * coinMarker.rect.height * 3, false)
			   .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
			GoKitLite.instance.scaleTo(coinMarker, time, coinMarker.localScale * 1.5f, false)
					   .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
			// Destruction waits the tween time so the fly-away animation can finish.
			Destroy(coinMarker.gameObject, time);
		}
	}

	public void UpdateWrong(int CurrentValue)
	{
		if (CurrentValue == BonusLimit && bonusAvailable)
		{
			bonusAvailable = false;
			if (bonusLostSound != null)
			{
				SoundEngine.Instance.Play(bonusLostSound);
			}
			Destroy(coinMarker.gameObject);
		}
	}
	public static int GetCoinScore(int correct, int bonusLimit)
	{
		int maxCoinScore = 20;
		if (bonusLimit <= 0)
		{
			return 0;
		}
		float coinsPerTrial = (float)maxCoinScore / bonusLimit;
		float coins = correct * coinsPerTrial;
		// At the limit, the remainder (maxCoinScore - coinsPerTrial) is added once. For limit 2,
		// correct 3 gives 3*10 + 10 = 40.
		if (correct >= bonusLimit)//Overflow adds the remainder;
		{
			coins += (maxCoinScore - coinsPerTrial);
		}
		// The result is capped at 50, so correct 5 with limit 2 (50 + 10 = 60) returns 50; the int
		// cast then truncates.
		coins = Mathf.Min(coins, maxCoinScore * 2.5f);//Theoretical max values
		return (int)coins;
	}
}
