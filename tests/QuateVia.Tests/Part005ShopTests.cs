// Part 005, treasure, cards and avatar: each job with what the project ships in 005_QuateVia/Resources,
// loaded through the game's own loaders on the engine stand-in.
using System.Linq;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.treasure;
using QuateVia.ui.menus;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    [Collection("Engine")]
    public class Part005ShopTests
    {
        static Player NewCurrentPlayer(int id)
        {
            EngineLoop.Reset();
            GameSettings.LoadSettings(GameID.UnitTestGame);
            var player = new Player(id) { gender = Gender.girl };
            PlayerHandler.CurrentPlayer = player;
            return player;
        }

        static void StepFor(float seconds)
        {
            float end = Time.time + seconds;
            for (int i = 0; i < 10000 && Time.time < end; i++)
                EngineLoop.Step();
        }

        // The shipped chest with its default contents, opened with the seed given: its cards menu, once dealt.
        static TreasureCardsMenu OpenChest(int seed)
        {
            UnityEngine.Random.InitState(seed);
            ((GameObject)Object.Instantiate(Resources.Load("TreasureChest"))).GetComponent<TreasureChest>().GiveCards();
            StepFor(2.2f);
            return MenuManager.Instance.GetTopmostMenu().GetComponent<TreasureCardsMenu>();
        }

        [Fact]
        public void TreasureChest_WithItsDefaultContents_DealsTheMoneyCard_ShowsCloseOnlyOnceRevealed_AndStoresIt()
        {
            Player player = NewCurrentPlayer(930001);
            // This seed rolls no item card and then the money card (the 30% roll) for the one card of a default chest.
            TreasureCardsMenu menu = OpenChest(11);
            TreasureCard dealt = menu.cardsHolder.GetComponentsInChildren<TreasureCard>().Single();
            Assert.False(menu.closeButton.gameObject.activeSelf);

            dealt.transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
            Assert.True(menu.closeButton.gameObject.activeSelf);
            menu.closeButton.onClick.Invoke();
            StepFor(2f);
            Assert.Equal(new[] { 900802926 }, player.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory).GetCardList().Select(c => c.prefabID));
            Assert.False(MenuManager.Instance.InMenus());

            // Used from the inventory, the money bag gives its coins and leaves the inventory.
            int coins = player.progress.CoinCount;
            Assert.True(CardsMap.Instance.GetCard(900802926).Use());
            Assert.True(player.progress.CoinCount > coins);
            Assert.Empty(player.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory).GetCardList());
        }

        [Fact]
        public void StickerCardOfAChest_PutsItsStickerInTheBook_ProphecyCardFromTheInGamePanel_LastsItsTrials()
        {
            Player player = NewCurrentPlayer(930003);
            // This seed rolls no item card, no money card and then a sticker for the chest's one card.
            OpenChest(0).cardsHolder.GetComponentInChildren<TreasureCard>().transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
            Assert.Equal(new[] { 1437829461 }, player.progress.GetSetting<StickerBook>(ProgressID.stickerBook).PendingStickers);

            // The wisp card in a level: the level's card panel offers it, and used, its wisp loses a
            // star each trial until the card ends after the third.
            GameLevel level = Part005IngameTests.BootWithLevel(Part005IngameTests.TrialScene<ClassicGame>(SceneName.TrialScene_Classic),
                "#Letters:a_o_e\ntemplate: ClassicGame-Grouped\ncontent:\na | e u\no | e u\ne | a o\na | e u\n", "Letters:a_o_e");
            var scene = UnityEngine.SceneManagement.SceneManager.sceneBuilder;
            // The scene's card lists, serialized empty.
            UnityEngine.SceneManagement.SceneManager.sceneBuilder = s => { scene(s); var game = Object.FindObjectOfType<ClassicGame>(); if (game != null) game.levelCards = new BaseTrialGame.LevelCards { blacklistedCardIDs = new(), whitelistedCardIDs = new() }; };
            TreasureCard.AddCardToPlayerProfile(CardsMap.Instance.GetCard(1694072301));
            CardIconHolder holder = null;
            var stars = new System.Collections.Generic.List<int>();
            Part005IngameTests.PlayLevel<ClassicGame>(level, SceneName.TrialScene_Classic, game =>
            {
                if (holder == null)
                {
                    holder = Object.FindObjectOfType<CardHolderPanel>().GetComponentInChildren<CardIconHolder>();
                    holder.GetComponent<Button>().onClick.Invoke();
                }
                var wisp = GameObject.Find("WispFromCard")?.GetComponent<Wisp>();
                if (wisp != null && (stars.Count == 0 || stars[^1] != wisp.ActiveStars))
                    stars.Add(wisp.ActiveStars);
                return game.trialItemFactory.activeTrialObjects.FirstOrDefault(o => o.Item != null && o.Item.isTarget && o.gameObject.IsClickable());
            });
            Assert.Equal(new[] { 3, 2, 1, 0 }, stars);
            Assert.True(holder.IsUsed);
            Assert.Empty(PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory).GetCardList());
        }

        [Theory]
        [InlineData(BaseAvatar.AvatarModelType.LegacyAvatar)]
        [InlineData(BaseAvatar.AvatarModelType.NewAvatar)]
        public void PlayerAvatar_IsBuiltFromTheShippedModel_AndWearsTheCapOfItsCard(BaseAvatar.AvatarModelType model)
        {
            Player player = NewCurrentPlayer(930002);
            GameSettings.playerCreation.avatarModel = model;
            // The player's avatar as a scene holds it: tagged Player, its list of items to wear saved empty.
            var avatarObject = new GameObject("avatar") { tag = "Player" };
            avatarObject.SetActive(false);
            var avatar = avatarObject.AddComponent<PlayerAvatar>();
            avatar.itemsToWear = new System.Collections.Generic.List<GameObject>();
            avatarObject.SetActive(true);
            EngineLoop.Step();
            Assert.Equal(model, avatar.IsNewAvatarModel ? BaseAvatar.AvatarModelType.NewAvatar : BaseAvatar.AvatarModelType.LegacyAvatar);
            Assert.Same(avatar.transform, avatar.ModelInstance.transform.parent);
            Assert.True(avatar.GetHeadModel().activeSelf);

            Card cap = CardsMap.Instance.GetCard(742095318);
            TreasureCard.AddCardToPlayerProfile(cap);
            Assert.True(cap.Use());
            WearableItem worn = avatar.GetEquippedVisibleItem(AvatarSlot.hat);
            Assert.Equal(1520347781, worn.prefabID);
            Assert.Equal(model == BaseAvatar.AvatarModelType.NewAvatar ? "head" : "Head", worn.transform.parent.name);
            Assert.Contains(1520347781, player.avatarSettings.GetEquippedItems());
        }
    }
}
