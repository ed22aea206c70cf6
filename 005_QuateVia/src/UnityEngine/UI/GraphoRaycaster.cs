/*
 * Extends uGUI's graphic raycaster to choose the mouse cursor from what lies under the pointer.
 * After the normal raycast it sorts the hits front to back and shows a hand over an interactable
 * Selectable and an arrow otherwise, adding DRAG_OFFSET while a press is held. It registers itself
 * with GUIHandler on Start unless registerAsRaycaster is cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using QuateVia.ui;

/// <summary>
/// Custom <see cref="GraphicRaycaster"/>. Custom functionality registers this as active one.
/// </summary>
namespace UnityEngine.UI
{
    internal struct RaycastResultComparer : IComparer<RaycastResult>
    {
        /// <summary>
        /// Nearer hits come first; at equal distance the higher depth comes first, so the list runs
        /// front to back.
        /// </summary>
        public int Compare(RaycastResult x, RaycastResult y) {
            //If statements not necessary, but in case someone changes the sorting order...
            int val = x.distance.CompareTo(y.distance);
            if (val == 0) {
                val = y.depth.CompareTo(x.depth);
            }
            return val;
        }
    }

    public class GraphoRaycaster : GraphicRaycaster
    {
        [SerializeField]
        private bool registerAsRaycaster = true;

        protected override void Start() {

            base.Start();
            if (registerAsRaycaster) {
                GUIHandler.RegisterRaycaster(this);
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) {
            base.Raycast(eventData, resultAppendList);
            resultAppendList.Sort(default(RaycastResultComparer));

            bool isPointAtSelectableGameObject = false;
            // Only the frontmost relevant hit counts. The first Selectable decides, and a disabled
            // or non-interactable one gives the arrow. A raycast-target Graphic or a
            // raycast-blocking CanvasGroup in front of any Selectable also ends the search with
            // the arrow.
            foreach(var result in resultAppendList) {
                var selectable = result.gameObject.GetComponent<Selectable>();
                if (selectable != null) {
                    //There was something selectable, so the custom cursor should show
                    if (!selectable.enabled || !selectable.IsInteractable()) {
                        break;
                    }
                    isPointAtSelectableGameObject = true;
                    break;
                }
                else {
                    var graphic = result.gameObject.GetComponent<Graphic>();
                    if (graphic != null && graphic.enabled && graphic.raycastTarget) {
                        break;
                    }
                    var group = result.gameObject.GetComponent<CanvasGroup>();
                    if (group != null && group.blocksRaycasts) {
                        break;
                    }
                }
            }

            if (isPointAtSelectableGameObject) {
                // rawPointerPress is non-null while a press is in progress, and in that case
                // the offset of the click cursors is added to the cursor enum value.
                MouseCursorManager.cursorType = MouseCursorManager.CursorType.HIGHLIGHT + ((eventData.rawPointerPress != null) ? (MouseCursorManager.CursorType.DEFAULT_CLICK - MouseCursorManager.CursorType.DEFAULT) : 0);
                return;
            }
            
            MouseCursorManager.cursorType = MouseCursorManager.CursorType.DEFAULT + ((eventData.rawPointerPress != null) ? (MouseCursorManager.CursorType.DEFAULT_CLICK - MouseCursorManager.CursorType.DEFAULT) : 0);
        }
    }
}
