/*
 * A picture that can be moved in two ways: by a pointer drag, or by clicking it and then releasing
 * a mouse button to drop it. On desktop a click-picked item follows the cursor, and on mobile its
 * highlight is shown instead. When dropped, the item picks the background tile whose centre is
 * nearest its own and passes it to the game module's LocateItem. While not being dragged it eases
 * back to its slot's centre, and while paused it returns to its slot. The module owns the movable
 * and done flags and tracks the held item through ItemPicked and ItemDropped.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Prime31.GoKitLite;
using QuateVia.ingame;
using QuateVia.adaptation;

namespace QuateVia.ingame
{
    public class PictureLocationGameItem : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        Canvas canvas;
        GameObject draggingLayer;
        public PictureLocationGame gameModule;
        public PictureLocationGame.PictureLocationGameBackground slot;
        public PictureLocationGameAdaptation.LocationItem itemModel;

        /// <summary>
        /// The pointer's position inside the item, recorded at pointer down and subtracted while
        /// following so the grab point stays under the cursor. Click-picks set it to zero, which
        /// puts the item's pivot on the cursor.
        /// </summary>
        Vector2 dragOffset;


        public bool movable;


        public Image itemImage;
        public Image shadowImage;
        public Image selectedItemHighlight;

        internal bool done = false;



        Vector3 velocity;

        bool dragging = false;
        /// <summary>
        /// The pointer that last pressed on the item. Drag, drop and click events from any other
        /// pointer are ignored.
        /// </summary>
        int dragPointerID;

        bool draggingByClicking = false;

        /// <summary>
        /// Frame stamps that stop one click from both dropping and picking up again, or both
        /// picking up and dropping.
        /// </summary>
        int droppedOnFrame;
        int pickedOnFrame;

        public void Start()
        {
            this.movable = true;
            canvas = GetComponentInParent<Canvas>();
            draggingLayer = GameObject.Find("DraggingLayer");
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (dragging)
            {
                draggingByClicking = false;
                if (eventData.pointerId == dragPointerID)
                {
                    if (eventData.dragging && this.movable)
                    {
                        MoveToCursorPosition();
                    }

                }
            }
        }

        /// <summary>
        /// Reparents the item into DraggingLayer, keeping its world position, and then places it at
        /// the mouse position converted into canvas space minus dragOffset. The avatar's eyes
        /// follow the item.
        /// </summary>
        void MoveToCursorPosition()
        {
            this.gameModule.eyes.lookAtPosition = this.transform.position;
            this.gameObject.transform.SetParent(draggingLayer.transform, true);

            Vector2 mouseOnCanvas = default(Vector2);
            RectTransform canvasRect = this.canvas.transform as RectTransform;
            CameraExtensions.MouseToPointInRectangle(canvasRect, this.canvas.worldCamera, out mouseOnCanvas);

            this.transform.position = this.canvas.transform.TransformPoint(mouseOnCanvas - dragOffset);
        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            if (dragging)
            {
                if (eventData.pointerId == dragPointerID)
                {
                    DropDown();
                }
            }
        }

        /// <summary>
        /// Compares squared distances between world centres, which avoids a square root and gives
        /// the same ordering. The nearest tile always wins however far away it is, and on a tie the
        /// first one in backs is kept. LocateItem runs while the module still holds this item, and
        /// ItemDropped clears it afterwards.
        /// </summary>
        void DropDown()
        {
            MoveToCursorPosition();

            droppedOnFrame = Time.frameCount;
            dragging = false;
            gameModule.StopHighlightingItems();


            Vector2 ourMiddle = GetWorldMiddle(this.transform as RectTransform);
            float closestDistance = 0;
            PictureLocationGame.PictureLocationGameBackground closest = null;
            foreach (PictureLocationGame.PictureLocationGameBackground back in gameModule.backs)
            {
                Vector2 backMiddle = GetWorldMiddle(back.o.transform as RectTransform);
                float distance = (ourMiddle - backMiddle).sqrMagnitude;
                if (closest == null || distance < closestDistance)
                {
                    closestDistance = distance;
                    closest = back;
                }
            }

            gameModule.LocateItem(closest, this.gameObject, true);
            gameModule.ItemDropped();
        }

        Vector2 GetWorldMiddle(RectTransform trans)
        {
            Vector3[] v = new Vector3[4];
            trans.GetWorldCorners(v);
            float x = 0;
            float y = 0;
            for (int i = 0; i < 4; ++i)
            {
                x += v[i].x / 4.0f;
                y += v[i].y / 4.0f;
            }
            return new Vector2(x,y);
        }

        /// <summary>
        /// A drag only starts from the same pointer that pressed the item, and only while the item
        /// is movable.
        /// </summary>
        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.pointerId == dragPointerID)
            {
                if (movable)
                {
                    dragging = true;
                    gameModule.ItemPicked(this);
                }
            }
        }
        /// <summary>
        /// The pointer and offset are recorded only when no drag is in progress and the item is
        /// movable.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (!dragging)
            {
                if (movable)
                {
                    dragPointerID = eventData.pointerId;
                    CameraExtensions.MouseToPointInRectangle(this.transform as RectTransform, this.canvas.worldCamera, out dragOffset);
                }
            }
        }
        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.pointerId == dragPointerID)
            {
                if (!eventData.dragging)
                {
                    gameModule.HighlightActiveItems();
                }
            }
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.pointerId == dragPointerID)
            {
                if (!eventData.dragging)
                {
                    if (movable)
                    {
                        if (this.gameModule.GetPickedItem() == null)
                        {
                            // The frame check stops the click that ended a click-drag on this item
                            // from picking it straight back up.
                            if (!draggingByClicking && Time.frameCount > droppedOnFrame)
                            {
                                pickedOnFrame = Time.frameCount;
                                draggingByClicking = true;

                                this.dragOffset = new Vector2(0, 0);
                                gameModule.ItemPicked(this);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While paused, any drag or pick is cancelled and the item is returned to its slot, and
        /// this repeats every frame until the game resumes.
        /// </summary>
        public void Update()
        {
            if (Game.Paused)
            {
                dragging = false;
                draggingByClicking = false;

                gameModule.RevertBackToOwnSlot(this.gameObject);
                gameModule.ItemDropped();
                
                return;
            }


            if (!dragging)
            {
                // The smooth time is twice the frame time, so the item glides to the slot centre
                // within a few frames. On desktop, MoveToCursorPosition later in this method
                // overrides the position for a click-picked item.
                this.transform.localPosition = Vector3.SmoothDamp(this.transform.localPosition,new Vector3(0,0,0),ref velocity,Time.deltaTime * 2);
            }
            // The button release that produced the pick-up click arrives in the same frame, so
            // dropping is held off until a later frame.
            if (Time.frameCount > pickedOnFrame)
            {
                if (draggingByClicking)
                {
                    if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
                    {
                        draggingByClicking = false;
                        DropDown();
                    }
                }
            }
            if (!Application.isMobilePlatform)
            {
                if (draggingByClicking)
                {
                    MoveToCursorPosition();
                }
            }
            else
            {
                this.selectedItemHighlight.gameObject.SetActive(this.draggingByClicking);
            }
        }
    }
}
