/*
 * Runs enemy waves in a repeating cycle read from the wave config list, whose last entry is a boss
 * wave. DoUpdate waits WaveStartDelay after a wave ends. StartNextWave then splits the wave's
 * scaled HP across pooled spawn records, which are spawned one at a time, limited by _spawnDelay
 * and the on-screen cap. Kills reported by EnemyController advance progress and complete the wave,
 * moving the saved index on. A boss wave also runs a countdown, and when it expires progress drops
 * back to the first wave of the cycle.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using GalaxyMerge.Behaviours;
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;
using GalaxyMerge.Visuals;
using StateData = GalaxyMerge.Profile.ProfileNode<GalaxyMerge.Profile.WaveData.WaveDataContainer, GalaxyMerge.Profile.WaveData>;

namespace GalaxyMerge.Controllers
{
    public class WaveController : SingletonController<WaveController>, IGlobalControllerListener
    {
        public event Action<float> OnWaveProgressChanged;
        public event Action<float> OnBossTimerChanged;
        public event Action<float> OnBossHPChanged;

        public event Action<Wave> OnWaveStarted;
        public event Action<Wave> OnWaveCompleted;
        public event Action<Wave> OnWaveFailed;
        public event Action OnBossKilled;

        public Wave CurrentWave => _currentWave;



        /// <summary>
        /// While false, DoUpdate does nothing, so no wave starts, spawns or times out.
        /// </summary>
        [HideInInspector]
        public bool CanSpawnWave = true;
        [SerializeField]
        private float _spawnDelay = 0.5f;

        public bool BossIsDead;

        private Wave _currentWave;
        private float _lastSpawnTime;
        private readonly List<EnemyConfig> _enemyConfigsBuffer = new(25);
        private BigInteger _averageHp;
        private float _bossTimer;
        /// <summary>
        /// Set to -1 at wave start so the first comparison with a non-negative boss HP differs and
        /// raises OnBossHPChanged.
        /// </summary>
        private BigInteger _prevBossHp;
        private float _waveEndTime;
        /// <summary>
        /// Counts boss timeouts in the current cycle; CompleteWave reads it to choose which
        /// multiplier grows, then zeroes it.
        /// </summary>
        private int _bossFails;

        private Pool<EnemySpawn> _enemySpawnPool;

        public bool IsBossAppearing => GetBoss() != null && GetBoss().IsAppearing;

        public void SaveProfile()
        {
        }

        public void Init(GlobalController controller)
        {
            _enemySpawnPool = new Pool<EnemySpawn>(() => new EnemySpawn(), 50);

            // Kills are counted only after this subscription, so Init must run before any wave.
            EnemyController.Instance.OnEnemyKilled += OnEnemyKilled;
        }

        public void Prepare()
        {
            // Stamping the end time makes the first wave also wait WaveStartDelay.
            _waveEndTime = Time.time;
        }

        public void StartNextWave()
        {
            BossIsDead = false;
            _prevBossHp = -1;
            _enemySpawnPool.Reset();

            EnemyController.Instance.Prepare();

            // HP scale is WaveMultiplier raised to NormalWaveMultiplier times WaveMultiplierX
            // raised to DifficultWaveMultiplier; with 1.5, 2 and 2, 1 that is 2.25 × 2 = 4.5. A
            // non-positive result falls back to 1.
            float waveMultiplier =
                Mathf.Pow(GlobalConfigManager.Main.WaveMultiplier, StateData.Data.NormalWaveMultiplier);
            float xWaveMultiplier =
                Mathf.Pow(GlobalConfigManager.Main.WaveMultiplierX, StateData.Data.DifficultWaveMultiplier);
            float waveHpMultiplier = waveMultiplier * xWaveMultiplier;
            if (waveHpMultiplier <= 0)
            {
                waveHpMultiplier = 1.0f;
            }

            var waveConfig = WaveConfigManager.Instance.Items[StateData.Data.WaveIndex];

            // Only the last config index is a boss wave; with five configs that is index 4.
            var isBoss = StateData.Data.WaveIndex == WaveConfigManager.Instance.Items.Count - 1;
            if (isBoss)
            {
                MusicManager.Instance.OnBossBegin();
            }
            var waveNumber = StateData.Data.CurrentWave.GetValue();
            var waveHp = waveConfig.Hp.GetValue().MultiplyByFloat(waveHpMultiplier, 1000);
            var bossIndex = StateData.Data.BossIndex.GetValue();
            _bossTimer = GlobalConfigManager.Main.BossCooldown;

        
            _currentWave = new Wave(waveHp, waveConfig.EnemiesAmount, waveConfig.MaxEnemiesOnScreen, waveNumber,bossIndex, isBoss);
            
            _enemyConfigsBuffer.Clear();
            foreach (var enemyId in waveConfig.Enemies)
            {
                var foundConfig = EnemyConfigManager.Instance.GetById(enemyId);
                if (foundConfig == null)
                {
                    Debug.LogError("Didn't find enemy config with id: " + enemyId);
                }
                else
                {
                    _enemyConfigsBuffer.Add(foundConfig);
                }
            }

            var hpLeft = _currentWave.Hp;
            // BigInteger division truncates: 1000 HP over 3 enemies gives 333.
            _averageHp = hpLeft / waveConfig.EnemiesAmount;

            // Each spawn takes the average HP scaled by a random config's HpCoefficient, so hpLeft
            // can go negative when coefficients exceed 1, and then no HP is added below.
            while (_currentWave.EnemiesToSpawn.Count < waveConfig.EnemiesAmount)
            {
                var enemyConfig = _enemyConfigsBuffer.Random();
                var spawn = _enemySpawnPool.Pick();
                spawn.Hp = _averageHp.MultiplyByFloat(enemyConfig.HpCoefficient, 1000);
                spawn.Id = enemyConfig.Id;
                hpLeft -= spawn.Hp;
                _currentWave.EnemiesToSpawn.Add(spawn);
            }

            // Leftover HP goes to random spawns in chunks of half the average, at least 1 and
            // capped at what remains; for 1000 HP and three coefficient-1 enemies, 1 HP is left
            // and one enemy ends with 334.
            while (hpLeft > 0)
            {
                var rndSpawn = _currentWave.EnemiesToSpawn.Random();
                BigInteger addHp = BigInteger.Max(_averageHp / 2, 1);
                if (addHp > hpLeft)
                {
                    addHp = hpLeft;
                }

                rndSpawn.Hp += addHp;
                hpLeft -= addHp;
            }

            _currentWave.EnemiesAmount = _currentWave.EnemiesToSpawn.Count;

            OnWaveStarted?.Invoke(_currentWave);
        }

        private void OnEnemyKilled(EnemyBehaviour enemyBehaviour)
        {
            if (_currentWave != null)
            {
                // Every kill during a wave counts; 3 of 12 reports progress 0.25, and the wave
                // completes when kills reach EnemiesAmount.
                _currentWave.EnemiesKilled++;
                OnWaveProgressChanged?.Invoke((float)_currentWave.EnemiesKilled / _currentWave.EnemiesAmount);
                if (_currentWave.EnemiesKilled >= _currentWave.EnemiesAmount)
                {
                    if (_currentWave.IsBoss)
                    {
                        MusicManager.Instance.OnBossEnd();
                    }
                    CompleteWave();
                }
            }
        }

        public void OnBossDeathAnimStarted()
        {
            OnBossKilled?.Invoke();
        }

        private void SpawnNextEnemy()
        {
            if (_currentWave.EnemiesToSpawn.Count == 0)
            {
                return;
            }
            // Spawns are taken from the end of the list; the record is marked unused while its Hp
            // and Id still go to EnemyController.
            var nextSpawn = _currentWave.EnemiesToSpawn[_currentWave.EnemiesToSpawn.Count - 1];
            nextSpawn.Reset();
            _currentWave.EnemiesToSpawn.RemoveAt(_currentWave.EnemiesToSpawn.Count - 1);
            EnemyController.Instance.SpawnEnemy(nextSpawn);
            _lastSpawnTime = Time.time;
        }

        private void CompleteWave()
        {
            // The wave number and config index advance together; wrapping past the boss wave
            // starts a new cycle.
            StateData.Data.CurrentWave.Increment(1);
            StateData.Data.WaveIndex++;
            if (StateData.Data.WaveIndex >= WaveConfigManager.Instance.Items.Count)
            {
                StateData.Data.WaveIndex = 0;
                // A cycle with at least one boss timeout raises the normal multiplier; a cycle
                // cleared without one raises the X multiplier.
                if (_bossFails > 0)
                {
                    StateData.Data.NormalWaveMultiplier += 1;
                }
                else
                {
                    StateData.Data.DifficultWaveMultiplier += 1;
                }
                StateData.Data.BossIndex.Increment(1);
                _bossFails = 0;
                // The next wave waits for the zone switch to call back, and _currentWave stays set
                // until then.
                Parallax.Instance.SwitchZone(MoveToNextWave);
            }
            else
            {
                MoveToNextWave();
            }
        }

        private void MoveToNextWave()
        {
            StateData.Save();

            // Progress is saved before OnWaveCompleted; clearing _currentWave and stamping the end
            // time restart DoUpdate's start delay.
            OnWaveCompleted?.Invoke(_currentWave);

            _waveEndTime = Time.time;
            _currentWave = null;
            GlobalController.Instance.SaveProfile();
        }

        private void FailBoss()
        {
            var boss = GetBoss();
            if (boss)
            {
                boss.IsMoving = false;
                // A present boss flies away first and the fallback runs from its callback; with no
                // active enemy it runs at once.
                boss.PlayFlyingAwayAnim(2, FallbackToFirstWave);
            }
            else
            {
                FallbackToFirstWave();
            }
        }

        private void FallbackToFirstWave()
        {
            _bossFails++;
            // Steps the wave number back by config count minus one, the distance from the cycle's
            // first wave to its boss: with five configs, boss wave 10 becomes 6.
            StateData.Data.CurrentWave.Increment(-(WaveConfigManager.Instance.Items.Count - 1));
            StateData.Data.WaveIndex = 0;
            StateData.Save();
            OnWaveFailed?.Invoke(_currentWave);

            _waveEndTime = Time.time;
            _currentWave = null;
            GlobalController.Instance.SaveProfile();
            
            MusicManager.Instance.OnBossEnd();
        }

        private EnemyBehaviour GetBoss()
        {
            if (EnemyController.Instance.ActiveEnemies.Count <= 0)
            {
                return null;
            }

            // The first active enemy is treated as the boss; the result is null when none is
            // active.
            return EnemyController.Instance.ActiveEnemies[0];
        }

        public void DoUpdate()
        {
            if (!CanSpawnWave)
            {
                return;
            }
            if (_currentWave == null)
            {
                if (Time.time - _waveEndTime >= GlobalConfigManager.Main.WaveStartDelay)
                {
                    StartNextWave();
                }

                return;
            }

            if (_currentWave.IsBoss)
            {
                var boss = GetBoss();
                if (boss)
                {
                    // While the boss is appearing only its HP is reported; the timer is frozen and
                    // nothing spawns.
                    if (boss.IsAppearing)
                    {
                        if (_prevBossHp != boss.CurrentHp)
                        {
                            OnBossHPChanged?.Invoke(boss.CurrentHp.DivideFloat(boss.Hp, 1000));
                            _prevBossHp = boss.CurrentHp;
                        }

                        return;
                    }

                    if (_prevBossHp != boss.CurrentHp)
                    {
                        OnBossHPChanged?.Invoke(boss.CurrentHp.DivideFloat(boss.Hp, 1000));
                        _prevBossHp = boss.CurrentHp;
                    }
                }

                // The fraction is sent before the decrement, so it starts at 1 and falls toward 0
                // across BossCooldown seconds.
                OnBossTimerChanged?.Invoke(_bossTimer / GlobalConfigManager.Main.BossCooldown);
                _bossTimer -= Time.deltaTime;

                // The timer running out before BossIsDead is set counts as a failed boss.
                if (_bossTimer <= 0 && !BossIsDead)
                {
                    FailBoss();
                    return;
                }
            }

            // A spawn needs _spawnDelay elapsed since the last one, fewer active enemies than the
            // cap, and records left to spawn.
            if (Time.time - _lastSpawnTime < _spawnDelay ||
                EnemyController.Instance.ActiveEnemies.Count >= _currentWave.MaxEnemiesOnScreen ||
                _currentWave.EnemiesToSpawn.Count <= 0)
            {
                return;
            }

            SpawnNextEnemy();
        }
    }


    /// <summary>
    /// Record of one pending enemy's HP and config id; PickFromPool sets IsUsed and Reset clears
    /// it.
    /// </summary>
    public class EnemySpawn : IPoolable
    {
        public BigInteger Hp;
        public string Id;
        public bool IsUsed;

        public bool IsBeingUsed()
        {
            return IsUsed;
        }

        public void PickFromPool()
        {
            IsUsed = true;
        }

        public void Init()
        {
        }

        public void Reset()
        {
            IsUsed = false;
        }
    }

    /// <summary>
    /// Runtime state of one wave; EnemiesToSpawn shrinks as enemies spawn, while EnemiesAmount
    /// keeps the total used for progress and completion.
    /// </summary>
    public class Wave
    {
        public bool IsBoss;
        public BigInteger Index;
        public BigInteger BossIndex;
        public List<EnemySpawn> EnemiesToSpawn;
        public BigInteger Hp;
        public BigInteger CurrentHp;
        public int MaxEnemiesOnScreen;
        public int EnemiesAmount;

        public int EnemiesKilled;

        public Wave(BigInteger hp, int size, int maxEnemiesOnScreen, BigInteger index, BigInteger bossIndex, bool isBoss)
        {
            BossIndex = bossIndex;
            IsBoss = isBoss;
            Index = index;
            MaxEnemiesOnScreen = maxEnemiesOnScreen;
            Hp = hp;
            CurrentHp = hp;
            EnemiesToSpawn = new List<EnemySpawn>(size);
        }
    }
}
