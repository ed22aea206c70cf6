/*
 * Shows a coin count in a TextMesh Pro label. In Static mode, changes are added at once.
 * SyncPlayer copies the player's count on every change event. SyncPlayerDelayed queues changes in
 * coinsToGive, and Update counts them into the display over time. Optional +N or -N indicators are
 * spawned from a prefab and destroyed when their animation ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

#pragma warning disable IDE1006

	[Serializable]
	public class CoinCounterNew : MonoBehaviour
	{
		const string COUNTER_FORMAT = "{0}";

		private bool canAnimate = true;

		[FormerlySerializedAs("goldCoin")]
		public GameObject coin;
		[FormerlySerializedAs("goldCounter")]
		public TextMeshProUGUI coinCounter;

		public enum CounterType { Static, SyncPlayer, SyncPlayerDelayed }
		public bool showChangeIndicator;
		[SerializeField]
		private TextMeshProUGUI changeIndicatorPrefab;
		private readonly List<GameObject> activeIndicators = new List<GameObject>();


		private float accumulated;
		private float changeSpeed;
		private int coinsToGive;

		private int _coinCount = 0;
		public int CoinCount
		{
			get { return _coinCount; }
			set 
			{ 
				_coinCount = value;
				UpdateVisual();
			}
		}

		public bool CanAnimate
		{
			get { return canAnimate; }
			set { canAnimate = value; }
		}

		public CounterType counterType = CounterType.Static;

		private bool firstFrameDone;

		private void OnEnable()
		{
			coinsToGive = 0;

			// The sync modes read the current player's count and subscribe while enabled;
			// OnDisable unsubscribes. Both paths read PlayerHandler.CurrentPlayer directly.
			if( counterType == CounterType.SyncPlayer || counterType == CounterType.SyncPlayerDelayed )
			{
				CoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
				PlayerHandler.CurrentPlayer.progress.CoinCountChangeListener += ChangeCounter;
			}
			firstFrameDone = false;
			// Indicators cut short by a disable play again and are removed when they end.
			foreach (var activeIndicator in activeIndicators.ToArray())
			{
				activeIndicator.GetComponent<Animation>().Play();
				StartCoroutine(RemoveIndicatorWhenDone(activeIndicator));
			}
		}

		private void OnDisable()
		{
			firstFrameDone = false;
			if( counterType == CounterType.SyncPlayer || counterType == CounterType.SyncPlayerDelayed )
			{
				PlayerHandler.CurrentPlayer.progress.CoinCountChangeListener -= ChangeCounter;
			}
		}

		public void ChangeCounter(int changeAmount)
		{
			if( counterType == CounterType.SyncPlayer )
			{
				CoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
				UpdateVisual();
			}
			else if( counterType == CounterType.SyncPlayerDelayed )
			{
				coinsToGive += changeAmount;
				var classicChange = Math.Abs(coinsToGive);

				// Speed is chosen so the queued total drains in about 0.8 s below 50 coins, 1.2 s
				// below 100, and 3 s above 500. From 100 to 500 coins it runs at a fixed 166 per
				// second, so 300 coins take about 1.8 s.
				if(classicChange < 50)
				{
					changeSpeed = coinsToGive/0.8f;
				}
				else if(classicChange < 100)
				{
					changeSpeed = coinsToGive/1.20f;
				}
				else if(classicChange > 500)
				{
					changeSpeed = coinsToGive/3f;
				}
				else
				{
					changeSpeed = 166f * Mathf.Sign(coinsToGive);
				}
			}
			else
			{
				CoinCount += changeAmount;
			}

			if (showChangeIndicator && changeAmount != 0)
			{
				StartCoroutine(ShowCoinIndicator(coinCounter.transform,
					(changeAmount > 0 ? "+" : String.Empty) + changeAmount));
			}
		}

		private void UpdateVisual()
		{
			coinCounter.SetText(COUNTER_FORMAT, _coinCount);
		}

		public IEnumerator ShowCoinIndicator(Transform targetText, string indicatorText)
		{
			if (changeIndicatorPrefab != null)
			{
				var indicator = Instantiate(changeIndicatorPrefab);
				indicator.transform.SetParent(targetText.transform);
				indicator.transform.localPosition = Vector3.zero;
				indicator.text = indicatorText;
				activeIndicators.Add(indicator.gameObject);

				indicator.GetComponent<Animation>().Play();
				yield return RemoveIndicatorWhenDone(indicator.gameObject);
			}
		}

		private IEnumerator RemoveIndicatorWhenDone(GameObject indicator)
		{
			while (indicator.GetComponent<Animation>().isPlaying)
			{
				yield return null;
			}
			activeIndicators.Remove(indicator);
			Destroy(indicator);
		}

		private void Update()
		{
			// The first frame after enabling is skipped, so no animation step uses that frame's
			// delta time.
			if(!firstFrameDone)
			{
				firstFrameDone = true;
				return;
			}

			if(coinsToGive != 0 && CanAnimate)
			{	
				accumulated += changeSpeed * Time.deltaTime;
				// Whole coins are moved out of accumulated and any fraction carries over. Each
				// step is capped at what is still queued. Example: speed 62.5 at 0.02 s per frame
				// adds 1.25, which moves 1 coin and keeps 0.25.
				int ch = (int)accumulated;

				if(ch != 0)
				{
					if(Math.Abs(coinsToGive) < Math.Abs(ch))
					{
						ch = coinsToGive;
					}
					accumulated -= ch;
					coinsToGive -= ch;
					_coinCount += ch;
					UpdateVisual();

					if(coinsToGive == 0)
					{
						accumulated = 0;
						changeSpeed = 0;
					}
				}
			}
		}
	}
