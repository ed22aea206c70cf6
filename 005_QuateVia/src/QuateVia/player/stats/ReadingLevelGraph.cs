/*
 * Builds per-day learning graphs for a player from play logs, in three phases that the caller
 * drives. Begin resets the sorted date table. Each trial with a proper target feeds its day's
 * reading tracker and word time. The end of each log adds level time and copies the tracker's
 * current level, speed and answer counts into that day. The final end call turns the table into
 * reading-level, play-time and speed graphs, and stores each one serialized under its own name in
 * the player's progress overview, where the static getters read them back.
 */
using System;
using System.Collections.Generic;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.player.stats
{

public class ReadingLevelGraph : LearningGraphBase, IProcessPlayerData
{
    /// <summary>
    /// These are the keys under which the serialized graphs are stored and read back, so the writer
    /// and the getters must use the same strings.
    /// </summary>
    static string readingGraphName = "wordgraph";
    static string speedGraphName = "speedgraph";
    static string timesGraphName = "timesgraph";


    public ReadingLevelGraph()
    {
    }

    public void OnPlayerDataProcessBegin(Player player)
    {
        ProgressOverview progress = player.progressOverview;

        // A fresh table for each processing run keeps dates from an earlier run out. The
        // SortedDictionary keeps dates ascending, which is the order the graphs are built in.
        this.playDates = new SortedDictionary<DateTime, PlayedDate>();
    }

    public bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
    {
        return false;
    }

    public bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log)
    {
        // An exception from one log is logged and swallowed, so the remaining logs still get
        // processed. The method returns true either way.
        try
        {
            var playDate = GetPlayDate(log);
            playDate.playTime += log.GetLevelTime();
            // The tracker accumulates over every trial of the day, so recomputing after each log
            // leaves the day holding the level and speed of all its trials so far.
            playDate.readingLevel = playDate.readingLevelInfo.ComputeReadingLevel();
            playDate.readingSpeed = playDate.readingLevelInfo.ComputeReadingSpeed();
            playDate.correctAnswers = playDate.readingLevelInfo.correctAnswers;
            playDate.totalAnswers = playDate.readingLevelInfo.totalCount;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        
        
        return true;
    }

    public bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
    {
        // A trial with a null target or one shorter than three characters, such as "ab", adds
        // nothing to level, speed or word time.
        if (trial.target == null || trial.target.Length < 3)
        {
            // Ignore singles and others that don't have a proper name
            return true;
        }

        var playDate = GetPlayDate(log);

        // Only updates reader status, does not store anything
        playDate.readingLevelInfo.Update(trial);
        playDate.playTimeWords += trial.trialTime;

        return true;
    }

    public void OnPlayerDataProcessEnd(Player player)
    {
        // Reading level

        var data = new GraphData();
        data.yMax = 100; // Expected max 100
        foreach (var pair in this.playDates)
        {
            var playDate = pair.Value;
            // Every date is fed to the graph, including dates that get no point.
            data.feedDate(pair.Key);

            // The last day might only have some negligible log
            if (playDate.totalAnswers > 0)
            {
                var point = new GraphData.GraphPoint();
                point.date = pair.Key;
                // The level is scaled by 100 to match yMax, so a level of 0.42 plots as 42.
                point.y = playDate.readingLevel*100;
                point.z = playDate.playTimeWords;
                point.extraInfo = playDate.GetCorrectAnswersString();

                data.graphPoints.Add(point);
            }
        }

        var buf = data.Serialize();
        player.progressOverview.SetVaryingData(readingGraphName, buf);

        // Playing time
        
        data = new GraphData();
        data.yMax = 20; // 20 minutes is a good daily goal
        foreach (var pair in this.playDates)
        {
            var playDate = pair.Value;
            data.feedDate(pair.Key);

            var point = new GraphData.GraphPoint();
            point.date = pair.Key;
            // Unlike the other two graphs, every date gets a point here, even without answers.
            // playTime is in seconds, so 1500 s plots as 25 and raises yMax from 20 to 25.
            point.y = playDate.playTime / 60f; // Minutes

            if (point.y > data.yMax)
            {
                data.yMax = point.y;
            }
            
            data.graphPoints.Add(point);
        }

        buf = data.Serialize();
        player.progressOverview.SetVaryingData(timesGraphName, buf);
        
        // Reading speed

        data = new GraphData();
        data.yMax = 20;
        foreach (var pair in this.playDates)
        {
            var playDate = pair.Value;
            data.feedDate(pair.Key);

            // The last day might only have some negligible log

            if (playDate.totalAnswers > 0 && playDate.readingSpeed > 0)
            {

                var point = new GraphData.GraphPoint();
                point.date = pair.Key;
                // Speed is scaled by 60, so 0.5 plots as 30 and lifts yMax above its floor of 20.
                point.y = playDate.readingSpeed * 60;
                point.z = playDate.playTimeWords;

                if (point.y > data.yMax)
                {
                    data.yMax = point.y;
                }
                
                
                data.graphPoints.Add(point);
            }
        }

        buf = data.Serialize();
        player.progressOverview.SetVaryingData(speedGraphName, buf);
    }
    
    
    public static GraphData GetReadingGraphDataFromPlayer(Player player)
    {
        // Returns null when nothing has been stored under the name, for example before the first
        // processing run.
        var progress = player.progressOverview;
        var buf = progress.GetVaryingData(readingGraphName);
        if (buf != null)
        {
            return GraphData.Deserialize(buf);
        }
        return null;
    }

    public static GraphData GetTimesGraphDataFromPlayer(Player player)
    {
        var progress = player.progressOverview;
        var buf = progress.GetVaryingData(timesGraphName);
        if (buf != null)
        {
            return GraphData.Deserialize(buf);
        }
        return null;
    }
    
    public static GraphData GetSpeedGraphDataFromPlayer(Player player)
    {
        var progress = player.progressOverview;
        var buf = progress.GetVaryingData(speedGraphName);
        if (buf != null)
        {
            return GraphData.Deserialize(buf);
        }
        return null;
    }
}
}
