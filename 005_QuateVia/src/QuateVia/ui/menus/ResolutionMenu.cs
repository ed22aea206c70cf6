/*
 * Lets the player pick a screen resolution, fullscreen mode and quality level, applies them at
 * once, and reverts to the previous state unless the change is confirmed within ten seconds.
 * OnShowMenu saves the current screen and quality settings, then rebuilds one toggle row per
 * supported resolution in the same order as resolutionList, so a row's child index equals its list
 * index. Row toggles write selectedWidth and selectedHeight, which ApplySettings uses before it
 * opens confirmDialog and starts revertTimer for LateUpdate to count down. AcceptResolution keeps
 * the change; RevertResolution, the timer running out, or hiding the menu during confirmation
 * restores the saved values. On mobile the resolution list is hidden and only quality is applied.
 */
using System;
using System.Collections.Generic;
using QuateVia.files;
using QuateVia.sound;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class ResolutionMenu : BaseMenu
    {
        public GameObject resolutionPanel;
        public RectTransform resolutionContents;
        public GameObject resolutionLinePrefab;
        public Slider qualitySlider;
        public Toggle fullScreenToggle;
        public Toggle optimalResolutionToggle;
        public Scrollbar resolutionScrollbar;
        public TextMeshProUGUI helpText;
        public GameObject confirmDialog;

        public Color selectedResolutionColor = Color.white;

        /// <summary>
        /// Supported resolutions sorted widest first; entry i matches child i of
        /// resolutionContents, which SelectResolution relies on.
        /// </summary>
        private List<Resolution> resolutionList = new List<Resolution>();

        private ToggleGroup toggleGroup;

        private int selectedWidth;
        private int selectedHeight;
        private int previousWidth;
        private int previousHeight;
        private bool previousFullScreen;
        private int previousQualityLevel;

        /// <summary>
        /// Seconds left before an unconfirmed change is reverted; -1, or any value at or below
        /// zero, means no revert is pending.
        /// </summary>
        private float revertTimer;

        /// <summary>
        /// Set after the rows are built, so that the next LateUpdate moves the scrollbar to 1 once.
        /// </summary>
        private bool focusSelected;

        void Awake()
        {
            // On mobile the panel is hidden and the menu shrinks to 80% width and 70% height;
            // OnShowMenu and ApplySettings test resolutionPanel.activeSelf, so they skip all
            // resolution handling.
            if (Game.IsMobile)
            {
                resolutionPanel.SetActive(false);
                RectTransform rcTransform = GetComponent<RectTransform> ();
                Vector2 dim = rcTransform.sizeDelta;
                rcTransform.sizeDelta = new Vector2 (dim.x * 0.8f, dim.y * 0.7f);
                helpText.SetText (global::Language.Get ("graphicsSettings_HelpTextQuality"));
            }
            else
            {
                helpText.SetText (global::Language.Get("graphicsSettings_HelpTextResolution") + "\n\n" + global::Language.Get ("graphicsSettings_HelpTextQuality"));
            }
            // The optimal-resolution toggle is hidden on every platform, but its value is still
            // loaded and saved.
            optimalResolutionToggle.gameObject.SetActive(false);
        }

        internal override void OnShowMenu()
        {
            base.OnShowMenu();

            // DestroyImmediate removes the old rows at once; with Destroy they would stay in
            // childCount and GetChild until the end of the frame and no longer line up with
            // resolutionList.
            for (int i = resolutionContents.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(resolutionContents.GetChild(i).gameObject);
            }
            resolutionList.Clear();

            // Saves the live state; RevertResolution restores exactly these values.
            revertTimer = -1;
            selectedWidth = Screen.width;
            selectedHeight = Screen.height;
            previousWidth = selectedWidth;
            previousHeight = selectedHeight;
            previousFullScreen = Screen.fullScreen;

            optimalResolutionToggle.isOn = LocalSettingsManager.Instance.UseOptimalResolution;

            qualitySlider.minValue = 0;
            // The slider covers every defined quality level; for example, six names give a range
            // of 0 to 5.
            qualitySlider.maxValue = QualitySettings.names.Length - 1;
            qualitySlider.value = QualitySettings.GetQualityLevel ();
            previousQualityLevel = (int)qualitySlider.value;

            // Mobile stops here and leaves resolutionList empty.
            if (!resolutionPanel.activeSelf)
            {
                return;
            }

            fullScreenToggle.isOn = Screen.fullScreen;
            toggleGroup = resolutionContents.GetComponent<ToggleGroup>();

            foreach (Resolution resolution in Screen.resolutions)
            {
                resolutionList.Add(resolution);
            }

            // Sorts by descending width, then descending height: 1920x1200 comes before 1920x1080,
            // which comes before 1280x720.
            resolutionList.Sort(delegate (Resolution r1, Resolution r2) {
                if (r1.width != r2.width)
                {
                    return r2.width - r1.width;
                }
                return r2.height - r1.height;
            });

            PopulateResolutions ();
        }

        internal override void OnHideMenu()
        {
            base.OnHideMenu();
            // Hiding the menu while confirmation is pending counts as declining the change.
            if (confirmDialog.activeSelf)
            {
                RevertResolution();
            }
        }

        public void ApplySettings()
        {
            int qualityLevel = (int)qualitySlider.value;
            Debug.Log ("Switching resolution to " + selectedWidth + " x " + selectedHeight +
                (fullScreenToggle.isOn ? " fullscreen." : " windowed.") +
                "\nSetting quality level to " + qualityLevel + ": " + QualitySettings.names [qualityLevel]);
            // Only desktop shows the confirmation: menu input is blocked and a 10-second countdown
            // begins.
            if (resolutionPanel.activeSelf)
            {
                Screen.SetResolution(selectedWidth, selectedHeight, fullScreenToggle.isOn);
                GetComponent<CanvasGroup>().interactable = false;
                confirmDialog.SetActive(true);
                revertTimer = 10;
            }
            // Quality is applied on every platform; on desktop, a revert also restores
            // previousQualityLevel.
            QualitySettings.SetQualityLevel (qualityLevel, true);
            LocalSettingsManager.Instance.UseOptimalResolution = optimalResolutionToggle.isOn;
            QualitySettings.vSyncCount = LocalSettingsManager.Instance.VSyncEnabled ? 1 : 0;

            // With no confirmation pending, as on mobile, the menu closes immediately.
            if (!confirmDialog.activeSelf)
            {
                MenuManager.Instance.BackToPreviousMenu();
            }
        }

        public void RevertResolution()
        {
            Debug.Log("Reverting resolution to " + previousWidth + " x " + previousHeight + (previousFullScreen ? " fullscreen.." : " windowed.."));

            confirmDialog.SetActive(false);
            GetComponent<CanvasGroup>().interactable = true;
            Screen.SetResolution(previousWidth, previousHeight, previousFullScreen);
            QualitySettings.SetQualityLevel (previousQualityLevel, true);

            // Reselecting the row fires its toggle listener, so selectedWidth and selectedHeight
            // also return to the previous size.
            SelectResolution(previousWidth, previousHeight);
            qualitySlider.value = previousQualityLevel;
            fullScreenToggle.isOn = previousFullScreen;

            CancelRevert();
        }

        public void AcceptResolution()
        {
            confirmDialog.SetActive(false);
            GetComponent<CanvasGroup>().interactable = true;
            MenuManager.Instance.BackToPreviousMenu();

            CancelRevert();
        }

        void LateUpdate ()
        {
            if (focusSelected)
            {
                resolutionScrollbar.value = 1;
                focusSelected = false;
            }

            // While a revert is pending this key confirms the change; otherwise it applies the
            // settings.
            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space))
            {
                if (revertTimer > 0)
                    AcceptResolution();
                else
                    ApplySettings();
            }

            if (revertTimer > 0)
            {
                // Unscaled time keeps the countdown running even when Time.timeScale is 0. For
                // example, 10 seconds at 60 fps runs out after about 600 frames and the old
                // settings return.
                revertTimer -= Time.unscaledDeltaTime;
                if (revertTimer <= 0)
                {
                    RevertResolution();
                }
            }
        }

        private void CancelRevert()
        {
            revertTimer = -1;
        }

        private void PopulateResolutions()
        {
            for (int i = 0; i < resolutionList.Count; i++)
            {
                Resolution res = resolutionList[i];
                CreateResolution(res.width, res.height);
            }

            // If the current size is not in the list, such as a resized window, no row is selected
            // and the selected size keeps the values set in OnShowMenu.
            SelectResolution(Screen.width, Screen.height);
            focusSelected = true;
        }

        private void SelectResolution(int width, int height)
        {
            // Finds the first row with a matching width and height; entries of the same size with
            // different refresh rates resolve to the first of them.
            for (int i = 0; i < resolutionList.Count; i++)
            {
                Resolution res = resolutionList[i];
                if (res.width == width && res.height == height)
                {
                    // Child i is the row for resolutionList[i] because rows are appended in list
                    // order.
                    resolutionContents.GetChild(i).GetComponent<Toggle>().isOn = true;
                    return;
                }
            }
        }

        private void CreateResolution(int width, int height)
        {
            GameObject resObj = Instantiate<GameObject>(resolutionLinePrefab);
            // The aspect part is dimmed with a TextMeshPro alpha tag, for example "1920 x 1080
            // (16:9)".
            string resolutionText = width + " x " + height + " <alpha=#66>(" + GetNiceAspectRatioString(width, height) + ")";
            resObj.GetComponentInChildren<TextMeshProUGUI>().text = resolutionText;

            Toggle toggle = resObj.GetComponent<Toggle>();

            // Captures this row's width and height. In the toggle group, turning one row on turns
            // the previous row off, which clears its highlight.
            toggle.onValueChanged.AddListener(delegate (bool value) {
                if (value)
                {
                    resObj.GetComponent<Image>().color = selectedResolutionColor;
                    selectedWidth = width;
                    selectedHeight = height;
                }
                else
                {
                    resObj.GetComponent<Image>().color = new Color(0, 0, 0, 0);
                }
            });

            toggle.group = toggleGroup;
            // Rows start off; SelectResolution turns the right one on after all rows exist.
            toggle.isOn = false;
            resObj.transform.SetParent(resolutionContents, false);
        }

        private static String GetNiceAspectRatioString(int width, int height)
        {
            // Rounds the ratio to two decimals, then matches it approximately. For example,
            // 1920/1080 = 1.777… rounds to 1.78 and gives "16:9", 1024/768 gives 1.33 and "4:3",
            // and 1280/1024 gives 1.25 and "5:4".
            float aspect = (float)Math.Round((double)width / height, 2);

            if (Mathf.Approximately(aspect, 1f))
                return "1:1";

            if (Mathf.Approximately(aspect, 1.2f))
                return "6:5";

            if (Mathf.Approximately(aspect, 1.25f))
                return "5:4";

            if (Mathf.Approximately(aspect, 1.33f))
                return "4:3";

            if (Mathf.Approximately(aspect, 1.5f))
                return "3:2";

            if (Mathf.Approximately(aspect, 1.6f))
                return "16:10";

            if (Mathf.Approximately(aspect, 1.2f))
                return "6:5";

            if (Mathf.Approximately(aspect, 1.67f) || Mathf.Approximately(aspect, 1.66f))
                return "5:3";

            if (Mathf.Approximately(aspect, 1.2f))
                return "6:5";

            if (Mathf.Approximately(aspect, 1.77f) || Mathf.Approximately(aspect, 1.78f))
                return "16:9"; // = 1.7777777

            if (Mathf.Approximately(aspect, 2.33f))
                return "21:9";

            // Unmatched ratios are printed with two decimals; for example, 2560x1080 gives 2.37.
            return aspect.ToString("0.00");
        }
    }
}
