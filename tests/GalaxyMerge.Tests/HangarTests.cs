/*
 * Drives a game through the host's text commands (click a method, tap or drag between named
 * objects, wait seconds, dump the screen) and checks the board, gold, gems and windows through the
 * game's static instances. Each test builds its own TestGame, and the helpers read that same
 * global state, so asserts see whatever the last commands left. Veteran and Buy set up the board,
 * Slot and At look up a slot and the aircraft in it, and Vector3Near compares positions loosely.
 * Most commands are followed by a wait so the frames they start run before the asserts.
 */
using System.Linq;
using System.Numerics;
using GalaxyMerge.Behaviours;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using GalaxyMerge.View.UI;
using UnityEngine;
using Xunit;
using ZalraTia;

namespace GalaxyMerge.Tests
{
    /// <summary>
    /// The hangar board on touch input through the host's commands. Past the tutorial a
    /// game is one whose tutorial the cheat marked complete, restarted; a test that needs more than
    /// the starting gold takes the cheat's gold.
    /// </summary>
    public class HangarTests
    {
        private static AircraftController Aircrafts => AircraftController.Instance;
        private static ShopManager Shop => ShopManager.Instance;

        /// <summary>
        /// Gives a game past the tutorial; with rich set, the cheat's gold button is clicked so
        /// that many purchases can be paid for.
        /// </summary>
        private static TestGame Veteran(bool rich = false)
        {
            var game = TestGame.PastTheTutorial();
            if (rich)
            {
                game.Run("click CheatsWindow.AddGold");
            }

            return game;
        }

        /// <summary>
        /// Each click runs the buy handler once, and a click that cannot be paid for or finds no
        /// free slot buys nothing. The closing half-second wait lets the frames that place the
        /// aircraft run before the caller asserts.
        /// </summary>
        private static void Buy(TestGame game, int times)
        {
            for (int i = 0; i < times; i++)
            {
                game.Run("click MergeController.OnBuyClick");
            }

            game.Run("wait 0.5");
        }

        private static Slot Slot(int index) => Aircrafts.Merger.GetSlot(index);

        /// <summary>
        /// An empty slot has no ItemContainer, so this gives null rather than throwing; the tests
        /// use that null to check that a slot was emptied.
        /// </summary>
        private static AircraftBehaviour At(int index) => (AircraftBehaviour)Slot(index).ItemContainer?.Item;

        [Fact]
        public void AShuffledFreeSlotPickSeldomRepeatsTheLastOne()
        {
            // Built only for the game state the loop reads through the static instances; the
            // TestGame itself isn't kept.
            new TestGame();
            int repeats = 0;
            Slot last = null;
            // The first pick is compared with null and never counts, so 220 picks give 219
            // comparisons; over 11 slots about 20 repeats are expected.
            for (int i = 0; i < 220; i++)
            {
                Slot slot = Aircrafts.Merger.GetAnyFreeSlot(true);
                repeats += slot == last ? 1 : 0;
                last = slot;
            }

            // Of 11 free slots, about one pick in 11 is the last one again.
            Assert.InRange(repeats, 5, 40);
        }

        [Fact]
        public void BuyingTakesThePriceFillsAFreeSlotAndRaisesTheNextPrice()
        {
            var game = Veteran();
            AircraftConfig suggested = Shop.GetSuggestedToBuyAircraft();
            // The price is read before buying because the purchase raises it, and the assert after
            // the purchase compares against this earlier value.
            BigInteger gold = Shop.Gold, price = AircraftData.GetCurrentGoldPrice(suggested);

            Buy(game, 1);

            Assert.Equal(gold - price, Shop.Gold);
            Assert.Equal(suggested.Level, At(0).Level);
            Assert.Single(AircraftData.Data.AircraftStates);
            Assert.True(AircraftData.GetCurrentGoldPrice(suggested) > price);
            // The screen dump shows the raised price on the buy button, so the text is refreshed
            // after the purchase.
            Assert.Contains("BuyButton/SuggestedPrice: " + AircraftData.GetCurrentGoldPrice(suggested), game.Run("screen"));
        }

        [Fact]
        public void NothingIsBoughtWithTooLittleGoldOrNoFreeSlot()
        {
            var game = Veteran();
            // The starting gold pays for one aircraft only, so of these two clicks one buys and
            // the other is refused.
            Buy(game, 2);
            Assert.True(Shop.Gold < AircraftData.GetCurrentGoldPrice(Shop.GetSuggestedToBuyAircraft()));
            Assert.Single(Aircrafts.Aircrafts);

            // With the cheat's gold, 11 more purchases fill the board to 12 aircraft; the extra
            // purchase afterwards finds no free slot and leaves the gold untouched.
            game.Run("click CheatsWindow.AddGold");
            Buy(game, 11);
            BigInteger gold = Shop.Gold;
            Assert.Equal(12, Aircrafts.Aircrafts.Count);
            Buy(game, 1);
            Assert.Equal(gold, Shop.Gold);
            Assert.Equal(12, Aircrafts.Aircrafts.Count);
        }

        [Fact]
        public void TwoOfALevelMergeIntoTheNextAndANewLevelIsUnlocked()
        {
            var game = Veteran(rich: true);
            Buy(game, 2);

            // Both bought aircraft are level 1; dropping Slot1's onto Slot0 merges them there into
            // one level-2 aircraft, which is a new highest level and opens the unlock window.
            game.Run("drag Slot1 Slot0", "wait 1");

            Assert.Null(At(1));
            Assert.Equal(2, At(0).Level);
            Assert.Single(Aircrafts.Aircrafts);
            Assert.Equal(2, ShopData.Data.HighestAircraftLevel);
            Assert.True(Window.Get<AircraftUnlockWindow>().IsShown);
            Assert.Contains("AircraftUnlockWindow/_stats/_levelText: LVL 2", game.Run("screen"));
        }

        [Fact]
        public void AircraftOfDifferentLevelsSwapInsteadOfMerging()
        {
            var game = Veteran(rich: true);
            Buy(game, 2);
            // Merges Slot0 up to level 2 and closes the unlock window, so the next purchase lands
            // a level-1 aircraft in the now-free Slot1.
            game.Run("drag Slot1 Slot0", "wait 1", "click AircraftUnlockWindow.Hide", "wait 1");
            Buy(game, 1);

            // Levels 1 and 2 differ, so the drop exchanges the two aircraft, and each records its
            // new slot.
            game.Run("drag Slot1 Slot0", "wait 1");

            Assert.Equal(1, At(0).Level);
            Assert.Equal(2, At(1).Level);
            Assert.Equal(2, Aircrafts.Aircrafts.Count);
            Assert.Equal(1, At(1).Slot.Index);
        }

        [Fact]
        public void AnAircraftMovesToAnEmptySlot()
        {
            var game = Veteran();
            Buy(game, 1);
            AircraftBehaviour aircraft = At(0);

            game.Run("drag Slot0 Slot7", "wait 1");

            Assert.Null(At(0));
            Assert.Same(aircraft, At(7));
            Assert.Equal(7, aircraft.Slot.Index);
            // The aircraft moves over time, so after the wait its position is only required to be
            // within 0.2 of the slot's pivot.
            Assert.Equal(Slot(7).Pivot, aircraft.transform.position, new Vector3Near());
        }

        [Fact]
        public void AnAircraftDroppedOnTheBattleAreaFliesUpAndFights()
        {
            var game = Veteran();
            Buy(game, 1);
            AircraftBehaviour aircraft = At(0);

            game.Run("drag Slot0 BattleArea", "wait 2");

            Assert.Same(aircraft, Aircrafts.ActiveAircrafts.Single());
            Assert.True(aircraft.IsActivated);
            Assert.Equal(AircraftAction.IsFighting, aircraft.CurrentAction);
            // A fighter stays assigned to its slot while it is in the battle area, which is why
            // tapping that slot can call it back.
            Assert.Same(aircraft, At(0));
            Assert.True(aircraft.transform.position.y > -3f, "the aircraft is in the battle area");
        }

        [Fact]
        public void AFighterComesBackWhenItsSlotIsTappedOrItIsGrabbed()
        {
            var game = Veteran(rich: true);
            Buy(game, 2);
            game.Run("drag Slot1 Slot0", "wait 1", "click AircraftUnlockWindow.Hide", "wait 1");
            AircraftBehaviour aircraft = At(0);

            game.Run("drag Slot0 BattleArea", "wait 1", "tap Slot0", "wait 1");
            Assert.Empty(Aircrafts.ActiveAircrafts);
            Assert.Equal(AircraftAction.IsInSlot, aircraft.CurrentAction);
            Assert.Equal(Slot(0).Pivot, aircraft.transform.position, new Vector3Near());

            // Grabbing the fighter by its object name, the instantiated level-2 plane, and
            // dropping it on its own slot recalls it just as a tap does.
            game.Run("drag Slot0 BattleArea", "wait 1", "drag plane2(Clone) Slot0", "wait 1");
            Assert.Empty(Aircrafts.ActiveAircrafts);
            Assert.False(aircraft.IsActivated);
            Assert.Same(aircraft, At(0));
        }

        [Fact]
        public void TheFifthFighterIsBoughtForGemsOrARewardedAd()
        {
            var game = Veteran(rich: true);
            Buy(game, 5);
            // The first four fighters go up for free; the fifth drag opens the paid window and
            // leaves the count at four until it is paid for.
            game.Run("drag Slot0 BattleArea", "drag Slot1 BattleArea", "drag Slot2 BattleArea", "drag Slot3 BattleArea");
            BigInteger gems = Shop.Gems;

            game.Run("drag Slot4 BattleArea");
            Assert.True(Window.Get<AdditionalPlaneWindow>().IsShown);
            Assert.Equal(4, Aircrafts.ActiveAircrafts.Count);
            game.Run("tap AdditionalPlaneWindow/_gemButton", "wait 0.5");
            Assert.Equal(5, Aircrafts.ActiveAircrafts.Count);
            Assert.Equal(gems - GlobalConfigManager.Main.AdditionalAircraftGemPrice, Shop.Gems);

            // After the fifth fighter is recalled, sending it up again opens the window again; the
            // ad path then activates it without spending gems, so the gems stay at the gem-path
            // value.
            game.Run("tap Slot4", "wait 0.5", "drag Slot4 BattleArea");
            Assert.True(Window.Get<AdditionalPlaneWindow>().IsShown);
            game.Run("tap AdditionalPlaneWindow/_adButton", "wait 0.5");
            Assert.Equal(5, Aircrafts.ActiveAircrafts.Count);
            Assert.True(At(4).IsActivated);
            Assert.Equal(gems - GlobalConfigManager.Main.AdditionalAircraftGemPrice, Shop.Gems);
        }

        [Fact]
        public void SellingPaysItsShareOfThePriceAndSavesTheProfile()
        {
            var game = Veteran();
            Buy(game, 1);
            AircraftConfig config = At(0).Config;
            // The expected gold is read after buying, so it uses the raised price; for example a
            // price of 200 at a selling percentage of 0.5 would add 100.
            BigInteger gold = Shop.Gold + AircraftData.GetCurrentGoldPrice(config)
                .MultiplyByFloat(GlobalConfigManager.Main.AircraftSellingPercentage);

            game.Run("drag Slot0 SellButton", "wait 0.5");

            Assert.Null(At(0));
            Assert.Empty(Aircrafts.Aircrafts);
            Assert.Equal(gold, Shop.Gold);
            // Restarting on the same folder reloads the saved profile, so equal gold and an empty
            // board show that selling wrote the profile.
            new TestGame(game.Folder);
            Assert.Equal(gold, Shop.Gold);
            Assert.Empty(Aircrafts.Aircrafts);
        }

        [Fact]
        public void ABoxOpensWhenTapped()
        {
            var game = Veteran();
            // Setting the last drop one full frequency back makes a drop due at once; 0.2 s of
            // frames let it land boxed and locked in Slot0.
            Shop.SetLastFreeDropTime(Time.time - GlobalConfigManager.Main.FreeDropFrequency);
            game.Run("wait 0.2");
            Assert.True(Slot(0).ItemContainer.Locked);
            Assert.True(At(0).BoxIsActive());

            game.Run("tap Slot0", "wait 1");

            Assert.False(Slot(0).ItemContainer.Locked);
            Assert.False(At(0).BoxIsActive());
            Assert.Contains("MergeController/Slot0/_levelText: " + At(0).Level, game.Run("screen"));
        }

        [Fact]
        public void AFreeBoxedAircraftDropsEveryFreeDropFrequencySeconds()
        {
            var game = Veteran();
            float frequency = GlobalConfigManager.Main.FreeDropFrequency;
            // The drop falls due one second from now, so nothing has landed after 0.5 s and one
            // aircraft has landed after 1.5 s.
            Shop.SetLastFreeDropTime(Time.time - frequency + 1f);

            game.Run("wait 0.5");
            Assert.Empty(Aircrafts.Aircrafts);
            game.Run("wait 1");
            Assert.Single(Aircrafts.Aircrafts);
            Assert.True(Slot(0).ItemContainer.Locked);
            Assert.Contains("/Box [FreeBox]", game.Run("screen"));
            // The free aircraft's level comes from the config of the highest level reached, not
            // from the level of the aircraft bought.
            int highest = ShopData.Data.HighestAircraftLevel;
            Assert.Equal(AircraftConfigManager.Instance.GetByLevel(highest).FreeAircraft, At(0).Level);

            // This holds only while FreeDropFrequency is longer than the two seconds waited here,
            // since the next drop comes one frequency after this one.
            game.Run("wait 2");
            Assert.Single(Aircrafts.Aircrafts);
        }

        /// <summary>
        /// Positions within 0.2 world units count as equal; GetHashCode returns 0 for every vector
        /// so that near values are never told apart by their hash and only Equals decides.
        /// </summary>
        private class Vector3Near : System.Collections.Generic.IEqualityComparer<UnityEngine.Vector3>
        {
            public bool Equals(UnityEngine.Vector3 a, UnityEngine.Vector3 b) => UnityEngine.Vector3.Distance(a, b) < 0.2f;
            public int GetHashCode(UnityEngine.Vector3 v) => 0;
        }
    }
}
