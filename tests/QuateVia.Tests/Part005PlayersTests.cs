// Part 005, players, avatar, pets, shop and menus: each job through the game's own code on the engine
// stand-in.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.pets;
using QuateVia.player;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    [Collection("Engine")]
    public class Part005PlayersTests
    {
        static Part005PlayersTests()
        {
            if (Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA") == null)
                Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", Path.Combine(Path.GetTempPath(), "quatevia-tests-" + Environment.ProcessId));
        }

        static int nextPlayerID = 910000;

        // A fresh player of the unit test edition, made the current one.
        static Player NewCurrentPlayer()
        {
            EngineLoop.Reset();
            GameSettings.LoadSettings(GameID.UnitTestGame);
            var player = new Player(nextPlayerID++);
            PlayerHandler.CurrentPlayer = player;
            return player;
        }

        static void Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

        [Fact]
        public void PetCard_MakesItsPetTheCurrentOne_AndTheChoiceIsSaved()
        {
            Player player = NewCurrentPlayer();
            var cardObject = new GameObject("DogCard");
            var card = cardObject.AddComponent<Card>();
            card.prefabID = 4711;
            var pet = cardObject.AddComponent<PetCardBehaviour>();
            pet.petAsset = new PetAssetField();
            typeof(PetAssetField).GetField("_petAssetID", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(pet.petAsset, 12);

            var inventory = player.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
            inventory.AddCard(card);
            player.progress.SetSetting(ProgressID.playerInventory, inventory, DataChangeImportance.Normal);

            Assert.True(card.Use());
            Assert.Equal(4711, PlayerPets.CurrentPlayerPetID);
            Assert.Equal(12, PlayerPets.CurrentPlayerPetAssetID);
            // A pet card is permanent: using it keeps it in the inventory.
            Assert.Contains(player.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory).GetCardList(), c => c.prefabID == 4711);

            player.SaveLocalData();
            var reloaded = new Player(player.playerID);
            reloaded.LoadLocalPlayerProgress();
            Assert.Equal(4711, reloaded.progress.GetSetting<int>(ProgressID.PlayerCurrentPetID));
            Assert.Equal(12, reloaded.progress.GetSetting<int>(ProgressID.PlayerCurrentPetAssetID));

            // Using the card of the current pet puts the pet away.
            Assert.True(card.Use());
            Assert.Equal(0, PlayerPets.CurrentPlayerPetID);
        }

        [Fact]
        public void AvatarColoursAndItems_AreKeptInTheSavedAvatarSettings()
        {
            Player player = NewCurrentPlayer();
            var avatarObject = new GameObject("avatar");
            avatarObject.SetActive(false);
            var avatar = avatarObject.AddComponent<PlayerAvatar>();
            avatar.playerAvatarSettings = player.avatarSettings;
            var hat = new GameObject("hat").AddComponent<WearableItem>();
            hat.prefabID = 301;
            var shirt = new GameObject("shirt").AddComponent<WearableItem>();
            shirt.prefabID = 302;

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
            Assert.Equal(0.8f, skin.r, 2);
            Assert.Equal(0.4f, skin.b, 2);
        }

        [Fact]
        public void ParentalGate_AcceptsTheNextNumber_AndRefusesAnyOther()
        {
            NewCurrentPlayer();
            var gateObject = new GameObject("ParentalGate");
            gateObject.SetActive(false);
            var gate = gateObject.AddComponent<ParentalGate>();
            gate.inputField = new GameObject("answer").AddComponent<TMP_InputField>();
            gate.question = new GameObject("question").AddComponent<TextMeshProUGUI>();
            gateObject.SetActive(true);

            foreach (bool answerRight in new[] { true, false })
            {
                bool? result = null;
                typeof(ParentalGate).GetField("listener", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(gate, (BoolDelegate)(ok => result = ok));
                Call(gate, "OnShowMenu");
                int[] shown = gate.question.text.TrimEnd('-').Split('-').Select(int.Parse).ToArray();
                Assert.Equal(new[] { shown[0], shown[0] + 2, shown[0] + 4 }, shown);

                gate.inputField.text = (shown[2] + (answerRight ? 2 : 3)).ToString();
                gate.ApplyText();
                Assert.Equal(answerRight, result);
            }
        }
    }
}
