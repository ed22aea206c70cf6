/*
 * Places a pin by clicking the sentence. The click point goes through HandlePinPosition, and if it
 * lands on a free gap, the leftmost pin still in the container moves to the used-pin container and
 * animates into place. The drag handlers only set a flag, so a click that ends a drag is ignored.
 */
using QuateVia.adaptation;
using QuateVia.levels;
using UnityEngine;
using UnityEngine.EventSystems;


namespace QuateVia.ingame.segmentation
{
  public class WordClickListener : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
  {
    public SegmentationTask segmentationModule;

    private bool dragging;
    private Camera guiCam;

    void Start()
    {
      guiCam = Game.GetGUICamera();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
      if (dragging || !segmentationModule.AllowAdjustPins) { return; }

      if (guiCam == null || eventData == null) { return; }
      // Nothing happens once every pin has left the container.
      if (segmentationModule.pinContainer.childCount <= 0) { return; }

      Vector3 worldPosition = guiCam.ScreenToWorldPoint(eventData.position);
      worldPosition.z = 0;    // we assume the text is at z=0
      
      int newPinIndex; Vector3 pinPosition;
      // A current index of -1 means the gap must not be held by any pin.
      if (segmentationModule.HandlePinPosition(worldPosition, -1, out newPinIndex, out pinPosition))
      {
        // find the leftmost new pin
        int index = 0;
        float minPosX = float.MaxValue;
        for (int i = 0; i < segmentationModule.pinContainer.childCount; i++)
        {
          float pinX = segmentationModule.pinContainer.GetChild(i).position.x;
          if (pinX < minPosX)
          {
            minPosX = pinX;
            index = i;
          }
        }

        Pin p = segmentationModule.pinContainer.GetChild(index).GetComponent<Pin>();

        p.positioned = true;
        p.transform.SetParent(segmentationModule.usedPinsContainer, true);
        p.pinIndex = newPinIndex;
        p.AnimateIntoPlace(pinPosition);

        segmentationModule.AddUsedPin(p);
        segmentationModule.UpdateWisp();
      }
    }

    #region Drag handling
    public void OnBeginDrag(PointerEventData eventData)
    {
      dragging = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
      dragging = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
      // Have to implement even if doing nothing to enable the On{Begin/End}Drag events
    }
    #endregion
  }
}
