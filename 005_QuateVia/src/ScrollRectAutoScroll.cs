/*
 * Turns a horizontal ScrollRect into a carousel that comes to rest with one item centred. Item
 * positions come from the content's active children and are rebuilt whenever the content resizes,
 * with item i at normalized position i/(count-1). Drag, wheel and click handlers either start an
 * AutoScroll toward an item or set mustSnap so inertia can coast. Each frame, Update then runs
 * only one of three things: edge handling, the running AutoScroll, or the snap check. A drag
 * overrides all of them and cancels any running scroll.
 */
using QuateVia;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollRectAutoScroll: UIBehaviour, IBeginDragHandler, IEndDragHandler, IScrollHandler, IPointerClickHandler {

	/// <summary>
	/// One scroll toward target. Timed types interpolate the normalized position from start over
	/// totalTime, while the velocity type drives ScrollRect.velocity from startVelocity. A
	/// totalTime above zero marks a scroll as running.
	/// </summary>
	private class AutoScroll {
		public float start;
		public float target;
		public float totalTime;
		public float elapsedTime;
		public ScrollType scrollType;
		public float startVelocity;

		public void Reset() {
			start = 0.0f;
			target = 0.0f;
			totalTime = 0.0f;
			elapsedTime = 0.0f;
		}

		public void StartScroll(float startPos, float targetPos, float scrollTime, ScrollType scrollType = ScrollType.nonlinear, float velocity = 0.0f) {
			startVelocity = Mathf.Abs(velocity);
			this.start = startPos;
			this.target = targetPos;
			this.totalTime = scrollTime;
			this.elapsedTime = 0.0f;
			this.scrollType = scrollType;
		}
	}

	private enum ScrollType {
		linear,
		nonlinear,
		velocity
	}

	[SerializeField]
	private ScrollRect scrollRect;
	private AutoScroll autoScroll = new AutoScroll();
	private RectTransform content;
	private int selectedIndex = 0;
	/// <summary>
	/// Drag velocity, low-pass filtered in Update, so the release speed reflects the last few
	/// frames rather than one noisy sample.
	/// </summary>
	private float smoothedDragSpeed = 0.0f;
	private List<RectTransform> visibleContentRects = new List<RectTransform>();
	private int visibleContentCount;
	private float contentElementWidth;
	private RectOffset padding;
	private bool dragging = false;
	/// <summary>
	/// Content pixels between the centres of the first and last item, which is the span that
	/// normalized positions 0 to 1 cover.
	/// </summary>
	private float scrollableWidth;
	private Camera cam;
	private int dragStartIndex = 0;

	/// <summary>
	/// Scales horizontal velocity to a 768-pixel-high screen so the speed thresholds behave the
	/// same at any resolution; at a screen height of 1536, a velocity of 400 gives 200.
	/// </summary>
	public float GetScrollSpeedNormalized() {
		return scrollRect.velocity.x * (768f / Screen.height);
	}		

	public bool Stopped {
		get {
			return !dragging && !mustSnap && (autoScroll.totalTime <= 0 || autoScroll.scrollType == ScrollType.velocity) && Mathf.Abs(GetScrollSpeedNormalized()) < 100f;
		}
	}

	protected override void Awake() {
		base.Awake ();
		this.content = scrollRect.content;
		this.content.GetComponent<RectTransformDimensionChangeListener>().DimensionsChangeEvent += ContentDimensionsChanged;
		cam = transform.GetComponentInParent<Canvas>().worldCamera;
	}		
		

	private void ContentDimensionsChanged() {
		// Fixes Unity editor window resize crash on shutdown
		if (Game.Exited)
			return;	
		visibleContentRects.Clear();
		contentElementWidth = 0;
		LayoutGroup layoutGroup = content.GetComponent<LayoutGroup>();
		if (layoutGroup != null) 
			this.padding = layoutGroup.padding;
		else
			this.padding = new RectOffset();
		for (int i=0; i<content.childCount; i++) {
			RectTransform childRect = (RectTransform)content.GetChild(i);
			if (childRect.gameObject.activeSelf) {
				if (contentElementWidth == 0)
					contentElementWidth = childRect.rect.width;
				visibleContentRects.Add(childRect);
			}
		}
		visibleContentCount = visibleContentRects.Count;
		// Content 1040 wide, with 20 padding on each side and 200-wide items, gives 800, so five
		// items sit 200 pixels, or 0.25 normalized, apart.
		scrollableWidth = content.rect.width - padding.left - padding.right - contentElementWidth;
		if (selectedIndex >= visibleContentCount) {
			this.selectedIndex = 0;
			scrollRect.horizontalNormalizedPosition = 0;
		}
	}
		

	private void Update() {
		if (dragging) {
			// Lerp clamps the factor to 1; at 60 frames per second it is about 0.83, so the filter
			// follows the velocity closely.
			smoothedDragSpeed = Mathf.Lerp(smoothedDragSpeed, scrollRect.velocity.x, Time.unscaledDeltaTime * 50);
			return;
		}
		if (OnEdge())
			return;
		if (autoScroll.totalTime > 0) {
			UpdateAutoScroll();
			return;
		}
		if (mustSnap) {
			CheckAutoSnap();
		}
	}

	private bool OnEdge() {
		float speed = scrollRect.velocity.x;
		float normPos = scrollRect.horizontalNormalizedPosition;
		bool onEdge = false;
		// Positive velocity moves the content toward position 0, so this catches movement pushing
		// past either end. Snapping is dropped and the ScrollRect's own movement type handles the
		// boundary.
		if (normPos <= 0 && speed > 0) {
			onEdge = true;
		} else if (normPos >= 1 && speed < 0) {
			onEdge = true;
		}
		if (onEdge) {
			mustSnap = false;
			this.selectedIndex = GetCenterIndex();
			return true;
		}
		return false;
	}

	private void UpdateAutoScroll() {
		if (autoScroll.scrollType == ScrollType.velocity) {
			float diffToTarget = (autoScroll.target - scrollRect.horizontalNormalizedPosition);
			float diffTotal = Mathf.Abs(autoScroll.target - autoScroll.start);
			// The ratio is the fraction of distance still to go. With start 0.5, target 0.25 and
			// position 0.4 it is 0.6, so a start speed of 800 becomes 480, and the speed falls in
			// step with the distance until under 0.1% remains.
			float ratio = Mathf.Abs(diffToTarget / diffTotal);
			if (1-ratio > 0.999f) {
				EndAutoScroll();
				scrollRect.velocity = new Vector2(0, 0);
				return;
			}
			if (diffToTarget < 0)
				scrollRect.velocity = new Vector2(autoScroll.startVelocity * ratio, 0);
			else
				scrollRect.velocity = new Vector2(-autoScroll.startVelocity * ratio, 0);

			return;
		}

		autoScroll.elapsedTime += Time.deltaTime;

		// Done?
		if (autoScroll.elapsedTime >= autoScroll.totalTime) {
			EndAutoScroll();
			return;
		}

		if (autoScroll.scrollType == ScrollType.linear) {
			scrollRect.horizontalNormalizedPosition = Mathfx.Sinerp(autoScroll.start, autoScroll.target, autoScroll.elapsedTime / autoScroll.totalTime);
		}
		if (autoScroll.scrollType == ScrollType.nonlinear) {
			scrollRect.horizontalNormalizedPosition = Mathf.SmoothStep(autoScroll.start, autoScroll.target, autoScroll.elapsedTime / autoScroll.totalTime);
		}
	}

	private void EndAutoScroll() {
		// Lands exactly on the target and takes selectedIndex from it, which is how scrolls
		// started through ScrollToTarget update the selection.
		scrollRect.horizontalNormalizedPosition = autoScroll.target;
		selectedIndex = GetClosestVisibleIndex(autoScroll.target);
		autoScroll.Reset();
		if (scrollRect.movementType == ScrollRect.MovementType.Clamped) {
			scrollRect.velocity = Vector2.zero;
		}
	}

	private int lastCenter;
	/// <summary>
	/// Set when a fast drag ends; inertia then coasts until CheckAutoSnap decides to settle.
	/// </summary>
	private bool mustSnap = false;

	private void CheckAutoSnap() {
		float normPos = scrollRect.horizontalNormalizedPosition;
		float speed = scrollRect.velocity.x;
		int center = GetCenterIndex();
		if (center != lastCenter) {
			lastCenter = center;
			int second;
			if (speed < 0)
				second = center+1;
			else
				second = center-1;
			float centerNormPos = GetNormalizedPos(center);
			float diffNormPos = centerNormPos - normPos;
			float nextDistancePixels = Mathf.Abs((GetNormalizedPos(second) - normPos) * scrollableWidth);
			float tolerance = 0.2f;
			// If 80% of the estimated coasting distance falls short of the next item in the
			// direction of travel, inertia would stop between items, so the carousel settles on
			// the current centre now. Otherwise it keeps coasting and is checked again when the
			// centred item changes.
			if ((1f - tolerance) * CalculateElapsedDistance(Mathf.Abs(speed), scrollRect.decelerationRate) < nextDistancePixels) {
				mustSnap = false;
				float snapTarget = GetNormalizedPos(center);

				// Slow movement, or lying within 7% of one item spacing from the centre, gets a
				// 0.25 s ease. Faster movement keeps its speed and brakes over the distance. With
				// five items, the 7% window is 0.0175 normalized.
				if (Mathf.Abs(GetScrollSpeedNormalized()) < 200f || (visibleContentCount > 1 && Mathf.Abs(diffNormPos) < (0.07f * (1f / (visibleContentCount - 1)))) || float.IsNaN(speed)) {
					// Scroll directly using ease style
					autoScroll.StartScroll(normPos, centerNormPos, 0.25f, ScrollType.nonlinear);
				} else {
					autoScroll.StartScroll(normPos, snapTarget, 0.5f, ScrollType.velocity, speed);
				}
			}

		}
	}

	/// <summary>
	/// Index 2 of 5 gives 0.5. Indexes are not clamped, and a single item always maps to 0.
	/// </summary>
	private float GetNormalizedPos(int index) {
		if (visibleContentCount > 1)
			return (float)index / (visibleContentCount-1);
		return 0;
	}

	private int GetClosestVisibleIndex(float normalizedPosition) {
		return Mathf.RoundToInt(normalizedPosition * (visibleContentCount-1));
	}

	public int GetCenterIndex() {
		return Mathf.RoundToInt(scrollRect.horizontalNormalizedPosition * (visibleContentCount-1));
	}

	/// <summary>
	/// Sums distance in 0.1 s steps, with speed decaying as decelerationRate raised to the elapsed
	/// time, sampled at each step's midpoint. It stops after a step adds under 5 pixels, and that
	/// last step still counts. Speed 100 and rate 0.135 give steps of about 9.0, 7.4, 6.1 and 5.0,
	/// about 27.5 in total.
	/// </summary>
	private float CalculateElapsedDistance(float startVelocity, float decelerationRate) {
		if (Mathf.Approximately(startVelocity, 0) || float.IsNaN(startVelocity))
			return 0;
		float distance = 0;
		float integrationStep = 0.1f;
		float time = 0;
		float deltaDistance;
		do {
			deltaDistance = integrationStep * startVelocity * Mathf.Pow(decelerationRate, time + integrationStep*0.5f);
			distance += deltaDistance;
			time += integrationStep;
		} while (deltaDistance >= 5);
		return distance;
	}

	public void SkipToTarget(int index) {
		this.selectedIndex = index;
		this.scrollRect.horizontalNormalizedPosition = GetNormalizedPos(index);
	}
	public void ScrollToTarget(int index) {
		float target = GetNormalizedPos(index);
		autoScroll.StartScroll(scrollRect.horizontalNormalizedPosition, target, 0.4f);
	}
		
	public void OnBeginDrag(PointerEventData eventData) {
		dragStartIndex = GetCenterIndex();
		this.selectedIndex = -1;
		autoScroll.Reset();
		dragging = true;
	}
		
	public void OnEndDrag(PointerEventData eventData) {
		// A drag that stays on its start item but has passed that item's position in the direction
		// of the flick moves one item on. Otherwise a slow release settles on the centre, and a
		// fast one hands over to inertia and CheckAutoSnap.
		int center = GetCenterIndex();
		bool scrollStarted = false;
		// Drag didn't change content -> start scrolling from an overscroller position to the center content
		if (center == dragStartIndex  && scrollRect.horizontalNormalizedPosition > 0 && scrollRect.horizontalNormalizedPosition < 1f) {
			// Dragging backwards man
			if (scrollRect.velocity.x < 0 && scrollRect.horizontalNormalizedPosition > GetNormalizedPos(center)) {
				ScrollToTarget(center+1);
				scrollStarted = true;
			}
			if (scrollRect.velocity.x > 0 && scrollRect.horizontalNormalizedPosition < GetNormalizedPos(center)) {
				ScrollToTarget(center-1);
				scrollStarted = true;
			}
		}
		if (!scrollStarted && Mathf.Abs(smoothedDragSpeed * (768f / Screen.height)) < 500) {
			ScrollToTarget(center);
			scrollStarted = true;
		}
		if (!scrollStarted) {
			mustSnap = true;
			lastCenter = -1;
		}
		dragging = false;
	}

	public void OnScroll(PointerEventData eventData) {
		int targetIndex = Mathf.Clamp(selectedIndex + (int)eventData.scrollDelta.y, 0, visibleContentCount-1);
		if (targetIndex != selectedIndex) {
			selectedIndex = targetIndex;
			ScrollToTarget(selectedIndex);
		}
	}
		
	public void OnPointerClick(PointerEventData eventData) {
		if (dragging)
			return;
		Vector2 localPos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(content, eventData.pressPosition, cam, out localPos);
		// Maps the press so the first item's centre gives 0 and the last item's centre gives 1,
		// which needs local x measured from the content's left edge. With padding 20, item width
		// 200 and scrollable width 800, x 520 gives (520-20-100)/800 = 0.5, which is index 2 of
		// five.
		float clampedClickPos = Mathf.Clamp((localPos.x - padding.left - (contentElementWidth*0.5f)) / scrollableWidth, 0, 1);
		int clickedIndex = GetClosestVisibleIndex(clampedClickPos);
		// Ignore double clicks/taps on current content
		if (selectedIndex == clickedIndex)
			return;
		float targetScrollPosition = GetNormalizedPos(GetClosestVisibleIndex(clampedClickPos));
		autoScroll.StartScroll(scrollRect.horizontalNormalizedPosition, targetScrollPosition, 0.4f);
	}
}
