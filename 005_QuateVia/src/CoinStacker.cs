/*
 * Builds a display of coin sprites as up to three stacks under this object and removes them one at
 * a time with fades. Setting CoinCount rebuilds everything through UpdateCoins, which destroys all
 * children and re-creates stacks whose sizes vary a little at random. Setting CoinRimHeight
 * rebuilds with the new vertical spacing between coins. FadeCoins is a coroutine that always takes
 * the top coin of the currently tallest stack, so the stacks shrink evenly, and it keeps
 * _coinCount and the _coins lists in step by reducing both after each coin is destroyed.
 */
using UnityEngine;
using Candlelight;
using Prime31.GoKitLite;

public class CoinStacker : MonoBehaviour
{
	public const float DEFAULT_COIN_FADE_OUT_TIME = 0.1f;

	public GameObject coinPrefab;

	[SerializeField]
	[PropertyBackingField ("CoinCount")]
	private int _coinCount;
	public int CoinCount {
		get {
			return _coinCount;
		}
		set {
			// Assigning the current value does nothing, so the stacks are not rebuilt or
			// re-randomised.
			if (CoinCount != value) {
				UpdateCoins (value);
			}
		}
	}

	[SerializeField]
	[PropertyBackingField ("CoinRimHeight")]
	private float _coinRimHeight = 1f;
	public float CoinRimHeight {
		get {
			return _coinRimHeight;
		}
		set {
			if (_coinRimHeight != value) {
				_coinRimHeight = value;
				UpdateCoins (CoinCount);
			}
		}
	}

	/// <summary>
	/// One inner list per stack, holding its coins from bottom to top, so the last element is the
	/// top coin.
	/// </summary>
	private System.Collections.Generic.List<System.Collections.Generic.List<GameObject>> _coins = new System.Collections.Generic.List<System.Collections.Generic.List<GameObject>> ();

	public System.Collections.IEnumerator FadeCoins (int count, float fadeOutTime = DEFAULT_COIN_FADE_OUT_TIME)
	{
		// A request above the current count removes every coin, and zero or negative requests
		// return at once.
		count = Mathf.Clamp (count, 0, _coinCount);
		if (count > 0) {
			for (int i = 0; i < count; ++i) {
				int stackIndex = 0;

				// Find the tallest stack.
				for (int j = stackIndex + 1; j < _coins.Count; ++j) {
					// The comparison is strictly greater, so on a tie the lowest-indexed stack is
					// chosen.
					if (_coins [j].Count > _coins [stackIndex].Count) {
						stackIndex = j;
					}
				}

				int coinIndex = _coins [stackIndex].Count - 1;
				GameObject coin = _coins [stackIndex] [coinIndex];

				// Only alpha is changed, so the sprite's tint is kept while it fades.
				Color fadeToColor = coin.GetComponentInChildren<SpriteRenderer> ().color;
				fadeToColor.a = 0f;

				int tweenId = GoKitLite.instance.colorTo (coin.transform, fadeOutTime, fadeToColor).setEaseFunction (Prime31.GoKitLite.GoKitLiteEasing.Linear.EaseNone).getId ();
				// Polls once per frame until the tween ends, so a caller that yields on this
				// coroutine waits about fadeOutTime per coin.
				while (GoKitLite.instance.isTweenActive (tweenId)) {
					yield return null;
				}
				Destroy (coin);
				_coins [stackIndex].RemoveAt (coinIndex);
				_coinCount--;
			}
		}
	}

	private void UpdateCoins (int coinCount)
	{
		_coinCount = coinCount;
		// Outside play mode only the stored count changes, and no objects are created or
		// destroyed.
		if (Application.isPlaying) {
			// Clear game objects.
			for (int stackIndex = transform.childCount - 1; stackIndex >= 0; --stackIndex) {
				// Destroy is deferred to the end of the frame; the stacks built below are added as
				// children beside the doomed ones until then.
				Destroy (transform.GetChild (stackIndex).gameObject);
			}

			// Max number of coin stacks.
			const int NUMBER_OF_COINS_LIMIT = 3;
			// Minimum number of coins for a stack.
			const int NUMBER_OF_COINS_MIN = 3;

			if (coinCount > 0) {

				// Calculate number of coin stacks.
				int stackCount = (coinCount - 1) / NUMBER_OF_COINS_MIN;
				stackCount = Mathf.Clamp (stackCount, 1, NUMBER_OF_COINS_LIMIT);

				// Calculate number of coins per stack, given coins are rounded down.
				int coinsPerStackRoughly = coinCount / stackCount;

				// Cache bounds of coin.
				Bounds coinBounds = coinPrefab.GetComponent<SpriteRenderer> ().bounds;
				// Change height of bounds.
				coinBounds.size = new Vector3 (coinBounds.size.x, CoinRimHeight, coinBounds.size.z);

				// Size coins array.
				_coins = new System.Collections.Generic.List<System.Collections.Generic.List<GameObject>> (stackCount);

				// Create stacks of coins.
				int coinCountCounter = 0;
				for (int stackIndex = 0; stackIndex < stackCount; ++stackIndex) {
					// Set local X position of stack.
					int xDist = ((stackIndex & 1) == 0 ? -1 : 1) * (stackCount / 2 - stackIndex / 2);
					// For an even stack count, half a coin width is pulled toward the centre. With
					// 2 stacks the result is -0.25 and +0.25 coin widths.
					float xPos = coinBounds.size.x * 0.75f * xDist - Mathf.Sign (xDist) * ((stackCount & 1) != 0 ? 0f : coinBounds.extents.x);

					// Set local Y position of stack.
					float yPos = Mathf.Abs (xDist - (xDist > 0 && (stackCount & 1) == 0 ? 1 : 0)) * coinBounds.size.y;
					Vector3 localPosition = new Vector3 (xPos, yPos);

					// Instantiate new stack.
					GameObject stack = new GameObject ("Coin Stack " + stackIndex);
					stack.transform.parent = transform;
					stack.transform.localPosition = localPosition;

					// Calc and add random noise.
					int coinsOnStack = coinCount;
					if (stackCount > 1) {
						// The last stack takes whatever remains, so the total always equals
						// coinCount. With 10 coins, if the first two stacks take 5 each, the last
						// stack is empty.
						if (stackIndex == stackCount - 1) {
							coinsOnStack = coinCount - coinCountCounter;
						} else {
							int noise = RandRange.RandInt (-2, 2);
							// Random noise from RandRange.RandInt(-2, 2) is added, but no noisy
							// stack drops below three coins.
							coinsOnStack = Mathf.Max (coinsPerStackRoughly + noise, NUMBER_OF_COINS_MIN);
						}
					}
					_coins.Add (new System.Collections.Generic.List<GameObject> (coinsOnStack));

					for (int coinIndex = 0; coinIndex < coinsOnStack; ++coinIndex) {
						// Coin location noise.
						Vector3 noise = Vector3.zero;
						// About half the coins get a sideways jitter of up to a tenth of a coin
						// width.
						if (RandRange.RandFloat (0f, 1f) > 0.5f) {
							noise = new Vector3 (coinBounds.size.x, 0f) * RandRange.RandFloat (-0.1f, 0.1f);
						}

						// Create new instance of coin.
						GameObject coin = Instantiate (coinPrefab);
						// The running counter spans all stacks, so each coin draws over every coin
						// created before it, both lower in its own stack and in earlier stacks.
						coin.GetComponent<SpriteRenderer> ().sortingOrder = coinCountCounter;
						coinCountCounter += 1;
						coin.transform.parent = stack.transform;
						// Each coin sits one rim height above the one below it, plus any jitter.
						coin.transform.localPosition = new Vector3 (0f, coinBounds.size.y * coinIndex) + noise;

						// Add to child list.
						_coins [stackIndex].Add (coin);
					}
				}
			}
		}
	}
}
