/*
 * Static UI gatekeeper for modal dialogs. BeginModalObject pushes a dialog, and the first one
 * switches off every enabled registered raycaster and GInput. EndModalObject pops the top dialog
 * and switches them back on when the last one ends. A separate counter set through
 * DisabledUIObjects disables tagged buttons while it is positive. ResetStacks and
 * RestorePreviousStacks move modal and raycaster state into a single backup slot and back.
 * DisableCanvases and RestoreCanvases snapshot every CanvasGroup so UI can be hidden and brought
 * back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.ui
{
	public class GUIHandler : MonoBehaviour
	{
		/// <summary>
		/// Nesting count of DisabledUIObjects requests; never below zero.
		/// </summary>
		private static int uiStack;

		/// <summary>
		/// Count of open modal objects, kept alongside the list; HasModalObject reads this count,
		/// not the list.
		/// </summary>
		private static int modalObjectStack;

		/// <summary>
		/// Set by ResetStacks(true) and read by RestorePreviousStacks; only one level is kept, so a
		/// second save overwrites the first.
		/// </summary>
		private static int modalObjectStackBackup;

		private static GUIHandler instance;

		/// <summary>
		/// Setting true adds one to uiStack and false takes one away. Example: true, true, false
		/// leaves uiStack at 1, so the getter stays true and buttons stay disabled.
		/// </summary>
		public static bool DisabledUIObjects
		{
			get
			{
				return GUIHandler.uiStack > 0;
			}
			set
			{
				GUIHandler.SetUIObjectsEnabled(value);
			}
		}

		public static GameObject CurrentModalObject
		{
			get
			{
				if (GUIHandler.modalObjects.Count <= 0)
				{
					return null;
				}
				return GUIHandler.modalObjects[GUIHandler.modalObjects.Count - 1];
			}
			private set
			{
				// Assigning null pops the top entry (nothing happens when the list is empty); any
				// other value is pushed.
				if (value == null)
				{
					if (GUIHandler.modalObjects.Count > 0)
					{
						GUIHandler.modalObjects.RemoveAt(GUIHandler.modalObjects.Count - 1);
					}
					return;
				}
				GUIHandler.modalObjects.Add(value);
			}
		}

		public static bool HasModalObject
		{
			get
			{
				return GUIHandler.modalObjectStack > 0;
			}
		}

		public static void BeginModalObject(GameObject modalObject)
		{
			// A dialog already in the list is ignored, and neither the list nor the counter
			// changes.
			if (GUIHandler.modalObjects.Contains(modalObject))
			{
				return;
			}
			GUIHandler.CurrentModalObject = modalObject;
			GUIHandler.modalObjectStack++;
			// Only the first modal object disables raycasters and input; nested ones just push.
			if (GUIHandler.modalObjectStack == 1)
			{
				for (int i = 0; i < GUIHandler.raycasters.Count; i++)
				{
					GUIHandler.StoredRayCaster storedRayCaster = GUIHandler.raycasters[i];
					// Only raycasters that are enabled now are switched off and marked wasEnabled
					// true. Ones already off are marked wasEnabled false.
					storedRayCaster.wasEnabled = storedRayCaster.rayCaster != null && storedRayCaster.rayCaster.enabled;
					if (storedRayCaster.wasEnabled)
					{
						storedRayCaster.rayCaster.enabled = false;
					}
				}
				GInput.inputEnabled = false;
			}
		}

		public static void EndModalObject(GameObject modalObject)
		{
			// Only when the last modal object ends are raycasters and input turned back on; at
			// deeper nesting the call just pops.
			if (GUIHandler.modalObjectStack == 1)
			{
				// If no holder is found (an error is logged), raycasters stay off but GInput is
				// still re-enabled.
				if (GUIHandler.FindUGUIHolder() != null)
				{
					for (int i = 0; i < GUIHandler.raycasters.Count; i++)
					{
						GUIHandler.StoredRayCaster storedRayCaster = GUIHandler.raycasters[i];
						if (storedRayCaster.wasEnabled && storedRayCaster.rayCaster != null)
						{
							storedRayCaster.rayCaster.enabled = true;
						}
					}
				}
				GInput.inputEnabled = true;
			}
			// Pops the top list entry. The counter is clamped at zero, so an extra call with
			// nothing open leaves it at 0.
			GUIHandler.CurrentModalObject = null;
			GUIHandler.modalObjectStack = Mathf.Max(0, GUIHandler.modalObjectStack - 1);
		}

		public static void ResetStacks(bool storeCurrentStack)
		{
			// With storeCurrentStack, the raycaster list, modal list and counter are copied over
			// any earlier backup. StoredRayCaster entries are shared references, so wasEnabled
			// changes show in both lists. Either way, the live state is then emptied, and
			// raycasters or GInput that a modal object switched off are not switched back on.
			if (storeCurrentStack)
			{
				GUIHandler.raycastersBackup.Clear();
				GUIHandler.raycastersBackup.AddRange(GUIHandler.raycasters);
				GUIHandler.modalObjectStackBackup = GUIHandler.modalObjectStack;
				GUIHandler.modalObjectsBackup.Clear();
				GUIHandler.modalObjectsBackup.AddRange(GUIHandler.modalObjects);
			}
			GUIHandler.raycasters.Clear();
			GUIHandler.modalObjects.Clear();
			GUIHandler.modalObjectStack = 0;
		}

		public static void RestorePreviousStacks()
		{
			// Replaces the live state with the backup and then empties the backup, so it restores
			// only once. With no backup, everything is left empty and the counter at 0.
			GUIHandler.raycasters.Clear();
			GUIHandler.raycasters.AddRange(GUIHandler.raycastersBackup);
			GUIHandler.modalObjectStack = GUIHandler.modalObjectStackBackup;
			GUIHandler.modalObjects.Clear();
			GUIHandler.modalObjects.AddRange(GUIHandler.modalObjectsBackup);
			GUIHandler.ClearPreviousStacksBackup();
		}

		public static void ClearPreviousStacksBackup()
		{
			GUIHandler.raycastersBackup.Clear();
			GUIHandler.modalObjectsBackup.Clear();
			GUIHandler.modalObjectStackBackup = 0;
		}

		public static GameObject FindUGUIHolder()
		{
			// Tries the tag first, then the same name, then the level holder's name; returns null
			// after logging an error if none is found.
			GameObject holder = GameObject.FindGameObjectWithTag("uGUI Holder");
			if (holder == null)
			{
				holder = GameObject.Find("uGUI Holder");
			}
			if (holder == null)
			{
				holder = GameObject.Find("Level uGUI Holder");
			}
			if (holder == null)
			{
				Debug.LogError("uGUI Holder not found");
			}
			return holder;
		}

		private static void SetUIObjectsEnabled(bool value)
		{
			// Example: uiStack 0 set false gives Max(-1, 0) = 0, and buttons are re-enabled.
			GUIHandler.uiStack = Mathf.Max(GUIHandler.uiStack + (value ? 1 : -1), 0);
			GUIHandler.SetGUIButtonsDisabled(GUIHandler.uiStack > 0);
		}

		/// <summary>
		/// Affects every active object with either tag: the first tag through a CanvasGroup added
		/// if missing, the second through SetClickable. Objects that become active later are not
		/// covered.
		/// </summary>
		public static void SetGUIButtonsDisabled(bool disabled)
		{
			foreach (GameObject button in GameObject.FindGameObjectsWithTag("GraphoButton_New"))
			{
				button.AddOrGetComponent<CanvasGroup>().interactable = !disabled;
			}
			foreach (GameObject button in GameObject.FindGameObjectsWithTag("GraphoButton"))
			{
				button.SetClickable(!disabled);
			}
		}

		/// <summary>
		/// Uses the cached instance, else a GameObject named GUIHandler. Otherwise it instantiates
		/// the GUI/GuiHandler resource, names it, keeps it across scene loads and passes it to
		/// Game.PersistentObject.AddChild.
		/// </summary>
		private static GUIHandler Instance
		{
			get
			{
				GameObject handlerObject = null;
				if (GUIHandler.instance == null)
				{
					handlerObject = GameObject.Find("GUIHandler");
					if (handlerObject != null)
					{
						GUIHandler.instance = handlerObject.GetComponent<GUIHandler>();
					}
				}
				if (GUIHandler.instance == null)
				{
					if (handlerObject == null)
					{
						handlerObject = (UnityEngine.Object.Instantiate(Resources.Load("GUI/GuiHandler")) as GameObject);
						handlerObject.name = "GUIHandler";
						UnityEngine.Object.DontDestroyOnLoad(handlerObject);
						Game.PersistentObject.AddChild(handlerObject);
					}
					GUIHandler.instance = handlerObject.GetComponent<GUIHandler>();
				}
				return GUIHandler.instance;
			}
		}

		/// <summary>
		/// Records each active CanvasGroup's alpha, interactable and blocksRaycasts, then makes it
		/// non-interactive and non-blocking, and sets alpha to 0 when makeInvisible is true. The
		/// returned array is the only record of the old values and goes to RestoreCanvases.
		/// </summary>
		public static GUIHandler.StoredCanvas[] DisableCanvases(bool makeInvisible = false)
		{
			CanvasGroup[] canvasGroups = UnityEngine.Object.FindObjectsOfType<CanvasGroup>();
			GUIHandler.StoredCanvas[] storedCanvases = new GUIHandler.StoredCanvas[canvasGroups.Length];
			for (int i = 0; i < canvasGroups.Length; i++)
			{
				CanvasGroup canvasGroup = canvasGroups[i];
				GUIHandler.StoredCanvas storedCanvas = new GUIHandler.StoredCanvas
				{
					canvasGroup = canvasGroup,
					wasBlocking = canvasGroup.blocksRaycasts,
					wasInteractable = canvasGroup.interactable,
					alpha = canvasGroup.alpha
				};
				storedCanvases[i] = storedCanvas;
				if (makeInvisible)
				{
					canvasGroup.alpha = 0f;
				}
				canvasGroup.interactable = false;
				canvasGroup.blocksRaycasts = false;
			}
			return storedCanvases;
		}

		/// <summary>
		/// Writes the three saved values back; canvases created after the snapshot are left as they
		/// are.
		/// </summary>
		public static void RestoreCanvases(GUIHandler.StoredCanvas[] canvasGroups)
		{
			foreach (GUIHandler.StoredCanvas storedCanvas in canvasGroups)
			{
				storedCanvas.canvasGroup.alpha = storedCanvas.alpha;
				storedCanvas.canvasGroup.blocksRaycasts = storedCanvas.wasBlocking;
				storedCanvas.canvasGroup.interactable = storedCanvas.wasInteractable;
			}
		}

		/// <summary>
		/// Adds each raycaster only once. Its enabled state at registration becomes its initial
		/// wasEnabled.
		/// </summary>
		public static void RegisterRaycaster(BaseRaycaster raycaster)
		{
			foreach (GUIHandler.StoredRayCaster storedRayCaster in GUIHandler.raycasters)
			{
				if (storedRayCaster.rayCaster == raycaster)
				{
					return;
				}
			}
			GUIHandler.raycasters.Add(new GUIHandler.StoredRayCaster(raycaster));
		}

		/// <summary>
		/// Modal objects in begin order; the last one is CurrentModalObject.
		/// </summary>
		private static List<GameObject> modalObjects = new List<GameObject>();

		/// <summary>
		/// Registered raycasters, each paired with whether EndModalObject should re-enable it.
		/// </summary>
		private static List<GUIHandler.StoredRayCaster> raycasters = new List<GUIHandler.StoredRayCaster>();

		private static List<GameObject> modalObjectsBackup = new List<GameObject>();

		private static List<GUIHandler.StoredRayCaster> raycastersBackup = new List<GUIHandler.StoredRayCaster>();

		public class StoredRayCaster
		{
			public StoredRayCaster(BaseRaycaster rayCaster)
			{
				this.rayCaster = rayCaster;
				this.wasEnabled = rayCaster.enabled;
			}

			public BaseRaycaster rayCaster;

			public bool wasEnabled;
		}

		/// <summary>
		/// One CanvasGroup's state as captured by DisableCanvases.
		/// </summary>
		public struct StoredCanvas
		{
			public CanvasGroup canvasGroup;

			public bool wasInteractable;

			public bool wasBlocking;

			public float alpha;
		}
	}
}
