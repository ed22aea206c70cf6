/*
 * Builds a scrollable grid of small graphs, one for each syllable, showing how fast the learner
 * read it in past Fluency levels. LoadLogs fills the static datapoints and order from the current
 * player's mini logs. CanShow uses them to decide whether the screen should be shown, and Start
 * loads them again, sizes the grid and makes one panel per syllable. Update calls CheckVisibility
 * every frame, so only the columns near the scroll position get drawn. Leaving the screen starts
 * the next module.
 */
using System.Collections.Generic;
using System;
using QuateVia.Protobuf.Logging;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.game.Logging;
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Math = System.Math;

public class SpeedFeedbackScreen : GameModule
{
    /// <summary>
    /// Caps how many speeds are kept for each syllable and sets the x spacing in each graph.
    /// </summary>
    private static int maxDataPoints = EkapeliAlkuFluencyAdaptation.HowManyTimesToAskSyllable;

    public class Speed
    {
        public string name = null;
        public List<float> data = new List<float>();
    }

    /// <summary>
    /// Cells are sized so three and a half columns fit across the visible width.
    /// </summary>
    private float xCount = 3.5f;
    static Dictionary<string, Speed> datapoints;
    static List<string> order;

    public Sprite lineTexture;
    public GameObject panelPrefab;
    public GameObject graphs;
    public ScrollRect scrollRect;
    private float graphAreaWidth;
    private float graphAreaHeight;

    public static bool CanShow()
    {
        LoadLogs();
        if (datapoints.Count < 1) return false;
        int maxDataCount = 0;
        foreach (var entry in datapoints)
        {
            maxDataCount = Math.Max(maxDataCount, entry.Value.data.Count);
        }
        
        // Requires at least one syllable with four or more recorded speeds.
        return maxDataCount >= 4;
    }

    private static void LoadLogs()
    {
        datapoints = new Dictionary<string, Speed>();
        List<ProtoMiniLog> list = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
        order = new List<string>();
        if (list != null && list.Count > 0)
        {
            // Logs and trials are read from last to first, so the speeds kept for each syllable,
            // up to maxDataPoints, come from the end of the stored lists; order lists syllables in
            // the order they are first met.
            for (int j = list.Count - 1; j >= 0; j--)
            {
                ProtoMiniLog log = list[j];
                if (log.levelName.StartsWith("Fluency"))
                {
                    for (int k = log.trials.Count - 1; k >= 0; k--)
                    {
                        ProtoMiniLogTrial trial = log.trials[k];
                        if (trial.answerWasCorrect)
                        {
                            Speed word;
                            string syllable = trial.target.ToLowerInvariant();
                            if (!datapoints.TryGetValue(syllable, out word))
                            {
                                word = new Speed();
                                word.name = syllable;
                                datapoints[syllable] = word;
                                order.Add(syllable);
                            }
                            // Only correct answers count, and times of 0.2 s or less are dropped;
                            // an answer taking 0.5 s is stored as a speed of 2.
                            if (word.data.Count < maxDataPoints && trial.trialSelectableTime > 0.2f)
                            {
                                word.data.Add(1.0f / trial.trialSelectableTime);
                            }
                        }
                    }
                }
            }
        }
    }

    private List<SpeedFeedbackGraph> graphElements = new List<SpeedFeedbackGraph>();

    void Start()
    {
        LoadLogs();
        // With no logged data, fills 500 entries named "a 0" upward, each with a random number of
        // whole values from 0 to 6.
        if (datapoints.Count == 0)
        {
            order = new List<string>();
            for (int i = 0, c = 500; i < c; i++)
            {
                Speed word = new Speed();
                word.name = "a " + i;
                for (int j = 0, k = UnityEngine.Random.Range(0, maxDataPoints); j < k; j++)
                {
                    word.data.Add(UnityEngine.Random.Range(0, 6 + 1));
                }
                datapoints[word.name] = word;
                order.Add(word.name);
            }
        }

        if (datapoints.Count > 0)
        {
            float maxValue = 0f;
            float minValue = 0f;
            // The largest speed across all syllables becomes the shared maxValue, so every graph
            // uses the same vertical scale.
            foreach(var entry in datapoints){
                List<float> datapoint = entry.Value.data;
                for (int j = 0; j < datapoint.Count; j++)
                {
                    if (datapoint[j] > maxValue) maxValue = datapoint[j];
                    if (datapoint[j] < minValue) minValue = datapoint[j];
                }
            }

            // Forces a layout pass so the RectTransform sizes read next are up to date.
            Canvas.ForceUpdateCanvases();
            graphAreaWidth = graphs.transform.parent.GetComponent<RectTransform>().rect.width;
            graphAreaHeight = graphs.GetComponent<RectTransform>().rect.height;

            GridLayoutGroup grid = graphs.GetComponent<GridLayoutGroup>();
            float yCount = 2.0f;
            grid.cellSize = new Vector2(graphAreaWidth / xCount, graphAreaHeight / yCount);

            // Removes any panels already under the grid before new ones are added.
            for (int i = graphs.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(graphs.transform.GetChild(i).gameObject);
            }
            
            foreach (string id in order)
            {
                Speed datapoint = datapoints[id];
                // Syllables with fewer than two speeds get no panel.
                if (datapoint.data.Count >1)
                {
                    GameObject graphContainer = Instantiate(panelPrefab);
                    graphContainer.GetComponent<LayoutElement>().preferredWidth = graphAreaWidth / xCount;
                    graphContainer.GetComponent<LayoutElement>().preferredHeight = graphAreaHeight / yCount;

                    graphContainer.transform.SetParent(graphs.transform, false);

                    SpeedFeedbackGraph graph = graphContainer.GetComponent<SpeedFeedbackGraph>();
                    
                    graph.datapoint = datapoint;
                    graph.word = id;
                    graph.maxDataPoints = maxDataPoints;
                    graph.maxValue = maxValue;
                    graph.lineTexture = lineTexture;
                    graphElements.Add(graph);
                }
            }
        }
        // Reversed, so index 0 is the last panel made; with six or fewer panels, which is three
        // columns of two, scrolling is turned off.
        graphElements.Reverse();
        if (graphElements.Count <= 6)
        {
            scrollRect.horizontalScrollbar.gameObject.SetActive(false);
            scrollRect.enabled = false;
        }
        Canvas.ForceUpdateCanvases();
    }

    private void CheckVisibility()
    {
        // Maps the scroll position to a column: 20 panels give ceil(10 - 3) = 7 steps, so position
        // 0.5 gives column 3; starting two columns back, columns 1 to 7 are drawn, which are
        // panels 2 to 15 at two per column.
        float stepOfOneRow = 1.0f / Mathf.CeilToInt((graphElements.Count / 2f - (Mathf.FloorToInt(xCount))));
        int firstRow = (int)(scrollRect.horizontalNormalizedPosition / stepOfOneRow) - 2;
        for (int x = firstRow, xMax = firstRow + Mathf.CeilToInt(xCount) + 3; x < xMax; x++)
        for (int y = 0, yMax = 2; y < yMax; y++)
        {
            int index = x * 2 + y;
            if (index >= 0 && index < graphElements.Count)
            {
                graphElements[index].MakeReadyForDrawing();
            }
        }
    }

    void Update()
    {
        CheckVisibility();
    }

    public override bool ExitModule()
    {
        QuateVia.ingame.GameHandler.Instance.StartNextModule();
        return true;
    }
}
