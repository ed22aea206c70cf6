/*
 * Drives a hot-air balloon target that carries a fading word label, bobs up and down, rises into
 * view, flees offscreen or drops when hit, and can fire arrows on a timer. Awake moves every child
 * under a wrapper object, so the idle drift tweens only the wrapper's local position while rise,
 * flee and drop tweens move the root transform, and drifting pauses whenever one of those three is
 * running. Each GoKitLite tween's id is kept in a field so it can be queried or stopped later.
 * Text fades record their timing so that a stopped fade can later resume with the time it has
 * left.
 */
using UnityEngine;
using Prime31.GoKitLite;
using System;
using System.Collections;
using TMPro;
using QuateVia.game;
using QuateVia.sound;

public class HotAirBalloon : MonoBehaviour
{
    private const string BALLOON_DRIFTING_TWEEN_NAME = "balloon_drifting";

	public enum Direction
	{
		LEFT = 0,
		RIGHT = 1
	};

    public AudioClip[] yarrSounds;
    public AudioClip[] impactSounds;
    public AudioClip deflateSound;

    Transform text;
    Transform balloon;
    private Shooter shooter;
    private ItemHolder itemHolder;
    private GameObject contentWrapper;
    private TextMeshPro m_textMesh;
    /// <summary>
    /// Passed to the shooter on every shot; Shoot sets it and the timed repeat shots reuse the same
    /// value.
    /// </summary>
    bool missTarget = true;
    bool repeatShooting = false;

    public bool enableCollisions = false;
    public bool enableDrifting = true;
    public bool isHit = false;

    /// <summary>
    /// A value of -1 marks that no tween of this kind has been started.
    /// </summary>
    int m_fadeTextTweenId = -1;
    int m_droppingTweenId = -1;
    int m_fleeingTweenId = -1;
    int m_risingTweenId = -1;
    int m_driftingTweenId = -1;

    /// <summary>
    /// Snapshot of the most recent FadeText call; StopTextFade fills endTime so RestartTextFade can
    /// work out how much of the delay and duration were already used.
    /// </summary>
    private struct TextFadingParameters
    {
        public bool hide;
        public float startTime;
        public float duration;
        public float delay;
        public float endTime;
    }

    private TextFadingParameters lastTextFading;

    public bool playInflatingSound = false;
    public bool playYarrSoundWhenHit = false;

	public BalloonExploder exploder;
    public TextMeshPro tmp { get { return m_textMesh; } }
    public Color ParticleTintColor { get; set; }
    /// <summary>
    /// Setting true fires one shot at once and starts the repeating schedule; setting false cancels
    /// any pending scheduled shot.
    /// </summary>
    public bool Shooting { get { return repeatShooting; } set { repeatShooting = value; if(value) HandleShootingRequest(); else CancelInvoke("HandleShootingRequest"); } }
    /// <summary>
    /// Assigning an item also turns collisions off; the value lives on the ItemHolder added in
    /// Awake.
    /// </summary>
    public QuateVia.adaptation.TrialItem Item { get { return itemHolder.item; } set { itemHolder.item=value; enableCollisions=false; } }
    public string Text { get { return m_textMesh.text; } set { m_textMesh.text = value; } }
    public bool IsFleeing { get { return GoKitLite.instance.isTweenActive(m_fleeingTweenId); } }
    public bool IsRising { get { return GoKitLite.instance.isTweenActive(m_risingTweenId); } }
	public bool IsDropping { get { return GoKitLite.instance.isTweenActive(m_droppingTweenId); } }

    /// <summary>
    /// FadeText tweens this property by its name string "TextAlpha", so renaming it breaks the
    /// fades.
    /// </summary>
    public float TextAlpha { get { return m_textMesh.color.a; } set { m_textMesh.color = new Color(m_textMesh.color.r, m_textMesh.color.g, m_textMesh.color.b, value); } }
    public float droppingSpeed = 40.0f;
    public bool IsTextFading { get { return GoKitLite.instance.isTweenActive(m_fadeTextTweenId); } }

    public void SetText( string newText )
    {
        m_textMesh.text = newText;
    }

    /// <summary>
    /// The area is the middle third of the balloon's bounds in each axis, centred on the bounds
    /// centre.
    /// </summary>
    public Shooter.ShootingArea CenterArea()
    {
        Bounds bounds = GameObjectExtensions.GetBounds(balloon.gameObject);
        return new Shooter.ShootingArea(bounds.center, bounds.size.x * 0.333f, bounds.size.y * 0.333f);
    }

    public void StopTextFade()
    {
        if(m_fadeTextTweenId > 0 && GoKitLite.instance.isTweenActive(m_fadeTextTweenId))
        {
            GoKitLite.instance.stopTween(m_fadeTextTweenId);
            m_fadeTextTweenId = -1;

            // Recording the stop time lets RestartTextFade subtract the time already spent.
            lastTextFading.endTime = Time.timeSinceLevelLoad;
        }
    }

    /// <summary>
    /// Resumes the last fade from the time it had left. Example: delay 1 and duration 0.5, stopped
    /// 1.2 s after starting, gives 0.2 s too much delay, so it restarts with delay 0 and duration
    /// 0.3. Stopped after 0.3 s instead, it restarts with delay 0.7 and the full 0.5. It does
    /// nothing while a fade is running.
    /// </summary>
    public void RestartTextFade()
    {
        if (!IsTextFading)
        {
            float prevActualDuration = lastTextFading.endTime - lastTextFading.startTime;
            float newDuration = lastTextFading.duration;

            float newDelay = lastTextFading.delay - prevActualDuration;
            if(newDelay < 0)
            {
                newDuration += newDelay;
                newDelay = 0;

                if (newDuration < 0)
                {
                    Debug.LogError("Trying to restart a text fading operation that should have ended already! Start time: " + lastTextFading.startTime + ", end time: " + lastTextFading.endTime);
                    return;
                }
            }

            FadeText(lastTextFading.hide, newDuration, newDelay);
        }
    }

    /// <summary>
    /// Any running fade is stopped first. If the alpha already equals the target, nothing changes
    /// and the last-fade record is left as it was.
    /// </summary>
    public void FadeText(bool hide, float duration = 0.25f, float delay = 0f)
    {
        StopTextFade();

        float targetAlpha = hide ? 0f : 1f;
        if (TextAlpha != targetAlpha)
        {
            lastTextFading.hide = hide;
            lastTextFading.delay = delay;
            lastTextFading.duration = duration;
            lastTextFading.startTime = Time.timeSinceLevelLoad;

            // Clears the label when the balloon has no item, so an item-less balloon never shows
            // stale text.
            Action<Transform> completionHandler = (tweenedTransform) =>
            {
                if (Item == null)
                {
                    Text = String.Empty;
                }
            };

            if (duration > 0)
            {
                GoKitLite.Tween tween = GoKitLite.instance.propertyTween(new FloatTweenProperty(this, "TextAlpha", targetAlpha), duration)
                    .setDelay(delay)
                    .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);

                // When fading in, the handler runs before the tween starts; when fading out, it
                // runs only once the text is invisible.
                if (targetAlpha > 0)
                {
                    completionHandler(transform);
                }
                else
                {
                    tween.setCompletionHandler(completionHandler);
                }

                m_fadeTextTweenId = tween.getId();
            }
            else
            {
                // A zero or negative duration applies the target alpha at once with no tween.
                completionHandler(transform);

                TextAlpha = targetAlpha;
            }
        }
    }

    void Awake()
    {
        // The Item property reads and writes through this component, so it must be added before
        // Item is used.
        itemHolder = gameObject.AddComponent<ItemHolder>();

        gameObject.AddEventListener<MouseClickedEvent>(HandleMouseClick);
        // Click events are registered here but stay off until something makes the balloon
        // clickable.
        gameObject.SetClickable(false);

        balloon = transform.Find("Balloon");
        shooter = GetComponentInChildren<Shooter>();

        text = transform.Find("Text");
        if(text != null)
		    m_textMesh = text.GetComponent<TextMeshPro>();

        // The wrapper lets FixedUpdate drift the contents locally without fighting the tweens on
        // the root transform.
        contentWrapper = new GameObject("Balloon Content Wrapper");
        contentWrapper.transform.parent = transform;
        contentWrapper.transform.localPosition = Vector3.zero;

        // hand all children of the Balloon to the new wrapper
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            // The loop runs backwards because reparenting removes the child from this transform's
            // child list.
            Transform child = transform.GetChild(i);
            if (child != contentWrapper.transform)
            {
                child.SetParent(contentWrapper.transform, true);
            }
        }

        if (text != null)
        {
            // start balloon with invisible text
            Color color = m_textMesh.color;
            color.a = 0;
            m_textMesh.color = color;

            text.SetParent(contentWrapper.transform, true);
        }
    }

    void OnDestroy()
    {
        // Tweens are stopped only while a GoKitLite instance exists.
        if (GoKitLite.HasInstance)
        {
            GoKitLite.instance.stopTween(m_droppingTweenId);
            GoKitLite.instance.stopTween(m_fleeingTweenId);
            GoKitLite.instance.stopTween(m_fadeTextTweenId);
        }
    }

    /// <summary>
    /// Also called by name through Invoke and CancelInvoke, so renaming it breaks repeated
    /// shooting. It fires only when the object is active and has a Shooter child, but it still
    /// schedules the next shot 5 to 10 seconds later whenever repeating is on.
    /// </summary>
    Arrow HandleShootingRequest()
    {
        Arrow arrow = null;
        if (gameObject.activeSelf && shooter != null)
        {
			GameObject shot = shooter.Shoot(missTarget);
			if(shot != null)
            	arrow = shot.GetComponent<Arrow>();
        }
        // schedule next shot
        if (repeatShooting)
        {
            Invoke("HandleShootingRequest", RandRange.RandFloat(5f, 10f));
        }

        return arrow;
    }
    
    /// <summary>
    /// Sets both shooting flags and fires one shot right away, returning its Arrow or null.
    /// </summary>
    public Arrow Shoot(bool missTarget = true, bool repeating = false)
    {
        this.missTarget = missTarget;
        this.repeatShooting = repeating;
        return HandleShootingRequest();
    }

    void HandleMouseClick(MouseEvent e)
    {
        // Clicking a balloon whose item is a target stops it from shooting.
        if(Item != null && Item.isTarget)
            Shooting = false;
    }
  
    public void HandleCannonBallHit()
    {
        // The isHit flag makes the hit sequence run only once per balloon.
        if (!isHit && gameObject.activeInHierarchy)
        {
            isHit = true;

            if (m_textMesh != null)
            {
                StopTextFade();
                // The label is hidden at once rather than faded.
                TextAlpha = 0f;
            }

            // Play yarr sound
            if (this.playYarrSoundWhenHit)
            {
                this.PlayYarrSound();
            }

            // Play hit impact sound
            if (impactSounds != null && impactSounds.Length != 0)
            {
                SoundEngine.Instance.Play(this.impactSounds[RandRange.RandInt(0, this.impactSounds.Length - 1)], 1f, 1f);
            }

            // Explode
            this.exploder.Explode(this.ParticleTintColor);

            // Disable collider
            GetComponent<Collider>().enabled = false;

            // Drop
            this.DropBalloon();
        }
    }

    public void PlayYarrSound()
    {
        if (yarrSounds != null && yarrSounds.Length != 0)
        {
            SoundEngine.Instance.Play(this.yarrSounds[RandRange.RandInt(0, this.yarrSounds.Length - 1)], 1f, 1f);
        }
    }

    public void DropBalloon()
    {
        StartCoroutine(this.DropBalloonRoutine());
    }

    /// <summary>
    /// Moves the balloon 20 units down over 20 / droppingSpeed seconds, which is 0.5 s at the
    /// default speed of 40, easing in like a fall.
    /// </summary>
    IEnumerator DropBalloonRoutine()
    {
		Vector3 position = this.gameObject.transform.position + new Vector3(0, -20, 0);
		float duration = 20f / droppingSpeed;
        GoKitLite.Tween tween = GoKitLite.instance.positionTo(this.gameObject.transform, duration, position)
            .setEaseFunction(GoKitLiteEasing.Quadratic.EaseIn);
        tween.setCompletionHandler((fn) =>
        {
            // A TrialObject on the balloon, if present, is deactivated when the drop ends.
            TrialObject trialObj = fn.GetComponent<TrialObject>();
            if (trialObj != null)
            {
                trialObj.ItemState = BaseTrialObject.TrialItemState.DEACTIVATED;
            }
        });
        m_droppingTweenId = tween.getId();

        if (playInflatingSound)
        {
            // The deflate sound starts 0.2 s after the drop begins.
            yield return new WaitForSeconds(0.2f);
            SoundEngine.Instance.Play(deflateSound, 1f, 1f);
        }
    }

	public void StartRisingAnimation(float duration)
	{
		// Tweens from y = -10 up to the current position, so the balloon rises into its spot.
		Vector3 from = new Vector3(transform.position.x, -10.0f, transform.position.z);
        GoKitLite.Tween tween = GoKitLite.instance.positionFrom(transform, duration, from)
            .setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);

		m_risingTweenId = tween.getId();
	}

	public void StartFleeingAnimation(Direction direction, bool destroy = false)
	{
        // The target is x = ±50 and y = -10 in local space, reached in 3 s.
        Vector3 offscreen = new Vector3((direction == Direction.LEFT ? -1 : 1) * 50.0f, -10.0f, transform.position.z);
		GoKitLite.Tween tween = GoKitLite.instance.localPositionTo(transform, 3.0f, offscreen).setEaseFunction(GoKitLiteEasing.Quadratic.EaseIn);
		tween.setCompletionHandler((tweenedTransform) => {
			// When the flee ends the TrialObject is deactivated and reset.
			TrialObject item = tweenedTransform.GetComponent<TrialObject>();
			item.ItemState = BaseTrialObject.TrialItemState.DEACTIVATED;
			item.ResetTrialObject();
		});

		m_fleeingTweenId = tween.getId();

        if (destroy)
        {
            // Destruction is 6 s away, after the 3 s flee has finished.
            Destroy(gameObject, 6.0f);
        }
	}

    /// <summary>
    /// After the delay nothing happens if the object is already in the requested state; when
    /// deactivating, the fade, flee and drop tweens are stopped before the object is disabled.
    /// </summary>
    IEnumerator SetActiveRoutine(bool active, float delay)
    {
        yield return new WaitForSeconds(delay);

        if(active == this.gameObject.activeSelf)
        {
            yield break;
        }

		if(!active)
		{
			// if it was active before - deactivation
			GoKitLite.instance.stopTween(m_fadeTextTweenId);
			GoKitLite.instance.stopTween(m_fleeingTweenId);
			GoKitLite.instance.stopTween(m_droppingTweenId);
		}

        this.gameObject.SetActive(active);
    }

    void FixedUpdate()
    {
        // A new drift step begins only after the last one ends and while no rise, flee or drop
        // tween is active.
        if (enableDrifting && !GoKitLite.instance.isTweenActive(m_driftingTweenId) && !IsRising && !IsFleeing && !IsDropping)
        {
            // Each step moves 0.25 to 0.5 units toward the other side of y = 0. Example: at local
            // y 0.1 a step of -0.4 goes to -0.3, so the next step goes up.
            float nextY = RandRange.RandFloat(0.25f, 0.5f) * (contentWrapper.transform.localPosition.y < 0.0f ? 1 : -1);
            Vector3 nextPosition = contentWrapper.transform.localPosition + new Vector3(0, nextY, 0);
            // At a fixed 0.25 units per second, each step takes 1 to 2 seconds.
            float durationDrifting = Mathf.Abs(nextY)/0.25f;

            GoKitLite.Tween tween = GoKitLite.instance.localPositionTo(contentWrapper.transform, durationDrifting, nextPosition)
                .setEaseFunction(GoKitLiteEasing.Sinusoidal.EaseInOut);

            m_driftingTweenId = tween.getId();
        }
    }
}
