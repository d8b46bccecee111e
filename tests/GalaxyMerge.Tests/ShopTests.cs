/*
 * Drives a game restarted past the tutorial through the shop windows with tapped buttons and
 * cheats, then checks balances on ShopManager, aircraft on AircraftController, profile data and
 * the count of interstitial log lines. Each test builds its own game through Veteran, whose
 * highest level decides which shop rows are unlocked. Buttons repeated in a list are addressed
 * with a 1-based "#n" suffix on the tap command.
 */
using System;
using System.Linq;
using System.Numerics;
using GalaxyMerge.Behaviours;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.View.UI;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace GalaxyMerge.Tests
{
    /// <summary>
    /// Shops and currencies: the aircraft shop, upgrades, time warp, the free upgrade offer, in-app
    /// purchases, the interstitial after the shop and the HUD's gold and gems, then the purchase
    /// guards (too little currency, a locked level, an ad not ready).
    /// </summary>
    public class ShopTests
    {
        /// <summary>A player past the tutorial (100 gold, 10 gems), restarted, with this highest level.</summary>
        private static TestGame Veteran(int highest)
        {
            var game = TestGame.PastTheTutorial();
            // Set after PastTheTutorial's restart, on the loaded profile data, so loading cannot
            // replace it.
            ShopData.Data.HighestAircraftLevel = highest;
            return game;
        }

        /// <summary>
        /// Looked up on each use, so it gives the UpgradesWindow of whichever game is current.
        /// </summary>
        private static UpgradesWindow Shop => Window.Get<UpgradesWindow>();

        /// <summary>
        /// List.Find gives null when no row has that level, so a missing row shows up as a null
        /// reference, not as a failed assertion.
        /// </summary>
        private static AircraftShopItem Row(int level) => Shop.AircraftShopWindowPanel.Items.Find(i => i.Item.Level == level);

        /// <summary>
        /// Counts every matching log line so far; tests read it before and after an action and
        /// compare the two.
        /// </summary>
        private static int Interstitials => Debug.Lines.Count(l => l.Contains("[Ads] interstitial shown"));

        [Fact]
        public void AnUnlockedLevelIsBoughtForGoldAndArrivesInABox()
        {
            var game = Veteran(1);
            game.Run("tap GamePlayWindow/ShopButton", "tap AircraftGoldPurchaseMethod/BuyButton", "wait 0.5");

            // The first level-1 aircraft costs 50 of the 100 gold, and after it the row's gold
            // price rises to 54.
            Assert.Equal(50, ShopManager.Instance.Gold);
            AircraftBehaviour aircraft = Assert.Single(AircraftController.Instance.Aircrafts);
            Assert.Equal(1, aircraft.Level);
            // The bought aircraft arrives boxed: its container stays locked until about four more
            // seconds of game time have passed.
            Assert.True(AircraftController.Instance.Merger.GetContainer(aircraft).Locked);
            Assert.Equal(54, AircraftData.GetCurrentGoldPrice(Row(1).Item));
            Assert.Contains("GamePlayWindow/_creditsText: 50", game.Run("screen"));

            game.Run("wait 4");
            Assert.False(AircraftController.Instance.Merger.GetContainer(aircraft).Locked);
        }

        [Fact]
        public void AnUnlockedLevelNotSoldForGoldIsBoughtForItsGemsAndArrivesInABox()
        {
            // With highest level 3, the gem tap buys a level-2 aircraft.
            var game = Veteran(3);
            game.Run("tap GamePlayWindow/ShopButton", "tap AircraftGemsPurchaseMethod/BuyButton", "wait 0.5");

            // The expected balance comes from the row's own gem price, so the test holds whatever
            // the config sets; gold stays at 100.
            BigInteger gems = 10 - Row(2).Item.GemPrice.GetValue();
            Assert.Equal(gems, ShopManager.Instance.Gems);
            Assert.Equal(100, ShopManager.Instance.Gold);
            AircraftBehaviour aircraft = Assert.Single(AircraftController.Instance.Aircrafts);
            Assert.Equal(2, aircraft.Level);
            Assert.True(AircraftController.Instance.Merger.GetContainer(aircraft).Locked);

            // A second gem tap must change neither the gem balance nor the aircraft count.
            game.Run("tap AircraftGemsPurchaseMethod/BuyButton", "wait 0.5");
            Assert.Equal(gems, ShopManager.Instance.Gems);
            Assert.Single(AircraftController.Instance.Aircrafts);
        }

        [Fact]
        public void AfterTheCooldownTheOfferedAircraftIsFreeForARewardedAd()
        {
            var game = Veteran(2);
            // A last ad watch one minute in the past is enough for the row to count as free, as
            // the next assertion checks.
            ShopData.Data.LastAircraftForAdWatchTime = DateTime.Now.AddMinutes(-1).ToString();
            game.Run("tap GamePlayWindow/ShopButton", "wait 0.5");
            Assert.True(Row(1).CanBuyForFree());

            game.Run("tap AircraftAdPurchaseMethod/BuyButton", "wait 0.5");

            // The ad purchase costs no gold, gives one level-1 aircraft and takes the row out of
            // its free state.
            Assert.Equal(100, ShopManager.Instance.Gold);
            Assert.Equal(1, Assert.Single(AircraftController.Instance.Aircrafts).Level);
            Assert.False(Row(1).CanBuyForFree());
        }

        [Fact]
        public void AnUpgradeOfEachOfTheFiveTypesIsBoughtForGoldAndApplies()
        {
            var game = Veteran(1);
            // AddGold funds one purchase of every upgrade; the upgrades tab lists them.
            game.Run("click CheatsWindow.AddGold", "tap GamePlayWindow/ShopButton", "tap UpgradesWindow/UpgradesTab");
            var items = Shop.UpgradeShopWindowPanel.Items.ToList();
            Assert.Equal(5, items.Select(i => i.Item.UpgradeType).Distinct().Count());

            // n is 1-based to match the #n button suffix, so list entry n-1 is the row whose
            // button is tapped.
            for (int n = 1; n <= items.Count; n++)
            {
                UpgradeShopItem item = items[n - 1];
                BigInteger gold = ShopManager.Instance.Gold, price = UpgradeData.GetCurrentPrice(item.Item);
                game.Run("tap UpgradeGoldPurchaseMethod/BuyButton#" + n);
                Assert.Equal(gold - price, ShopManager.Instance.Gold);
                // An unbought upgrade sits at level -1 (see the guard test below), so one purchase
                // brings it to 0; the price then rises and the multiplier is above zero.
                Assert.Equal(0, UpgradeData.GetUpgradeData(item.Item).Level);
                Assert.True(UpgradeData.GetCurrentPrice(item.Item) > price);
                Assert.True(UpgradeData.GetCurrentMultiplier(item.Item) > 0);
            }

            // With all five bought, GetDPS raises a base of 1000 and GetFireRate returns less than
            // 1 for 1.
            Assert.True(AircraftBehaviour.GetDPS(1000) > 1000);
            Assert.True(AircraftBehaviour.GetFireRate(1f) < 1f);
        }

        [Fact]
        public void ATimewarpCostsItsGemsAndGivesItsHoursOfEarningsAtOnce()
        {
            var game = Veteran(1);
            // Buying from the merge panel and dragging slot 0 to the battle area leaves one active
            // fighter, whose DPS sets the earnings rate; AddGems pays for the warp.
            game.Run("click MergeController.OnBuyClick", "wait 0.5", "drag Slot0 BattleArea", "wait 0.5", "click CheatsWindow.AddGems");
            AircraftBehaviour fighter = Assert.Single(AircraftController.Instance.ActiveAircrafts);
            game.Run("tap GamePlayWindow/TimewarpButton", "wait 0.5");
            // The 12-hour row is found by its Hours; the tap below expects it to be the third
            // button.
            TimewarpShopItem warp = Window.Get<TimewarpShopWindowPanel>().Items.Single(i => i.Item.Hours == 12);
            BigInteger gold = ShopManager.Instance.Gold, gems = ShopManager.Instance.Gems;

            game.Run("tap TimewarpGemsPurchaseMethod/BuyButton#3");

            Assert.Equal(gems - warp.Item.Price, ShopManager.Instance.Gems);
            // The row counts its hours from when it was set up, up to a second or two before.
            BigInteger perSecond = AircraftBehaviour.GetDPS(fighter.Config.DPS.GetValue()).MultiplyByFloat(GlobalConfigManager.Main.OfflineEarningsMultiplier);
            // 12 hours are 43,200 seconds, so the gain must lie between 43,198 and 43,200 seconds'
            // worth of perSecond gold.
            Assert.InRange(ShopManager.Instance.Gold - gold, perSecond * (12 * 3600 - 2), perSecond * 12 * 3600);
        }

        [Fact]
        public void ABoughtAircraftComesWithTheFreeUpgradeOfferAndGemsUpgradeIt()
        {
            var game = Veteran(3);
            // With highest level 3 and gold from the cheat, the gold buy opens the free upgrade
            // offer instead of delivering the aircraft.
            game.Run("click CheatsWindow.AddGold", "tap GamePlayWindow/ShopButton", "tap AircraftGoldPurchaseMethod/BuyButton", "wait 0.5");
            Assert.True(Window.Get<FreeUpgradeWindow>().IsShown);
            Assert.Empty(AircraftController.Instance.Aircrafts);

            game.Run("tap FreeUpgradeWindow/_gemButton", "tap FreeUpgradeWindow/CloseButton", "wait 0.5");
            // Taking the offer costs FreeUpgradeGemPrice of the 10 gems and lifts the level-1
            // aircraft by FreeUpgradeLevelsAmount levels.
            Assert.Equal(10 - GlobalConfigManager.Main.FreeUpgradeGemPrice, ShopManager.Instance.Gems);
            Assert.Equal(1 + GlobalConfigManager.Main.FreeUpgradeLevelsAmount, Assert.Single(AircraftController.Instance.Aircrafts).Level);

            // The next offer waits FreeUpgradeFrequency minutes: this one is delivered at once.
            game.Run("tap GamePlayWindow/ShopButton", "tap AircraftGoldPurchaseMethod/BuyButton", "wait 0.5");
            Assert.False(Window.Get<FreeUpgradeWindow>().IsShown);
            // The upgraded aircraft plus this one, delivered without an offer.
            Assert.Equal(2, AircraftController.Instance.Aircrafts.Count);
        }

        [Fact]
        public void InappRowsShowTheirPricesAndAnUnpaidPurchaseGivesNothing()
        {
            var game = Veteran(1);
            game.Run("tap GamePlayWindow/IapButton", "wait 0.5");
            // The screen dump must list the first row's price label with exactly this text.
            Assert.Contains("_priceText#1: 0.99 USD", game.Run("screen"));

            // Every row's button is tapped without StandInStore.Paid set, so no purchase is paid.
            for (int n = 1; n <= Window.Get<InappShopWindowPanel>().Items.Count; n++)
            {
                game.Run("tap InappStorePurchaseMethod/BuyButton#" + n);
            }

            // No gems were added and the no-ads flag is still off.
            Assert.Equal(10, ShopManager.Instance.Gems);
            Assert.False(AdsData.Data.adsDisabled);
        }

        [Fact]
        public void APaidPurchaseAddsGemsOrTurnsInterstitialsOff()
        {
            var game = Veteran(1);
            game.Run("tap GamePlayWindow/IapButton", "wait 0.5");
            var items = Window.Get<InappShopWindowPanel>().Items;
            InappShopItem gems = items.First(i => i.Item.InappType == InappType.Gems);
            // Paid is reset in finally so later tests get unpaid purchases even if a tap throws.
            StandInStore.Paid = true;
            try
            {
                // The +1 turns a 0-based list index into the 1-based button suffix; the gems row
                // is bought first, then the no-ads row.
                game.Run("tap InappStorePurchaseMethod/BuyButton#" + (items.IndexOf(gems) + 1),
                    "tap InappStorePurchaseMethod/BuyButton#" + (items.FindIndex(i => i.Item.InappType == InappType.NoAds) + 1));
            }
            finally
            {
                StandInStore.Paid = false;
            }

            // The gems row's Value is added to the starting 10.
            Assert.Equal(10 + (int)gems.Item.Value, ShopManager.Instance.Gems);
            Assert.True(AdsData.Data.adsDisabled);
            int shown = Interstitials;
            // As many shop opens and closes as would otherwise bring one interstitial; with ads
            // off the count must not move.
            for (int i = 0; i < GlobalConfigManager.Main.ShopOpensToShowInterstitial; i++)
            {
                game.Run("tap GamePlayWindow/ShopButton", "tap UpgradesWindow/CloseButton", "wait 0.5");
            }

            Assert.Equal(shown, Interstitials);
        }

        [Fact]
        public void EveryNthShopCloseShowsAnInterstitial_NoneOverTheFreeUpgradeOffer()
        {
            var game = Veteran(3);
            int shown = Interstitials, every = GlobalConfigManager.Main.ShopOpensToShowInterstitial;
            // i runs from 1 to every-1, so this makes every-1 plain closes, one short of an
            // interstitial.
            for (int i = 1; i < every; i++)
            {
                game.Run("tap GamePlayWindow/ShopButton", "tap UpgradesWindow/CloseButton", "wait 1");
            }

            // The Nth close is the shop giving way to the free upgrade offer of a bought aircraft.
            game.Run("click CheatsWindow.AddGold", "tap GamePlayWindow/ShopButton", "tap AircraftGoldPurchaseMethod/BuyButton", "wait 1");
            // The offer is up and the count has not moved, though this was the Nth close.
            Assert.True(Window.Get<FreeUpgradeWindow>().IsShown);
            Assert.Equal(shown, Interstitials);

            game.Run("tap FreeUpgradeWindow/CloseButton", "wait 1");
            // Integer division raises the expected count only when i reaches every: with every =
            // 3, closes 1 and 2 expect shown and close 3 expects shown + 1, so the closes are
            // counted afresh after the offer.
            for (int i = 1; i <= every; i++)
            {
                game.Run("tap GamePlayWindow/ShopButton", "tap UpgradesWindow/CloseButton", "wait 1");
                Assert.Equal(shown + i / every, Interstitials);
            }
        }

        [Fact]
        public void TooLittleGoldOrGemsBuysNothingAndChargesNothing()
        {
            var game = Veteran(1);
            // Two gold taps: the first spends 50 of 100, the second meets a price of 54 with 50
            // left and buys nothing.
            game.Run("tap GamePlayWindow/ShopButton", "tap AircraftGoldPurchaseMethod/BuyButton", "tap AircraftGoldPurchaseMethod/BuyButton", "wait 0.5");
            Assert.Equal(50, ShopManager.Instance.Gold);
            Assert.Single(AircraftController.Instance.Aircrafts);

            game.Run("tap UpgradesWindow/UpgradesTab");
            // The tap must leave the gold and the first upgrade's level of -1 as they were.
            game.Run("tap UpgradeGoldPurchaseMethod/BuyButton");
            Assert.Equal(50, ShopManager.Instance.Gold);
            Assert.Equal(-1, UpgradeData.GetUpgradeData(Shop.UpgradeShopWindowPanel.Items[0].Item).Level);

            game.Run("tap UpgradesWindow/CloseButton", "tap GamePlayWindow/TimewarpButton", "wait 0.5");
            // The 12-hour warp with 10 gems must charge nothing and add no gold.
            game.Run("tap TimewarpGemsPurchaseMethod/BuyButton#3");
            Assert.Equal(10, ShopManager.Instance.Gems);
            Assert.Equal(50, ShopManager.Instance.Gold);
        }

        [Fact]
        public void ALockedLevelCannotBeBought()
        {
            var game = Veteran(1);
            game.Run("click CheatsWindow.AddGold", "tap GamePlayWindow/ShopButton");
            BigInteger gold = ShopManager.Instance.Gold;
            // With highest level 1 the level-2 row has no active purchase method; calling
            // OnBuyClick directly skips the button and still must neither charge nor add an
            // aircraft.
            Assert.False(Row(2).HasActiveMethods);
            Row(2).OnBuyClick();
            game.Run("wait 0.5");

            Assert.Equal(gold, ShopManager.Instance.Gold);
            Assert.Empty(AircraftController.Instance.Aircrafts);
        }

        [Fact]
        public void WithTheAdNotReadyTheOfferedRowIsNotFreeAndCostsGold()
        {
            var game = Veteran(2);
            // A watch time of now keeps the row from being free, so its gold button charges the
            // usual 50.
            ShopData.Data.LastAircraftForAdWatchTime = DateTime.Now.ToString();
            game.Run("tap GamePlayWindow/ShopButton", "wait 0.5");
            Assert.False(Row(1).CanBuyForFree());

            game.Run("tap AircraftGoldPurchaseMethod/BuyButton");
            Assert.Equal(50, ShopManager.Instance.Gold);
        }
    }
}
