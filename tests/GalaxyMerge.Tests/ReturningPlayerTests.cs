using System;
using System.IO;
using System.Linq;
using System.Numerics;
using GalaxyMerge.Behaviours;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.View.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.Notifications.Android;
using Xunit;

namespace GalaxyMerge.Tests
{
    /// <summary>
    /// Offline earnings, daily login, local notifications, rate us: played, quit, the
    /// saved dates moved back in the PlayerPrefs file (hours passing), started again.
    /// </summary>
    public class ReturningPlayerTests
    {
        // A player past the tutorial with one aircraft fighting, who has just quit; played once, copied per test.
        private static readonly Lazy<string> Veteran = new Lazy<string>(() =>
        {
            var game = TestGame.PastTheTutorial();
            game.Run("click MergeController.OnBuyClick", "wait 1", "drag Slot0 BattleArea", "wait 1", "quit");
            return game.Folder;
        });

        [Fact]
        public void OfflineEarningsShownOnReturnAddedToGoldOnCloseDoubledByAnAd()
        {
            var game = new TestGame(Returning(2));
            BigInteger gold = ShopManager.Instance.Gold;
            Assert.True(Window.Get<OfflineEarningsWindow>().IsShown);

            game.Run("tap _adDoubleButton", "wait 1", "tap OfflineEarningsWindow/CloseButton", "wait 1");
            Assert.False(Window.Get<OfflineEarningsWindow>().IsShown);
            AssertNear(2 * Earned(2), ShopManager.Instance.Gold - gold);
        }

        [Fact]
        public void OfflineEarnings_GemsMultiplyAtTheirPrice_TooFewGemsDoNothing()
        {
            var game = new TestGame(Returning(2));
            BigInteger gold = ShopManager.Instance.Gold;
            ShopManager.Instance.Gems = 1;
            game.Run("tap _gemsDoubleButton");
            Assert.Equal(1, (int)ShopManager.Instance.Gems);

            ShopManager.Instance.Gems = 10;
            game.Run("tap _gemsDoubleButton", "wait 1", "tap OfflineEarningsWindow/CloseButton", "wait 1");
            Assert.Equal(8, (int)ShopManager.Instance.Gems);
            AssertNear(3 * Earned(2), ShopManager.Instance.Gold - gold);
        }

        [Fact]
        public void OfflineEarnings_CappedAtMaxHours_NoneBeforeTheDelay()
        {
            var game = new TestGame(Returning(10));
            BigInteger gold = ShopManager.Instance.Gold;
            game.Run("wait 1", "tap OfflineEarningsWindow/CloseButton", "wait 1");
            AssertNear(Earned(GlobalConfigManager.Main.OfflineEarningsMaxHours), ShopManager.Instance.Gold - gold);

            // Away half the delay.
            new TestGame(Returning(GlobalConfigManager.Main.OfflineEarningsDelayMinutes / 120.0));
            Assert.False(Window.Get<OfflineEarningsWindow>().IsShown);
        }

        [Fact]
        public void DailyLoginClaimGivesTheDayRewardThenTheStreakGems()
        {
            var game = new TestGame(Returning(0));
            BigInteger gold = ShopManager.Instance.Gold, gems = ShopManager.Instance.Gems;
            game.Run("tap DailyLoginButton", "tap DailyLoginWindowPanel/ClaimButton");
            Assert.True(Window.Get<DailyRewardWindow>().IsShown);
            // Day 1: a tenth of the total gold.
            Assert.Equal(gold + TotalGoldData.Data.TotalGold.GetValue() / 10, ShopManager.Instance.Gold);

            game.Run("tap DailyRewardWindow/CloseButton", "wait 1");
            Assert.True(Window.Get<DailyRewardWindow>().IsShown);
            Assert.Equal(gems + 1, ShopManager.Instance.Gems);
            Assert.Equal(2, DailyLoginData.Data.CurrentDay);
            Assert.Equal(1, DailyLoginData.Data.CurrentStreak);
        }

        [Fact]
        public void DailyLogin_ASecondClaimTheSameDayIsRefused()
        {
            var game = new TestGame(Returning(0));
            game.Run("tap DailyLoginButton", "tap DailyLoginWindowPanel/ClaimButton", "tap DailyRewardWindow/CloseButton", "wait 1",
                "tap DailyRewardWindow/CloseButton", "wait 1");
            BigInteger gold = ShopManager.Instance.Gold, gems = ShopManager.Instance.Gems;

            game.Run("tap DailyLoginWindowPanel/ClaimButton", "wait 0.5");
            Assert.False(Window.Get<DailyRewardWindow>().IsShown);
            Assert.Equal(gold, ShopManager.Instance.Gold);
            Assert.Equal(gems, ShopManager.Instance.Gems);
            Assert.Equal(2, DailyLoginData.Data.CurrentDay);
        }

        [Fact]
        public void DailyLogin_TheNextDayKeepsTheStreak_TwoDaysAwayResetIt()
        {
            string folder = Returning(0);
            int[] streaks = { 1, 2, 1 };
            for (int day = 0; day < 3; day++)
            {
                if (day > 0)
                {
                    Rewind(folder, "DailyLoginContainer", "LastLoginDate", day * 24);
                }
                var game = new TestGame(folder);
                BigInteger gems = ShopManager.Instance.Gems;
                game.Run("tap DailyLoginButton", "tap DailyLoginWindowPanel/ClaimButton", "tap DailyRewardWindow/CloseButton", "wait 1",
                    "tap DailyRewardWindow/CloseButton", "wait 1", "quit");
                Assert.Equal(streaks[day], DailyLoginData.Data.CurrentStreak);
                Assert.Equal(day + 2, DailyLoginData.Data.CurrentDay);
                // Day 2 gives a booster, day 3 five gems; each day the streak in gems.
                Assert.Equal(gems + streaks[day] + (day == 2 ? 5 : 0), ShopManager.Instance.Gems);
            }
            Assert.Contains(BoosterData.Data.ActiveBoosters, b => b.Id == "damage");
        }

        [Fact]
        public void LeavingSchedulesTheThreeNotificationsKeptInTheProfile()
        {
            var game = new TestGame(Returning(0));
            game.Run("quit");

            var kept = NotificationData.Data.Notifications;
            Assert.Equal(new[] { NotificationType.ComeBack, NotificationType.GatheredGold, NotificationType.ProtectTheGalaxy },
                kept.Select(n => n.notificationType));
            Assert.Equal("Come back!", AndroidNotificationCenter.Scheduled[kept[0].notificationId].Title);
            Assert.Contains("earned", AndroidNotificationCenter.Scheduled[kept[1].notificationId].Title);
            Assert.Equal(16, AndroidNotificationCenter.Scheduled[kept[2].notificationId].FireTime.Hour);
        }

        [Fact]
        public void Notifications_CancelledOnReturn()
        {
            var game = new TestGame(Returning(0));
            game.Run("quit");
            int[] ids = NotificationData.Data.Notifications.Select(n => n.notificationId).ToArray();
            Assert.All(ids, id => Assert.True(AndroidNotificationCenter.Scheduled.ContainsKey(id)));

            new TestGame(game.Folder);
            Assert.All(ids, id => Assert.False(AndroidNotificationCenter.Scheduled.ContainsKey(id)));
        }

        [Fact]
        public void RateUsAfterUnlockingLevel10_FourStarsOpenTheStorePage()
        {
            var game = new TestGame(Returning(0));
            ShopData.Data.HighestAircraftLevel = 9;
            for (int i = 0; i < 2; i++)
            {
                AircraftController.Instance.AddAircraftToEmptySlot(AircraftConfigManager.Instance.GetByLevel(9), false, out _, null);
            }

            game.Run("wait 2", "drag Slot1 Slot2", "wait 1", "tap AircraftUnlockWindow/CloseButton", "wait 1");
            var rateUs = Window.Get<RateUsWindow>();
            Assert.True(rateUs.IsShown);
            Assert.False(GlobalData.Data.RatedApp);

            game.Run("tap _starPrefab(Clone)/Star#4", "tap RateUsWindow/VoteButton", "wait 1");
            Assert.False(rateUs.IsShown);
            Assert.True(GlobalData.Data.RatedApp);
            Assert.Equal("https://play.google.com/store/apps/details?id=" + UnityEngine.Application.identifier,
                UnityEngine.Application.LastOpenedUrl);
        }

        /// <summary>A copy of the veteran's profile, the last session moved that many hours back.</summary>
        private static string Returning(double hoursAway)
        {
            string folder = Directory.CreateTempSubdirectory("galaxymerge").FullName;
            File.Copy(Path.Combine(Veteran.Value, "playerprefs.json"), Path.Combine(folder, "playerprefs.json"));
            Rewind(folder, "ShopDataContainer", "LastSessionTime", hoursAway);
            return folder;
        }

        /// <summary>Hours passing: a date saved in the PlayerPrefs file moved back.</summary>
        private static void Rewind(string folder, string node, string field, double hours)
        {
            string path = Path.Combine(folder, "playerprefs.json");
            JObject prefs = JObject.Parse(File.ReadAllText(path));
            JObject profile = JObject.Parse((string)prefs["key"]);
            JObject data = JObject.Parse((string)profile["Dict"][node]);
            data[field] = DateTime.Parse((string)data[field]).AddHours(-hours).ToString();
            profile["Dict"][node] = data.ToString(Formatting.None);
            prefs["key"] = profile.ToString(Formatting.None);
            File.WriteAllText(path, prefs.ToString());
        }

        /// <summary>What the fighting aircraft earn in that many hours away: gold is DPS, times the offline multiplier.</summary>
        private static double Earned(double hours)
        {
            double perSecond = AircraftController.Instance.ActiveAircrafts.Sum(a => (double)AircraftBehaviour.GetDPS(a.Config.DPS.GetValue()));
            Assert.True(perSecond > 0);
            return perSecond * hours * 3600 * GlobalConfigManager.Main.OfflineEarningsMultiplier;
        }

        private static void AssertNear(double expected, BigInteger actual)
        {
            Assert.InRange((double)actual, expected * 0.99, expected * 1.01);
        }
    }
}
