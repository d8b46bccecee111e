/*
 * Plays the tutorial with taps, drags and waits and checks the finger hint, the dialogue text and
 * the step in TutorialData, restarting from the game's folder to see what is kept. WaitFor steps
 * game time until a condition holds, and SkipToWave moves the profile's wave counter so the wave
 * that triggers a later step comes next. The last tests start past the tutorial through
 * DoneTutorialWith and watch the idle hints.
 */
using System;
using System.Linq;
using System.Numerics;
using GalaxyMerge.Behaviours;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Model;
using GalaxyMerge.Profile;
using GalaxyMerge.View.UI;
using UnityEngine;
using Xunit;
using ZalraTia;

namespace GalaxyMerge.Tests
{
    /// <summary>The tutorial's 13 steps, saved and resumed, and the idle hints after it.</summary>
    public class TutorialTests
    {
        /// <summary>
        /// Looked up by child name on each access, so it follows the current TutorialController.
        /// </summary>
        private static Transform Finger => TutorialController.Instance.transform.Find("Finger");

        /// <summary>
        /// Counts as shown only if active and more than half opaque, so a finger fading below half
        /// alpha reads as hidden.
        /// </summary>
        private static bool FingerShown => Finger.gameObject.activeSelf && Finger.GetComponent<SpriteRenderer>().color.a > 0.5f;

        /// <summary>
        /// null while the dialogue is hidden; otherwise the text of its first text component.
        /// </summary>
        private static string Dialogue => Window.Get<DialogueWindow>().IsShown
            ? Window.Get<DialogueWindow>().GetComponentsInChildren<TMPro.TMP_Text>().First().text : null;

        private static void AssertAt(Vector3 expected, Vector3 actual)
        {
            // Positions match within 0.01 units, allowing for float error.
            Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + ", got " + actual);
        }

        // Lets game time pass a tenth of a second at a time until the condition holds, at most the given seconds.
        private static void WaitFor(TestGame game, Func<bool> condition, int seconds)
        {
            // At most seconds * 10 steps of 0.1 s, e.g. 400 steps for 40; the condition is checked
            // before each step, so no time passes if it already holds.
            for (int i = 0; i < seconds * 10 && !condition(); i++)
            {
                game.Run("wait 0.1");
            }

            Assert.True(condition(), "not reached in " + seconds + " s");
        }

        // Skips the waves in between (the profile's wave counter moves on): the next wave to start is this one.
        private static void SkipToWave(int number)
        {
            Assert.Null(WaveController.Instance.CurrentWave);
            WaveData.Data.CurrentWave = new SerializedBigInteger((BigInteger)number);
            // WaveIndex is the number modulo 10: wave 8 and wave 18 both give 8.
            WaveData.Data.WaveIndex = number % 10;
        }

        [Fact]
        public void ANewGamePlaysStepsOneToEightAndARestartResumesStepNine()
        {
            var game = new TestGame();
            Assert.Equal("Welcome aboard, new Captain, nya!", Dialogue);

            // Closing the welcome dialogue puts the finger on the buy button; one aircraft is
            // already in a slot.
            game.Run("tap DialogueWindow/CloseButton", "wait 1.5");
            Assert.True(FingerShown);
            AssertAt(MergeController.Instance.BuyButton.transform.position, Finger.position);
            Assert.Single(AircraftController.Instance.Aircrafts);

            // Buying and merging slot 5 into slot 6 unlocks a new level, and closing its window
            // reaches step 3.
            game.Run("tap BuyButton", "wait 2", "drag Slot5 Slot6", "wait 2");
            Assert.True(Window.Get<AircraftUnlockWindow>().IsShown);
            game.Run("tap AircraftUnlockWindow/CloseButton", "wait 1");
            Assert.Equal(3, TutorialData.Data.Step);

            BigInteger gold = ShopManager.Instance.Gold;
            game.Run("drag Slot6 BattleArea");
            // Sending the merged plane to battle lets waves run; up to 40 seconds for step 6, by
            // which time gold has grown by at least StartGold.
            WaitFor(game, () => TutorialData.Data.Step == 6, 40);
            Assert.True(ShopManager.Instance.Gold >= gold + GlobalConfigManager.Main.StartGold.GetValue());
            WaitFor(game, () => Dialogue == "What is it? Let's take a look inside!", 5);

            game.Run("tap DialogueWindow/CloseButton", "wait 2");
            // Exactly one aircraft is boxed; the finger points at it, and tapping its slot opens
            // it and reaches step 8, which allows waves.
            AircraftBehaviour boxed = AircraftController.Instance.Aircrafts.Single(a => a.BoxIsActive());
            AssertAt(boxed.transform.position, Finger.position);
            game.Run("tap " + AircraftController.Instance.Merger.GetContainer(boxed).Slot.name, "wait 1");
            Assert.Equal(8, TutorialData.Data.Step);
            Assert.True(WaveController.Instance.CanSpawnWave);

            game.Run("quit");
            // Step 8 is kept over the restart with both aircraft, and no dialogue shows at the
            // start.
            game = new TestGame(game.Folder);
            Assert.Equal(8, TutorialData.Data.Step);
            Assert.Null(Dialogue);
            Assert.True(WaveController.Instance.CanSpawnWave);
            Assert.Equal(2, AircraftController.Instance.Aircrafts.Count);
        }

        [Fact]
        public void TheFingerHintComesBackWhenAWindowOpenedDuringItCloses()
        {
            var game = new TestGame();
            // Settings opened while the finger points at the buy button hide the hint.
            game.Run("tap DialogueWindow/CloseButton", "wait 1.5", "tap SettingsButton", "wait 1");
            Assert.False(FingerShown);

            game.Run("tap SettingsWindow/CloseButton");
            // Once Settings closes, the finger returns within 3 seconds on the same button.
            WaitFor(game, () => FingerShown, 3);
            AssertAt(MergeController.Instance.BuyButton.transform.position, Finger.position);
        }

        [Fact]
        public void BeforeStepEightNothingIsSavedAndARestartBeginsAgain()
        {
            var game = new TestGame();
            // The same play as the first test up to step 3, then a quit.
            game.Run("tap DialogueWindow/CloseButton", "wait 1", "tap BuyButton", "wait 2", "drag Slot5 Slot6", "wait 2",
                "tap AircraftUnlockWindow/CloseButton", "wait 1", "quit");
            Assert.Equal(3, TutorialData.Data.Step);

            new TestGame(game.Folder);
            // Nothing before step 8 was kept, so the restart opens on the welcome dialogue at step
            // 0.
            Assert.Equal(0, TutorialData.Data.Step);
            Assert.Equal("Welcome aboard, new Captain, nya!", Dialogue);
        }

        [Fact]
        public void StepsNineToThirteenFromASavedStepEightCompleteTheTutorial()
        {
            // A profile saved at step 8 with two strong planes (steps 1-8 are played in the test above).
            var game = new TestGame();
            // Step 8 is written and saved straight away; the two level-10 aircraft are then added
            // and saved by the quit.
            TutorialData.Data.Step = 8;
            TutorialData.Save();
            AircraftConfig strong = AircraftConfigManager.Instance.GetByLevel(10);
            AircraftController.Instance.AddAircraftToSlot(strong, AircraftController.Instance.Merger.GetSlot(0), out _);
            AircraftController.Instance.AddAircraftToSlot(strong, AircraftController.Instance.Merger.GetSlot(1), out _);
            game.Run("quit");

            game = new TestGame(game.Folder);
            // The minute between boosters is counted in real time.
            BoosterData.Data.LastSpawnTime = DateTime.Now.AddHours(-1).ToString();
            // Both strong planes go to battle, which leads on to the upgrade dialogue.
            game.Run("drag Slot0 BattleArea", "drag Slot1 BattleArea");
            WaitFor(game, () => Dialogue == "Captain, you have an upgrade available!", 30);
            // Wave 8 is made the next one while the dialogue is still up.
            SkipToWave(8);
            game.Run("tap DialogueWindow/CloseButton", "wait 1");
            Assert.True(FingerShown);

            game.Run("tap ShopButton", "wait 1");
            // The tutorial's shop blocks exit, and opening the upgrades tab adds exactly 10000
            // gold.
            Assert.True(Window.Get<UpgradesWindow>().BlockExit);
            BigInteger gold = ShopManager.Instance.Gold;
            game.Run("tap UpgradesTab", "wait 1");
            Assert.Equal(gold + 10000, ShopManager.Instance.Gold);
            // The tutorial's upgrade and the close reach step 10 and leave the shop closed.
            game.Run("tap UpgradeGoldPurchaseMethod/BuyButton", "wait 1", "tap UpgradesWindow/CloseButton", "wait 1");
            Assert.Equal(10, TutorialData.Data.Step);
            Assert.False(Window.Get<UpgradesWindow>().IsShown);

            WaitFor(game, () => Dialogue != null, 30);
            Assert.StartsWith("Here comes the real opponent.", Dialogue);
            // The opponent's dialogue shows between waves; closing it lets the fight begin, and up
            // to 40 seconds are given for the dialogue that follows.
            Assert.Null(WaveController.Instance.CurrentWave);
            game.Run("tap DialogueWindow/CloseButton", "wait 1");
            WaitFor(game, () => Dialogue != null, 40);
            Assert.Equal("Wow! I didn't really expect you'd get him. Great job!", Dialogue);
            // Wave 18 is made next before the close that reaches step 11.
            SkipToWave(18);
            game.Run("tap DialogueWindow/CloseButton", "wait 1");
            Assert.Equal(11, TutorialData.Data.Step);

            WaitFor(game, () => Dialogue == "Captain, use energy crystals to power up weapons!", 30);
            game.Run("tap DialogueWindow/CloseButton", "wait 1", "tap DamageBoosterButton", "wait 1");
            // The damage booster window also blocks exit while the finger moves onto its gem
            // button.
            Assert.True(Window.Get<DamageBoosterWindow>().BlockExit);
            WaitFor(game, () => FingerShown && Finger.position == Window.Get<DamageBoosterWindow>().GemButton.transform.position, 3);
            game.Run("tap GemButton", "wait 1", "tap DamageBoosterWindow/CloseButton");
            // Paying with gems and closing reaches step 12 within 40 seconds.
            WaitFor(game, () => TutorialData.Data.Step == 12, 40);

            WaitFor(game, () => Dialogue == "What is it flying over there?", 30);
            game.Run("tap DialogueWindow/CloseButton");
            // The booster drop waits for the finger; tapping it opens the booster window, whose
            // activation completes the tutorial.
            WaitFor(game, () => FingerShown && Finger.position == BoosterController.Instance.Drop.position, 5);
            game.Run("tap BoosterDrop", "wait 1");
            Assert.True(Window.Get<BoosterWindow>().IsShown);
            game.Run("tap ActivationButton", "wait 1");
            Assert.True(TutorialData.Data.Completed);
            // The booster drawn (timed, or gold at once) was activated.
            Assert.Contains(UnityEngine.Debug.Lines, line => line.StartsWith("Fabric SendEventBooster"));
            // After the tutorial, boosters may spawn and the merge panel may buy a suggested
            // aircraft.
            Assert.True(BoosterController.Instance.CanSpawnBooster);
            Assert.True(MergeController.Instance.CanBuySuggested);

            // The tutorial's booster stood still for the finger; the next one flies across again.
            game.Run("key B", "wait 1");
            Assert.True(BoosterController.Instance.Drop.gameObject.activeSelf);
            // A booster spawned by the B key has left BoosterStart one second later.
            Assert.NotEqual(BoosterController.Instance.transform.Find("BoosterStart").position, BoosterController.Instance.Drop.position);
        }

        // A game restarted with the tutorial done and that many level-1 planes in the first slots.
        private static TestGame DoneTutorialWith(int planes)
        {
            // The planes are added in the first game, so the quit saves them and the restart loads
            // them from slot 0 on.
            var game = TestGame.PastTheTutorial(first =>
            {
                for (int i = 0; i < planes; i++)
                {
                    AircraftController.Instance.AddAircraftToSlot(AircraftConfigManager.Instance.GetByLevel(1), AircraftController.Instance.Merger.GetSlot(i), out _);
                }
            });
            // No free aircraft drops in while the hints are watched.
            ShopManager.Instance.FreeDropEnabled = false;
            return game;
        }

        [Fact]
        public void AfterSixIdleSecondsTheFingerShowsAPairToMergeThenAPlaneToSendUpThenTheBuyButton()
        {
            var game = DoneTutorialWith(2);
            // Five seconds give no hint; it must show within the next three.
            game.Run("wait 5");
            Assert.False(FingerShown);
            WaitFor(game, () => FingerShown, 3);
            AssertAt(AircraftController.Instance.Aircrafts[0].transform.position, Finger.position);
            // The finger starts on the plane in slot 0 and moves right, towards its pair.
            WaitFor(game, () => Finger.position.x > AircraftController.Instance.Aircrafts[0].transform.position.x, 2);

            game.Run("drag Slot0 Slot1");
            // Merging hides the finger at once; after the unlock window closes it returns on the
            // merged plane and moves up by more than a unit.
            Assert.False(FingerShown);
            game.Run("wait 1", "tap AircraftUnlockWindow/CloseButton");
            WaitFor(game, () => FingerShown, 8);
            AssertAt(AircraftController.Instance.Aircrafts.Single().transform.position, Finger.position);
            WaitFor(game, () => Finger.position.y > AircraftController.Instance.Aircrafts.Single().transform.position.y + 1, 2);

            game.Run("drag Slot1 BattleArea", "wait 1");
            WaitFor(game, () => FingerShown, 8);
            // With the plane sent up and none left to merge, the hint goes to the buy button.
            AssertAt(MergeController.Instance.BuyButton.transform.position, Finger.position);
        }

        [Fact]
        public void NoHintWhileAWindowIsShownOrThePlayerTouchesTheScreen()
        {
            var game = DoneTutorialWith(2);
            // Ten seconds with Settings open give no hint.
            game.Run("tap SettingsButton", "wait 10");
            Assert.True(Window.Get<SettingsWindow>().IsShown);
            Assert.False(FingerShown);

            game.Run("tap SettingsWindow/CloseButton", "wait 4", "tap Slot5", "wait 4");
            // The tap four seconds after the close restarts the idle wait, so eight seconds after
            // the close there is still no hint; it comes within four more.
            Assert.False(FingerShown);
            WaitFor(game, () => FingerShown, 4);
        }
    }
}
