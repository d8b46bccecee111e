/*
 * Runs the player's aircraft: it builds them from pools and saved profile data, places them in
 * merge slots, and sends chosen ones into battle. The merge controller calls back into it as
 * listener and factory when items merge, are activated, returned, sold or created. It keeps two
 * lists in step: every living aircraft, and the subset that is fighting. Whenever the fighting set
 * or the enemies change, AssignAircraftSlots rebuilds each fighter's formation point and target.
 * Init runs before Prepare, because pools and merger setup must exist before Prepare restores
 * saved aircraft; SaveProfile writes the full list back.
 */
using System;
using System.Collections.Generic;
using GalaxyMerge.Behaviours;
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using GalaxyMerge.View.UI;
using SwiftGoogleSheetParser;
using ZalraTia;
using UnityEngine;

namespace GalaxyMerge.Controllers
{
    public class AircraftController : BehaviourController<AircraftBehaviour, AircraftConfig, AircraftController>,
        IMergerListener, IMergingItemsFactory
    {
        /// <summary>
        /// Cap on simultaneously fighting aircraft, checked in OnItemActivated; one below this cap
        /// is where the extra-plane window can appear.
        /// </summary>
        [SerializeField] private int _maxFightingAircraftsAmount = 5;
        [SerializeField] private float _distanceBetweenFightingAircrafts = 3f;

        /// <summary>
        /// Vertical offset given to aircraft that target an enemy while the merge area is hidden;
        /// the field above is used while it is visible.
        /// </summary>
        [SerializeField] private float _distanceBetweenFightingAircraftsWithHiddenMergeArea = 3f;
        [SerializeField] private Effect _appearEffect;

        private readonly List<AircraftBehaviour> _aircrafts = new List<AircraftBehaviour>();
        private readonly List<AircraftBehaviour> _activeAircrafts = new List<AircraftBehaviour>();
        /// <summary>
        /// Reused on every AssignAircraftSlots call, which clears it first, so slot lists are not
        /// reallocated each time.
        /// </summary>
        private readonly List<AircraftSlot> _slotsBuffer = new List<AircraftSlot>(25);
        /// <summary>
        /// Indexed by active aircraft count minus one, so entry n holds the formation for n+1
        /// free-flying aircraft.
        /// </summary>
        [SerializeField] private AircraftSlotArrangement[] _slotArrangements;
        public MergeController Merger;
        public CameraAnchor CameraAnchor { get; private set; }
        private float _lastIncomeTime;
        public float LastAdditionalPlaneTime;
        public List<AircraftBehaviour> ActiveAircrafts => _activeAircrafts;
        public List<AircraftBehaviour> Aircrafts => _aircrafts;
        public static Action<AircraftBehaviour> OnReturnFromBattle;
        public event Action<AircraftConfig> OnNewAircraftUnlocked;
        public event Action OnBuySuggested;

        public delegate void PlaneEvents();

        public override void Init(GlobalController controller)
        {
            // The base call builds the pools before the merger is set up, and Create and
            // PickFromPool depend on those pools.
            base.Init(controller);
            Merger.Init(this, this, GetMaxLevel());
            EnemyController.Instance.OnEnemyKilled += OnEnemyKilled;
            EnemyController.Instance.OnEnemySpawned += OnEnemySpawned;
            BoosterController.Instance.OnBoostersUpdated += OnBoostersUpdated;
            DamageBoosterManager.Instance.OnDamageBoosterUpdated += OnDamageBoosterUpdated;

            CameraAnchor = GetComponent<CameraAnchor>();
        }

        public override void Prepare()
        {
            base.Prepare();
            CreateAircraftsFromProfileData();
            AssignAircraftSlots();
            Merger.CanDrag = true;
        }

        public void OnBoostersUpdated(List<Booster> boosters)
        { 
            UpdateConfigs();
        }

        public void OnDamageBoosterUpdated()
        {
            UpdateConfigs();
        }

        public void UpdateConfigs()
        {
            // Each aircraft re-applies its own config, so values SetConfig derives are recomputed
            // after a booster change.
            foreach (AircraftBehaviour aircraftBehaviour in _aircrafts)
                aircraftBehaviour.SetConfig(aircraftBehaviour.Config);
        }

        public AircraftBehaviour CreateAircraft(AircraftConfig config, AircraftState state)
        {
            // Throws if the config id has no pool, since the pool lookup uses the dictionary
            // indexer.
            AircraftBehaviour aircraftBehaviour = PickFromPool(config);
            aircraftBehaviour.SetState(state);
            _aircrafts.Add(aircraftBehaviour);
            return aircraftBehaviour;
        }

        public override List<AircraftConfig> GetConfigs() => AircraftConfigManager.Instance.Items;

        private void OnEnemyKilled(EnemyBehaviour enemyBehaviour)
        {
            AssignAircraftSlots();
        }

        private void OnEnemySpawned(EnemyBehaviour enemyBehaviour)
        {
            AssignAircraftSlots();
        }

        public void OnItemsMerged(IMergeItem a, IMergeItem b)
        {
            // Both source items leave the aircraft lists here; the 'as' casts give null for
            // non-aircraft, and RemoveAll then matches nothing.
            RemoveAircraft(a as AircraftBehaviour);
            RemoveAircraft(b as AircraftBehaviour);

            // Unlock happens only when the merge result is higher than anything reached before:
            // merging two level-4 planes with a stored highest of 4 unlocks level 5.
            if (ShopData.Data.HighestAircraftLevel < a.Level + 1)
                UnlockNewAircraft(a.Level + 1);
        }

        private void RemoveAircraft(AircraftBehaviour aircraftBehaviour)
        {
            _aircrafts.RemoveAll(air => air == aircraftBehaviour);
            _activeAircrafts.RemoveAll(air => air == aircraftBehaviour);
        }

        private void UnlockNewAircraft(int level)
        {
            SingletonBehaviour<AnalyticsManager>.Instance.SendEventUnlockPlane(level);
            // The new highest level is stored and the shop suggestion is refreshed before saving,
            // so the saved shop data already includes both.
            ShopData.Data.HighestAircraftLevel = level;
            ShopManager.Instance.UpdateSuggestedAircraft();
            ShopData.Save();

            OnNewAircraftUnlocked?.Invoke(AircraftConfigManager.Instance.GetByLevel(level));
        }

        public void OnItemSlotChanged(IMergeItem item, SlotInfo oldSlot, SlotInfo newSlot)
        {

        }

        public AircraftBehaviour GetPrefab(AircraftConfig aircraftConfig)
        {
            return GetPool(aircraftConfig.Id).Prefab;
        }

        public void OnItemActivated(IMergeItem item, out bool success)
        {
            // Activation is refused during the early tutorial steps and when the fighting cap is
            // reached; success=false tells the merger the drop failed.
            if (TutorialData.Data.Step < 3)
            {
                success = false;
                return;
            }

            if (_activeAircrafts.Count >= _maxFightingAircraftsAmount)
            {
                success = false;
                return;
            }
            
            AircraftBehaviour aircraft = item as AircraftBehaviour;
            // At one below the cap (for example 4 of 5), with the merge area shown and a rewarded
            // ad loaded, the extra-plane window opens instead and this drop reports failure.
            if (_activeAircrafts.Count == _maxFightingAircraftsAmount - 1 && ManualFlightController.Instance.IsMergeAreaVisible && Swift.Ads.Ad.IsAdReady(Swift.Ads.AdType.Rewarded))
            {
                Window.Get<AdditionalPlaneWindow>().Show(aircraft.Config, aircraft);
                success = false;
                return;
            }

            aircraft.Transform.SetParent(null);
            success = true;
            ActivateAircraft(aircraft);
        }

        public void ActivateAircraft(AircraftBehaviour aircraft)
        {
            if (aircraft == null)
                return;
            aircraft.SetAction(AircraftAction.IsFighting);
            aircraft.Transform.SetParent(null);
            // The aircraft is marked fighting and added before the slots are rebuilt, so it
            // receives a formation point in the same pass.
            aircraft.IsActivated = true;
            _activeAircrafts.Add(aircraft);
            AssignAircraftSlots();
            if (ManualFlightController.Instance.IsMergeAreaVisible)
            {
                if (_appearEffect != null)
                {
                    // The effect is spawned 1.25 units below the aircraft, and the aircraft
                    // switches from IsFighting to Appearing; this only happens while the merge
                    // area is visible.
                    _appearEffect.Play(aircraft.Transform.position - Vector3.up * 1.25f);
                }

                aircraft.SetAction(AircraftAction.Appearing);
                SoundManager.Instance.PlaySound("appear");
            }
        }

        public void AssignAircraftSlots()
        {
            _slotsBuffer.Clear();
            int activeAircraftsCount = _activeAircrafts.Count;

            if (activeAircraftsCount == 0)
                return;

            // More fighters than formations cannot be placed, so slots are left as they were after
            // logging the error.
            if (activeAircraftsCount > _slotArrangements.Length)
            {
                Debug.LogError("Active aircraft amount is higher than arrangements amount!");
                return;
            }

            // Enemies become slots only during a current non-boss wave.
            bool enemySlots = WaveController.Instance.CurrentWave != null && !WaveController.Instance.CurrentWave.IsBoss;
            if (EnemyController.Instance.ActiveEnemies.Count > 1 && enemySlots)
                activeAircraftsCount -= EnemyController.Instance.ActiveEnemies.Count;

            if (activeAircraftsCount > 0)
            {
                foreach (AircraftSlotBehaviour aircraftSlotBehaviour in _slotArrangements[activeAircraftsCount - 1].Slots)
                {
                    // Formation slots are reset to no enemy, so a slot cannot keep an enemy index
                    // from an earlier pass.
                    aircraftSlotBehaviour.Slot.EnemyIndex = -1;
                    _slotsBuffer.Add(aircraftSlotBehaviour.Slot);
                }
            }

            if (enemySlots)
            {
                int order = 0;
                foreach (EnemyBehaviour enemy in EnemyController.Instance.ActiveEnemies)
                {
                    // Enemy slots take the enemy's current position, and their rank and enemy
                    // index both equal the enemy's position in ActiveEnemies.
                    var aircraftSlot = new AircraftSlot()
                    {
                        Point = enemy.Position,
                        Rank = order,
                        EnemyIndex = order
                    };
                    _slotsBuffer.Add(aircraftSlot);
                    order++;
                }
            }

            // After sorting ascending and reversing, the aircraft with the highest Order comes
            // first and is paired with the lowest-rank slot.
            _activeAircrafts.Sort((a1, a2) => a1.Order.CompareTo(a2.Order));
            _activeAircrafts.Reverse();
            _slotsBuffer.Sort((s1, s2) => s1.Rank.CompareTo(s2.Rank));

            for (int i = 0; i < _activeAircrafts.Count; i++)
            {
                // Draw order counts down from the list size, so the first aircraft gets the top
                // value, for example 3, 2, 1 for three fighters.
                _activeAircrafts[i].SetTopDownOrder(_activeAircrafts.Count - i);
                _activeAircrafts[i].FightingPoint = _slotsBuffer[i].Point;

                if (_slotsBuffer[i].EnemyIndex >= 0)
                {
                    // The enemy index refers to ActiveEnemies as it was when this pass built the
                    // buffer.
                    _activeAircrafts[i].TargetEnemy = EnemyController.Instance.ActiveEnemies[_slotsBuffer[i].EnemyIndex];
                    bool isMergeAreaVisible = ManualFlightController.Instance.IsMergeAreaVisible;
                    _activeAircrafts[i].EnemyOffsetY = isMergeAreaVisible ? _distanceBetweenFightingAircrafts : _distanceBetweenFightingAircraftsWithHiddenMergeArea;
                }
                else
                {
                    _activeAircrafts[i].TargetEnemy = null;
                }
            }
        }

        public void OnItemReturnedToSlot(IMergeItem item)
        {
            AircraftBehaviour aircraft = item as AircraftBehaviour;
            if (aircraft == null)
                return;
            // The aircraft is removed from the fighting list before the slots are rebuilt, so the
            // remaining fighters close ranks; listeners on the static event hear about it
            // afterwards.
            item.IsActivated = false;
            aircraft.SetAction(AircraftAction.IsInSlot);
            _activeAircrafts.Remove(aircraft);
            AssignAircraftSlots();
            OnReturnFromBattle?.Invoke(aircraft);
        }

        public void SellItem(IMergeItem item)
        {
            // Before tutorial step 7 a sale is refused by cancelling the drag, so the item stays
            // where it was.
            if (TutorialData.Data.Step < 7)
            {
                Merger.StopDraggingItem();
                return;
            }
            
            AircraftBehaviour behaviour = item as AircraftBehaviour;
            // Sale value is the current gold price scaled by the global selling percentage; a
            // price of 100 at 0.5 pays 50.
            var goldIncome = AircraftData.GetCurrentGoldPrice(behaviour.Config);
            goldIncome = goldIncome.MultiplyByFloat(GlobalConfigManager.Main.AircraftSellingPercentage);
            
            // The aircraft leaves both lists before it goes back to the pool, so Update and
            // SaveProfile no longer see it.
            RemoveAircraft(behaviour);
            behaviour.ReturnToPool();
            TextDropController.Instance.DropText("+" + goldIncome.ToPrettyString(), new Color(1f, 0.8009266f, 0f), behaviour.transform.position, Vector2.up * 2, 1f, 1).Velocity = Vector2.up * 10f;
            ShopManager.Instance.Gold += goldIncome;
            GlobalController.Instance.SaveProfile();
            SoundManager.Instance.PlaySound("goldGet");
        }
        
        public bool CanSell(IMergeItem item)
        {
            return TutorialData.Data.Step > 7;
        }

        public void Unlock(IMergeItem item)
        {
            AircraftBehaviour behaviour = item as AircraftBehaviour;
            // The slot's level text is shown again; this is the same text that box placement
            // hides.
            MergeController.Instance.GetContainer(item).Slot.EnableLevelText(true);
            if (behaviour == null) return;
            behaviour.BoxPopAnim();
        }

        public IMergeItem Create(int level, SlotInfo slot)
        {
            // As factory, the new aircraft's state is recorded in AircraftData first, then the
            // aircraft is created from that state.
            AircraftConfig newConfig = AircraftConfigManager.Instance.GetByLevel(level);
            return CreateAircraft(newConfig, AircraftData.SaveNewAircraft(newConfig, slot));
        }

        private void Update()
        {
            // Each frame, each living aircraft is ticked, whether it is fighting or sitting in a
            // slot.
            for (int i = 0; i < _aircrafts.Count; i++)
            {
                _aircrafts[i].Process();
            }
        }

        public override void SaveProfile()
        {
            // Stored states are rebuilt from scratch, so the saved set matches exactly the
            // aircraft currently alive.
            AircraftData.Data.AircraftStates.Clear();
            foreach (AircraftBehaviour aircraftBehaviour in _aircrafts)
            {
                AircraftData.SaveNewAircraft(aircraftBehaviour.Config, aircraftBehaviour.Slot, aircraftBehaviour.IsActivated);
            }

            AircraftData.Save();
        }

        private int GetMaxLevel()
        {
            return GlobalConfigManager.Main.MaxLevel;
        }

        private void CreateAircraftsFromProfileData()
        {
            // Offset alternates between -1 and 1, placing restored fighters at x = -10, 10, -10
            // and so on; it flips even when an aircraft could not be placed.
            int offset = -1;
            List<string> idList = new List<string>();
            foreach (AircraftState state in AircraftData.Data.AircraftStates)
            {
                AircraftConfig config = AircraftConfigManager.Instance.GetByLevel(state.Level);

                AircraftBehaviour aircraftBehaviour = AddAircraft(config, state);
                if (aircraftBehaviour && aircraftBehaviour.IsActivated)
                {
                    aircraftBehaviour.CachedTransform.position = new Vector3(offset * 10, 0, 0);
                }

                offset = offset * (-1);
                if (aircraftBehaviour == null)
                    continue;
                MergeController.Instance.GetContainer(aircraftBehaviour).Slot.EnableLevelText(true);
                foreach (GunBehaviour gun in aircraftBehaviour.GetGuns())
                {
                    // Each distinct projectile id gets 10 extra pooled instances once, however
                    // many restored guns use it.
                    if (gun == null || gun.ProjectileConfig == null || idList.Contains(gun.ProjectileConfig.Id))
                        continue;
                    
                    ProjectileController.Instance.IncreasePool(gun.ProjectileConfig.Id, 10);
                    idList.Add(gun.ProjectileConfig.Id);
                }
            }
        }

        private AircraftBehaviour AddAircraft(AircraftConfig config, AircraftState state)
        {
            // The saved slot is preferred and any free slot is the fallback; with no free slot,
            // the saved aircraft is not recreated.
            Slot slot = Merger.GetFreeSlot(state.Slot);

            if (slot == null)
                slot = Merger.GetAnyFreeSlot();

            if (slot == null)
                return null;

            AircraftBehaviour aircraftBehaviour = CreateAircraft(config, state);
            // Order is restored before activation, because AssignAircraftSlots sorts fighters by
            // it.
            aircraftBehaviour.Order = state.Order;
            Merger.AddItem(aircraftBehaviour, slot);

            if (state.IsFighting)
            {
                ActivateAircraft(aircraftBehaviour);
            }

            return aircraftBehaviour;
        }

        public void BuySuggestedAircraft()
        {
            Slot slot = Merger.GetAnyFreeSlot();
            // When anything subscribes to OnBuySuggested, slot 6 is used instead of the first free
            // slot.
            if (OnBuySuggested != null)
            {
                slot = Merger.GetSlot(6);
            }
            
            if (slot == null)
                return;

            AircraftConfig config = ShopManager.Instance.GetSuggestedToBuyAircraft();

            // The price is read before UpgradeAircraftPrice, so the player pays the current price
            // and the next purchase costs the upgraded one.
            var aircraftPrice = AircraftData.GetCurrentGoldPrice(config);

            // Not enough gold ends the purchase before any state changes.
            if (ShopManager.Instance.Gold < aircraftPrice)
                return;

            ShopManager.Instance.Gold -= aircraftPrice;
            AircraftState state = ShopManager.Instance.UnlockAircraft(config, slot.Info);
            AircraftData.UpgradeAircraftPrice(config);
            AddNewAircraft(config.Level, state, slot);
            ShopManager.Instance.UpdateSuggestedAircraft();
            OnBuySuggested?.Invoke();
        }

        public bool HasFreeSlots()
        {
            return Merger.GetAnyFreeSlot() != null;
        }

        public bool AddAircraftToSlot(AircraftConfig config, Slot slot, out AircraftBehaviour aircraftBehaviour)
        {
            aircraftBehaviour = null;
            // Adding is refused while an item is being dragged or when there is no slot; the out
            // value then stays null.
            if (Merger.IsDraggingItem())
            {
                return false;
            }

            if (slot == null)
            {
                return false;
            }

            AircraftState state = ShopManager.Instance.UnlockAircraft(config, slot.Info);
            aircraftBehaviour = AddNewAircraft(config.Level, state, slot);

            return true;
        }
        
        public bool AddAircraftToEmptySlot(AircraftConfig aircraftConfig, bool isBox, out AircraftBehaviour aircraftBehaviour, BoxConfig boxConfig)
        {
            Slot slot = Merger.GetAnyFreeSlot();
            var result = AddAircraftToSlot(aircraftConfig, slot, out aircraftBehaviour);

            if (isBox && result && boxConfig != null)
            {
                MergingItemContainer cont = Merger.GetContainer(aircraftBehaviour);
                cont.Locked = true;
                cont.transform.position = slot.Pivot;
                aircraftBehaviour.BoxStartAnim(boxConfig);
                cont.Slot.EnableLevelText(false);

                // The lambda gets a copy because an out parameter cannot be captured in a lambda.
                var aircraft = aircraftBehaviour;
				if (TutorialData.Data.Step > 7)
				{
					// After the tutorial, a box that is still locked opens itself 4 seconds later;
					// if it was already unlocked, the scheduled call does nothing.
					SwiftRoutine.Schedule(() => {
	                    if (cont.Locked)
	                    {
	                        cont.Locked = false;
	                        Unlock(aircraft);
	                    }
	                }, 4f);
				}
            }

            return result;
        }
        
        public bool AddAircraftToEmptySlot(AircraftConfig aircraftConfig, bool isBox, BoxConfig boxConfig, int amount = 1)
        {
            // The box level bonus is added first; a random bonus applies only below the highest
            // unlocked level. Range's integer upper bound is exclusive, so BonusRange 3 adds 1 or
            // 2.
            int level = aircraftConfig.Level + boxConfig.AddedLvl;
            if (UnityEngine.Random.value < boxConfig.BonusChance && level < ShopData.Data.HighestAircraftLevel)
            {
                level += UnityEngine.Random.Range(1, boxConfig.BonusRange);
            }

            aircraftConfig = AircraftConfigManager.Instance.GetByLevel(level);

            AircraftBehaviour behaviour;
            bool result = false;
            // Every copy uses the same rolled level; only the last call's result is returned.
            for (int i = 0; i < amount; i++)
            {
                result = AddAircraftToEmptySlot(aircraftConfig, isBox, out behaviour, boxConfig);
            }

            return result;
        }
        
        private AircraftBehaviour AddNewAircraft(int level, AircraftState state, Slot slot)
        {
            AircraftConfig newConfig = AircraftConfigManager.Instance.GetByLevel(level);
            AircraftBehaviour aircraftBehaviour = CreateAircraft(newConfig, state);
            Merger.AddItem(aircraftBehaviour, slot);
            SoundManager.Instance.PlaySound("newPlane");

            return aircraftBehaviour;
        }

        public void BuyAircraft(AircraftConfig config)
        {
            // The price is raised, then the aircraft is delivered as a box using the MarketBox box
            // config.
            AircraftData.UpgradeAircraftPrice(config);
            AddAircraftToEmptySlot(config, true, SheetDictionarySingleton<BoxConfig, BoxConfigManager>.Instance.GetById("MarketBox"), 1);
        }
    }
}
