/*
 * Drives a single shared progress overlay. ShowProgressDialog creates it from a resources prefab
 * or reactivates it, and CloseProgressDialog deactivates it through Loom's main-thread queue.
 * SetParams, UpdateProgress and UpdateTitle only store values in fields; Update applies them to
 * the UI on the next frame. progressItems is a static list guarded by locks, and UpdateSize grows
 * the set of bars toward its count. While enabled, the overlay sets GUIHandler.DisabledUIObjects
 * and registers an Escape handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class ProgressDialogUI : MonoBehaviour
    {
        private const string PREFAB_NAME = "ProgressDialogCanvas";
        private bool updateSize;
        public GameObject progressBarPrefab;
        public Button stopButton;

        /// <summary>
        /// Stored by ShowProgressDialog; the stop button's visibility comes from
        /// ProgressUpdate.allowCancel instead.
        /// </summary>
        internal bool allowCancel;

        public DefaultDelegate cancelListener;

        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private List<ProgressBarUI> bars = new List<ProgressBarUI>();

        public class ProgressParams {
            public string name;
            public bool indeterminate;
            public float maxSteps, currentStep;
            public string progressText;
            public bool showPercentage;
            public bool allowCancel;
            public bool hide;

            public ProgressParams(string name, float currentProgress = 0f, float maxSteps = 1f,
                bool showPercentage = true, string progressText = null) {
                this.name = name;
                this.currentStep = currentProgress;
                this.maxSteps = maxSteps;
                // A maxSteps of zero or less marks the bar indeterminate: new ProgressParams("x",
                // 0f, 0f) is indeterminate, and the default of 1 is not.
                this.indeterminate = maxSteps <= 0f;
                this.progressText = progressText;
                this.showPercentage = showPercentage;
            }
        }

        /// <summary>
        /// Static, so the entries outlive any single dialog instance, including one that was
        /// destroyed.
        /// </summary>
        private static volatile List<ProgressParams> progressItems = new List<ProgressParams>();

        /// <summary>
        /// Set in Awake and cleared in OnDestroy; the static helpers reach the overlay only through
        /// this field.
        /// </summary>
        private static ProgressDialogUI dialogInstance;

        // Update loop
        private string newTitle;
        /// <summary>
        /// Pending values that Update consumes. Null means nothing is waiting, and each is reset to
        /// null once applied.
        /// </summary>
        private ProgressUpdate updatedProgress;
        private ProgressParams updatedParams;

        public bool Disabled { get; set; }

        public static bool progressDialogVisible {
            get {
                // False both when no instance exists and when the instance is inactive.
                return dialogInstance != null && dialogInstance.gameObject.activeInHierarchy;
            }
        }

        void Awake() {
            dialogInstance = this;
        }

        void OnDestroy() {
            dialogInstance = null;
        }

        // LateUpdate is called once per frame
        void LateUpdate() {
            // gameObject cannot be set to active false on Awake
            // -> Hide gameObject on LateUpdate if Disabled = true
            if (Disabled) {
                gameObject.SetActive(false);
            }
        }

        // Update is called once per frame
        void Update() {
            lock (progressItems) {
                // Iterates backwards because HideBar removes entries from the list. C# locks are
                // reentrant, so HideBar's inner lock does not block.
                for (int i = progressItems.Count - 1; i >= 0; i--) {
                    ProgressParams progressParams = progressItems[i];

                    if (progressParams.hide) {
                        HideBar(progressParams);
                    }
                }
            }

            if (updateSize) {
                UpdateSize();
            }

            // -- Update accessors needed from background threads
            if (newTitle != null) {
                // Requires bars to hold at least one entry, unlike the progress branch below,
                // which checks the count.
                bars[0].title.text = newTitle;
                newTitle = null;
            }

            if (updatedProgress != null) {
                if (bars.Count > 0) {
                    ProgressBarUI bar = bars[0];

                    bar.title.text = updatedProgress.title;
                    bar.sliderProgressText.text = updatedProgress.sliderText;
                    bar.inderterminateProgressText.text = updatedProgress.sliderText;
                    bar.slider.value = updatedProgress.progress;
                    bar.slider.gameObject.SetActive(!updatedProgress.indeterminate);
                    bar.inderterminateProgressIcon.SetActive(updatedProgress.indeterminate);
                    // The indeterminate text is shown exactly when the spinner icon is active.
                    bar.inderterminateProgressText.gameObject.SetActive(bar.inderterminateProgressIcon.activeSelf);
                    stopButton.gameObject.SetActive(updatedProgress.allowCancel);
                }
                
                updatedProgress = null;
            }

            if (updatedParams != null) {
                lock (progressItems) {
                    for (int i = 0; i < progressItems.Count; i++) {
                        // Entries are matched by name, so each ShowProgressDialog call, which
                        // always uses the name "ProgressDialog", replaces the same entry instead
                        // of adding a bar.
                        if (progressItems[i].name == updatedParams.name) {
                            progressItems[i] = updatedParams;
                            updatedParams = null;
                            break;
                        }
                    }

                    // New names are appended only when they are not hiding; a hide request for an
                    // unknown name is dropped.
                    if (updatedParams != null && !updatedParams.hide) {
                        progressItems.Add(updatedParams);
                        updateSize = true;
                    }
                }
                updatedParams = null;
            }

            // Each frame, pushes OnEscPressed to the top of GInput's escape handlers; it always
            // returns true.
            GInput.SendEscapeHandlerToTop(OnEscPressed);
        }

        void OnEnable() {
            Disabled = false;
            // Stop UI
            if (bars.Count <= 0) {
                // Collects the bars already placed in the prefab, only when the list is empty.
                GetComponentsInChildren<ProgressBarUI>(bars);
            }
            // Set while the overlay is enabled and cleared in OnDisable, so deactivation by any
            // path restores it.
            GUIHandler.DisabledUIObjects = true;
            GInput.OnEscapePressedEvent += OnEscPressed;
        }

        void OnDisable() {
            GUIHandler.DisabledUIObjects = false;
            GInput.OnEscapePressedEvent -= OnEscPressed;
        }

        private void UpdateSize() {
            // Hides surplus bars: with 3 bars and 1 item, bars 1 and 2 are deactivated.
            if (bars.Count > progressItems.Count) {
                for (int i = progressItems.Count; i < bars.Count; i++) {
                    bars[i].gameObject.SetActive(false);
                }
            }

            // Adds one bar per call; updateSize stays true, so later frames keep adding bars until
            // the counts match.
            if (progressItems.Count > bars.Count) {
                GameObject bar = Instantiate(progressBarPrefab);
                bar.transform.SetParent(transform, false);
                bars.Add(bar.GetComponent<ProgressBarUI>());
            }
        }

        private void HideBar(ProgressParams progressParams) {
            lock (progressItems) {
                progressItems.Remove(progressParams);
                if (progressItems.Count <= 0) {
                    // An empty list sets Disabled, and the next LateUpdate deactivates the object.
                    Disabled = true;
                }
                updateSize = true;
            }
        }

        public void HideAll() {
            lock (progressItems) {
                progressItems.Clear();
            }

            Disabled = true;
        }

        public void SetParams(ProgressParams progressParams) {
            updatedParams = progressParams;
        }

        public void UpdateProgress(ProgressUpdate update) {
            updatedProgress = update;
        }

        public void UpdateTitle(string newTitle) {
            this.newTitle = newTitle;
        }

        public void Cancel() {
            // The deactivation and the listener call run through Loom's main-thread queue, in that
            // order.
            Loom.QueueOnMainThread(() =>
            {
                gameObject.SetActive(false);
                if (cancelListener != null) {
                    cancelListener();
                }
            });
        }

        public static ProgressDialogUI ShowProgressDialog(string title, bool indeterminate = true, bool allowCancel = false) {
            ProgressParams progressParams = new ProgressParams("ProgressDialog", 0.0f, 1.0f, true);
            ProgressUpdate update = new ProgressUpdate(title, null, 0f, indeterminate, allowCancel);
            if (dialogInstance == null) {
                // The prefab is loaded by PREFAB_NAME; its Awake also sets dialogInstance.
                dialogInstance = ((GameObject)Instantiate(Resources.Load(PREFAB_NAME))).GetComponent<ProgressDialogUI>();
            } else {
                dialogInstance.gameObject.SetActive(true);
            }
            dialogInstance.SetParams(progressParams);
            dialogInstance.UpdateProgress(update);
            dialogInstance.allowCancel = allowCancel;

            // Moved to the last sibling so it draws above the other UI under the same parent.
            dialogInstance.transform.SetAsLastSibling();
            return dialogInstance;
        }

        public static void CloseProgressDialog() {
            // Deactivation goes through Loom's queue, so the overlay closes on a later main-thread
            // run, not immediately. progressItems is not cleared here.
            Loom.QueueOnMainThread(() =>
            {
                if (dialogInstance != null) {
                    dialogInstance.gameObject.SetActive(false);
                }
            });
        }

        private static bool OnEscPressed() {
            return true;
        }

        internal static void HideDialog() {
            if (dialogInstance != null) {
                // Makes the overlay invisible and lets clicks through without deactivating it, so
                // the OnDisable reset does not run; RestoreDialog reverses it.
                dialogInstance.canvasGroup.alpha = 0;
                dialogInstance.canvasGroup.blocksRaycasts = false;
                dialogInstance.canvasGroup.interactable = false;
            }
        }

        internal static void RestoreDialog() {
            if (dialogInstance != null) {
                dialogInstance.canvasGroup.alpha = 1;
                dialogInstance.canvasGroup.blocksRaycasts = true;
                dialogInstance.canvasGroup.interactable = true;
            }
        }
    }
}
