/*
 * A pin the player drops into a gap of the run-together sentence. While it is dragged, it asks
 * SegmentationTask.HandlePinPosition each frame for a snap point and snaps to it, or else follows
 * the pointer. On release it is registered with the task as used, or it flies back to its
 * container slot. A click on a placed pin also sends it home.
 */
using Prime31.GoKitLite;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.ingame.segmentation
{

  public class Pin : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IComparable<Pin>, IPointerClickHandler
  {
    public SegmentationTask segmentationModule;
    /// <summary>
    /// Index of the character just left of the gap this pin marks, or -1 before placement. The pin
    /// is on a real gap when this index holds a space in the sentence.
    /// </summary>
    public int pinIndex { get; set; }
    /// <summary>
    /// World position of this pin's slot in the container, recorded after layout. BackToContainer
    /// flies the pin here.
    /// </summary>
    public Vector3 containerPosition { get; set; }

    private Camera guiCam;
    private bool dragged;
    public bool positioned { get; set; }
    private int tweenId;
    private int returnRotTweenId;
    private int returnMoveTweenId;

    void Awake()
    {
      guiCam = Game.GetGUICamera();
      pinIndex = -1;
      positioned = false;
    }

    void OnDestroy()
    {
      if (tweenId != 0 && GoKitLite.HasInstance)
      {
        GoKitLite.instance.stopTween(tweenId);
      }
      if (returnRotTweenId != 0 && GoKitLite.HasInstance)
      {
        GoKitLite.instance.stopTween(returnRotTweenId);
      }
      if (returnMoveTweenId != 0 && GoKitLite.HasInstance)
      {
        GoKitLite.instance.stopTween(returnMoveTweenId);
      }
    }

    #region Drag handling
    public void OnBeginDrag(PointerEventData eventData)
    {
      if (!segmentationModule.AllowAdjustPins) { return; }

      dragged = true;
      transform.SetParent(segmentationModule.usedPinsContainer, true);
    }

    public void OnDrag(PointerEventData eventData)
    {
      if (!segmentationModule.AllowAdjustPins) { return; }

      dragged = true;
      positioned = false;

      // get the world position from the screen position
      Vector3 worldPosition = guiCam.ScreenToWorldPoint(eventData.position);
      worldPosition.z = 0; // ensure the drag is on same z axis than the question scene.

      Vector3 newPos; int newPinIndex;
      positioned = segmentationModule.HandlePinPosition(worldPosition, pinIndex, out newPinIndex, out newPos);
      if (positioned)
      {
        pinIndex = newPinIndex;
        transform.position = newPos;
      }
      else
      {
        // With no gap under the pointer, the pin follows it freely. Local z is then zeroed so the
        // pin stays in the canvas plane.
        transform.position = worldPosition;
        Vector3 p = transform.localPosition;
        p.z = 0;
        transform.localPosition = p;
      }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
      if (!segmentationModule.AllowAdjustPins) { return; }

      if (positioned)
      {
        segmentationModule.AddUsedPin(this);
      }
      else
      {
        segmentationModule.RemoveUsedPin(this);
        BackToContainer();
      }

      segmentationModule.UpdateWisp();
      dragged = false;
    }
    #endregion

    public int CompareTo(Pin other)
    {
      if (other == null) { return -1; }
      // Orders pins by gap index so SegmentationTask.ApplyPins can sort them left to right. A null
      // other compares as greater.
      return pinIndex.CompareTo(other.pinIndex);
    }

    public void BackToContainer()
    {
      float dist = (containerPosition - transform.position).magnitude;
      // Flight time is distance divided by 5, but never less than 0.25 s. For example, 3 units
      // gives 0.6 s and 0.5 units gives 0.25 s.
      float animTime = Mathf.Max(0.25f, dist/5); 
      enabled = false;
      Vector3 targetRot = new Vector3(0f, 0f, UnityEngine.Random.value > 0.5f ? 360f : -360f);

      // Both tweens are added at time 0, so the full random-direction spin and the move run
      // together for the same duration.
      TweenFlow f = new TweenFlow()
        .add(0f, () =>
        {
          var rotTween = GoKitLite.instance.localRotationTo(transform, animTime, targetRot, true).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
          returnRotTweenId = rotTween.getId();
          return rotTween;
        })
        .add(0f, () =>
        {
          var moveTween = GoKitLite.instance.positionTo(transform, animTime, containerPosition, false).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
          returnMoveTweenId = moveTween.getId();
          return moveTween;
        });

      f.setCompletionHandler(() =>
      {
        enabled = true;
        transform.SetParent(segmentationModule.pinContainer, true);
      });

      StartCoroutine(f.start());
    }

    public void AnimateIntoPlace(Vector3 pos)
    {
      float animTime = (pos - transform.position).magnitude / 7;  // all animations have same speed of 7 units/second
      enabled = false;
      // The tween id is kept so OnDestroy can stop the tween if the pin is destroyed mid-flight.
      tweenId = GoKitLite.instance.positionTo(transform, animTime, pos, false).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut).setCompletionHandler((tr) =>
      {
        enabled = true;
      }).getId();
    }

    #region Pointer handling
    public void OnPointerClick(PointerEventData eventData)
    {
      if (!segmentationModule.AllowAdjustPins) { return; }

      /* if the pin is positioned and is set to return to its container,
       * handle a click on the pin by returning it back to its container
       */
      if (dragged || !positioned || !enabled) { return; }

      segmentationModule.RemoveUsedPin(this);
      BackToContainer();
      segmentationModule.UpdateWisp();
    }
    #endregion
  }

}
