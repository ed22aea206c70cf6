// Part 005, players, avatar, pets, shop and menus: each job through the game's own code on the engine
// stand-in.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using QuateVia.avatar;
using QuateVia.connection;
using QuateVia.avatar.customization;
using QuateVia.avatar.items;
using QuateVia.files;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.pets;
using QuateVia.Protobuf.Logging;
using QuateVia.sound;
using QuateVia.statistics;
using QuateVia.player;
using QuateVia.playercreation;
using QuateVia.playerselector;
using QuateVia.user;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// Tests that drive player features of the game through its real components: pet cards, avatar
    /// saving, the parental gate, text and sound dialogs, the pause menu, build expiry, the player
    /// selector's PIN and house codes, console deletion, player creation, the shop, stream
    /// statistics and server-side player groups. Each test builds only the GameObjects and fields a
    /// component reads, often filling private members or calling private methods through
    /// reflection, then steps the engine loop and checks saved data, menus and the current player.
    /// Most tests start from NewCurrentPlayer, which draws an unused ID from one shared static
    /// counter. The xUnit "Engine" collection runs these tests one at a time alongside the other
    /// classes in that collection.
    /// </summary>
    [Collection("Engine")]
    public class Part005PlayersTests
    {
        /// <summary>
        /// Each NewCurrentPlayer call takes the next value, so every player made by these helpers
        /// in one run has its own ID, starting at 910000.
        /// </summary>
        static int nextPlayerID = 910000;

        // A fresh player of the unit test edition, made the current one.
        static Player NewCurrentPlayer()
        {
            // The order matters: the loop is reset first, then the unit-test game's settings are
            // loaded, and only then is the player built, so it is made under those settings.
            EngineLoop.Reset();
            GameSettings.LoadSettings(GameID.UnitTestGame);
            var player = new Player(nextPlayerID++);
            PlayerHandler.CurrentPlayer = player;
            return player;
        }

        /// <summary>
        /// Finds a public or non-public instance method by name on the runtime type. A missing name
        /// leaves GetMethod null and Invoke then throws; an overloaded name throws
        /// AmbiguousMatchException; an exception inside the method comes back wrapped in
        /// TargetInvocationException.
        /// </summary>
        static void Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

        /// <summary>
        /// Internal so other test classes in the assembly can use it. Private fields declared on a
        /// base class are not found by this lookup, and setting a missing field fails on the null
        /// FieldInfo.
        /// </summary>
        internal static void SetField(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

        static void StepFor(float seconds)
        {
            // Example: with Time.time at 3.0 and 1.5 seconds asked for, steps run until the clock
            // passes 4.5.
            float end = Time.time + seconds;
            // The 10000-step cap ends the loop even if Time.time never reaches the end.
            for (int i = 0; i < 10000 && Time.time < end; i++)
                EngineLoop.Step();
        }

        // Records the modules the game is asked to open.
        sealed class ModuleGame : Game
        {
            /// <summary>
            /// Module requests in the order they were made, so a test can check both which modules
            /// were asked for and how many.
            /// </summary>
            public readonly System.Collections.Generic.List<SceneName> opened = new System.Collections.Generic.List<SceneName>();
            /// <summary>
            /// Only records the request and loads nothing; force is ignored.
            /// </summary>
            public override void ActivateModule(SceneName moduleType, bool force = false) { opened.Add(moduleType); }
            /// <summary>
            /// Unity runs Awake as soon as this component is added to an active object, so creating
            /// a ModuleGame makes it the game instance at once, with its error log attached.
            /// </summary>
            void Awake() { _instance = this; errorLogger = gameObject.AddComponent<ErrorLog>(); }
        }

        /// <summary>
        /// Makes a named child of parent and adds T to it. SetParent with false keeps the child's
        /// local position. With RectTransform as T, Unity replaces the child's plain Transform.
        /// </summary>
        static T With<T>(GameObject parent, string name) where T : Component
        {
            var o = new GameObject(name);
            o.transform.SetParent(parent.transform, false);
            return o.AddComponent<T>();
        }

        /// <summary>
        /// A pet card, once in the inventory, sets the current pet from its own prefab ID and its
        /// pet asset; the choice survives a save and reload, and a second use clears it.
        /// </summary>
        [Fact]
        public void PetCard_MakesItsPetTheCurrentOne_AndTheChoiceIsSaved()
        {
            Player player = NewCurrentPlayer();
            var cardObject = new GameObject("DogCard");
            var card = cardObject.AddComponent<Card>();
            card.prefabID = 4711;
            var pet = cardObject.AddComponent<PetCardBehaviour>();
            pet.petAsset = new PetAssetField();
            // The asset ID sits in a private field, so it is written by reflection; 12 is the
            // value the asserts expect back.
            typeof(PetAssetField).GetField("_petAssetID", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(pet.petAsset, 12);

            // GetSetting hands back a new inventory when none is stored yet; the card is added and
            // the inventory is written back before the card is used.
            var inventory = player.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
            inventory.AddCard(card);
            player.progress.SetSetting(ProgressID.playerInventory, inventory, DataChangeImportance.Normal);

            // The pet ID 4711 comes from the card's prefabID and the asset ID 12 from its pet
            // asset field.
            Assert.True(card.Use());
            Assert.Equal(4711, PlayerPets.CurrentPlayerPetID);
            Assert.Equal(12, PlayerPets.CurrentPlayerPetAssetID);
            // A pet card is permanent: using it keeps it in the inventory.
            Assert.Contains(player.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory).GetCardList(), c => c.prefabID == 4711);

            // A new Player with the same ID that loads the local progress shows the choice reached
            // the saved file, not only the object in memory.
            player.SaveLocalData();
            var reloaded = new Player(player.playerID);
            reloaded.LoadLocalPlayerProgress();
            Assert.Equal(4711, reloaded.progress.GetSetting<int>(ProgressID.PlayerCurrentPetID));
            Assert.Equal(12, reloaded.progress.GetSetting<int>(ProgressID.PlayerCurrentPetAssetID));

            // Using the card of the current pet puts the pet away.
            Assert.True(card.Use());
            // Using the card of the pet already current toggles it off, leaving ID 0.
            Assert.Equal(0, PlayerPets.CurrentPlayerPetID);
        }

        /// <summary>
        /// Equipping, unequipping and colours set on the player's avatar settings all appear in the
        /// file that LoadFromFile reads back.
        /// </summary>
        [Fact]
        public void AvatarColoursAndItems_AreKeptInTheSavedAvatarSettings()
        {
            Player player = NewCurrentPlayer();
            var avatarObject = new GameObject("avatar");
            // Inactive before the component is added, so PlayerAvatar's Awake does not run.
            avatarObject.SetActive(false);
            var avatar = avatarObject.AddComponent<PlayerAvatar>();
            // The avatar shares the player's settings object, so equip calls change what
            // SaveLocalData writes.
            avatar.playerAvatarSettings = player.avatarSettings;
            var hat = new GameObject("hat").AddComponent<WearableItem>();
            hat.prefabID = 301;
            var shirt = new GameObject("shirt").AddComponent<WearableItem>();
            shirt.prefabID = 302;

            // Hat, shirt, hat again, then shirt removed: the saved list is only 301, so a second
            // equip of the same item does not add it twice and false takes the shirt off.
            avatar.EquipItem(hat, true);
            avatar.EquipItem(shirt, true);
            avatar.EquipItem(hat, true);
            avatar.EquipItem(shirt, false);
            player.avatarSettings.HairColorPrefabID = 21;
            player.avatarSettings.HatColorPrefabID = 22;
            player.avatarSettings.SkinColor = new Color(0.8f, 0.6f, 0.4f, 1f);
            player.SaveLocalData();

            PlayerAvatarSettings saved = PlayerAvatarSettings.LoadFromFile(player.playerID);
            Assert.NotNull(saved);
            Assert.Equal(new[] { 301 }, saved.GetEquippedItems());
            Assert.Equal(21, saved.HairColorPrefabID);
            Assert.Equal(22, saved.HatColorPrefabID);
            Color skin = saved.SkinColor;
            // Colour parts are compared to two decimal places rather than exactly.
            Assert.Equal(0.8f, skin.r, 2);
            Assert.Equal(0.4f, skin.b, 2);
        }

        /// <summary>
        /// The gate shows three numbers that step by two and accepts only the next one; the loop
        /// runs once with the right answer and once with a wrong one.
        /// </summary>
        [Fact]
        public void ParentalGate_AcceptsTheNextNumber_AndRefusesAnyOther()
        {
            NewCurrentPlayer();
            // The gate is enabled in the UI settings before it is asked to show.
            GameSettings.uiSettings.askForParentalGate = true;

            foreach (bool answerRight in new[] { true, false })
            {
                // Nullable so a callback that never fires stays null and fails both the true and
                // the false case.
                bool? result = null;
                ParentalGate.ShowParentalGate(ok => result = ok);
                var gate = MenuManager.Instance.GetTopmostMenu().GetComponent<ParentalGate>();
                // The question reads as numbers joined by dashes with a trailing dash; for example
                // "7-9-11-" trims to "7-9-11" and parses to 7, 9, 11.
                int[] shown = gate.question.text.TrimEnd('-').Split('-').Select(int.Parse).ToArray();
                Assert.Equal(new[] { shown[0], shown[0] + 2, shown[0] + 4 }, shown);

                // For 7, 9, 11 the right answer is 13 (last plus two) and the wrong one is 14
                // (last plus three).
                gate.inputField.text = (shown[2] + (answerRight ? 2 : 3)).ToString();
                Click(gate.transform.Find("Apply").gameObject);
                Assert.Equal(answerRight, result);
            }
        }
        /// <summary>
        /// The event's button defaults to left, which Button.OnPointerClick needs before it invokes
        /// onClick; an inactive or non-interactable button does nothing.
        /// </summary>
        static void Click(GameObject control) => control.GetComponent<Button>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));

        /// <summary>
        /// The dialog's OK button stays disabled until text is typed; clicking it passes the text
        /// to the callback and closes every menu.
        /// </summary>
        [Fact]
        public void TextFieldDialog_HandsTheTypedText_ToItsCaller_WhenOkIsClicked()
        {
            NewCurrentPlayer();
            string given = null;
            // Called by reflection because the method may not be public. The callback turns a
            // cancel into "canceled", so a cancel can't pass for typed text.
            Call(MenuManager.Instance, "ShowTextFieldDialog", "Name", "Your name", (TextFieldDialog.TextFieldDialogResult)((canceled, text) => given = canceled ? "canceled" : text), "");
            var dialog = MenuManager.Instance.GetTopmostMenu().GetComponent<TextFieldDialog>();
            Assert.False(dialog.okButton.interactable);
            dialog.inputField.text = "Aino";
            Assert.True(dialog.okButton.interactable);
            dialog.okButton.onClick.Invoke();
            Assert.Equal("Aino", given);
            // No menu left open shows the dialog closed itself after handing over the text.
            Assert.False(MenuManager.Instance.InMenus());
        }
        /// <summary>
        /// The pause menu's SettingsButton, found under its Buttons child, leads to a SettingsMenu
        /// on top.
        /// </summary>
        [Fact]
        public void PauseMenu_OpensTheSettings_WhenItsSettingsButtonIsClicked()
        {
            NewCurrentPlayer();
            // The game must exist before the pause menu opens; ModuleGame makes itself the
            // instance in Awake.
            new GameObject("game").AddComponent<ModuleGame>();
            new GameObject("menu key").AddComponent<OpenMenu>().PauseMenu();
            GameObject pause = MenuManager.Instance.GetTopmostMenu();
            EngineLoop.Step();
            Click(pause.transform.Find("Buttons/SettingsButton").gameObject);
            Assert.NotNull(MenuManager.Instance.GetTopmostMenu().GetComponent<SettingsMenu>());
        }
        /// <summary>
        /// The expiry check compares the build's age with a limit: a longer limit passes quietly, a
        /// shorter one returns true and shows a "Game expired" message.
        /// </summary>
        [Fact]
        public void ExpiryCheck_RefusesABuildOlderThanItsLimit()
        {
            NewCurrentPlayer();
            // CheckExpiration is private and static, so it is reached by reflection with a null
            // target.
            MethodInfo check = typeof(Ekapeli).GetMethod("CheckExpiration", BindingFlags.Static | BindingFlags.NonPublic);
            double age = (DateTime.Now - VersionInfo.Instance.buildDate).TotalDays;
            Assert.True(age > 0);

            // Example: for an age of 12.3 days the limit is 43 days, longer than the age, so the
            // build has not expired and no menu opens.
            Assert.False((bool)check.Invoke(null, new object[] { TimeSpan.FromDays(Math.Ceiling(age) + 30) }));
            Assert.False(MenuManager.Instance.InMenus());

            // For the same 12.3 days the limit is 11 days, shorter than the age, so the check
            // reports expiry and opens the message dialog.
            Assert.True((bool)check.Invoke(null, new object[] { TimeSpan.FromDays(Math.Floor(age) - 1) }));
            Assert.Equal("Game expired", MenuManager.Instance.GetTopmostMenu().GetComponent<MessageDialogUI>().title.text);
        }
        /// <summary>
        /// Two saved players are picked in the selector: one with a PIN, one with a house code,
        /// checking a wrong PIN is refused and both right codes select the player read from disk.
        /// </summary>
        [Fact]
        public void PlayerSelector_AsksForThePin_RefusesAWrongOne_AndSelectsTheSavedPlayerWithTheRightOne()
        {
            NewCurrentPlayer();
            new GameObject("game").AddComponent<ModuleGame>();
            ResourceList.ForceInit();
            // The pass code is a kind prefix, an underscore and the code: "1_" pairs with the
            // digit PIN 3141 picked on the grid, "2_" with the house code below.
            var saved = new Player(PlayerHandler.GetUniqueTempPlayerID()) { playerName = "Aino", passCode = "1_3141" };
            PlayerHandler.SavePlayerToDisk(saved);
            // The house pass code: the side bar item in each of the six rooms (0 for none).
            var housed = new Player(PlayerHandler.GetUniqueTempPlayerID()) { playerName = "Eino", passCode = "2_300100" };
            PlayerHandler.SavePlayerToDisk(housed);
            // With the cache cleared, selecting a player has to read it from its saved file, which
            // the NotSame check below relies on.
            PlayerHandler.ClearLoadedPlayerCache();
            // A player not yet registered on a server is a local one (its ID is below zero).
            Assert.Contains(saved.playerID, PlayerHandler.GetAllLocalPlayerIDs());

            var selectorObject = new GameObject("PlayerSelector");
            // Kept inactive, so the selector's Unity messages don't run; the fields it reads are
            // filled by reflection.
            selectorObject.SetActive(false);
            var selector = selectorObject.AddComponent<PlayerSelector>();
            foreach (string panel in new[] { "playerGroupPanel", "loggedUserPanel", "searchField", "loadingIcon" })
                SetField(selector, panel, new GameObject(panel));
            SetField(selector, "cancelPlayerSelectionButton", new GameObject("cancel").AddComponent<RectTransform>());
            var status = new GameObject("server").AddComponent<ServerAnimation>();
            status.icon = status.gameObject.AddComponent<Image>();
            SetField(selector, "serverAnimation", status);
            // A root ButtonsPanel with a newPlayer button child is added to the scene for the
            // selector.
            With<Button>(new GameObject("ButtonsPanel"), "newPlayer");
            // Builds a list row for the player, passes it to the private PlayerSelected and
            // returns the code menu that opens on top.
            Transform Select(Player listed)
            {
                var row = new GameObject(listed.playerName).AddComponent<RectTransform>().gameObject.AddComponent<SelectablePlayer>();
                row.gameObject.AddComponent<Button>();
                row.PlayerData = listed;
                row.playerSelector = selector;
                Call(selector, "PlayerSelected", row, false);
                return MenuManager.Instance.GetTopmostMenu().transform;
            }
            Player before = PlayerHandler.CurrentPlayer;

            // The PIN is hidden as it is picked on the grid.
            void Pick(Transform pin, string code)
            {
                // A trailing "D" stands for Done: "3141" clicks Grid/3, Grid/1, Grid/4, Grid/1,
                // then Done.
                foreach (char n in code + "D")
                    Click(pin.Find(n == 'D' ? "Done" : "Grid/" + n).gameObject);
            }
            Pick(Select(saved), "2718");
            // Unity names an instantiated prefab with "(Clone)" added, so the topmost menu is the
            // error dialog, and the current player stays as before.
            Assert.Equal(MenuManager.ERROR_DIALOG + "(Clone)", MenuManager.Instance.GetTopmostMenu().name);
            Assert.Same(before, PlayerHandler.CurrentPlayer);
            // All menus are closed so the next Select starts from an empty menu stack.
            MenuManager.Instance.CloseAllMenus();

            Pick(Select(saved), "3141");
            // The chosen player is read back from its saved file.
            Assert.NotSame(saved, PlayerHandler.CurrentPlayer);
            Assert.Equal(saved.playerID, PlayerHandler.CurrentPlayer.playerID);
            Assert.Equal("Aino", PlayerHandler.CurrentPlayer.playerName);

            // The house: a click on a side bar item, then on a room, puts the item there; the right code selects the player.
            Transform house = Select(housed);
            // One step after the house menu opens, before its side bar and rooms are clicked.
            EngineLoop.Step();
            foreach (var (item, room) in new[] { (3, 1), (1, 4) })
            {
                Click(house.Find("SideBar").GetChild(item).gameObject);
                house.Find("Rooms/" + room).GetComponent<HouseRoomRegion>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
            }
            // The player is not chosen at the last click; 1.5 seconds of engine time pass before
            // the name is checked.
            StepFor(1.5f);
            Assert.Equal("Eino", PlayerHandler.CurrentPlayer.playerName);
        }
        /// <summary>
        /// From the Player Manager's exit the selector scene loads; there the console's
        /// deletePlayer removes a player who has played, and testPlayer, once confirmed, loads the
        /// default level selector.
        /// </summary>
        [Fact]
        public void PlayerManagerExit_ReturnsToTheSelector_WhoseConsoleDeletesAPlayerWhoHasPlayed_AndStartsTheTestPlayer()
        {
            // The selector's scene in its plainest form: its selector (still loading its players) on the scene's controller.
            Part005IngameTests.BootWithLevel(scene =>
            {
                // Every loaded scene gets an initializer named after it; only the selector scene
                // also gets its controller.
                new GameObject(scene.name).AddComponent<EkapeliInitializer>();
                if (scene.name != SceneName.PlayerSelector.ToString())
                    return;
                var controller = new GameObject("PlayerSelector") { tag = "GameController" };
                // Inactive while the selector is added, so its Awake waits until eulaScreen is set
                // and the object is activated.
                controller.SetActive(false);
                var selector = controller.AddComponent<PlayerSelector>();
                SetField(selector, "eulaScreen", new GameObject("eula"));
                // Disabled before activation: Unity still runs Awake, but not Start or Update.
                selector.enabled = false;
                controller.SetActive(true);
            }, "", null);
            // A player of the group, saved, who has played: its session's log saved in its folder.
            UserHandler.CreateInstance(); // the users of this data folder, as the start reads them
            // The current player is added to the current user's group and saved, so both its
            // folder and its group entry exist for deletion.
            Player played = PlayerHandler.CurrentPlayer;
            UserHandler.Instance.CurrentUser.CurrentGroup.AddPlayer(played);
            PlayerHandler.SavePlayerToDisk(played);
            // A session log with one started and ended scene is saved under the player's ID, so
            // the player counts as having played.
            QuateVia.game.Logging.GameLog session = QuateVia.game.Logging.GameLog.StartLog(QuateVia.game.Logging.GameLogType.Session, GameID.Ekapeli_NEWADVENT, 0, played.playerID, null);
            session.StartScene("MapLevelSelection");
            session.EndScene();
            session.EndLog();
            // Taken before deletion so the folder's path is still at hand for the check after it.
            DirectoryInfo playerDir = DataStorage.Instance.GetPlayerDir(played.playerID);

            // Leaving the Player Manager opens the selector.
            Click(MenuManager.Instance.SwitchMenu(MenuManager.PLAYERMANAGER_EXIT_MENU).transform.Find("Exit").gameObject);
            ServerTests.StepUntil(() => GameModule.FindModule<PlayerSelector>() != null);

            // There the console deletes the player in one go: its folder and its place in the group.
            var console = new Graphogame.debug.ConsoleCommands(null);
            // The reply starts with "Deleted player" and the ID; the asserts after it show the
            // player's folder and its group entry both gone.
            Assert.StartsWith("Deleted player " + played.playerID, console.ParseCommand("deletePlayer " + played.playerID));
            Assert.False(Directory.Exists(playerDir.FullName));
            Assert.False(UserHandler.Instance.CurrentUser.CurrentGroup.ContainsPlayerID(played.playerID));

            // And starts the test player, once confirmed, on the level selector.
            Assert.Equal("Playing with test player", console.ParseCommand("testPlayer"));
            // testPlayer only asks; nothing changes until the confirm dialog on top is accepted.
            MenuManager.Instance.GetTopmostMenu().GetComponent<ConfirmDialog>().Accept();
            Assert.True(PlayerHandler.IsTestPlayerSelected);
            // Steps until the active scene's name equals the default level selector type's name.
            ServerTests.StepUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == QuateVia.levelselector.BaseLevelSelector.DefaultLevelSelectorType.ToString());
        }
        /// <summary>
        /// The avatar form's CreatePlayer takes the player left by the earlier form, saves it with
        /// its avatar, registers it in the current group and opens the player creation scene.
        /// </summary>
        [Fact]
        public void NewPlayer_FromTheCreationForms_IsRegisteredInTheGroupAndSaved()
        {
            NewCurrentPlayer();
            Loom.Initialize();
            var game = new GameObject("game").AddComponent<ModuleGame>();
            // What the name and gender form leaves for the avatar form: an unsaved player.
            var created = new Player(PlayerHandler.GetUniqueTempPlayerID()) { playerName = "Eino", gender = Gender.girl, readOnly = true };
            created.avatarSettings.Gender = Gender.girl;
            created.avatarSettings.HairColorPrefabID = 31;
            // The form reads the player from this static, and the cleared group selection leaves
            // no extra groups chosen.
            BasePlayerCreationForm.newPlayer = created;
            BasePlayerCreationForm.SelectedGroupsForNewPlayer.Clear();
            var formObject = new GameObject("AvatarCreation");
            formObject.SetActive(false);
            var avatarForm = formObject.AddComponent<PlayerAvatarCustomization>();

            // CreatePlayer is not public, so it is called by reflection; up to ten steps follow
            // until a module has been asked for.
            Call(avatarForm, "CreatePlayer");
            for (int i = 0; i < 10 && game.opened.Count == 0; i++)
                EngineLoop.Step();

            // Exactly one module, the player creation scene, was asked for, and the static new
            // player is cleared.
            Assert.Equal(new[] { SceneName.PlayerCreationScene }, game.opened);
            Assert.Null(BasePlayerCreationForm.newPlayer);
            Assert.False(created.readOnly);
            Assert.True(UserHandler.Instance.CurrentUser.CurrentGroup.ContainsPlayerID(created.playerID));
            Assert.Contains(created.playerID, PlayerHandler.GetAllLocalPlayerIDs());
            PlayerAvatarSettings saved = PlayerAvatarSettings.LoadFromFile(created.playerID);
            Assert.Equal(Gender.girl, saved.Gender);
            Assert.Equal(31, saved.HairColorPrefabID);
        }
        /// <summary>
        /// With 50 coins a 30-coin card is bought, leaving 20; a 40-coin card is then refused and
        /// the coins and inventory stay as they were.
        /// </summary>
        [Fact]
        public void Shop_SellsACardForItsPrice_AndRefusesOneThatCostsMoreThanTheCoins()
        {
            Player player = NewCurrentPlayer();
            // Starts the fresh player at 50 coins, the count the later asserts are based on.
            player.progress.ChangeCoinCount(50);

            // Builds a shop tile with a button, a price tag whose private field is set by
            // reflection, and a card of the given ID and price.
            ShopCard Tile(int id, int price)
            {
                var tile = new GameObject("tile" + id).AddComponent<ShopCard>();
                tile.button = With<Button>(tile.gameObject, "button");
                var tag = With<PriceTag>(tile.gameObject, "price");
                tag.priceText = With<TextMeshProUGUI>(tag.gameObject, "text");
                SetField(tile, "priceTag", tag);
                var card = new GameObject("card" + id).AddComponent<Card>();
                card.prefabID = id;
                tile.Card = card;
                tile.Price = price;
                return tile;
            }
            ShopCard kite = Tile(6001, 30), boat = Tile(6002, 40);

            var shopObject = new GameObject("ShopScreen");
            shopObject.SetActive(false);
            shopObject.AddComponent<AudioSource>();
            var shop = shopObject.AddComponent<ShopScreen>();
            shop.cardSelector = With<ShowCardSelector>(shopObject, "selector");
            var contents = With<ShopContents>(shopObject, "contents");
            // Handing the shop its tile list lets a purchase update the price tags of every tile,
            // not only the bought one.
            typeof(ShopContents).GetProperty("currentCards").SetValue(contents, new System.Collections.Generic.List<ShopCard> { kite, boat });
            shop.cardSelector.ShopCards = contents;

            Call(shop, "CardInstaBuy", kite);
            // 50 minus 30 leaves 20, and the boat's 40 is now more than the coins left.
            Assert.Equal(20, player.progress.CoinCount);
            // The price tags follow the coins left.
            Assert.True(boat.TooExpensive);

            // The refused buy leaves 20 coins and only card 6001 in the inventory.
            Call(shop, "CardInstaBuy", boat);
            Assert.Equal(20, player.progress.CoinCount);
            var owned = player.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory).GetCardList();
            Assert.Equal(new[] { 6001 }, owned.Select(c => c.prefabID).ToArray());
        }
        /// <summary>
        /// From mini logs and play records of two levels the screen shows play counts, the latest
        /// try's time and percentage per level, and shown counts and percentages per item.
        /// </summary>
        [Fact]
        public void StreamStats_ComputesEachLevelAndItemFromTheMiniLogs()
        {
            Player player = NewCurrentPlayer();
            var stream = new GameLevelStream("letters");
            foreach (string name in new[] { "a", "b" })
                stream.streamLevels.Add(new GameLevel { settings = new LevelSettings(), FullName = "letters:" + name });
            // Writes one play: a mini log with its trials, one added play time and the level's
            // correct and wrong counts.
            void Played(string level, long start, float seconds, params (string target, bool ok)[] trials)
            {
                var log = new ProtoMiniLog { levelName = level, startDate = start, levelTime = seconds };
                foreach (var (target, ok) in trials)
                    log.trials.Add(new ProtoMiniLogTrial { target = target, answerWasCorrect = ok });
                player.MiniLogs.SaveMiniLog(log);
                player.playedLevels.AddTimes(level, 1, 0);
                player.playedLevels.LevelPlayed(level, (short)trials.Count(t => t.ok), (short)trials.Count(t => !t.ok), start);
            }
            // Level a is played twice, at starts 1000 and 2000; level b once, at 3000.
            Played("letters:a", 1000, 65f, ("s", true), ("a", false), ("s", true), ("a", true));
            Played("letters:a", 2000, 125.4f, ("s", true), ("a", true), ("s", false), ("a", true));
            Played("letters:b", 3000, 30f, ("s", false), ("i", true));

            // The rows the screen's prefabs give: a level row with its try graph, an item row.
            var levelRow = new GameObject("LevelRow", typeof(RectTransform));
            levelRow.SetActive(false);
            var levelStats = levelRow.AddComponent<LevelStats>();
            levelRow.AddComponent<Image>();
            levelStats.levelName = With<TextMeshProUGUI>(levelRow, "name");
            levelStats.timesPlayed = With<TextMeshProUGUI>(levelRow, "times");
            levelStats.levelTime = With<TextMeshProUGUI>(levelRow, "time");
            levelStats.levelPercentage = With<TextMeshProUGUI>(levelRow, "percentage");
            var graph = With<LevelGraph>(levelRow, "graph");
            graph.levelStats = levelStats;
            graph.graphPointPrefab = new GameObject("point", typeof(RectTransform));
            graph.graphPointsHolder = With<RectTransform>(graph.gameObject, "points");
            graph.lineRenderer = With<UILineRenderer>(graph.gameObject, "line");
            graph.slider = With<Slider>(graph.gameObject, "slider");
            // tryNum is a private field, so it is set by reflection.
            SetField(graph, "tryNum", With<TextMeshProUGUI>(graph.gameObject, "try"));
            levelStats.graph = graph;
            levelRow.SetActive(true);

            var itemRow = new GameObject("ItemRow", typeof(RectTransform));
            itemRow.SetActive(false);
            var itemStats = itemRow.AddComponent<ItemStats>();
            itemStats.graph = With<RectTransform>(itemRow, "blocks");
            var nameBox = With<Image>(itemRow, "nameBox");
            itemStats.itemNameObj = With<TextMeshProUGUI>(nameBox.gameObject, "name");
            itemStats.timesShownObj = With<TextMeshProUGUI>(itemRow, "times");
            itemStats.correctPercentageObj = With<TextMeshProUGUI>(itemRow, "percentage");
            itemRow.SetActive(true);

            var screen = new GameObject("StreamStats").AddComponent<StreamStats>();
            screen.levelRowPrefab = levelRow;
            screen.itemRowPrefab = itemRow;
            screen.levelStatsHolder = With<RectTransform>(screen.gameObject, "levels");
            screen.itemStatsHolder = With<RectTransform>(screen.gameObject, "items");
            screen.percentageGradient = new Gradient();
            With<Scrollbar>(screen.gameObject, "scroll");

            screen.SetStream(stream);

            LevelStats[] levels = screen.levelStatsHolder.GetComponentsInChildren<LevelStats>();
            Assert.Equal(2, levels.Length);
            Assert.Equal("a", levels[0].levelName.text);
            // Level a has two plays, shown as "x2".
            Assert.Equal("x2", levels[0].timesPlayed.text);
            // The latest try is shown: its time from the mini log, its percentage from the result.
            Assert.Equal("2m 5s", levels[0].levelTime.text);
            Assert.Equal("75%", levels[0].levelPercentage.text);
            // Level b took 30 s and had 1 of 2 trials correct, giving 50%.
            Assert.Equal("0m 30s", levels[1].levelTime.text);
            Assert.Equal("50%", levels[1].levelPercentage.text);

            var items = screen.itemStatsHolder.GetComponentsInChildren<ItemStats>().ToDictionary(i => i.itemNameObj.text);
            Assert.Equal(new[] { "a", "i", "s" }, items.Keys.OrderBy(k => k).ToArray());
            // "s" was shown 2 + 2 + 1 = 5 times with 2 + 1 + 0 = 3 correct, 60%; "a" had 1 + 2
            // correct of 4, 75%; "i" had 1 of 1, 100%.
            Assert.Equal("x5", items["s"].timesShownObj.text);
            Assert.Equal("60%", items["s"].correctPercentageObj.text);
            Assert.Equal("75%", items["a"].correctPercentageObj.text);
            Assert.Equal("100%", items["i"].correctPercentageObj.text);
        }
        /// <summary>
        /// The sound menu's sliders reach the local settings and settings.ini on leaving the menu,
        /// and the music mixer's gain follows the new volume.
        /// </summary>
        [Fact]
        public void SoundMenu_StoresTheVolumesInTheSettings_AndTheEnginesTakeThem()
        {
            NewCurrentPlayer();
            // The game makes its settings manager once, after the settings; an earlier test's may keep another data folder.
            typeof(LocalSettingsManager).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            new GameObject("game").AddComponent<ModuleGame>();
            var menu = MenuManager.Instance.SwitchMenu(MenuManager.SOUND_MENU).GetComponent<SoundMenu>();
            // The music control opens at the stored volume, and the music engine is disabled while
            // the menu is open.
            Assert.Equal(LocalSettingsManager.Instance.MusicVolume, menu.music.volume, 3);
            Assert.False(MusicEngine.Instance.enabled); // music waits while the menu is open

            menu.music.slider.value = 0.25f;
            menu.effects.slider.value = 0f;
            // An effects volume of zero turns on its disabled icon.
            Assert.True(menu.effects.disabledIcon.gameObject.activeSelf);
            // Going back closes the menu; after it the music engine is enabled again and the new
            // volumes are stored.
            MenuManager.Instance.BackToPreviousMenu();

            Assert.True(MusicEngine.Instance.enabled);
            Assert.Equal(0.25f, LocalSettingsManager.Instance.MusicVolume, 3);
            Assert.Equal(0f, LocalSettingsManager.Instance.EffectsVolume, 3);
            // The file's default of 1.0 is only used for a missing key, so reading 0.25 and 0.0
            // shows both values were written.
            var saved = new STA.Settings.INIFile(DataStorage.Instance.GetCommonFile("settings.ini"));
            Assert.Equal(0.25, saved.GetValue("VolumeSettings", "musicVolume", 1.0), 3);
            Assert.Equal(0.0, saved.GetValue("VolumeSettings", "effectsVolume", 1.0), 3);
            // The mixer parameter "musicGain" equals VolumeToGain of the stored 0.25.
            Assert.True(MusicEngine.Instance.audioMixer.audioMixer.GetFloat("musicGain", out float gain));
            Assert.Equal(BaseSoundEngine.VolumeToGain(0.25f), gain, 3);
        }
        /// <summary>
        /// Three groups are made through the Player Manager's dialog, one is renamed, and the
        /// renamed one is removed through the server, with each step waiting for the server's
        /// answer.
        /// </summary>
        [Fact]
        public void PlayerGroups_AreCreatedRenamedAndRemoved_OnTheServer()
        {
            // Connects to the test server; the finally block disconnects even when an assert
            // fails.
            ServerTests.Connect(ServerTests.server.Port);
            try
            {
                ServerTests.NewUser();
                ServerTests.FetchGroups(); // the user's own default and archived groups
                PlayerManager manager = Part005RootTests.PlayerManagerScene();
                manager.gameObject.SetActive(true);
                EngineLoop.Step();
                // On the groups tab the list rows stand for groups, and a row's playerName holds
                // the group's name.
                manager.SwitchToGroupsTab();
                PlayerManagerElement[] Cards() => manager.PlayersList.GetComponentsInChildren<PlayerManagerElement>();
                bool Listed(string name) => Cards().Any(card => card.playerName == name);

                // The manager opens the dialog; its name typed and the dialog's button clicked.
                void Submit(string name, string button)
                {
                    GameObject dialog = MenuManager.Instance.GetTopmostMenu();
                    dialog.transform.Find("Name").GetComponent<TMP_InputField>().text = name;
                    EngineLoop.Step(); // the dialog checks the typed name each frame before its button takes a click
                    Click(dialog.transform.Find(button).gameObject);
                }
                // Each group is created only after the previous one is listed and the progress
                // dialog has closed.
                foreach (string name in new[] { "Ants", "Bees", "Bears" })
                {
                    manager.CreateNewPlayerGroup();
                    Submit(name, "Submit");
                    // The shipped progress dialog shows while the server creates the group; its answer closes it.
                    EngineLoop.Step();
                    Assert.True(ProgressDialogUI.progressDialogVisible);
                    Assert.Equal("Creating the group...", UnityEngine.Object.FindObjectOfType<ProgressBarUI>().title.text);
                    ServerTests.StepUntil(() => Listed(name) && !ProgressDialogUI.progressDialogVisible);
                }

                PlayerManagerElement bearsCard = Cards().First(card => card.playerName == "Bears");
                // The group object is kept before the rename, so the later removal targets the
                // renamed group.
                PlayerGroup bears = bearsCard.groupRef;
                bearsCard.selectionToggle.isOn = true;
                // With the row's toggle on, rename acts on the Bears group; the dialog's Rename
                // button sends the new name.
                manager.RenamePlayerGroup();
                Submit("Wolves", "Rename");
                ServerTests.StepUntil(() => Listed("Wolves"));
                Assert.False(Listed("Bears"));
                // The group list offers the default group first, then the user's own groups.
                Assert.Equal(new[] { Language.Get("playerGroups_defaultGroupName"), "Ants", "Bees", "Wolves" }, manager.playerGroupList.groupsDropdown.options.Select(o => o.text));

                GraphoStatusCode? removed = null;
                // Removal goes straight to the server, not through the manager's dialogs; status
                // stays null until the callback gives the result.
                GameServer.Instance.RemovePlayerGroup(bears, (r, g) => removed = r);
                ServerTests.StepUntil(() => removed != null);
                Assert.Equal(GraphoStatusCode.Succeeded, removed);
                // After a successful removal the user's groups no longer include Wolves.
                Assert.DoesNotContain(UserHandler.Instance.CurrentUser.GetAllPlayerGroups(), g => g.groupName == "Wolves");
            }
            finally
            {
                ServerTests.Disconnect();
            }
        }
    }
}
