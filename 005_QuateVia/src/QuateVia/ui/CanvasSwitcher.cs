/*
 * Places a UI object under the right canvas when it is enabled and, for modal objects, registers
 * it with GUIHandler and later dismisses it. Enabling runs Init once per enable, guarded by the
 * handled flag that disabling clears. Init asks MoveToCorrectCanvas to reparent the object under
 * the Modal, Overlay or normal canvas of the scene's uGUI Holder, or else under a fallback "uGUI
 * Canvas" it finds or builds. Only a successful move of a modal object begins the modal state.
 * Disabling a modal object ends the current modal state unless the game is exiting.
 */
using QuateVia;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui
{
/// <summary>
/// Inflates the prefab into the uGUI Holder of the scene.
/// </summary>
public class CanvasSwitcher : MonoBehaviour
{
    /// <summary>
    /// Raised just before reparenting on either path, even when the object already sits under the
    /// right canvas.
    /// </summary>
    public delegate void CanvasChangedHandler ();

    public event CanvasChangedHandler CanvasChangedListeners;

    [Tooltip("Set true to use the overlay canvas, false uses the normal canvas rendered by GUICamera.")] public bool
        isOverlay = true;

    [Tooltip("Set true to make this a modal object (other canvases will be non-interactable).")] public bool makeModal;
    [Tooltip("If true, modal object will be deactivated when user clicks outside it's bounds (affects modal only).")] public bool deactivateWhenClickedOutside;

    /// <summary>
    /// Set after the first Init of an enable and cleared in OnDisable, so repeated OnEnable or
    /// ForceInit calls place the object only once per enable.
    /// </summary>
    public bool handled { get; private set; }

    void OnEnable ()
    {
        Init ();
    }

    /// <summary>
    /// Lets other code place the object on its canvas without waiting for OnEnable. It has no
    /// effect once the object is handled.
    /// </summary>
    public void ForceInit ()
    {
        Init ();
    }

    void Init ()
    {
        if (handled) return;

        GameObject uGUIHolder = GUIHandler.FindUGUIHolder ();
        if (MoveToCorrectCanvas (uGUIHolder))
        {
            if (makeModal)
            {
                GUIHandler.BeginModalObject (transform.gameObject);

                // Clicking outside this GUI object will disable it
                if (deactivateWhenClickedOutside)
                {
                    gameObject.AddComponent<ClickedOutsideGuiDestroy> ();
                }
            }
        }

        // Set even when the move failed, so a failed placement is not retried until the object is
        // disabled and enabled again.
        handled = true;
    }

    void OnDisable ()
    {
        handled = false;

        if (makeModal && !QuateVia.Game.Exited)
        {
            DismissModal ();
        }
    }

    /// <summary>
    /// Parent this instance to the given uGUIHolder. If null, the default uGUI Canvas is used or created.
    /// </summary>
    /// <param name="uGUIHolder">U GUI holder.</param>
    /// <returns>True on success.</returns>
    public bool MoveToCorrectCanvas (GameObject uGUIHolder)
    {
        if (uGUIHolder)
        {
            Canvas canvas = null;
            // Modal wins over isOverlay, so a modal object always goes to ModalCanvas whatever
            // isOverlay says.
            if (makeModal)
            {
                canvas = uGUIHolder.transform.FindTransformInChildren ("ModalCanvas").GetComponent<Canvas> ();
            }
            else if (isOverlay)
            {
                canvas = uGUIHolder.transform.FindTransformInChildren ("OverlayCanvas").GetComponent<Canvas> ();
            }
            else
            {
                canvas = uGUIHolder.transform.FindTransformInChildren ("Canvas").GetComponent<Canvas> ();
            }

            if (!canvas)
            {
                Debug.LogError ("uGUI Holder should contain child objects 'Canvas', 'OverlayCanvas' and 'ModalCanvas'!");
                return false;
            }

            if (CanvasChangedListeners != null)
            {
                CanvasChangedListeners ();
            }

            Transform overlayCanvas = canvas.transform;
            // When the object is already under this canvas, it is only moved to last sibling and
            // success is returned, without touching the canvas settings below.
            if (transform.IsChildOf (overlayCanvas))
            {
                // Correct parent
                transform.SetAsLastSibling ();

                return true;
            }

            // Correct the parent
            transform.SetParent (overlayCanvas, false);
            // Last sibling draws the object above the earlier children of the canvas.
            transform.SetAsLastSibling ();

            // Make sure the canvas is enabled
            overlayCanvas.gameObject.SetActive (true);

            // Modal canvas camera is defined by GUIHandler, but if something went wrong, we set GUI camera here
            if (makeModal && canvas.renderMode == RenderMode.ScreenSpaceOverlay && canvas.worldCamera == null)
            {
                // This only applies to a modal canvas still in overlay mode with no camera. It is
                // switched to camera space on the GUI camera, 3 units in front, on sorting layer
                // GUI at order 999, so it sorts above lower orders on that layer.
                Camera guiCam = Game.GetGUICamera ();

                // Setup Modal canvas, if not already defined
                if (guiCam != null)
                {
                    canvas.planeDistance = 3;
                    canvas.worldCamera = guiCam;
                    canvas.renderMode = RenderMode.ScreenSpaceCamera;
                    canvas.sortingLayerName = "GUI";
                    canvas.sortingOrder = 999;
                }
            }

            return true;
        }
        // Otherwise we have to find the 'uGUI Canvas' which is the default canvas
        GameObject uGUICanvas = GameObject.Find ("uGUI Canvas");
        if (uGUICanvas == null)
        {
            Debug.LogWarning (
                "uGUI Holder was not found, consider adding it to the scene. Creating new canvas..");

            if (makeModal)
            {
                // This only logs. The object is still placed on the created canvas, and Init still
                // begins the modal state because the move reports success.
                Debug.LogError ("Modal GUI objects are only supported for scenes with the uGUI Holder!");
            }

            // Create an overlay canvas if there is no existing canvas
            uGUICanvas = new GameObject ("uGUI Canvas");
            Canvas overlayCanvas = uGUICanvas.AddComponent<Canvas> ();
            overlayCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            overlayCanvas.pixelPerfect = true;
            uGUICanvas.AddComponent<GraphicRaycaster> (); // Needed by the uGUI
            uGUICanvas.AddComponent<GraphoResolution> ();

            // If event system not found, we must create it here
            if (!FindObjectOfType<UnityEngine.EventSystems.EventSystem> ())
            {
                // Create new EventSystem
                GameObject eventSystem =
                    Instantiate (Resources.Load ("GUI/EventSystem", typeof (GameObject)) as GameObject);
                // An EventSystem from the GUI/EventSystem resource is made only when the scene has
                // none, and it is parented under the new canvas.
                eventSystem.transform.SetParent (uGUICanvas.transform, false);

                eventSystem.GetComponent<UnityEngine.EventSystems.EventSystem> ();
            }
        }

        // Setup the uGUICanvas, if it wasn't found from the scene, we created it above
        if (CanvasChangedListeners != null)
        {
            CanvasChangedListeners ();
        }

        Transform canvasParent = uGUICanvas.transform;
        if (transform.IsChildOf (canvasParent))
        {
            // Correct parent
            transform.SetAsLastSibling ();

            return true;
        }

        // Correct the parent
        transform.SetParent (canvasParent, false);
        transform.SetAsLastSibling ();

        return true;
    }

    void DismissModal ()
    {
        // Nothing is dismissed while the game is exiting or the next module is loading.
        if (QuateVia.Game.Exited || QuateVia.Game.Instance.IsLoadingNextModule)
        {
            return;
        }
        
        // Ends whichever object GUIHandler holds as the current modal, which need not be this one,
        // and then deactivates it.
        GameObject uIRoot = GUIHandler.CurrentModalObject;
        if (uIRoot != null)
        {
            GUIHandler.EndModalObject (GUIHandler.CurrentModalObject);

            // This object is no longer displayed
            uIRoot.SetActive(false);
        }
    }
}
}
