/*
 * Edits an ordered list of level names for a set of chosen players. Each showing rebuilds the rows
 * from LevelQueue. Adding goes through LevelPickerMenu, whose pick comes back through
 * OnLevelSelected, and every edit sets IsDirty and rebuilds the list. ApplyChanges writes a copy
 * of the queue into each player's progress, or removes the setting when the queue is empty, saves
 * to disk, and queues a server upload when servers are in use. EnsurePlayerDataIsLoaded loads
 * every player's state from the server first, counting replies in static fields, so only one load
 * may run at a time.
 */
using System;
using System.Collections.Generic;
using QuateVia.connection;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
  public class EditLevelQueueMenu : BaseMenu
  {
    [Header("Edit Level Queue Menu")]
    [SerializeField]
    private GameObject queueItemModel;

    [SerializeField]
    private RectTransform queueContents;

    [SerializeField]
    private Transform addLevelButton;

    [Space]
    [SerializeField]
    private LevelIconCollection levelIcons;

    [SerializeField]
    Sprite missingLevelIconSprite;

    [SerializeField]
    Sprite demoLevelIconSprite;

    public List<Player> SelectedPlayers { get; set; }

    public List<string> LevelQueue { get; set; }

    public bool IsDirty { get; set; }

    private void PopulateList(bool scrollToBottom = true)
    {
      //remove level entries
      for (int i = queueContents.childCount - 2; i > 0; i--)
      {
        // Every child except the first and the last is deleted; for example, with 5 children,
        // indices 3, 2 and 1 go. The last child stays the add button because SetAsLastSibling runs
        // after each rebuild. DestroyImmediate lowers childCount at once, so new rows are not
        // mixed with rows still waiting to be destroyed.
        DestroyImmediate(queueContents.GetChild(i).gameObject);
      }

      if (LevelQueue != null && LevelQueue.Count > 0)
      {
        // The model is activated so its clones start active, and it is hidden again after the
        // loop.
        queueItemModel.SetActive(true);

        for (int i = 0; i < LevelQueue.Count; i++)
        {
          string levelString = LevelQueue[i];
          GameLevel level = GameLevels.Instance.GetLevel(levelString, true);

          if (level == null)
          {
            //level not found, remove
            LevelQueue.RemoveAt(i--);
            continue;
          }

          var entry = Instantiate(queueItemModel, queueContents).GetComponent<LevelQueueUIEntry>();
          // For the third entry, the row reads "3. " followed by the stream name and the level
          // name, with the number dimmed.
          entry.levelName.text = String.Format("<alpha=#80><b>{0}.</b><alpha=#ff> {1} : {2}", i + 1, level.StreamName, level.VisibleName);
          entry.levelIcon.sprite = level.GetLevelPicture(levelIcons, missingLevelIconSprite, demoLevelIconSprite);

          // A separate copy of i is made per row, so each button's closure keeps its own index.
          int levelIndex = i;
          // The first row cannot move up and the last cannot move down, so ReorderLevel never
          // steps outside the list.
          entry.upButton.interactable = i > 0;
          entry.downButton.interactable = (i < LevelQueue.Count - 1);
          entry.upButton.onClick.AddListener(() => { ReorderLevel(levelIndex, -1); });
          entry.downButton.onClick.AddListener(() => { ReorderLevel(levelIndex, +1); });
          entry.removeButton.onClick.AddListener(() => { RemoveLevel(levelIndex); });
        }
      }

      queueItemModel.SetActive(false);
      this.addLevelButton.SetAsLastSibling();

      if (scrollToBottom)
      {
        // The scroll is set on the next frame, after layout has placed the new rows; 0 is the
        // bottom of a vertical ScrollRect.
        EventScheduler.Instance.ScheduleNextFrame(() =>
        {
          queueContents.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 0;
        });
      }
    }

    internal override void OnShowMenu()
    {
      PopulateList(true);
    }

    public void AddLevelToQueue()
    {
      MenuManager.Instance.SwitchMenu("LevelPickerMenu", (GameObject menu) =>
      {
        // The picker reports its choice to OnLevelSelected on this menu.
        menu.GetComponent<LevelPickerMenu>().OnLevelSelected = OnLevelSelected;
      });
    }

    private void OnLevelSelected(GameLevel level)
    {
      IsDirty = true;

      if (LevelQueue == null)
      {
        LevelQueue = new List<string>();
      }

      LevelQueue.Add(level.FullName);
      PopulateList(true);
    }

    private void RemoveLevel(int index)
    {
      IsDirty = true;

      LevelQueue.RemoveAt(index);
      // No scrolling here, so the view stays where the user was editing.
      PopulateList(false);
    }

    private void ReorderLevel(int index, int offset)
    {
      IsDirty = true;

      //-1 == move up, +1 == move down
      string temp = LevelQueue[index + offset];
      // Swaps the entry with its neighbour; for example, index 2 with offset -1 swaps entries 1
      // and 2.
      LevelQueue[index + offset] = LevelQueue[index];
      LevelQueue[index] = temp;
      PopulateList(false);
    }

    public void ApplyChanges()
    {
      // Without edits, no player is touched or saved.
      if (!IsDirty)
      {
        BackToPreviousMenu();
        return;
      }

      // SelectedPlayers must be set before changes are applied.
      foreach (var player in SelectedPlayers)
      {
        if (player.progress == null)
        {
          Debug.LogWarning("Player progress should be loaded at this point! Player " + player.playerName + " / " + player.playerID);
          continue;
        }

        if (LevelQueue != null && LevelQueue.Count > 0)
        {
          // Each player gets its own new list, so later edits to LevelQueue do not change the
          // stored setting.
          player.progress.SetSetting(ProgressID.levelQueue, new List<string>(LevelQueue), DataChangeImportance.DoesNotTriggerSaveToServer);
        }
        else
        {
          //empty, delete levelqueue setting
          player.progress.RemoveSetting(ProgressID.levelQueue, DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        player.ChangeGraphoPointsCount(1);
        PlayerHandler.SavePlayerToDisk(player);
        PlayerDataSaver.Instance.SaveToDisk();

        // The upload runs only when servers are enabled and a connection exists; otherwise the
        // change is saved on disk only.
        if (QuateVia.game.GameSettings.onlineSettings.useServers && GameServer.ConnectionAvailable)
        {
          GameServer.Instance.QueueNetworkCall(() =>
          {
            connection.GameServer.Instance.SetGameState(player, PlayerDataSent, false);
          });
        }
      }

      Debug.Log("Updated level queue for " + SelectedPlayers.Count + " players.");
      BackToPreviousMenu();
    }

    internal override void OnLeavingMenus()
    {
      base.OnLeavingMenus();
      // Cleared on leaving, so SelectedPlayers and LevelQueue must be set again before the next
      // visit.
      LevelQueue = null;
      SelectedPlayers = null;
    }


    private static int playersLoaded = 0;
    private static int playersWithErrors = 0;
    public static void EnsurePlayerDataIsLoaded(List<Player> players, BoolDelegate finishedCallback)
    {
      // The counters are static and reset here, so a second call made before the first finishes
      // would mix their counts.
      playersLoaded = playersWithErrors = 0;
      ProgressDialogUI.ShowProgressDialog(Language.Get("loadingPlayers", "Servers"));
      foreach (var player in players)
      {
        PlayerHandler.LoadGameStateFromServer(player, null,
          (bool success) =>
          {
            // The load callback is moved onto the main thread before it touches the counters and
            // the progress dialog.
            Loom.QueueOnMainThread(() =>
            {
              PlayerDataLoaded(players, player, success, finishedCallback);
            });
          });
      }
    }

    private static void PlayerDataLoaded(List<Player> players, Player loadedPlayer, bool success, BoolDelegate finishedCallback)
    {
      playersLoaded++;
      if (!success)
      {
        playersWithErrors++;
        Debug.LogError(" - failed to load player data for " + loadedPlayer.playerName + "/" + loadedPlayer.playerID);
      }

      // Finishes after one reply per player; for example, 3 players with one failure call
      // finishedCallback(false) after the third reply.
      if (playersLoaded >= players.Count)
      {
        ProgressDialogUI.CloseProgressDialog();
        if (finishedCallback != null)
        {
          finishedCallback(playersWithErrors == 0);
        }
      }
    }

    private static void PlayerDataSent(global::QuateVia.connection.GraphoStatusCode result, Player player, int localDataVersion, DateTime localDataTimeStamp, long localGraphoPoints, int serverDataVersion, DateTime serverDataTimeStamp, long serverGraphopoints)
    {
      // Failures are only logged here; nothing is retried.
      if (result != GraphoStatusCode.Success)
      {
        Debug.LogWarning(" - Failed attempt to send data for " + player.playerName + "/" + player.playerID
         + ":\nlocal ver:" + localDataVersion + ", local ts:" + localDataTimeStamp + ", local points:" + localGraphoPoints
         + ", server ver: " + serverDataVersion + ", server ts: " + serverDataTimeStamp + ", server points:" + serverGraphopoints);
       Debug.LogError("Failed to send player data after level queue edit! Result: " + result);
      }
    }
  }
}
