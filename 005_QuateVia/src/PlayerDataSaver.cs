/*
 * Collects player data objects that report changes and writes them all to disk in one batch.
 * Saving happens when the app pauses, loses focus or quits, or when SaveToDisk is called.
 * CreateInstance builds the one shared instance and, when the game's persistent object exists,
 * attaches PlayerDataSaverEvents to it. It then subscribes to that component's application
 * callbacks, since this class gets no Unity messages itself. Changes are kept in a set, so an
 * object changed many times is saved once per batch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuateVia;
using QuateVia.player;

[DisallowMultipleComponent]
public class PlayerDataSaver
{
    /// <summary>
    /// Stays null until CreateInstance runs.
    /// </summary>
    public static PlayerDataSaver Instance { get; private set; }
    private HashSet<ISaveablePlayerData> changedData = new HashSet<ISaveablePlayerData>();

    public delegate void SavingStartedEventHandler(int changedDataCount);
    public event SavingStartedEventHandler SavingStarted = null;

    public static void CreateInstance()
    {
        if (Instance == null)
        {
            // When no persistent object exists yet, the instance is created without lifecycle
            // hooks, and later calls will not add them because Instance is already set. Saving
            // then happens only through SaveToDisk.
            Instance = new PlayerDataSaver();

            if (Game.PersistentObjectExists())
            {
                PlayerDataSaverEvents events = Game.PersistentObject.AddOrGetComponent<PlayerDataSaverEvents>();
                events.OnApplicationPauseListener += Instance.OnApplicationPause;
                events.OnApplicationFocusListener += Instance.OnApplicationFocus;
                events.OnApplicationQuitListener += Instance.OnApplicationQuit;
            }
        }
    }

    internal void SubmitChangedData(ISaveablePlayerData data, DataChangeImportance importance)
    {
        Player player = data.GetPlayer();
        // Changes belonging to no player, or to a read-only player, are dropped.
        if (player == null || player.readOnly)
            return;

        changedData.Add(data);
    }

    /// <summary>
    /// SavingStarted receives the pending count before anything is written. Each item is serialized
    /// and then saved. A null or empty result is logged and skipped, and a failed disk write is
    /// logged without stopping the other items.
    /// </summary>
    private void Save()
    {
        if (SavingStarted != null)
        {
            int changedDataCount = 0;
            lock (changedData)
            {
                changedDataCount = changedData.Count;
            }

            SavingStarted.Invoke(changedDataCount);
        }
        
        try
        {
            foreach (ISaveablePlayerData data in changedData)
            {
                byte[] serializedData = data.Serialize();
                if (serializedData == null || serializedData.Length == 0)
                {
                    Debug.LogError("Serializing returned nothing " + data.GetType().Name);
                    continue;
                }
                try
                {
                    if (serializedData != null && serializedData.Length != 0)
                    {
                        data.SaveToDisk(serializedData);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        catch (InvalidOperationException)
        {
            // Collection changed, this is pretty much rare event.
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        // The set is cleared in every case, so items that failed or were not reached are not
        // retried until they are submitted again.
        changedData.Clear();
    }

    public void SaveToDisk()
    {
        Save();
    }

    public void OnApplicationPause(bool pauseStatus)
    {
        // Only the move into pause saves; resuming passes false and does nothing.
        if (pauseStatus)
        {
            SaveToDisk();
        }
    }

    public void OnApplicationFocus(bool focusStatus)
    {
        // Saves only when focus is lost.
        if (!focusStatus)
        {
            SaveToDisk();
        }
    }

    public void OnApplicationQuit()
    {
        SaveToDisk();
    }
}
