/*
 * Keeps the player's gold and gem balances, spawns timed free aircraft drops, decides which
 * aircraft can be bought for gold and shows a suggested aircraft with its price. Init copies the
 * balances from ShopData and hooks profile saving. Prepare needs the aircraft pool and the booster
 * controller; it shows the first suggestion and refreshes it when boosters change. DoUpdate is
 * stepped each frame: it checks ad readiness once a second and attempts a free drop after
 * FreeDropFrequency seconds. SaveProfile writes the balances back to ShopData.
 */
using System.Collections.Generic;
using GalaxyMerge.Behaviours;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using GalaxyMerge.View.UI;
using Swift.Ads;
using System;
using System.Numerics;
using SwiftGoogleSheetParser;
using TMPro;
using UnityEngine;
using Extensions = GalaxyMerge.Utils.Extensions;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace GalaxyMerge.Managers
{
    public class ShopManager : SingletonBehaviour<ShopManager>, IGlobalControllerListener
    {
        [SerializeField]
        private TextMeshPro _suggestedAircraftPrice;
        [SerializeField]
        private Transform _suggestedAircraftContainer;
        /// <summary>
        /// Raised only after a free drop has been placed in a slot.
        /// </summary>
        public Action OnFreeDrop;

        private BigInteger _gold;
        public BigInteger Gold
        {
            get => _gold;
            set
            {
                // Handlers get the new value as their argument, but reading Gold inside a handler
                // still returns the old amount because the field is written after the invoke.
                // Setting an equal value raises nothing.
                if (_gold != value)
                    OnGoldAmountChanged?.Invoke(value);
                _gold = value;
            }
        }

        private BigInteger _gems;
        public BigInteger Gems
        {
            get => _gems;
            set
            {
                // Same order as Gold: the event fires before the field changes, and only for a
                // different value.
                if (_gems != value)
                    OnGemAmountChanged?.Invoke(value);
                _gems = value;
            }
        }
        
        public event Action<BigInteger> OnGoldAmountChanged;
        public event Action<BigInteger> OnGemAmountChanged;

        private AircraftBehaviour _currentSuggestedAircraft;
        private float _lastFreeIconUpdate;

        public void Init(GlobalController controller)
        {
            Gold = ShopData.Data.Gold.GetValue();
            Gems = ShopData.Data.Gems.GetValue();
            controller.OnProfileSaved += SaveProfile;
        }

        public void Prepare()
        {
            UpdateSuggestedAircraft();

            BoosterController.Instance.OnBoostersUpdated += OnBoostersUpdated;
        }

        public bool IsVideoAdReady(AdType ad = AdType.Rewarded)
        {
            // No ad offer until the highest level reaches 2. After that, the seconds since
            // LastAircraftForAdWatchTime must exceed AircraftForAdCooldown and an ad of the given
            // type must be loaded.
            if (ShopData.Data.HighestAircraftLevel < 2)
                return false;

            if (ShopData.GetSecondsSince(ShopData.Data.LastAircraftForAdWatchTime) >
                GlobalConfigManager.Main.AircraftForAdCooldown && Swift.Ads.Ad.IsAdReady(ad))
                return true;

            return false;
        }
        
        /// <summary>
        /// Starts at zero, so the first drop can come once Time.time passes FreeDropFrequency;
        /// SetLastFreeDropTime restarts the interval from a chosen time.
        /// </summary>
        private float _lastFreeDrop = 0f;
        public void SetLastFreeDropTime(float time)
        {
            _lastFreeDrop = time;
        }

        /// <summary>
        /// While false, free drops are held back but the interval keeps elapsing.
        /// </summary>
        public bool FreeDropEnabled = true;

        public void DoUpdate()
        {
            // Polls ad readiness at most once per second rather than every frame.
            if (Time.time - _lastFreeIconUpdate > 1f)
            {
                _lastFreeIconUpdate = Time.time;
                SetFreeIconActive(IsVideoAdReady());
            }

            if (Time.time - _lastFreeDrop > GlobalConfigManager.Main.FreeDropFrequency && AircraftController.Instance.Merger.CanDrag)
            {
                if (!FreeDropEnabled) return;

                // With no empty slot the timestamp stays unchanged, so the drop is retried every
                // frame until a slot frees.
                if (AircraftController.Instance.HasFreeSlots())
                {
                    // The dropped level comes from the FreeAircraft column of the row for the
                    // highest reached level, not from that level itself.
                    int level = ShopData.Data.HighestAircraftLevel;
                    var aircraftConfig =
                        SheetDictionarySingleton<AircraftConfig, AircraftConfigManager>.Instance.GetByLevel(level);
                    var freeAircraft = aircraftConfig.FreeAircraft;
                    var aircraftToSpawn =
                        SheetDictionarySingleton<AircraftConfig, AircraftConfigManager>.Instance.GetByLevel(
                            freeAircraft);

                    if (AircraftController.Instance.AddAircraftToEmptySlot(aircraftToSpawn, true,
                        SheetDictionarySingleton<BoxConfig, BoxConfigManager>.Instance.GetById("FreeBox"), 1))
                    {
                        // The interval restarts only when a slot was actually filled.
                        _lastFreeDrop = Time.time;
                        OnFreeDrop?.Invoke();
                    }
                }
            }
        }

        private void SetFreeIconActive(bool active)
        {
        }

        public AircraftConfig GetHighestCostAircraftForGold()
        {
            // Returns the gold-buyable config with the highest Level, or null when none qualifies;
            // since level starts at 0, a config of level 0 or below is never picked.
            int level = 0;
            AircraftConfig configReturn = null;
            foreach (var config in SheetDictionarySingleton<AircraftConfig, AircraftConfigManager>.Instance.Items)
            {
                if (IsAvailableForPurchaseForGold(config))
                {
                    var l = config.Level;

                    if (l > level)
                    {
                        level = l;
                        configReturn = config;
                    }
                }
            }

            return configReturn;
        }

        public AircraftState UnlockAircraft(AircraftConfig config, ZalraTia.SlotInfo info)
        {
            var state = AircraftData.SaveNewAircraft(config, info, false);
            // Order is set to the number of stored states as counted after SaveNewAircraft
            // returns.
            state.Order = AircraftData.Data.AircraftStates.Count;
            UpdateSuggestedAircraft();
            return state;
        }

        public bool IsUnlocked(AircraftConfig config)
        {
            return config.Level == 1 || config.Level <= ShopData.Data.HighestAircraftLevel;
        }

        public bool IsAvailableForPurchaseForGold(AircraftConfig config)
        {
            var highestLevelRank = ShopData.Data.HighestAircraftLevel;
            // && binds before ||. With highest level 5 only level 1 qualifies, with 6 levels 1 and
            // 2, and with 10 levels 1 to 6. Level 1 stays buyable below 6 even when highest minus
            // 4 is under 1.
            return config.Level == 1 && highestLevelRank < 6 || config.Level <= highestLevelRank - 4;
        }

        public void OnBoostersUpdated(List<Booster> activeBoosters)
        {
            UpdateSuggestedAircraft();
            Window.Get<UpgradesWindow>().UpdateShopItems();
        }

        public void UpdateSuggestedAircraft()
        {
            var config = SheetDictionarySingleton<AircraftConfig, AircraftConfigManager>.Instance.GetByLevel(ShopData.Data.HighestAircraftLevel);
            // A SuggestedAircraft of 0, or a level with no row, falls back to level 1.
            var suggestedLevel = config.SuggestedAircraft;

            AircraftConfig aircraft = null;
            if (suggestedLevel == 0)
            {
                aircraft = SheetDictionarySingleton<AircraftConfig, AircraftConfigManager>.Instance.GetByLevel(1);
            }
            else
            {
                aircraft =
                    SheetDictionarySingleton<AircraftConfig, AircraftConfigManager>.Instance.GetByLevel(
                        suggestedLevel);
            }

            if (aircraft == null) aircraft = SheetDictionarySingleton<AircraftConfig, AircraftConfigManager>.Instance.GetByLevel(1);

            // price
            _suggestedAircraftPrice.text = AircraftData.GetCurrentGoldPrice(aircraft).ToPrettyString(false);
            // The previous model goes back to the pool first, so only one suggested aircraft sits
            // in the container.
            if (_currentSuggestedAircraft != null)
                _currentSuggestedAircraft.ReturnToPool();
            var behaviour = AircraftController.Instance.PickFromPool(aircraft);
            behaviour.ChangeSortingOrder(false);
            _currentSuggestedAircraft = behaviour;
            behaviour.transform.SetParent(_suggestedAircraftContainer);
            behaviour.transform.localPosition = Vector3.zero;
            _suggested = aircraft;
        }

        public void SaveProfile()
        {
            ShopData.Data.Gold = new Model.SerializedBigInteger(Gold);
            ShopData.Data.Gems = new Model.SerializedBigInteger(Gems);
            // Local time in the current culture's default string format.
            ShopData.Data.LastSessionTime = DateTime.Now.ToString();
            ShopData.Save();
        }

        private AircraftConfig _suggested;
        public AircraftConfig GetSuggestedToBuyAircraft()
        {
            // Built on first request if no refresh has run yet.
            if (_suggested == null)
                UpdateSuggestedAircraft();

            return _suggested;
        }
    }
}
