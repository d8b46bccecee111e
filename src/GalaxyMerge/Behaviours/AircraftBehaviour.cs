/*
 * Runs one pooled aircraft through its states (boxed, parked in a slot, appearing, fighting, off
 * screen and dragged by the player) by switching sprites, trigger, guns and debug registration in
 * SetAction. Gun stats come from the config plus upgrade multipliers, active boosters and the
 * global damage multiplier, and are handed to each child gun through SetUp. An outside loop calls
 * Process each frame: it steers the rigidbody toward the target enemy or fighting point, ticks the
 * guns, flies off-screen aircraft sideways and holds the rest still. Starting and stopping a drag
 * also sends the other fighting aircraft off screen and brings them back. Init must run before
 * SetAction, because it caches the trigger, guns and ghost that SetAction uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GalaxyMerge.Managers;
using GalaxyMerge.Controllers;
using GalaxyMerge.Configs;
using GalaxyMerge.UI;
using ZalraTia;
using GalaxyMerge.Visuals;
using GalaxyMerge.Utils;
using GalaxyMerge.Profile;

namespace GalaxyMerge.Behaviours
{
    public class AircraftBehaviour : PooledBehaviour<AircraftConfig>, IMergeItem
    {
        /// <summary>
        /// Animator state names played by BoxStartAnim and BoxPopAnim through Animator.Play.
        /// </summary>
        private const string _boxStartAnim = "startBox";
        private const string _boxOpenAnim = "openBox";

        /// <summary>
        /// Invoked after CurrentAction is updated but before the chosen case runs, so listeners see
        /// the new action while sprites and guns still show the old one.
        /// </summary>
        public System.Action<AircraftAction> OnAircraftActionChanged;
        /// <summary>
        /// Invoked by BoxPopCoroutine once the box object is hidden, about 0.55 s (0.3 + 0.25)
        /// after BoxPopAnim starts.
        /// </summary>
        public System.Action OnBoxOpened;

        public AircraftState State { get; private set; }

        [SerializeField]
        private SpriteRenderer _mainSpriteRenderer;
        [SerializeField]
        private SpriteRenderer _topDownSpriteRenderer;
        [SerializeField]
        private GameObject _boxSpriteGo;
        [SerializeField]
        private SpriteRenderer _boxSpriteRenderer;
        [SerializeField]
        private Effect _boxOpenEffect;
        [SerializeField]
        private Sprite _lockedSprite;
        [SerializeField]
        private Sprite _bigSprite;
        [SerializeField]
        private Sprite _smallSprite;
        [SerializeField]
        private Sprite _topDownSprite;
        /// <summary>
        /// Renderers renumbered by SetTopDownOrder; if left empty in the inspector, Init fills it
        /// with the first child renderer other than the top-down renderer, then the top-down
        /// renderer itself.
        /// </summary>
        [SerializeField]
        private SpriteRenderer[] _topDownSpritesOrder;
        public Transform Ghost { get { return _ghost; } }
        public EnemyBehaviour TargetEnemy { get; set; }
        public Sprite BigSprite { get { return _bigSprite; } }
        public Sprite SmallSprite { get { return _smallSprite; } }
        public Sprite LockedSprite { get { return _lockedSprite; } }
        public GameObject BoxSpriteGo { get { return _boxSpriteGo; } }
        /// <summary>
        /// World position the aircraft drifts toward while fighting with no live target enemy.
        /// </summary>
        public Vector2 FightingPoint { get; set; }
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private GameObject _manualControlsRoot;
        public int Level { get { return Config.Level; } }
        public int Order { get; set; }
        /// <summary>
        /// Subtracted from the target enemy slot's y, so the aircraft aims this far lower than the
        /// slot.
        /// </summary>
        public float EnemyOffsetY { get; set; }
        public AircraftAction CurrentAction { get; private set; }
        /// <summary>
        /// Set to -1 or 1 by OnStartDragging; Process multiplies it by 10 to get the x the aircraft
        /// flies toward while off screen.
        /// </summary>
        public int OffScreenSide { get; set; }

        public bool IsActivated 
        { 
            get { return _activated; } 
            set { _activated = value;} 
        }

        /// <summary>
        /// Semi-transparent copy of the main sprite, built in Init at scene root, inactive until
        /// something else shows it.
        /// </summary>
        private Transform _ghost;
        private bool _activated;
        /// <summary>
        /// Random per-aircraft rate and phase for the sine wobble in Process, so each aircraft bobs
        /// on its own rhythm.
        /// </summary>
        private float _deviationRate;
        /// <summary>
        /// Smoothed direction toward the target; multiplied by _speed each frame in Process.
        /// </summary>
        private Vector2 _velocity;
        /// <summary>
        /// Ramps toward MaxSpeed while fighting; reset to 0 on entering IsFighting.
        /// </summary>
        private float _speed;
        private Vector2 _deviationOffset;
        private Collider2D _trigger;

        [SerializeField]
        private List<GunBehaviour> _guns;

        /// <summary>
        /// One object reused for every gun in OnConfigSetUp: CalculateGunStats overwrites it before
        /// each SetUp call, so all guns are handed the same instance.
        /// </summary>
        private readonly GunStats _gunStats = new GunStats();
        private readonly GunStats _manualControlGunStats = new GunStats();
        /// <summary>
        /// Sums of WeaponCoef over primary and secondary guns; each gun's ImpactCoef is its own
        /// coefficient over its group's sum, e.g. primaries of 2 and 3 get 0.4 and 0.6.
        /// </summary>
        private float _weaponCoefSum;
        private float _secondaryWeaponCoef;
        /// <summary>
        /// True between OnStartDragging and OnStopDragging; while set, Process skips movement and
        /// only fires guns under manual control.
        /// </summary>
        private bool _isDragging;
        private ParticleSystem[] _jetEffects;

        /// <summary>
        /// State.Order feeds the Order computed when the aircraft enters IsFighting.
        /// </summary>
        public void SetState(AircraftState state)
        {
            State = state;
        }

        /// <summary>
        /// One-time setup: caches collider and guns, builds the ghost, hides the main sprite,
        /// subscribes to config reloads, rolls the wobble values and initialises guns. The final
        /// SetAction(IsInSlot) needs _trigger and _guns, so it must stay last.
        /// </summary>
        public override void Init()
        {
            base.Init();

            _trigger = GetComponent<Collider2D>();
            _guns = new List<GunBehaviour>(GetComponentsInChildren<GunBehaviour>());
            // The ghost is created without a parent, so it lives at scene root and doesn't follow
            // the aircraft by itself.
            _ghost = new GameObject(name + "_ghost").transform;

            // The clone sits one sorting order behind the main sprite at 35% alpha.
            var spriteClone = Instantiate(_mainSpriteRenderer);
            spriteClone.sortingOrder--;
            spriteClone.color = spriteClone.color.SetAlpha(0.35f);
            spriteClone.transform.SetParent(_ghost);
            spriteClone.transform.localPosition = _mainSpriteRenderer.transform.localPosition;
            spriteClone.gameObject.SetActive(true);

            _ghost.gameObject.SetActive(false);
            // The main sprite starts hidden; the closing SetAction(IsInSlot) shows it again.
            _mainSpriteRenderer.gameObject.SetActive(false);

            IsActivated = false;

            // Re-applies the current config whenever configs reload; UpdateConfig ignores the
            // event until a config has been assigned.
            AircraftConfigManager.Instance.OnConfigsUpdated += UpdateConfig;

            var deviation = AircraftMovementConfigManager.Main.DeviationOffset;
            // x is drawn from [-deviation, deviation] and y from [0, deviation]; in Process x
            // shifts the phase of the vertical wobble and y the horizontal one.
            _deviationOffset = new Vector2(UnityEngine.Random.Range(-deviation, deviation), UnityEngine.Random.Range(0f, deviation));
            _deviationRate = UnityEngine.Random.Range(1f, 2f);

            // Includes inactive particle systems; Hierarchy scaling makes the jet effects follow
            // the aircraft's transform scale, such as the zero-to-one scale in AppearingAnimation.
            _jetEffects = _topDownSpriteRenderer.transform.GetComponentsInChildren<ParticleSystem>(true);

            foreach (var item in _jetEffects)
            {
                var main = item.main;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }

            if (_topDownSpritesOrder.Length == 0)
            {
                _topDownSpritesOrder = new[] { Array.Find(_topDownSpriteRenderer.GetComponentsInChildren<SpriteRenderer>(), r => r != _topDownSpriteRenderer), _topDownSpriteRenderer };
            }


            foreach (var item in _guns)
            {
                item.Init();
            }

            // Every aircraft leaves Init parked: main sprite shown, trigger off, guns inactive.
            SetAction(AircraftAction.IsInSlot);
        }

        private void UpdateConfig()
        {
            if (Config != null)
            {
                SetConfig(Config);
            }
        }

        /// <summary>
        /// Stores the action, notifies listeners, then sets sprite visibility, manual-control root,
        /// trigger, guns and debug registration for that action. An action with no case changes
        /// nothing but CurrentAction.
        /// </summary>
        public void SetAction(AircraftAction action)
        {
            CurrentAction = action;
            OnAircraftActionChanged?.Invoke(action);

            switch (action)
            {
                case AircraftAction.IsFighting:

                    if (_manualControlsRoot)
                    {
                        _manualControlsRoot.SetActive(false);
                    }

                    _topDownSpriteRenderer.gameObject.SetActive(true);


                    _mainSpriteRenderer.gameObject.SetActive(false);

                    // Detaches from any parent so the fighting aircraft moves in world space,
                    // driven by Process.
                    Transform.SetParent(null);

                    _trigger.enabled = true;
                    IsActivated = true;
                    ChangeSortingOrder(false);
                    // Speed and velocity restart from zero, so Process ramps the aircraft up from
                    // standstill each time it enters combat.
                    _speed = 0f;
                    _velocity = Vector3.zero;

                    Body.velocity = Vector2.zero;

                    for (var i = 0; i < _guns.Count; i++)
                    {
                        _guns[i].gameObject.SetActive(true);
                    }

                    // Example: Level 3 with State.Order 7 gives 307.
                    Order = Level * 100 + State.Order;

                    // An aircraft still showing its box plays the opening animation;
                    // BoxPopCoroutine hides the box later.
                    if (BoxIsActive())
                    {
                        BoxPopAnim();
                    }

                    // Recomputes gun stats with the upgrades and boosters that are active now.
                    OnConfigSetUp(Config);

                    DebugDamageInfo.Instance.AddPlane(this);


                    break;
                // Parked state: side-view sprite shown; top-down sprite, trigger and guns off; not
                // activated, so ReadyToBeMerged returns true.
                case AircraftAction.IsInSlot:

                    IsActivated = false;

                    _velocity = Vector3.zero;
                    Body.velocity = Vector2.zero;

                    if (_manualControlsRoot)
                    {
                        _manualControlsRoot.SetActive(false);
                    }


                    _topDownSpriteRenderer.gameObject.SetActive(false);
                    _mainSpriteRenderer.gameObject.SetActive(true);

                    DebugDamageInfo.Instance.RemovePlane(this);

                    _trigger.enabled = false;
                    ChangeSortingOrder(false);

                    for (var i = 0; i < _guns.Count; i++)
                    {
                        _guns[i].gameObject.SetActive(false);
                    }

                    DebugDamageInfo.Instance.RemovePlane(this);

                    break;
                // Stays activated but guns are disabled and the trigger is left as it was; Process
                // flies it toward the OffScreenSide edge.
                case AircraftAction.IsOffScreen:

                    IsActivated = true;

                    if (_manualControlsRoot)
                    {
                        _manualControlsRoot.SetActive(false);
                    }

                    _topDownSpriteRenderer.gameObject.SetActive(true);


                    _mainSpriteRenderer.gameObject.SetActive(false);

                    DebugDamageInfo.Instance.RemovePlane(this);

                    foreach (var gun in _guns)
                    {
                        gun.gameObject.SetActive(false);
                    }

                    DebugDamageInfo.Instance.RemovePlane(this);
                    break;
                // Builds one damage figure from the DPS of every aircraft that is fighting or
                // manually controlled. This one counts too, since CurrentAction was already set
                // above, so the dragged aircraft fires with the whole squad's damage.
                case AircraftAction.IsManuallyControlled:

                    // The side bar shows twice the current booster multiplier, e.g. 1.5 shows
                    // "X3".
                    var currentBoosterMultiplier = DamageBoosterManager.Instance.CurrentMultiplier * 2;
                    SideBarMessage.Instance.ShowMessage("X" + currentBoosterMultiplier, 1f, 140f);

                    _trigger.enabled = true;
                    IsActivated = true;
                    _topDownSpriteRenderer.gameObject.SetActive(true);

                    var currentDps = (System.Numerics.BigInteger)0;

                    foreach (var aircraft in AircraftController.Instance.Aircrafts)
                    {
                        if (aircraft.CurrentAction == AircraftAction.IsFighting || aircraft.CurrentAction == AircraftAction.IsManuallyControlled)
                        {
                            // Each aircraft's DPS passes through the damage upgrade and active
                            // damage boosters before it is added.
                            currentDps += GetGunStat(aircraft.Config.DPS.GetValue(), UpgradeType.Damage, BoosterType.Damage);
                        }
                    }

                    // The coefficient sums are rebuilt here because the ImpactCoef values below
                    // divide by them.
                    _weaponCoefSum = 0f;
                    _secondaryWeaponCoef = 0f;

                    for (int i = 0; i < _guns.Count; i++)
                    {
                        if (_guns[i].Primary)
                        {
                            _weaponCoefSum += _guns[i].WeaponCoef;
                        }
                        else
                        {
                            _secondaryWeaponCoef += _guns[i].WeaponCoef;
                        }
                    }

                    // The total is then scaled by the global damage multiplier and by the
                    // manual-flight damage multiplier.
                    currentDps = currentDps.MultiplyByFloat(DamageBoosterManager.Instance.CurrentMultiplier, 1000);

                    currentDps = currentDps.MultiplyByFloat(ManualFlightConfigManager.Main.DamageMultiplier, 1000);

                    for (var i = 0; i < _guns.Count; i++)
                    {
                        // Unlike OnConfigSetUp, each gun gets its own GunStats here, and FireRate
                        // is the raw config value with no upgrade or booster applied.
                        var critChance = GetGunStat(Config.CritChance, UpgradeType.CritChance, BoosterType.CritChance);
                        var critAmount = GetGunStat(Config.CritAmount, UpgradeType.CritAmount, BoosterType.CritAmount);

                        var gunStats = new GunStats();
                        gunStats.DPS = currentDps;
                        gunStats.Damage = currentDps.MultiplyByFloat(Config.FireRate, 1000);
                        gunStats.FireRate = Config.FireRate;
                        gunStats.CritAmount = critAmount;
                        gunStats.CritChance = critChance;
                        gunStats.ProjectileSpeed = Config.ProjectileSpeed;

                        if (_guns[i].Primary)
                        {
                            gunStats.ImpactCoef = _guns[i].WeaponCoef / _weaponCoefSum;
                        }
                        else
                        {
                            gunStats.ImpactCoef = _guns[i].WeaponCoef / _secondaryWeaponCoef;
                        }

                        // Damage is raised to at least 1, so a very small DPS never produces
                        // zero-damage hits.
                        if (gunStats.Damage <= 0L)
                        {
                            gunStats.Damage = 1L;
                        }

                        _guns[i].SetUp(gunStats, this);
                        _guns[i].gameObject.SetActive(true);
                    }

                    if (_manualControlsRoot)
                    {
                        _manualControlsRoot.SetActive(true);
                    }

                    _mainSpriteRenderer.gameObject.SetActive(false);

                    DebugDamageInfo.Instance.AddPlane(this);

                    break;

                // Hides both aircraft sprites and shows only the box object; trigger and guns are
                // left as they were.
                case AircraftAction.IsInBox:

                    ChangeSortingOrder(false);

                    IsActivated = false;

                    if (_manualControlsRoot)
                    {
                        _manualControlsRoot.SetActive(false);
                    }

                    _topDownSpriteRenderer.gameObject.SetActive(false);


                    _mainSpriteRenderer.gameObject.SetActive(false);

                    _boxSpriteGo.SetActive(true);

                    DebugDamageInfo.Instance.RemovePlane(this);

                    break;

                // AppearingAnimation switches to IsFighting after 0.15 s; until then CurrentAction
                // stays Appearing.
                case AircraftAction.Appearing:
                    StartCoroutine(AppearingAnimation());

                    DebugDamageInfo.Instance.RemovePlane(this);
                    break;


                default:
                    break;
            }
        }

        /// <summary>
        /// After the base setup, hides the box, rebuilds the primary and secondary coefficient
        /// sums, then fills _gunStats for each gun and hands it over. The sums must be complete
        /// before the second loop, because each ImpactCoef divides by them.
        /// </summary>
        protected override void OnConfigSetUp(AircraftConfig config)
        {
            base.OnConfigSetUp(config);

            if (_boxSpriteGo != null)
            {
                _boxSpriteGo.SetActive(false);
            }

            _weaponCoefSum = 0f;
            _secondaryWeaponCoef = 0f;

            for (int i = 0; i < _guns.Count; i++)
            {
                if (_guns[i].Primary)
                {
                    _weaponCoefSum += _guns[i].WeaponCoef;
                }
                else
                {
                    _secondaryWeaponCoef += _guns[i].WeaponCoef;
                }
            }

            for (var i = 0; i < _guns.Count; i++)
            {
                CalculateGunStats(i);
                _guns[i].SetUp(_gunStats, this);
            }
        }

        /// <summary>
        /// The damage upgrade adds a share of the base, each active damage booster then compounds
        /// on the running total, and the global damage multiplier is applied last.
        /// </summary>
        public static System.Numerics.BigInteger GetDPS(System.Numerics.BigInteger baseDamage)
        {
            var damageUpgradeConfig = UpgradeConfigManager.Instance.GetByType(UpgradeType.Damage);
            var damageUpMul = UpgradeData.GetCurrentMultiplier(damageUpgradeConfig);
            var damageUpReward = baseDamage.MultiplyByFloat(damageUpMul, 1000);

            var damage = baseDamage + damageUpReward;

            var boosters = BoosterController.Instance.GetActiveBoosters(BoosterType.Damage);

            foreach (var booster in boosters)
            {
                damage += damage.MultiplyByFloat(booster.Value, 1000);
            }

            damage = damage.MultiplyByFloat(DamageBoosterManager.Instance.CurrentMultiplier, 1000);

            return damage;
        }

        /// <summary>
        /// Upgrades and boosters lower the value, each booster compounding: base 1.0 with upgrade
        /// multiplier 0.2 gives 0.8, and one 0.5 booster then gives 0.4.
        /// </summary>
        public static float GetFireRate(float baseFireRate)
        {
            UpgradeConfig fireRateUpgradeConfig = UpgradeConfigManager.Instance.GetByType(UpgradeType.FireRate);
            var fireRateUpReward = baseFireRate * UpgradeData.GetCurrentMultiplier(fireRateUpgradeConfig);

            float fireRate = baseFireRate - fireRateUpReward;

            var boosters = BoosterController.Instance.GetActiveBoosters(BoosterType.FireRate);
            foreach (var booster in boosters)
            {
                fireRate -= fireRate * booster.Value;
            }

            return fireRate;
        }


        /// <summary>
        /// Unlike the BigInteger overload, boosters add their value directly instead of
        /// compounding: base 0.1 with upgrade multiplier 0.5 gives 0.15, and a 0.05 booster gives
        /// 0.2.
        /// </summary>
        public static float GetGunStat(float baseValue, UpgradeType upgradeType, BoosterType boosterType)
        {
            UpgradeConfig upgradeConfig = UpgradeConfigManager.Instance.GetByType(upgradeType);
            var upReward = baseValue * UpgradeData.GetCurrentMultiplier(upgradeConfig);

            var modifiedValue = baseValue + upReward;

            var boosters = BoosterController.Instance.GetActiveBoosters(boosterType);
            foreach (var booster in boosters)
            {
                modifiedValue += booster.Value;
            }

            return modifiedValue;
        }

        /// <summary>
        /// Boosters compound on the running total as in GetDPS, but no global multiplier is applied
        /// here; callers apply DamageBoosterManager themselves.
        /// </summary>
        public static System.Numerics.BigInteger GetGunStat(System.Numerics.BigInteger baseValue, UpgradeType upgradeType, BoosterType boosterType)
        {
            UpgradeConfig upgradeConfig = UpgradeConfigManager.Instance.GetByType(upgradeType);
            var upReward = baseValue.MultiplyByFloat(UpgradeData.GetCurrentMultiplier(upgradeConfig), 1000);

            var modifiedValue = baseValue + upReward;

            var boosters = BoosterController.Instance.GetActiveBoosters(boosterType);
            foreach (var booster in boosters)
            {
                modifiedValue += modifiedValue.MultiplyByFloat(booster.Value, 1000);
            }

            return modifiedValue;
        }

        /// <summary>
        /// Overwrites the shared _gunStats and relies on the coefficient sums from OnConfigSetUp.
        /// Only ImpactCoef depends on gunIndex; every other field comes out the same for each gun.
        /// </summary>
        private void CalculateGunStats(int gunIndex)
        {
            var dps = GetGunStat(Config.DPS.GetValue(), UpgradeType.Damage, BoosterType.Damage);
            dps = dps.MultiplyByFloat(DamageBoosterManager.Instance.CurrentMultiplier, 1000);

            float fireRate = GetFireRate(Config.FireRate);

            var critChance = GetGunStat(Config.CritChance, UpgradeType.CritChance, BoosterType.CritChance);
            var critAmount = GetGunStat(Config.CritAmount, UpgradeType.CritAmount, BoosterType.CritAmount);

            _gunStats.DPS = dps;
            _gunStats.Damage = dps.MultiplyByFloat(Config.FireRate, 1000);
            _gunStats.FireRate = fireRate;
            _gunStats.CritAmount = critAmount;
            _gunStats.CritChance = critChance;
            _gunStats.ProjectileSpeed = Config.ProjectileSpeed;

            if (_guns[gunIndex].Primary)
            {
                _gunStats.ImpactCoef = _guns[gunIndex].WeaponCoef / _weaponCoefSum;
            }
            else
            {
                _gunStats.ImpactCoef = _guns[gunIndex].WeaponCoef / _secondaryWeaponCoef;
            }

            if (_gunStats.Damage <= 0L)
            {
                _gunStats.Damage = 1L;
            }
        }

        /// <summary>
        /// Holds the aircraft at zero scale for 0.15 s, then enters IsFighting and restores full
        /// scale.
        /// </summary>
        private IEnumerator AppearingAnimation()
        {
            CachedTransform.localScale = Vector3.zero;
            yield return new WaitForSeconds(0.15f);
            SetAction(AircraftAction.IsFighting);
            CachedTransform.localScale = Vector3.one;
        }

        /// <summary>
        /// Per-frame update: while dragging, only gun firing; while fighting, steering toward the
        /// target plus gun ticks; while off screen, a sideways exit; otherwise the body is held
        /// still.
        /// </summary>
        public void Process() 
        {
            if (_isDragging)
            {
                // While dragged, guns fire only under manual control and not while a boss is
                // appearing; ProcessDragging drives the body, so no movement is applied here.
                if (CurrentAction == AircraftAction.IsManuallyControlled && !WaveController.Instance.IsBossAppearing)
                {
                    for (int i = 0; i < _guns.Count; i++)
                    {
                        _guns[i].Process(true, null);
                    }
                }

                return;
            }

            if (CurrentAction == AircraftAction.IsFighting)
            {
                var globalPos = (Vector2)CachedTransform.position;

                var aircraftMovementConfig = AircraftMovementConfigManager.Main;
                // Falls back to FightingPoint when there is no target or it is dead; Unity's bool
                // check also treats a destroyed enemy as missing.
                bool hasEnemy = TargetEnemy && !TargetEnemy.Dead;
                var targetPosX = hasEnemy ? TargetEnemy.Position.x : FightingPoint.x;
                var targetPosY = hasEnemy ? TargetEnemy.Slot.transform.position.y - EnemyOffsetY : FightingPoint.y;
                var target = new Vector2(targetPosX, targetPosY);

                // Velocity eases toward the full offset to the target at Inertia per second while
                // speed ramps toward MaxSpeed, and the step is their product, so a distant target
                // is approached faster.
                _velocity = Vector3.Lerp(_velocity, target - globalPos, Time.deltaTime * aircraftMovementConfig.Inertia);
                _speed = Mathf.Lerp(_speed, aircraftMovementConfig.MaxSpeed, Time.deltaTime * aircraftMovementConfig.Acceleration);

                globalPos += _velocity * Time.deltaTime * _speed;

                // Sine wobble added on top of the step, with amplitudes taken from the config's
                // Deviation.
                globalPos.y += Mathf.Sin(Time.time * _deviationRate + _deviationOffset.x) * aircraftMovementConfig.Deviation.y;
                globalPos.x += Mathf.Sin(Time.time * _deviationRate + _deviationOffset.y) * aircraftMovementConfig.Deviation.x;

                // Sets the velocity so that one physics step lands on the computed position, e.g.
                // 0.1 units with fixedDeltaTime 0.02 gives 5 units/s.
                Body.velocity = (globalPos - Body.position) / Time.fixedDeltaTime;


                for (var i = 0; i < _guns.Count; i++)
                {
                    _guns[i].Process(false, null);
                }

            }

            if (CurrentAction == AircraftAction.IsOffScreen)
            {
                // Heads horizontally toward x = OffScreenSide × 10 at speed 8, keeping the current
                // y, and eases into that velocity instead of snapping to it.
                var offScreenVelocity = (new Vector2(OffScreenSide * 10, Body.position.y) - Body.position).normalized * 8;
                Body.velocity = Vector2.Lerp(Body.velocity, offScreenVelocity, Time.deltaTime * 2f);
                return;
            }

            // Every other action, such as IsInSlot, IsInBox or Appearing, holds the body still.
            if (CurrentAction != AircraftAction.IsFighting)
            {
                Body.velocity = Vector2.zero;
                _velocity = Vector2.zero;
            }
        }

        /// <summary>
        /// Example: order 10 gives the first non-null renderer 11 and the next 12; null entries are
        /// skipped without using up a number.
        /// </summary>
        public void SetTopDownOrder(int order)
        {
            var i = 0;
            foreach (var renderer in _topDownSpritesOrder)
            {
                if (renderer == null)
                {
                    continue;
                }

                renderer.sortingOrder = order + 1 + i++;
            }
        }

        /// <summary>
        /// Shows the box with the sprite from boxConfig and hides the main sprite until
        /// BoxPopCoroutine decides whether to show it again.
        /// </summary>
        public void BoxStartAnim(BoxConfig boxConfig)
        {
            _boxSpriteGo.SetActive(true);
            _boxSpriteRenderer.sprite = boxConfig.BoxSprite;

            HideSprite();

            _animator.Play(_boxStartAnim);
        }

        public void BoxPopAnim()
        {
            _animator.Play(_boxOpenAnim);

            StartCoroutine(BoxPopCoroutine());
        }

        /// <summary>
        /// The effect plays 0.3 s in, the box hides 0.25 s later, then OnBoxOpened fires. The main
        /// sprite returns only if the aircraft is not activated, so a fighting aircraft keeps just
        /// its top-down view.
        /// </summary>
        private IEnumerator BoxPopCoroutine()
        {
            yield return new WaitForSeconds(0.3f);
            _boxOpenEffect.Play(Transform.position);

            yield return new WaitForSeconds(0.25f);
            _boxSpriteGo.SetActive(false);

            ChangeSortingOrder(false);

            OnBoxOpened?.Invoke();

            if (!IsActivated)
            {
                _mainSpriteRenderer.gameObject.SetActive(true);
            }
        }

        public bool BoxIsActive()
        {
            // Uses activeInHierarchy, so the box also counts as inactive when any parent is
            // inactive.
            return _boxSpriteGo.activeInHierarchy;
        }

        public void StartMergeAnimation()
        {
            ChangeSortingOrder(true);
        }

        /// <summary>
        /// The sorting order is reset before the aircraft goes back to the pool, so a reused
        /// instance starts at 0.
        /// </summary>
        public void FinishMergeAnimation()
        {
            ChangeSortingOrder(false);
            ReturnToPool();
        }

        public SlotInfo Slot { get; set; }
        public Transform Transform { get { return CachedTransform; } }

        /// <summary>
        /// Only aircraft that are not activated (those in a slot, in a box, or fresh from Init) can
        /// merge.
        /// </summary>
        public bool ReadyToBeMerged()
        {
            return !IsActivated;
        }

        /// <summary>
        /// Main sprite sorting order is 5 while on top during a merge or drag and 0 otherwise.
        /// </summary>
        public void ChangeSortingOrder(bool onTop)
        {
            _mainSpriteRenderer.sortingOrder = onTop ? 5 : 0;
        }

        /// <summary>
        /// With the merge area hidden, the drag puts this aircraft under manual control and sends
        /// every other fighting aircraft off screen toward the side it is already on; otherwise the
        /// aircraft is parked as a merge candidate. SetAction runs before the others leave, so the
        /// manual DPS sum still counts them as fighting.
        /// </summary>
        public void OnStartDragging()
        {
            Body.velocity = Vector2.zero;

            _isDragging = true;

            if (!ManualFlightController.Instance.IsMergeAreaVisible)
            {
                SetAction(AircraftAction.IsManuallyControlled);

                foreach (var aircraft in AircraftController.Instance.Aircrafts)
                {
                    if (aircraft == this)
                    {
                        continue;
                    }

                    if (aircraft.CurrentAction == AircraftAction.IsFighting)
                    {
                        aircraft.OffScreenSide = aircraft.CachedTransform.position.x < 0 ? -1 : 1;
                        aircraft.SetAction(AircraftAction.IsOffScreen);
                    }
                }
            }
            else
            {
                SetAction(AircraftAction.IsInSlot);
            }

            ChangeSortingOrder(true);
        }

        /// <summary>
        /// Only a drag under manual control restores combat, bringing this aircraft and every
        /// off-screen aircraft back to IsFighting; a drag that began in merge mode only resets the
        /// sorting order.
        /// </summary>
        public void OnStopDragging()
        {
            ChangeSortingOrder(false);

            _isDragging = false;

            if (CurrentAction == AircraftAction.IsManuallyControlled)
            {
                SideBarMessage.Instance.HideMessage();

                SetAction(AircraftAction.IsFighting);

                foreach (var aircraft in AircraftController.Instance.Aircrafts)
                {
                    if (aircraft == this)
                    {
                        continue;
                    }

                    if (aircraft.CurrentAction == AircraftAction.IsOffScreen)
                    {
                        aircraft.SetAction(AircraftAction.IsFighting);
                    }
                }
            }
        }

        public void HideSprite()
        {
            _mainSpriteRenderer.gameObject.SetActive(false);
        }

        /// <summary>
        /// In merge mode the container eases toward the pointer. Otherwise the body is pushed
        /// toward the pointer, with y capped at 3 and then raised by 1.5 (pointer y 5 aims at 4.5,
        /// pointer y 1 at 2), at ten times the remaining offset.
        /// </summary>
        public void ProcessDragging(Vector3 pos, Transform container)
        {
            if (ManualFlightController.Instance.IsMergeAreaVisible)
            {
                container.position = Vector3.Lerp(container.position, pos, Time.deltaTime * 35f);
                return;
            }

            if (pos.y > 3f)
            {
                pos.y = 3f;
            }

            pos.y += 1.5f;

            var velocity = pos - (Vector3)Body.position;
            Body.velocity = velocity * 10;
        }

        /// <summary>
        /// Yields the guns one by one, so callers can enumerate them without a handle on the list
        /// itself.
        /// </summary>
        public IEnumerable<GunBehaviour> GetGuns()
        {
            foreach (var item in _guns)
            {
                yield return item;
            } 
        }
    }
}
