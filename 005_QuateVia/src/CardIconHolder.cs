/*
 * Binds one card to a UI slot. It subscribes to the card's start, end and use events, shows its
 * picture, and for trial-limited cards drains the icon's fill as trials run out. Use start
 * disables the button and tints it. Use end shrinks the icon and its shade to zero, then hides
 * them and the card object. Update animates the shown fill down toward Progress at one unit per
 * second.
 */
using QuateVia.ingame;
using QuateVia;
using UnityEngine;
using UnityEngine.UI;
using Prime31.GoKitLite;

public class CardIconHolder : MonoBehaviour
{
	private Image buttonImage;

	private Card card;

	public Card Card {
		get { return card; }
		// Unsubscribes from the previous card before subscribing to the new one, so a reassigned
		// slot never reacts to the old card. Assigning null leaves the slot unbound with progress
		// at 1.
		set {
			if( card != null )
			{
				card.CardUsingEndedListeners -= HandleCardUsingEnded;
				card.CardUsingStartedListeners -= HandleCardUsingStarted;
				card.CardUsedListeners -= HandleCardUse;
			}

			expiringCard = null;

			card = value;
			if( value != null )
			{
				value.CardUsingEndedListeners += HandleCardUsingEnded;
				value.CardUsingStartedListeners += HandleCardUsingStarted;
				value.CardUsedListeners += HandleCardUse;

				icon.sprite = card.GetPictureOrOverride();
				iconShade.sprite = icon.sprite;
				icon.fillAmount = 1;
				iconShade.fillAmount = 0;

				expiringCard = value.CardBehaviour as ExpiringTrialCardBehaviour;
			}
			if( expiringCard != null )
			{
				// The trial count at binding time becomes the denominator for all later progress
				// values.
				maxCardDuration = expiringCard.durationInTrials;
			}
			Progress = 1;
			animatedProgress = 1;
		}
	}
	private ExpiringTrialCardBehaviour expiringCard;
	private int maxCardDuration;


	private float currentProgress;
	public float Progress { 
		get { return currentProgress; } 
		set {
			currentProgress = value;
			if( expiringCard == null )
			{
				icon.fillAmount = 1;
				iconShade.fillAmount = 0;
			}
		}
	}

	public bool IsUsed { get; private set; }

	public Image icon;
	public Image iconShade;

	private Color origColor;

	public bool IsInUse { get; private set; }


	void Awake()
	{		
		buttonImage = GetComponent<Image>();
		IsUsed = false;
		IsInUse = false;
		origColor = buttonImage.color;
	}

	void HandleCardUsingStarted (Card card)
	{
		var b = buttonImage.GetComponent<Button>();
		b.enabled = false;

		buttonImage.color = new Color(0.5f, 1, 0.1f);
		IsInUse = true;
	}

	void HandleCardUsingEnded (Card card)
	{
		IsInUse = false;
		IsUsed = true;
		Progress = 0;

		var b = buttonImage.GetComponent<Button>();

		buttonImage.color = origColor;
		b.interactable = false;
		b.enabled = true;



		var iconHolder = icon.gameObject;

		var t = GoKitLite.instance.scaleTo(iconHolder.transform, .6f, Vector3.zero, false);
		t.setDelay(.1f);
		t.setEaseFunction(GoKitLiteEasing.Back.EaseIn);

		t.setCompletionHandler((gkt) => 
			{
				iconHolder.SetActive(false);
				iconShade.gameObject.SetActive(false);
			Card.gameObject.SetActive(false);
			});

		var t1 = GoKitLite.instance.scaleTo(iconShade.transform, .6f, Vector3.zero, false);
		t1.setDelay(.1f);
		t1.setEaseFunction(GoKitLiteEasing.Back.EaseIn);
	}

	void Update()
	{
		if( expiringCard != null )
		{
			if(animatedProgress > Progress)
			{
				// The fill only drains downward, clamped between the target and 1. If Progress
				// rises, nothing is animated.
				animatedProgress = Mathf.Clamp(animatedProgress - Time.deltaTime, Progress, 1);
				icon.fillAmount = animatedProgress;
				iconShade.fillAmount = 1-animatedProgress;
				icon.enabled = icon.fillAmount > 0;
				iconShade.enabled = iconShade.fillAmount > 0;
			}
		}
	}

	void HandleCardUse (Card card)
	{
		UpdateProgress();
	}


	void UpdateProgress()
	{
		if( expiringCard != null )
		{
			if(expiringCard.durationInTrials > 0 )
			{
				// Example: bound with 5 trials, 3 remaining gives 3/5 = 0.6. When zero trials
				// remain, Progress is left unchanged here.
				Progress = (float)expiringCard.durationInTrials/maxCardDuration;
				if(QuateVia.Game.IsDebugBuild)
				{
					Debug.Log("Card "+Card.name+" progress is now "+Progress);
				}
			}
		}
	}

	private float animatedProgress;
}
