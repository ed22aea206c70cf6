/*
 * Shows the shared tooltip while a trial block is pressed and hides it on release, using the trial
 * and try number that ItemStats.SetItem stored in it.
 */
using QuateVia.Protobuf.Logging;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.statistics
{
	public class ItemTrialTooltip : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		/// <summary>
		/// The tooltip object.
		/// </summary>
		public ItemStatsTooltip tooltipObj;
		/// <summary>
		/// The mini log trial
		/// </summary>
		public ProtoMiniLogTrial trial;
		/// <summary>
		/// The try number.
		/// </summary>
		public int tryNumber;
		/// <summary>
		/// Raises the pointer down event.
		/// </summary>
		/// <param name="eventData">Event data.</param>
		public void OnPointerDown(PointerEventData eventData)
		{
			// The tooltip content is filled before it is activated, then the tooltip is moved to
			// this block's world position.
			tooltipObj.SetTrial(trial, tryNumber);
			tooltipObj.gameObject.SetActive(true);
			tooltipObj.transform.position = transform.position;
		}
		/// <summary>
		/// Raises the pointer up event.
		/// </summary>
		/// <param name="eventData">Event data.</param>
		public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
		{
			tooltipObj.gameObject.SetActive(false);
		}
	}
}
