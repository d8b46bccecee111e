/*
 * Boot and frame orchestrator of the scene. Start shows the loading window and runs its fake
 * progress, which calls StartLoad; once configs and assets are loaded, Init hands this controller
 * to every IGlobalControllerListener, prepares them, and from then on ticks them each frame, saves
 * the profile on request, on pause and on quit, and computes the offline earnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using GalaxyMerge.Behaviours;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using GalaxyMerge.View.UI;
using Swift.Purchaser;
using UnityEngine;

namespace GalaxyMerge.Controllers
{
    public class GlobalController : SingletonBehaviour<GlobalController>
    {
        // The camera size before anything scales to it; the damage multiplier, the booster list and
        // the projectile and enemy pools before the aircraft pool, whose aircraft compute their stats.
        private static readonly Type[] InitOrder =
        {
            typeof(CameraScaler), typeof(DamageBoosterManager), typeof(BoosterController), typeof(ProjectileController),
            typeof(EnemyProjectileController), typeof(EnemyController), typeof(AircraftController), typeof(TextDropController),
            typeof(WaveController), typeof(ProgressWheel), typeof(ShopManager), typeof(GoldEarningController),
            typeof(ManualFlightController)
        };

        // The restored boosters and the visible merge area before the aircraft come back from the
        // profile; the suggested aircraft before the board fills.
        private static readonly Type[] PrepareOrder =
        {
            typeof(BoosterController), typeof(ManualFlightController), typeof(ShopManager), typeof(AircraftController),
            typeof(EnemyController), typeof(WaveController), typeof(GoldEarningController), typeof(TextDropController),
            typeof(ProgressWheel)
        };

        [SerializeField] private bool _useDev;

        private readonly List<IGlobalControllerListener> _listeners = new List<IGlobalControllerListener>();
        private bool _initialized;
        private bool _paused;

        public event Action OnInitDone;
        public event Action OnProfileSaved;

        public bool UseDev
        {
            get { return _useDev; }
            set { _useDev = value; }
        }

        protected override void Awake()
        {
            base.Awake();

            // "wipe" comes from the settings' reset; an older stored "version" (the cheats' ResetVersion
            // sets 1) means a profile of an earlier config version, which is reset too.
            int version = GlobalConfigManager.Main.Version;
            if (PlayerPrefs.GetInt("wipe", 0) == 1 || PlayerPrefs.GetInt("version", version) < version)
            {
                ProfileManager.DeleteAll();
            }
            PlayerPrefs.DeleteKey("wipe");
            PlayerPrefs.SetInt("version", version);
            PlayerPrefs.Save();
        }

        private void Start()
        {
            StartCoroutine(Window.Show<LoadingWindow>().FakeLoad());
        }

        public void StartLoad()
        {
            AssetManager.LoadConfigsAndAssets(Init, GlobalData.Data.UseDevBalance);
        }

        public void AddListener(IGlobalControllerListener listener)
        {
            if (!_listeners.Contains(listener))
            {
                _listeners.Add(listener);
            }
        }

        public void Init()
        {
            if (_initialized)
            {
                return;
            }

            // Read before anything saves, since each save stamps a new session time.
            float secondsAway = ShopData.GetSecondsSince(ShopData.Data.LastSessionTime);

            foreach (MonoBehaviour behaviour in FindObjectsOfType<MonoBehaviour>(true))
            {
                if (behaviour is IGlobalControllerListener listener)
                {
                    AddListener(listener);
                }
            }

            foreach (IGlobalControllerListener listener in Ordered(InitOrder))
            {
                listener.Init(this);
            }

            SwiftPurchaser.Instance.Init();

            foreach (IGlobalControllerListener listener in Ordered(PrepareOrder))
            {
                listener.Prepare();
            }

            _initialized = true;
            OnInitDone?.Invoke();
            NotificationController.Instance.DeleteAllNotifications();
            Window.Show<GamePlayWindow>();
            ShowOfflineEarnings(secondsAway);
        }

        /// <summary>
        /// The listed types in that order, then the other listeners as found; the tutorial always
        /// last, since its steps change what the others set up.
        /// </summary>
        private List<IGlobalControllerListener> Ordered(Type[] order)
        {
            int Rank(IGlobalControllerListener listener)
            {
                if (listener is TutorialController) return order.Length + 1;
                int index = Array.IndexOf(order, listener.GetType());
                return index < 0 ? order.Length : index;
            }

            return _listeners.OrderBy(Rank).ToList();
        }

        private void ShowOfflineEarnings(float secondsAway)
        {
            var config = GlobalConfigManager.Main;
            if (secondsAway < config.OfflineEarningsDelayMinutes * 60 || !TutorialData.Data.Completed)
            {
                return;
            }

            float maxSeconds = config.OfflineEarningsMaxHours * 3600f;
            BigInteger earnings = GetEarnings(Mathf.Min(secondsAway, maxSeconds));
            if (earnings > 0)
            {
                Window.Get<OfflineEarningsWindow>().Show(earnings, GetEarnings(maxSeconds));
            }
        }

        private void Update()
        {
            if (!_initialized)
            {
                return;
            }

            for (int i = 0; i < _listeners.Count; i++)
            {
                _listeners[i].DoUpdate();
            }
        }

        public void SaveProfile()
        {
            // Before Prepare the listeners hold no state yet and would overwrite the saved one.
            if (!_initialized)
            {
                return;
            }

            foreach (IGlobalControllerListener listener in _listeners)
            {
                listener.SaveProfile();
            }

            OnProfileSaved?.Invoke();
            ProfileManager.Save();
        }

        private void OnApplicationPause(bool paused)
        {
            _paused = paused;
            if (paused)
            {
                SaveProfile();
                NotificationController.Instance.SetAllNotifications();
            }
            else
            {
                NotificationController.Instance.DeleteAllNotifications();
            }
        }

        // A quit usually follows a pause, which has saved already.
        private void OnApplicationQuit()
        {
            if (!_paused)
            {
                OnApplicationPause(true);
            }
        }

        public bool AdsAreReady()
        {
            return Swift.Ads.Ad.IsAdReady(Swift.Ads.AdType.Rewarded);
        }

        /// <summary>
        /// The gold the fighting aircraft earn from now until the given time (a time warp's hours, the
        /// gold a notification promises), times OfflineEarningsMultiplier.
        /// </summary>
        public BigInteger CalculateEarnings(DateTime until)
        {
            return GetEarnings(Mathf.Max((float)(until - DateTime.Now).TotalSeconds, 0f));
        }

        // Gold is the hp of destroyed enemies, so gold per second is the fighting aircraft's DPS.
        private static BigInteger GetEarnings(float seconds)
        {
            BigInteger goldPerSecond = BigInteger.Zero;
            foreach (AircraftBehaviour aircraft in AircraftController.Instance.ActiveAircrafts)
            {
                goldPerSecond += AircraftBehaviour.GetDPS(aircraft.Config.DPS.GetValue());
            }

            return (goldPerSecond * (long)seconds).MultiplyByFloat(GlobalConfigManager.Main.OfflineEarningsMultiplier);
        }
    }
}
