/*
 * Spawns a tappable booster drop after enemy kills and tracks boosters that have been activated
 * and are still running. After Init creates the list, Prepare restores unexpired boosters from
 * saved BoosterData and subscribes to enemy kills. A kill spawns a drop only when the spawn
 * interval has passed and a rewarded ad is ready. Each frame, DoUpdate handles taps, moves the
 * drop along a curve from start point to end point, and once a second removes expired boosters.
 * ActivateBooster grants the reward and records timed boosters, and OnBoostersUpdated reports
 * every change to the active list.
 */
using System.Collections.Generic;
using GalaxyMerge.Behaviours;
using GalaxyMerge.Configs;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using GalaxyMerge.View.UI;
using Swift.Ads;
using UnityEngine;

namespace GalaxyMerge.Controllers
{
    public class BoosterController : SingletonController<BoosterController>, IGlobalControllerListener
    {
        /// <summary>
        /// Raised after the drop has been reset to the start point and made visible.
        /// </summary>
        public System.Action OnBoosterSpawn;

        [SerializeField]
        private Transform _drop;

        [SerializeField]
        private Transform _startPoint, _endPoint;

        [SerializeField]
        private AnimationCurve _moveCurve;

        [SerializeField]
        private float _deviationMultiplier;

        /// <summary>
        /// While true, the drop freezes in place but stays visible, because DoUpdate returns before
        /// moving it.
        /// </summary>
        public bool           StopBooster;
        /// <summary>
        /// Gates only kill-triggered spawns; direct SpawnBooster calls and the B key ignore it.
        /// </summary>
        public bool           CanSpawnBooster = true;

        public event System.Action<List<Booster>> OnBoostersUpdated;

        /// <summary>
        /// Normalized flight progress: 0 at the start point, and at 1 or more the drop hides.
        /// </summary>
        private float _dropMoveTime;

        /// <summary>
        /// Config carried by the drop in flight, or null when none; the random pick also excludes
        /// it.
        /// </summary>
        private BoosterConfig _flyingBooster;
        /// <summary>
        /// OverlapPointNonAlloc fills at most 24 colliders per tap; any further hits are ignored.
        /// </summary>
        private readonly Collider2D[] _colliderBuffer = new Collider2D[24];

        /// <summary>
        /// Collects expired boosters so ActiveBoosters is not modified while it is being
        /// enumerated.
        /// </summary>
        private readonly List<Booster> _boostersToRemove = new List<Booster>(10);
        private float                  _boosterCheckTime;

        public Transform      Drop => _drop;
        /// <summary>
        /// Null until Init runs, so Prepare and GetActiveBoosters depend on Init being called
        /// first.
        /// </summary>
        public List<Booster> ActiveBoosters { get; private set; }

        /// <summary>
        /// Restarts the flight from the start point even if a drop is already flying, replacing its
        /// config.
        /// </summary>
        public void SpawnBooster(BoosterConfig boosterConfig)
        {
            _drop.gameObject.SetActive(true);
            _flyingBooster            = boosterConfig;
            _drop.transform.position = _startPoint.position;
            _dropMoveTime            = 0;

            OnBoosterSpawn?.Invoke();
        }

        public void TapOnBooster()
        {
            SingletonBehaviour<EffectController>.Instance.Explosion.Play(_drop.transform.position);
            _drop.gameObject.SetActive(false);
            // The drop is hidden and the explosion plays even when no config is attached; only the
            // window is skipped.
            if (_flyingBooster == null)
            {
                return;
            }

            Window.Get<BoosterWindow>().Show(_flyingBooster);
        }

        public void SaveProfile() { }

        /// <summary>
        /// Lazily yields the configs of running boosters that match the given type, in activation
        /// order.
        /// </summary>
        public IEnumerable<BoosterConfig> GetActiveBoosters(BoosterType type)
        {
            foreach (var b in ActiveBoosters)
            {
                if (b.Config.Type != type)
                {
                    continue;
                }

                yield return b.Config;
            }
        }

        public void Init(GlobalController controller)
        {
            _drop.gameObject.SetActive(false);
            ActiveBoosters = new List<Booster>(10);
        }

        public void Prepare()
        {
            _drop.gameObject.SetActive(false);

            foreach (var booster in BoosterData.Data.ActiveBoosters)
            {
                // Parsed with the current culture, matching DateTime.Now.ToString() as used
                // elsewhere in this class.
                var activationDateTime = System.DateTime.Parse(booster.ActivationTime);
                var config             = SwiftGoogleSheetParser.SheetDictionarySingleton<BoosterConfig, Managers.BoosterConfigManager>.Instance.GetById(booster.Id);

                // Saved boosters whose id no longer exists in the sheet are dropped.
                if (config == null)
                {
                    continue;
                }

                var timeSpentOn = System.DateTime.Now - activationDateTime;

                // Example: Duration 300 and activated 200 s ago gives a kept booster with 100 s
                // left; at 301 s ago it is skipped.
                if (timeSpentOn.TotalSeconds > config.Duration)
                {
                    continue;
                }

                ActiveBoosters.Add(new Booster(config, System.DateTime.Parse(booster.ActivationTime)));
            }

            OnBoostersUpdated?.Invoke(ActiveBoosters);

            SingletonBehaviour<EnemyController>.Instance.OnEnemyKilled += OnEnemyKilled;

            // Starts the one-second timer for CheckActiveBoosters.
            _boosterCheckTime = Time.time;
        }

        private void OnEnemyKilled(EnemyBehaviour enemy)
        {
            if (!CanSpawnBooster)
            {
                return;
            }

            var secondsSinceLastBoosterSpawn = BoosterData.GetSecondsSince(BoosterData.Data.LastSpawnTime);

            // A result of -1 stores the current time. Because -1 is below any non-negative
            // frequency, this kill spawns nothing and the interval starts counting.
            if (secondsSinceLastBoosterSpawn == -1)
            {
                BoosterData.Data.LastSpawnTime = System.DateTime.Now.ToString();
            }

            var boosterSpawnFrequency = SwiftGoogleSheetParser.SheetSingleton<GlobalConfig, Managers.GlobalConfigManager>.Main.BoosterSpawnFrequency;

            // Example: frequency 120 and 90 s since the last spawn returns here; at 121 s the
            // check passes.
            if (secondsSinceLastBoosterSpawn < boosterSpawnFrequency)
            {
                return;
            }

            // The spawn time is not updated when no ad is ready, so the next kill tries again.
            if (!Ad.IsAdReady(AdType.Rewarded))
            {
                return;
            }

            BoosterData.Data.LastSpawnTime = System.DateTime.Now.ToString();

            var booster = SwiftGoogleSheetParser.SheetDictionarySingleton<BoosterConfig, Managers.BoosterConfigManager>.Instance.Items.Random();

            // Draws again until the config differs from the one in flight and is marked spawnable.
            while (booster == _flyingBooster || booster.Spawnable == 0)
            {
                booster = SwiftGoogleSheetParser.SheetDictionarySingleton<BoosterConfig, Managers.BoosterConfigManager>.Instance.Items.Random();
            }

            SpawnBooster(booster);
        }

        public void DoUpdate()
        {
            if (Input.GetMouseButtonDown(0))
            {
                // The tap is converted to world space, and only a collider on the drop's own
                // transform counts as a hit.
                var colliderCount = Physics2D.OverlapPointNonAlloc(Utils.Cam.Main.ScreenToWorldPoint(Input.mousePosition), _colliderBuffer);
                for (var i = 0; i < colliderCount; i++)
                {
                    if (_colliderBuffer[i].transform != _drop)
                    {
                        continue;
                    }

                    TapOnBooster();
                    break;
                }
            }

            // The B key spawns the Gold booster directly, skipping every spawn condition.
            if (Input.GetKeyDown(KeyCode.B))
            {
                var booster = SwiftGoogleSheetParser.SheetDictionarySingleton<BoosterConfig, Managers.BoosterConfigManager>.Instance.Items.Find(b =>
                    b.Type == BoosterType.Gold);
                SpawnBooster(booster);
            }

            // Limits expiry checks to about once per second.
            if (Time.time - _boosterCheckTime > 1f)
            {
                CheckActiveBoosters();
                _boosterCheckTime = Time.time;
            }

            if (!_drop.gameObject.activeSelf || _flyingBooster == null || StopBooster)
            {
                return;
            }

            if (_dropMoveTime < 1)
            {
                // Example: BoosterFloatingDuration 8 at 60 fps adds about 0.0021 per frame, so the
                // flight takes about 8 s.
                _dropMoveTime += Time.deltaTime / SwiftGoogleSheetParser.SheetSingleton<GlobalConfig, Managers.GlobalConfigManager>.Main.BoosterFloatingDuration;
                // Height is the start height plus the curve value scaled by the deviation, while x
                // moves linearly from start x to end x.
                var y              = _startPoint.position.y + _moveCurve.Evaluate(_dropMoveTime) * _deviationMultiplier;
                var x              = _dropMoveTime.Remap(0, 1, _startPoint.position.x, _endPoint.position.x);
                _drop.transform.position = new Vector3(x, y, 0);
            }
            else
            {
                // The flight ended without a tap, so the drop is discarded.
                _drop.gameObject.SetActive(false);
                _flyingBooster = null;
            }
        }

        /// <summary>
        /// Drops boosters whose saved state is gone or whose time has run out, and raises the event
        /// only if something was removed.
        /// </summary>
        private void CheckActiveBoosters()
        {
            _boostersToRemove.Clear();
            foreach (var b in ActiveBoosters)
            {
                if (BoosterData.GetBoosterState(b.Config) == null)
                {
                    _boostersToRemove.Add(b);
                    continue;
                }

                if (b.TimeLeft.TotalSeconds < 0)
                {
                    _boostersToRemove.Add(b);
                }
            }

            if (_boostersToRemove.Count <= 0)
            {
                return;
            }

            foreach (var b in _boostersToRemove)
            {
                ActiveBoosters.Remove(b);
            }

            OnBoostersUpdated?.Invoke(ActiveBoosters);
        }

        /// <summary>
        /// Applies the type-specific reward first, then records the booster only if it has a
        /// duration.
        /// </summary>
        public void ActivateBooster(BoosterConfig config)
        {
            switch (config.Type)
            {
                case BoosterType.Gems:
                    SingletonBehaviour<Managers.ShopManager>.Instance.Gems += config.Amount.GetValue();
                    break;

                case BoosterType.Gold:
                    SingletonBehaviour<Managers.ShopManager>.Instance.Gold
                        += TotalGoldData.Data.TotalGold.GetValue().MultiplyByFloat(config.Value, 1000);
                    break;

                case BoosterType.Aircrafts:
                    var level      = ShopData.Data.HighestAircraftLevel;
                    // The granted aircraft is the free-aircraft level tied to the highest level
                    // owned.
                    var freeLevel  = SwiftGoogleSheetParser.SheetDictionarySingleton<AircraftConfig, Managers.AircraftConfigManager>.Instance.GetByLevel(level).FreeAircraft;
                    var aircraftConfig = SwiftGoogleSheetParser.SheetDictionarySingleton<AircraftConfig, Managers.AircraftConfigManager>.Instance.GetByLevel(freeLevel);
                    var goldBox = SwiftGoogleSheetParser.SheetDictionarySingleton<BoxConfig, BoxConfigManager>.Instance.GetById("GoldBox");
                    // The count comes from the "aircrafts" sheet entry, not from the config passed
                    // in.
                    var amount = SwiftGoogleSheetParser.SheetDictionarySingleton<BoosterConfig, Managers.BoosterConfigManager>.Instance.GetById("aircrafts").Amount.GetValue();
                    SingletonBehaviour<AircraftController>.Instance.AddAircraftToEmptySlot(aircraftConfig, true, goldBox, (int) amount);
                    break;
            }

            // Boosters with zero duration are instant and are neither saved nor listed.
            if (config.Duration > 0)
            {
                var booster = new Booster(config, System.DateTime.Now);
                BoosterData.ActivateBooster(booster);
                ActiveBoosters.Add(booster);
                OnBoostersUpdated?.Invoke(ActiveBoosters);
            }

            // SaveProfile has an empty body here.
            SaveProfile();
        }

    }

    /// <summary>
    /// Pairs a booster config with the moment it was activated, so the time left can be derived.
    /// </summary>
    public class Booster
    {
        public readonly BoosterConfig Config;
        public          System.DateTime    ActivationTime;

        /// <summary>
        /// Example: Duration 600, activated 100 s ago, gives 500 s left; the value turns negative
        /// once the booster expires.
        /// </summary>
        public System.TimeSpan TimeLeft => System.TimeSpan.FromSeconds(Config.Duration) - (System.DateTime.Now - ActivationTime);

        public Booster(BoosterConfig config, System.DateTime activationTime)
        {
            ActivationTime = activationTime;
            Config         = config;
        }
    }
}
