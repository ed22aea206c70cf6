/*
 * Lets a parent pick one level. There is a button per stream and a toggle grid for the chosen
 * stream's levels, optionally filtered to assessments. The apply button hands the chosen level to
 * OnLevelSelected and goes back. Level buttons are pooled under levelButtonsHolder and reused
 * across streams and filters, with child 0 left aside. The chosen level lives in selectedLevel,
 * set by the toggle callbacks, and the highlighted stream button is remembered so its colour can
 * be restored.
 */
using System;
using System.Collections.Generic;
using QuateVia.levels;
using QuateVia.levelselector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
  public class LevelPickerMenu : BaseMenu
  {
    [Header("LevelPickerMenu")]
    [SerializeField]
    private GameObject streamButtonModel;

    [SerializeField]
    private Transform streamButtonsHolder;

    [SerializeField]
    private GameObject levelButtonModel;

    [SerializeField]
    private Transform levelButtonsHolder;

    [SerializeField]
    private ToggleGroup levelSelectionGroup;

    [SerializeField]
    private Button applyButton;

    [SerializeField]
    private TMP_Dropdown levelFilterDropdown;

    [Space]
    [SerializeField]
    private LevelIconCollection levelIcons;

    [SerializeField]
    Sprite missingLevelIconSprite;

    [SerializeField]
    Sprite demoLevelIconSprite;

    [SerializeField]
    private Color assessmentColor = Color.white;

    private int selectedStreamIndex = -1;
    private GameLevel selectedLevel;
    private Button selectedStreamButton;
    private Color defaultStreamButtonColor;
    private Color defaultLevelButtonColor;

    private List<GameLevelStream> streams;

    private LevelFilter levelFilter;

    public LevelDelegate OnLevelSelected;

    // Use this for initialization
    void Start()
    {
      // ShowStreamLevels looks up stream i's button at child i + 1 of streamButtonsHolder, so one
      // child must come before the buttons created here.
      streams = GameLevels.Instance.GetStreamsReference();
      for (int i = 0; i < streams.Count; i++)
      {
        CreateStreamButton(i);
      }

      streamButtonModel.SetActive(false);
      // The default colours are read from the models so highlighted buttons can be reset later.
      defaultStreamButtonColor = streamButtonModel.GetComponent<Image>().color;
      defaultLevelButtonColor = levelButtonModel.GetComponent<Image>().color;
      // Nothing is selected yet, so apply starts disabled.
      applyButton.interactable = false;
      // The first stream is shown at start; selectedStreamIndex starts at -1, so this call is not
      // skipped. At least one stream is required.
      ShowStreamLevels(0);

      List<string> filterOptions = new List<string>();
      filterOptions.Add(Language.Get("levelPicker_filterAllLevels"));
      filterOptions.Add(Language.Get("levelPicker_filterAssessmentLevels"));

      // The dropdown value is cast straight to LevelFilter, so these options must stay in the
      // enum's order: 0 for all levels, 1 for assessments only.
      levelFilterDropdown.AddOptions(filterOptions);
      levelFilterDropdown.onValueChanged.AddListener(LevelFilterChanged);
    }

    internal override void OnShowMenu()
    {
      // The selection is cleared every time the picker is shown.
      levelSelectionGroup.SetAllTogglesOff();
    }

    public void LevelSelectionConfirmed()
    {
      if (OnLevelSelected != null)
      {
        // The apply button is enabled only while selectedLevel is set.
        OnLevelSelected(selectedLevel);
      }

      this.BackToPreviousMenu();
    }

    private void ShowStreamLevels(int streamIndex, bool forceRefresh = false)
    {
      // Clicking the stream already shown does nothing; a filter change passes forceRefresh to
      // rebuild anyway.
      if (!forceRefresh && streamIndex == selectedStreamIndex)
      {
        return;
      }

      levelSelectionGroup.SetAllTogglesOff();

      GameLevelStream fullStream = streams[streamIndex];
      GameLevelStream filteredStream = GameLevels.Instance.CopyStream(fullStream, true);

      ApplyLevelFilter(ref filteredStream);
      var levelCount = filteredStream.streamLevels.Count;

      // Child 0 is not a level button, so clones are added until there are as many as levels and
      // are never destroyed. For example, 12 levels with 9 children adds 4 clones.
      while (levelButtonsHolder.childCount - 1 < filteredStream.streamLevels.Count)
      {
        Instantiate(levelButtonModel, levelButtonsHolder);
      }

      for (int i = 1; i < levelButtonsHolder.childCount; i++)
      {
        // Child i shows level i - 1, and children beyond the level count are hidden.
        levelButtonsHolder.GetChild(i).gameObject.SetActive(i < levelCount + 1);
      }

      for (int i = 0; i < levelCount; ++i)
      {
        var btn = levelButtonsHolder.GetChild(i + 1).gameObject;
        var level = filteredStream.streamLevels[i];

        btn.transform.Find("Text").GetComponent<TMP_Text>().text = level.VisibleName;
        btn.transform.Find("SupportLevel").gameObject.SetActive(level.IsSupportLevel);
        // Demo levels are shown but cannot be selected, and assessment levels get assessmentColor.
        // A level without settings counts as neither.
        bool isDemoLevel = (level.settings != null && level.analysisSettings.levelIntention == LevelIntention.DEMO);
        bool isAssessmentLevel = (level.settings != null && level.analysisSettings.levelIntention == LevelIntention.ASSESSMENT_LEVEL);

        btn.transform.Find("LevelIcon").GetComponent<Image>().sprite = level.GetLevelPicture(levelIcons, missingLevelIconSprite, demoLevelIconSprite);
        var tog = btn.GetComponent<Toggle>();
        tog.isOn = false;

        tog.interactable = !isDemoLevel;
        // Buttons are reused, so old listeners are removed first; otherwise a click would also
        // report the level last shown in that slot.
        tog.onValueChanged.RemoveAllListeners();
        tog.onValueChanged.AddListener((bool selected) =>
        {
          LevelSelected(selected, level);
        });
        tog.image.color = isAssessmentLevel ? assessmentColor : defaultLevelButtonColor;

        var tooltipTrigger = btn.GetComponentInChildren<TouchTooltipTrigger>();
        if (tooltipTrigger != null)
        {
          tooltipTrigger.tooltipText = level.description;
        }
      }

      // Keeps the template hidden; its clones are activated by the loop above.
      levelButtonModel.SetActive(false);
      // The previous stream button gets its default colour back before the new one is highlighted
      // in white.
      if (selectedStreamButton != null)
      {
        selectedStreamButton.image.color = defaultStreamButtonColor;
      }
      var btnStream = streamButtonsHolder.GetChild(streamIndex + 1).GetComponent<Button>();
      selectedStreamIndex = streamIndex;
      selectedStreamButton = btnStream;
      btnStream.image.color = Color.white;
    }

    private void ApplyLevelFilter(ref GameLevelStream stream)
    {
      // AllLevels leaves the stream unchanged.
      switch (levelFilter)
      {
        case LevelFilter.AssessmentsOnly:
          {
            //remove those levels from stream, that are not assessments
            for (int i = stream.streamLevels.Count - 1; i >= 0; i--)
            {
              // The loop runs backwards so RemoveAt does not skip the next level. Levels without
              // settings are removed as non-assessments.
              GameLevel level = stream.streamLevels[i];
              if (level.settings == null || level.analysisSettings.levelIntention != LevelIntention.ASSESSMENT_LEVEL)
              {
                stream.streamLevels.RemoveAt(i);
              }
            }
          }
          break;
      }
    }

    private void LevelFilterChanged(int filter)
    {
      LevelFilter lastFilter = levelFilter;
      levelFilter = (LevelFilter)filter;
      // Picking the same option again does not rebuild the list.
      if (lastFilter != levelFilter)
      {
        //filter changed, show stream again
        ShowStreamLevels(selectedStreamIndex, true);
      }
    }

    private void LevelSelected(bool selected, GameLevel level)
    {
      if (selected)
      {
        selectedLevel = level;
      }
      else
      {
        // Any toggle turning off clears the selection, and the apply button follows selectedLevel.
        selectedLevel = null;
      }

      applyButton.interactable = (selectedLevel != null);
    }

    void CreateStreamButton(int streamIndex)
    {
      GameObject btn = Instantiate(streamButtonModel, streamButtonsHolder);
      btn.GetComponentInChildren<TMP_Text>().text = streams[streamIndex].streamName;
      // Each closure keeps its own streamIndex parameter.
      btn.GetComponent<Button>().onClick.AddListener(() =>
      {
        ShowStreamLevels(streamIndex);
      });
    }

    private enum LevelFilter
    {
      AllLevels,
      AssessmentsOnly
    }

    public delegate void LevelDelegate(GameLevel level);
  }
}
