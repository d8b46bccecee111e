/*
 * Plays combat through a TestGame made from a saved veteran profile: planes are bought and dragged
 * into battle, the game is run, and the tests then read the wave, shop, booster and gun state that
 * the controllers and managers expose. Veteran builds each kind of profile once per process and
 * hands every test a fresh copy of it, so tests start from the same state without repeating the
 * tutorial. Until and FastUntil advance game time in half-second steps until a condition holds,
 * and fail otherwise. Some tests reach private fields through reflection, or change config items
 * in place before a wave starts, to force a case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaxyMerge.Behaviours;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.View.UI;
using UnityEngine.Headless;
using Xunit;
using BigInteger = System.Numerics.BigInteger;
using KeyCode = UnityEngine.KeyCode;

namespace GalaxyMerge.Tests
{
    /// <summary>Waves, guns and gold, the boss, manual flight, flying boosters, the damage booster.</summary>
    public class CombatTests
    {
        /// <summary>
        /// Maps the strong flag to the folder of the profile built for it, shared by all tests in
        /// the process.
        /// </summary>
        private static readonly Dictionary<bool, string> Profiles = new Dictionary<bool, string>();

        /// <summary>A player past the tutorial (cheat, restart); strong: with the cheats' gold and all aircraft unlocked.</summary>
        private static TestGame Veteran(bool strong = false)
        {
            // Builds each kind of profile only on first use; strong adds the cheats' gold and
            // unlocks all aircraft before the profile is kept.
            if (!Profiles.TryGetValue(strong, out string folder))
            {
                Profiles[strong] = folder = TestGame.PastTheTutorial(strong
                    ? game => game.Run("click CheatsWindow.AddGold", "click CheatsWindow.UnlockAllAircrafts")
                    : null).Folder;
            }

            // Only playerprefs.json is copied, into a new temporary folder, so what one test saves
            // never reaches the cached profile or other tests.
            string copy = Directory.CreateTempSubdirectory("galaxymerge").FullName;
            File.Copy(Path.Combine(folder, "playerprefs.json"), Path.Combine(copy, "playerprefs.json"));
            return new TestGame(copy);
        }

        /// <summary>Buys the suggested aircraft and drags it from its slot onto the battle area.</summary>
        private static AircraftBehaviour SendToBattle(TestGame game)
        {
            // Waits half a second after buying and after dragging; Assert.Single then requires
            // that exactly this one plane is fighting.
            game.Run("click MergeController.OnBuyClick", "wait 0.5", "drag Slot0 BattleArea", "wait 0.5");
            Assert.Single(AircraftController.Instance.ActiveAircrafts);
            return AircraftController.Instance.ActiveAircrafts[0];
        }

        /// <summary>The profile as if the player had reached the last wave of the cycle, the boss.</summary>
        private static void AtTheBoss()
        {
            // The last config index is the boss wave; the wave counter is set to the same number
            // so the next wave to start is the boss.
            WaveData.Data.WaveIndex = WaveConfigManager.Instance.Items.Count - 1;
            WaveData.Data.CurrentWave = new Model.SerializedBigInteger(WaveData.Data.WaveIndex);
        }

        /// <summary>
        /// The first gun's damage stands for the plane's damage throughout these tests.
        /// </summary>
        private static BigInteger Damage(AircraftBehaviour plane) => plane.GetGuns().First().Stats.Damage;

        /// <summary>Waits until done (at most the game seconds given), calling each every half second.</summary>
        private static void Until(Func<bool> done, float seconds, Action each = null)
        {
            // Checks done before every step, so a condition that already holds takes no time; 15
            // seconds allow at most 30 half-second waits, and each runs after every wait.
            for (float t = 0; t < seconds && !done(); t += 0.5f)
            {
                Player.Wait(0.5f);
                each?.Invoke();
            }
            // Checked once more after the loop, so a timeout fails with the number of seconds in
            // the message.
            Assert.True(done(), "not done in " + seconds + " s");
        }

        /// <summary>Until, holding the debug key Space (time ×5): only with no plane fighting (its steering needs short frames).</summary>
        private static void FastUntil(Func<bool> done, float seconds)
        {
            // Space is held for the whole wait and let go afterwards; the extra frame runs with
            // the key up before the caller goes on.
            InputFeed.KeyDown(KeyCode.Space);
            Until(done, seconds);
            InputFeed.KeyUp(KeyCode.Space);
            Player.Frame();
        }

        [Fact]
        public void TheFightingPlaneKillsTheWaveForItsHpInGoldWhileEnemiesShootBack()
        {
            // Strong, so one bought plane can clear the first wave within the 15 seconds given
            // below.
            var game = Veteran(strong: true);
            SendToBattle(game);
            BigInteger gold = ShopManager.Instance.Gold;
            bool shotAt = false;

            // shotAt only ever turns true: an enemy projectile seen at any half-second step
            // counts, even if none is left at the end.
            Until(() => WaveData.Data.CurrentWave.GetValue() == 1, 15,
                () => shotAt |= UnityEngine.Object.FindObjectsOfType<EnemyProjectileBehaviour>().Length > 0);
            Assert.True(shotAt);
            Assert.Null(WaveController.Instance.CurrentWave);
            Assert.Equal(1, WaveData.Data.WaveIndex);
            // The gold earned for the wave equals the first wave config's hp, read from the shop
            // before and after.
            Assert.Equal(WaveConfigManager.Instance.Items[0].Hp.GetValue(), ShopManager.Instance.Gold - gold);
            Assert.Contains("GoldEarningController/_goldEarnedText: +", game.Run("screen"));

            // After WaveStartDelay the next wave, with index 1, has started.
            game.Run("wait " + GlobalConfigManager.Main.WaveStartDelay);
            Assert.Equal(BigInteger.One, WaveController.Instance.CurrentWave.Index);
        }

        [Fact]
        public void TheBossKilledInTimeSwitchesTheZoneAndRaisesTheMultiplier()
        {
            var game = Veteran(strong: true);
            AtTheBoss();
            bool killed = false;
            // Subscribed before the plane is sent, so a boss killed at any time during the wait is
            // seen.
            WaveController.Instance.OnBossKilled += () => killed = true;
            SendToBattle(game);

            Until(() => WaveData.Data.ZoneIndex == 1, 20);
            Assert.True(killed);
            Assert.True(Visuals.Parallax.Instance.IsSwitchingZone);
            Assert.Equal(0, WaveData.Data.WaveIndex);
            // After the kill: the zone moves to 1, the wave index goes back to 0, the multiplier
            // is expected at 1 and the wave counter at 10.
            Assert.Equal(1, WaveData.Data.DifficultWaveMultiplier);
            Assert.Equal(new BigInteger(10), WaveData.Data.CurrentWave.GetValue());
        }

        [Fact]
        public void TheBossNotKilledInTimeFliesAwayAndTheWavesFallBack()
        {
            // Not strong and no plane sent, so nothing fights the boss and the faster FastUntil
            // may be used.
            var game = Veteran();
            AtTheBoss();
            // Half a second past the start delay, so the boss wave has begun when it is checked.
            game.Run("wait " + (GlobalConfigManager.Main.WaveStartDelay + 0.5f));
            Assert.True(WaveController.Instance.CurrentWave.IsBoss);

            // Allows the boss cooldown plus 15 seconds for the boss to leave; then wave index,
            // counter and zone are all expected back at 0.
            FastUntil(() => WaveController.Instance.CurrentWave == null, GlobalConfigManager.Main.BossCooldown + 15);
            Assert.Equal(0, WaveData.Data.WaveIndex);
            Assert.Equal(BigInteger.Zero, WaveData.Data.CurrentWave.GetValue());
            Assert.Equal(0, WaveData.Data.ZoneIndex);
            game.Run("wait " + GlobalConfigManager.Main.WaveStartDelay);
            Assert.False(WaveController.Instance.CurrentWave.IsBoss);
        }

        [Fact]
        public void WithTheHangarHiddenOnePlaneIsSteeredWithBoostedDamage()
        {
            var game = Veteran();
            var plane = SendToBattle(game);
            BigInteger damage = Damage(plane);
            // Hiding the merge area is what lets a plane be steered by touch.
            game.Run("click GamePlayWindow.OnHideMergerClick", "wait 1");
            Assert.False(ManualFlightController.Instance.IsMergeAreaVisible);

            // The touch starts on the plane's screen position; the frame between down and move
            // lets the press be seen before the drag, which is 100 pixels on each axis.
            UnityEngine.Vector2 point = UnityEngine.Camera.main.WorldToScreenPoint(plane.transform.position);
            InputFeed.TouchDown(point);
            Player.Frame();
            InputFeed.TouchMove(point + new UnityEngine.Vector2(100, 100));
            game.Run("wait 0.5");
            Assert.Equal(AircraftAction.IsManuallyControlled, plane.CurrentAction);
            // While steered, damage is the base damage times the manual flight config's
            // multiplier.
            Assert.Equal(damage.MultiplyByFloat(ManualFlightConfigManager.Main.DamageMultiplier), Damage(plane));

            InputFeed.TouchUp(point);
            // After the touch ends and the merge area is shown again, the plane goes back to
            // fighting and to its base damage.
            game.Run("wait 0.5", "click GamePlayWindow.OnShowMergerClick", "wait 1");
            Assert.True(ManualFlightController.Instance.IsMergeAreaVisible);
            Assert.Equal(AircraftAction.IsFighting, plane.CurrentAction);
            Assert.Equal(damage, Damage(plane));
        }

        [Fact]
        public void AFlyingBoosterTappedAndWatchedForIsActivated()
        {
            var game = Veteran(strong: true);
            // Backdates the last spawn by the full spawn interval, so a flying booster is due at
            // once; it is stored as DateTime text.
            BoosterData.Data.LastSpawnTime = DateTime.Now.AddSeconds(-GlobalConfigManager.Main.BoosterSpawnFrequency).ToString();
            SendToBattle(game);
            Until(() => BoosterController.Instance.Drop.gameObject.activeSelf, 15);

            game.Run("tap BoosterDrop");
            Assert.True(Window.Get<BoosterWindow>().IsShown);
            string screen = game.Run("screen");
            // Finds the booster whose name fills the window's name line; the trailing newline
            // keeps a name from matching a longer name it starts.
            BoosterConfig booster = BoosterConfigManager.Instance.Items.First(b => screen.Contains("BoosterWindow/_nameText: " + b.Name + "\n"));
            BigInteger gold = ShopManager.Instance.Gold, gems = ShopManager.Instance.Gems;

            game.Run("click BoosterWindow.OnWatchClick", "wait 1");
            Assert.False(Window.Get<BoosterWindow>().IsShown);
            // A timed booster stays active (and saved); the others give gold, gems or aircraft at once.
            Assert.True(booster.Duration > 0
                ? BoosterController.Instance.ActiveBoosters.Any(b => b.Config == booster) && BoosterData.GetBoosterState(booster) != null
                : ShopManager.Instance.Gold > gold || ShopManager.Instance.Gems > gems || AircraftController.Instance.Aircrafts.Count > 1);
        }

        [Fact]
        public void DamageBoosterDoublesForAnAdTriplesForGemsAndNeedsTheGems()
        {
            var game = Veteran();
            // The plane is only bought, not sent to battle; its gun damage still follows the
            // damage booster.
            game.Run("click MergeController.OnBuyClick");
            var plane = AircraftController.Instance.Aircrafts[0];
            BigInteger damage = Damage(plane);

            game.Run("tap DamageBoosterButton", "tap DamageBoosterWindow/AdButton", "wait 1.5");
            // The ad choice doubles damage; FastUntil then runs out the ad's time until the
            // multiplier is back at 1.
            Assert.Equal(2f, DamageBoosterManager.Instance.CurrentMultiplier);
            Assert.Equal(damage * 2, Damage(plane));
            FastUntil(() => DamageBoosterManager.Instance.CurrentMultiplier == 1f, GlobalConfigManager.Main.DamageBoosterAdTime);
            Assert.Equal(damage, Damage(plane));

            BigInteger gems = ShopManager.Instance.Gems;
            int price = GlobalConfigManager.Main.DamageBoosterGemPrice;
            // The gem choice costs its price in gems and triples damage.
            game.Run("tap DamageBoosterWindow/GemButton", "wait 1.5");
            Assert.Equal(gems - price, ShopManager.Instance.Gems);
            Assert.Equal(damage * 3, Damage(plane));

            // One gem short: the tap must change nothing, and the remaining time keeps falling
            // instead of being extended.
            ShopManager.Instance.Gems = price - 1;
            float time = DamageBoosterManager.Instance.CurrentTime;
            game.Run("tap DamageBoosterWindow/GemButton", "wait 1.5");
            Assert.Equal(new BigInteger(price - 1), ShopManager.Instance.Gems);
            Assert.True(DamageBoosterManager.Instance.CurrentTime < time);
        }

        [Fact]
        public void DamageBoosterBoughtTimeIsKeptWhenTheWindowClosesAtOnce()
        {
            var game = Veteran();
            // One second lets the window open before the gem tap; the window closes at once after
            // it, and two more seconds run.
            game.Run("tap DamageBoosterButton", "wait 1", "tap DamageBoosterWindow/GemButton", "tap DamageBoosterWindow/CloseButton", "wait 2");
            // With the time bought kept, two seconds have passed from the gem time, within a tenth
            // of a second: a gem time of 60 gives 57.9 to 58.1.
            Assert.InRange(DamageBoosterManager.Instance.CurrentTime, GlobalConfigManager.Main.DamageBoosterGemTime - 2.1f, GlobalConfigManager.Main.DamageBoosterGemTime - 1.9f);
        }

        [Fact]
        public void TheWaveHpTimesTheMultiplierIsSplitAmongItsEnemies()
        {
            var game = Veteran();
            // With the multiplier at 1, the wave's hp depends only on the config hp and
            // WaveMultiplierX.
            WaveData.Data.DifficultWaveMultiplier = 1;
            List<BigInteger> spawns = null;
            Wave wave = null;
            // Records the started wave and each spawn's hp at the moment the wave starts.
            WaveController.Instance.OnWaveStarted += w => (wave, spawns) = (w, w.EnemiesToSpawn.Select(s => s.Hp).ToList());
            game.Run("wait " + GlobalConfigManager.Main.WaveStartDelay);

            WaveConfig config = WaveConfigManager.Instance.Items[0];
            // The float multiplier is cast to int, so a WaveMultiplierX of 2.5 counts as 2.
            Assert.Equal(config.Hp.GetValue() * (int)GlobalConfigManager.Main.WaveMultiplierX, wave.Hp);
            Assert.Equal(config.EnemiesAmount, spawns.Count);
            Assert.Equal(wave.Hp, spawns.Aggregate(BigInteger.Add));
            // Each enemy gets at least the even share scaled by the small enemy's coefficient: a
            // wave hp of 1000, 5 enemies and a coefficient of 0.5 give at least 100 each.
            BigInteger least = (wave.Hp / config.EnemiesAmount).MultiplyByFloat(EnemyConfigManager.Instance.GetById("small").HpCoefficient);
            Assert.All(spawns, hp => Assert.True(hp >= least));
        }

        [Fact]
        public void AWaveSpawnsItsConfiguredAmountAndAllItsHpAlsoWithUnderTwoHpAnEnemy()
        {
            var game = Veteran();
            WaveConfig config = WaveConfigManager.Instance.Items[0];
            // One more enemy than there are enemy kinds, and hp of 2n − 1, so the average share is
            // under 2: with 3 kinds, 4 enemies share 7 hp.
            config.EnemiesAmount = config.Enemies.Length + 1;
            config.Hp = new Model.SerializedBigInteger((2 * config.EnemiesAmount - 1).ToString());

            // Splitting the hp must end: the wave starts on a thread that the test does not wait for forever.
            var start = new System.Threading.Thread(WaveController.Instance.StartNextWave) { IsBackground = true };
            start.Start();
            Assert.True(start.Join(5000), "the wave's hp is never split");
            List<EnemySpawn> spawns = WaveController.Instance.CurrentWave.EnemiesToSpawn;
            Assert.Equal(config.EnemiesAmount, spawns.Count);
            Assert.Equal(config.Hp.GetValue(), spawns.Select(s => s.Hp).Aggregate(BigInteger.Add));
        }

        [Fact]
        public void ABossWaveOfTwoKeepsTheFightingPlaneInItsArrangement()
        {
            var game = Veteran();
            AtTheBoss();
            WaveConfig boss = WaveConfigManager.Instance.Items.Last();
            // Changes the boss config in place before the wave starts, so the boss wave has two
            // enemies, both on screen together.
            boss.EnemiesAmount = boss.MaxEnemiesOnScreen = 2;
            SendToBattle(game);

            Until(() => EnemyController.Instance.ActiveEnemies.Count == 2, 15);
            // The check is that no error lines were logged while the two enemies fought the plane.
            Assert.DoesNotContain(UnityEngine.Debug.Lines, line => line.StartsWith("ERROR"));
        }

        [Fact]
        public void AProjectilePickedAgainBeforeThePhysicsStepIsListedOnce()
        {
            var game = Veteran();
            ProjectileController projectiles = ProjectileController.Instance;
            ProjectileConfig bullet = ProjectileConfigManager.Instance.GetById("bullet");
            // Destroying and picking again at once must give back the same object from the pool.
            ProjectileBehaviour shot = projectiles.PickProjectile(bullet);
            projectiles.DestroyProjectile(shot);
            Assert.Same(shot, projectiles.PickProjectile(bullet));

            game.Run("wait 0.1");
            // Reads the private active list by reflection: after the physics step the reused
            // projectile must be in it once, not twice.
            var active = typeof(ProjectileController).GetField("_activeProjectiles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.Single((List<ProjectileBehaviour>)active.GetValue(projectiles));
        }

        [Fact]
        public void ATimedBoosterRaisesTheDamageUntilItExpires()
        {
            var game = Veteran();
            game.Run("click MergeController.OnBuyClick");
            var plane = AircraftController.Instance.Aircrafts[0];
            BigInteger damage = Damage(plane);
            BoosterConfig booster = BoosterConfigManager.Instance.Items.First(b => b.Type == BoosterType.Damage);

            BoosterController.Instance.ActivateBooster(booster);
            // The boost adds the base damage times the booster's value: damage 100 and value 0.5
            // give 150.
            Assert.Equal(damage + damage.MultiplyByFloat(booster.Value), Damage(plane));

            // Backdates activation by the booster's full duration, so it has expired when the
            // controller next checks.
            BoosterController.Instance.ActiveBoosters[0].ActivationTime = DateTime.Now.AddSeconds(-booster.Duration);
            game.Run("wait 1.1");
            Assert.Empty(BoosterController.Instance.ActiveBoosters);
            Assert.Equal(damage, Damage(plane));
        }

        [Fact]
        public void UpgradeAndCritMultipliersApplyToTheDamage()
        {
            var game = Veteran(strong: true);
            // The wait lets a wave start, so ActiveEnemies[0] below exists.
            game.Run("click MergeController.OnBuyClick", "wait " + (GlobalConfigManager.Main.WaveStartDelay + 1));
            var plane = AircraftController.Instance.Aircrafts[0];
            // Copies the stats before the upgrades change them.
            GunStats before = new GunStats(plane.GetGuns().First().Stats);

            UpgradeData.Upgrade(UpgradeConfigManager.Instance.GetByType(UpgradeType.Damage));
            UpgradeData.Upgrade(UpgradeConfigManager.Instance.GetByType(UpgradeType.CritAmount));
            // Upgrades only take effect on the plane after UpdateConfigs.
            AircraftController.Instance.UpdateConfigs();
            GunStats stats = plane.GetGuns().First().Stats;
            double damage = (double)before.Damage * (1 + UpgradeConfigManager.Instance.GetByType(UpgradeType.Damage).Multipliers[0]);
            // Damage within 2 of base times (1 + first multiplier), allowing for rounding into a
            // BigInteger.
            Assert.InRange((double)stats.Damage, damage - 2, damage + 2);
            Assert.Equal(before.CritAmount * (1 + UpgradeConfigManager.Instance.GetByType(UpgradeType.CritAmount).Multipliers[0]), stats.CritAmount, 3);

            EnemyBehaviour enemy = EnemyController.Instance.ActiveEnemies[0];
            BigInteger hp = enemy.CurrentHp;
            // A crit chance of 1 makes this hit a crit, so the hp lost equals the damage times the
            // crit amount.
            enemy.Damage(new GunStats(stats) { CritChance = 1f }, enemy.Position, enemy.Position);
            Assert.Equal(stats.Damage.MultiplyByFloat(stats.CritAmount), hp - enemy.CurrentHp);
        }

        [Fact]
        public void HigherLevelsFireLasersRailGunsAndSpheresThatHitTheEnemies()
        {
            // Each plane alone (together the strongest one-shots every enemy); a gun (a sphere) keeps the time of its last hit.
            foreach ((int level, Type part, string lastHit) in new[] { (8, typeof(LaserGun), "_prevDamageTime"),
                         (12, typeof(RailGun), "_prevDamageTime"), (16, typeof(SphereBehaviour), "_currCd") })
            {
                // A fresh profile copy on each pass, so earlier planes and gold do not carry over.
                var game = Veteran(strong: true);
                AircraftController.Instance.BuyAircraft(AircraftConfigManager.Instance.GetByLevel(level));
                game.Run("tap Slot0", "wait 1", "drag Slot0 BattleArea", "wait 0.5");
                var parts = Assert.Single(AircraftController.Instance.ActiveAircrafts).GetComponentsInChildren<UnityEngine.MonoBehaviour>().Where(part.IsInstanceOfType).ToList();
                Assert.NotEmpty(parts);

                // Read as a float by reflection; any part of the plane above 0 means a hit landed
                // within ten seconds.
                var field = part.GetField(lastHit, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                Until(() => parts.Any(p => (float)field.GetValue(p) > 0), 10);
                Assert.DoesNotContain(UnityEngine.Debug.Lines, line => line.StartsWith("ERROR"));
            }
        }

        [Fact]
        public void ARocketSplashSharesItsWholeDamageAmongTheEnemiesItHits()
        {
            var game = Veteran();
            game.Run("wait " + (GlobalConfigManager.Main.WaveStartDelay + 1));
            var enemies = EnemyController.Instance.ActiveEnemies.ToList();
            // Raising every enemy's hp to a million keeps all of them alive, so the damage taken
            // can be summed without losses.
            enemies.ForEach(e => e.Hp = e.CurrentHp = 1000000);

            var rocket = ProjectileController.Instance.PickProjectile(ProjectileConfigManager.Instance.GetById("rocket"));
            // A 600-damage rocket aimed at the first enemy's position.
            rocket.SetUp(new GunStats { Damage = 600 }, enemies[0].Position, enemies[0]);
            game.Run("wait 0.1");
            // The hp lost across all enemies adds up to the 600, however many enemies the splash
            // reached.
            Assert.Equal(600, enemies.Aggregate(BigInteger.Zero, (sum, e) => sum + 1000000 - e.CurrentHp));
        }

        [Fact]
        public void TheSpheresOfASphereGunCircleEvenlySpaced()
        {
            var game = Veteran(strong: true);
            AircraftController.Instance.BuyAircraft(AircraftConfigManager.Instance.GetByLevel(16));
            game.Run("tap Slot0", "wait 1", "drag Slot0 BattleArea", "wait 1");
            var spheres = AircraftController.Instance.ActiveAircrafts[0].GetComponentsInChildren<SphereBehaviour>()
                .Select(s => (UnityEngine.Vector2)s.transform.position).ToList();
            Assert.Equal(3, spheres.Count);
            // All three distances equal the first, to two decimal places, so the spheres form an
            // equilateral triangle.
            Assert.All(new[] { (0, 1), (1, 2), (2, 0) }, p => Assert.Equal(UnityEngine.Vector2.Distance(spheres[0], spheres[1]),
                UnityEngine.Vector2.Distance(spheres[p.Item1], spheres[p.Item2]), 2));
        }
    }
}
