/*
 * Starts games through TestGame and checks the first frames after a start, the first wave, and
 * what a quit or a save by hand writes to the profile folder for a later TestGame on that folder
 * to read back. Constructing a TestGame on the same folder replaces the running game, so later
 * assertions see the restarted state.
 */
using System.Numerics;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.View.UI;
using Xunit;

namespace GalaxyMerge.Tests
{
    /// <summary>The start and the profile saved at quit and loaded at the next start.</summary>
    public class StartTests
    {
        [Fact]
        public void StartShowsTheHudAndTheTutorialThenTheFirstWaveBegins()
        {
            var game = new TestGame();

            Assert.False(Window.Get<LoadingWindow>().IsShown);
            Assert.True(Window.Get<DialogueWindow>().IsShown);
            Assert.Equal(0, TutorialData.Data.Step);
            Assert.Null(WaveController.Instance.CurrentWave);

            // Waves wait for CanSpawnWave; once it is set, four seconds of game time bring the
            // first one.
            WaveController.Instance.CanSpawnWave = true;
            game.Run("wait 4");
            Assert.NotNull(WaveController.Instance.CurrentWave);
        }

        [Fact]
        public void WithTheTutorialDoneTheHudShowsTheBalancesAndTheFirstWaveBeginsAfterTheStartDelay()
        {
            // The play action runs before the quit, so the 0 gems are saved and loaded by the
            // second game.
            var game = TestGame.PastTheTutorial(first => ShopManager.Instance.Gems = 0);
            Assert.False(Window.Get<DialogueWindow>().IsShown);
            // The HUD shows both balances, 0 gems too.
            string[] screen = game.Run("screen").Split(System.Environment.NewLine);
            Assert.Contains("WindowsManager/GamePlayWindow/_gemsText: 0", screen);
            Assert.Contains("WindowsManager/GamePlayWindow/_creditsText: 100", screen);
            game.Run("wait 4");
            Assert.NotNull(WaveController.Instance.CurrentWave);
        }

        [Fact]
        public void AProfileWithMoreAircraftThanSlotsLoadsThoseThatFit()
        {
            var game = TestGame.PastTheTutorial();
            // Thirteen aircraft for twelve slots: i % 12 puts the 13th back in slot 0, and only 12
            // are loaded.
            for (int i = 0; i < 13; i++)
            {
                AircraftData.SaveNewAircraft(AircraftConfigManager.Instance.GetByLevel(1), AircraftController.Instance.Merger.GetSlot(i % 12).Info);
            }
            // Both saves are made by hand, as no quit runs before the restart.
            AircraftData.Save();
            ProfileManager.Save();

            // Building a TestGame on the same folder replaces the running one; the object itself
            // is not needed.
            new TestGame(game.Folder);
            Assert.Equal(12, AircraftController.Instance.Aircrafts.Count);
        }

        [Fact]
        public void TheProfileSavedAtQuitIsLoadedAtTheNextStart()
        {
            var game = new TestGame();
            Window.Get<CheatsWindow>().MarkTutorialCompleted();
            // Buying from the merge panel spends part of the starting 100 gold.
            game.Run("click MergeController.OnBuyClick", "wait 1");
            BigInteger gold = ShopManager.Instance.Gold;
            Assert.True(gold < 100);
            Assert.Single(AircraftController.Instance.Aircrafts);
            // The quit saves the profile that the next game loads.
            game.Run("quit");

            new TestGame(game.Folder);
            Assert.Equal(gold, ShopManager.Instance.Gold);
            Assert.Single(AircraftController.Instance.Aircrafts);
            Assert.Equal(1, AircraftController.Instance.Aircrafts[0].Level);
        }
    }
}
