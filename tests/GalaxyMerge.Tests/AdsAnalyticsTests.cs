/*
 * Checks ad showing through the Ad calls and analytics reporting by starting a TestGame, driving
 * it with Player frames, waits and game.Run commands, and counting matching lines in the
 * Debug.Lines log. Answers from Ad.Show are collected through its callback, so the tests can tell
 * answers given at once from answers given after play time. Interstitials are brought on by
 * closing the upgrades shop, and ads are switched off through the cheats window.
 */
using System.Collections.Generic;
using System.Linq;
using GalaxyMerge.Controllers;
using GalaxyMerge.View.UI;
using Swift.Ads;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace GalaxyMerge.Tests
{
    /// <summary>Ads through Swift.Ads and the Google Mobile Ads stand-in and analytics.</summary>
    public class AdsAnalyticsTests
    {
        /// <summary>
        /// Matches any log line that contains the text, even with more words after it, and counts
        /// over all of Debug.Lines as it stands, so each assertion checks a running total.
        /// </summary>
        private static int Count(string line) => Debug.Lines.Count(l => l.Contains(line));

        [Fact]
        public void Ads_ARewardedShowCallsBackTrueAfterItsRewardAndAShowBeforeTheLoadStartsALoad()
        {
            var game = new TestGame();
            Assert.True(GlobalController.Instance.AdsAreReady());
            // The debug overlay asks every frame whether each kind of ad is ready.
            game.Run("click CheatsWindow.EnableCheats");

            var answers = new List<bool>();
            Ad.Show(AdType.Rewarded, AdPlaces.TimeBooster, answers.Add);
            // Runs at most ten frames and stops at the first answer; if no answer comes, the
            // equality below fails on an empty list.
            for (int frame = 0; frame < 10 && answers.Count == 0; frame++)
            {
                Player.Frame();
            }
            Assert.Equal(new[] { true }, answers);
            Assert.Equal(1, Count("[Ads] rewarded video watched to the end"));
            Assert.Equal(2, Count("Admob Loading Rewarded"));

            // The next video is not loaded yet: a show now only starts a load.
            Assert.False(GlobalController.Instance.AdsAreReady());
            // The count is checked straight after the call, with no frame run, so this show must
            // start its load synchronously; its answer is only checked after half a second of
            // play, as the second entry.
            Ad.Show(AdType.Rewarded, AdPlaces.TimeBooster, answers.Add);
            Assert.Equal(3, Count("Admob Loading Rewarded"));
            Player.Wait(0.5f);
            Assert.Equal(1, Count("[Ads] rewarded video shown"));
            Assert.Equal(new[] { true, false }, answers);
            Assert.True(GlobalController.Instance.AdsAreReady());
        }

        [Fact]
        public void Ads_ATypeWithNoUnitAnswersFalseAndACallbackAnswersOnlyItsOwnAd()
        {
            new TestGame();
            // The scene's config has no banner unit.
            var answers = new List<bool>();
            // No frame runs between these calls and the checks, so both the ready check and the
            // callback must answer false at once.
            Assert.False(Ad.IsAdReady(AdType.Banner));
            Ad.Show(AdType.Banner, AdPlaces.Home, answers.Add);
            Assert.Equal(new[] { false }, answers);

            Ad.Show(AdType.Rewarded, AdPlaces.TimeBooster, answers.Add);
            Player.Wait(0.5f);
            // An interstitial shown without a callback, as after the shop, leaves the video's callback alone.
            Ad.Show(AdType.Interstitial, AdPlaces.Interstitial);
            Player.Wait(0.5f);
            Assert.Equal(1, Count("[Ads] interstitial closed"));
            Assert.Equal(new[] { false, true }, answers);
        }

        [Fact]
        public void Ads_WithAdsOffInterstitialsAreSkippedAndRewardedVideosStillPlay()
        {
            var game = new TestGame();
            var cheats = Window.Get<CheatsWindow>();
            cheats.MarkTutorialCompleted();
            // Nine commands: three rounds of opening the shop, closing it and waiting one second.
            string[] closeTheShopThrice = Enumerable.Repeat(new[] { "click UpgradesWindow.Show", "click UpgradesWindow.Hide", "wait 1" }, 3)
                .SelectMany(c => c).ToArray();
            game.Run(closeTheShopThrice);
            // Three shop closes give one interstitial here, so these counts staying at one after
            // three more closes show that none was shown with ads off.
            Assert.Equal(1, Count("[Ads] interstitial shown"));
            Assert.Equal(1, Count("[Ads] interstitial closed"));

            cheats.DisableAds();
            game.Run(closeTheShopThrice);
            bool? answer = null;
            // With ads off, an interstitial request still answers true at once, with no frame run,
            // and no ad is counted.
            Ad.Show(AdType.Interstitial, AdPlaces.Interstitial, ok => answer = ok);
            Assert.True(answer);
            Assert.True(Ad.IsAdReady(AdType.Interstitial));
            Assert.Equal(1, Count("[Ads] interstitial shown"));
            Assert.Equal(0, Count("[Ads] banner visible"));

            Ad.Show(AdType.Rewarded, AdPlaces.TimeBooster, ok => answer = ok);
            // Cleared after the call, so a true given synchronously by Show would be wiped: the
            // assertion holds only if the callback fires during the wait.
            answer = null;
            Player.Wait(0.5f);
            Assert.True(answer);
            Assert.Equal(1, Count("[Ads] rewarded video shown"));
        }

        [Fact]
        public void TheProvidersStartAndAnUpgradeBoughtReachesTheirLogs()
        {
            var game = new TestGame();
            Assert.Equal(1, Count("FabricAnalytics Init"));
            Assert.Equal(1, Count("[Facebook] ActivateApp"));
            Assert.Equal(1, Count("[AppsFlyer] setAppID com.example.galaxymerge"));

            // The cheat's gold pays for the upgrade bought through the shop taps below.
            Window.Get<CheatsWindow>().AddGold();
            game.Run("click UpgradesWindow.Show", "click UpgradesWindow.ShowUpgradesShop", "tap UpgradeGoldPurchaseMethod/BuyButton");
            // Of the three providers, only Fabric reports bought upgrades.
            Assert.Equal(1, Count("[Fabric] LogCustom Upgrade_Bought UpgradeName="));

            // An ad played reaches all three.
            Ad.Show(AdType.Rewarded, AdPlaces.TimeBooster);
            // No callback is passed; half a second of play is enough for the ad's place,
            // TimeBooster, to show up in each provider's event.
            Player.Wait(0.5f);
            Assert.Equal(1, Count("[Fabric] LogCustom Ad_Place Ad event=TimeBooster"));
            Assert.Equal(1, Count("[Facebook] LogAppEvent AdPlayed"));
            Assert.Equal(1, Count("[AppsFlyer] trackRichEvent af_ad_view af_adrev_ad_type=TimeBooster"));
        }
    }
}
