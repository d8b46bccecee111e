/*
 * Runs one pooled enemy. While IsMoving is set, an outside caller drives Process each frame: the
 * enemy steers toward its slot with a small sine wobble and lets its child gun fire. Damage lowers
 * CurrentHp, shrinks the HP bar and calls Kill once CurrentHp reaches zero or less. Kill pays gold
 * scaled by boosters. Init builds a highlight copy of the main sprite once per pooled object, and
 * OnConfigSetUp resets per-spawn state each time the enemy leaves the pool. Bosses grow in from
 * zero scale, and on death they fall in a coroutine before reporting the kill and returning to the
 * pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using UnityEngine;
using BigInteger = System.Numerics.BigInteger;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace GalaxyMerge.Behaviours
{
    public class EnemyBehaviour : PooledBehaviour<EnemyConfig>
    {
        /// <summary>
        /// Sprites that SetOrder restacks in array order; Init appends the highlight sprite, so it
        /// always ends up on top.
        /// </summary>
        [SerializeField] private SpriteRenderer[] _sprites = default;
        /// <summary>
        /// Scales the camera shake in Kill, which uses half of this value.
        /// </summary>
        [SerializeField] private float _size = 1f;
        /// <summary>
        /// Reset to identity rotation every frame, so the HP bar stays level whatever the body's
        /// rotation.
        /// </summary>
        [SerializeField] private Transform _hpBarRoot = default;
        /// <summary>
        /// Its x scale is the fraction of HP left, from 1 when full down to 0.
        /// </summary>
        [SerializeField] private Transform _hpBar = default;
        [SerializeField] private Effect _killEffect = default;
        
        private EnemyGunBehaviour _gun;
        private GunStats _gunStats;
        private SpriteRenderer _mainSprite;
        private SpriteRenderer _highlightSprite;
        private Vector2 _currentDeviation;
        /// <summary>
        /// Rolled per spawn for each axis, with _deviationOffset, so neighbouring enemies wobble
        /// out of step.
        /// </summary>
        private Vector2 _deviationRate;
        private Vector2 _deviationOffset;
        /// <summary>
        /// Time of the last non-lethal hit; Process hides the highlight 0.03 s after it.
        /// </summary>
        private float _flashTime;
        /// <summary>
        /// Set by the fly-away animation so that Kill ignores the enemy and pays no gold.
        /// </summary>
        private bool _flyingAway;
        
        /// <summary>
        /// Full HP, used both as the bar's denominator and as the base gold reward in Kill.
        /// </summary>
        public BigInteger Hp { get; set; }
        public BigInteger CurrentHp { get; set; }
        public EnemySlotBehaviour Slot { get; set; }
        public bool Dead { get; private set; }
        public Vector2 Position { get; private set; }
        public bool IsBoss { get; set; }
        public bool IsAppearing { get; set; }
        public bool IsMoving { get; set; }

        /// <summary>
        /// Runs once per pooled object before any config setup. It clones the first child
        /// SpriteRenderer into a highlight using the enemy damage material, one sorting step above
        /// the original and hidden until hit.
        /// </summary>
        public override void Init()
        {
            base.Init();
            List<SpriteRenderer> sprites = new List<SpriteRenderer>(_sprites);
            _mainSprite = GetComponentInChildren<SpriteRenderer>();
            _highlightSprite = Instantiate(_mainSprite);
            _highlightSprite.name = "highlight";
            _highlightSprite.transform.SetParent(transform);
            _highlightSprite.transform.localPosition = _mainSprite.transform.localPosition;
            _highlightSprite.sortingOrder = _highlightSprite.sortingOrder + 1;
            _highlightSprite.sharedMaterial = EnemyController.Instance.EnemyDamageMat;
            _highlightSprite.enabled = false;
            sprites.Add(_highlightSprite);
            _sprites = sprites.ToArray();
            // OnConfigSetUp and Process use the gun without a null check, so a child
            // EnemyGunBehaviour must exist.
            _gun = GetComponentInChildren<EnemyGunBehaviour>();
            // A single GunStats object lives for the whole pooled lifetime; OnConfigSetUp
            // overwrites its speed and fire rate on each spawn.
            _gunStats = new GunStats();
        }

        /// <summary>
        /// Applies one hit. Calls are ignored once Dead. The hit shows a floating number at the
        /// point, pushed back toward the shooter's origin, then either kills the enemy or starts
        /// the white flash.
        /// </summary>
        public void Damage(GunStats stats, Vector2 point, Vector2 origin)
        {
            if (Dead)
                return;
            BigInteger damage = stats.Damage;

            Vector2 dir = (origin - point).normalized;
            // A CritChance of 0 never crits; because Random.value can return 1, a chance of 1
            // always crits.
            if (stats.CritChance > 0f && Random.value <= stats.CritChance)
            {
                damage = damage.MultiplyByFloat(stats.CritAmount);
                TextDropController.Instance.DropText(damage.ToPrettyString(false), Color.red,
                    point, dir, 0.85f);
            }
            else
            {
                // Normal hits use white text with a random speed between 1x and 2x along dir, and
                // gravity switched off so the number drifts instead of falling.
                var text = TextDropController.Instance.DropText(damage.ToPrettyString(false), Color.white,
                    point, dir * (1f + Random.value), 0.65f);
                text.Gravity = 0f;
            }

            CurrentHp -= damage;
            // Bar width is CurrentHp relative to Hp; for example, 30 left of 120 gives 0.25.
            _hpBar.localScale = new Vector3(CurrentHp.DivideFloat(Hp), 1f, 1f);
            DebugDamageInfo.Instance.CurrentDamage += damage;
            // A lethal hit returns before the flash, since Kill pools the object or starts the
            // boss animation.
            if (CurrentHp <= 0)
            {
                Kill();
                return;
            }
            _flashTime = Time.time;
            _highlightSprite.enabled = true;
        }

        /// <summary>
        /// Per-spawn reset, run each time the enemy is taken from the pool with a config.
        /// </summary>
        protected override void OnConfigSetUp(EnemyConfig config)
        {
            base.OnConfigSetUp(config);
            _hpBar.localScale = new Vector3(1, 1f, 1f);
            _hpBarRoot.rotation = Quaternion.identity;
            Dead = false;
            _deviationOffset = new Vector2(Random.Range(-1f, 1f), Random.Range(-1, 1f));
            _deviationRate = new Vector2(Random.Range(0.5f, 2f), Random.Range(0.5f, 2f));
            // Only a boss wave sets IsBoss here; this method never clears it.
            if (WaveController.Instance.CurrentWave != null && WaveController.Instance.CurrentWave.IsBoss)
            {
                IsBoss = true;
            }

            // A boss starts at zero scale with IsAppearing set; Process grows it, and player guns
            // skip it while it appears.
            if (IsBoss)
            {
                CachedTransform.localScale = Vector3.zero;
                IsAppearing = true;
            }

            // The gun keeps a reference to this same object, so these values are what it reads
            // while firing.
            _gunStats.ProjectileSpeed = Config.ProjectileSpeed;
            _gunStats.FireRate = Config.FireRate;
            _gun.SetUp(this, _gunStats);
            
            // Re-enabled because BossDeathAnim disables the collider.
            GetComponent<Collider2D>().enabled = true;
            _flyingAway = false;
        }

        /// <summary>
        /// Gives consecutive sorting orders starting at order; for example, order 10 with three
        /// sprites yields 10, 11 and 12, with the highlight last.
        /// </summary>
        public void SetOrder(int order)
        {
            var offset = 0;
            foreach (SpriteRenderer sprite in _sprites)
                sprite.sortingOrder = order + offset++;
        }
        
        /// <summary>
        /// Frame step for a spawned enemy. It does nothing, and the gun does not fire, until
        /// IsMoving is set.
        /// </summary>
        public void Process()
        {
            if (!IsMoving)
            {
                return;
            }
            if (IsAppearing)
            {
                // Scale grows by one third per second, so a boss goes from 0 to 1.5 in about 4.5
                // s, then stops appearing.
                if (CachedTransform.localScale.x < 1.5f)
                    CachedTransform.localScale += Vector3.one * Time.deltaTime / 3f;
                else
                {
                    IsAppearing = false;
                }
            }
            _hpBarRoot.rotation = Quaternion.identity;
            Position = Body.position;
            // The target is the slot position plus a sine offset of up to one third of a unit on
            // each axis.
            Vector2 targetPos = Slot.transform.position;
            targetPos.y += Mathf.Sin(Time.time * _deviationRate.x + _deviationOffset.x)/3f;
            targetPos.x += Mathf.Sin(Time.time * _deviationRate.y + _deviationOffset.y)/3f;
            Vector2 dir = (targetPos - Position);

            // Eases velocity toward twice the remaining offset, a spring-like pull toward the
            // target; with a 0.02 s fixed step, each call closes 6% of the gap.
            Body.velocity = Vector3.Lerp(Body.velocity, dir * 2f, Time.fixedDeltaTime * 3f);
            if (Time.time - _flashTime > 0.03f)
                _highlightSprite.enabled = false;
            _gun.Process();
        }

        /// <summary>
        /// Boss death, lasting time seconds. It disables the collider and stops Process. The boss
        /// then drifts down at 5 units/s with a random sideways speed of up to 2, and shrinks to a
        /// quarter of its scale. While Dead, it bursts an explosion and a camera shake every 0.5 s.
        /// Only when the loop ends does it report the kill and return to the pool.
        /// </summary>
        public IEnumerator BossDeathAnim(float time)
        {
            EnemyController.Instance.GoldEarnEffect.Play(CachedTransform.position);
            var t = 0f;
            GetComponent<Collider2D>().enabled = false;
            float explosionTime = Time.time;
            var camWidth = Cam.GetViewportSize().x / 2f;
            var scale = CachedTransform.localScale;
            var xDir = Random.Range(-1f, 1f);
            Body.velocity = Vector2.zero;
            IsMoving = false;
            while (t < 1)
            {
                
                t += Time.deltaTime / time;
                CachedTransform.position += new Vector3(xDir * 2f, -5f, 0f) * Time.deltaTime;
                CachedTransform.localScale = Vector3.Lerp(scale, scale * 0.25f, t);
                if (Dead && Time.time - explosionTime > 0.5f)
                {
                    // The burst point is offset up to half the view width in a random direction.
                    _killEffect.Play(Body.position + Random.insideUnitCircle * Random.Range(-camWidth, camWidth));
                    CameraBehaviour.Instance.ShakeCamera(0.7f, 0.75f);
                    explosionTime = Time.time;
                }
                yield return null;
            }

            EnemyController.Instance.OnKillEnemy(this);
            ReturnToPool();
        }

        /// <summary>
        /// Lifts the enemy at 2 units/s for time seconds, then invokes callback, which must not be
        /// null, and returns to the pool. _flyingAway keeps Kill from paying out during the climb.
        /// </summary>
        public IEnumerator BossFlyAwayAnim(float time, Action callback)
        {
            _flyingAway = true;
            var t = 0f;
            Body.velocity = Vector2.zero;
            IsMoving = false;
            while (t < 1)
            {
                
                t += Time.deltaTime / time;
                CachedTransform.position += new Vector3(0f, 2f, 0f) * Time.deltaTime;
                yield return null;
            }
            callback.Invoke();
            ReturnToPool();
        }

        /// <summary>
        /// Marks the wave's boss as dead only for a boss, but runs the falling animation for any
        /// enemy.
        /// </summary>
        public void PlayDeathAnim(float time)
        {
            if (IsBoss)
            {
                WaveController.Instance.BossIsDead = true;
            }

            StartCoroutine(BossDeathAnim(time));
        }

        public void PlayFlyingAwayAnim(float time, Action callback)
        {
            StartCoroutine(BossFlyAwayAnim(time, callback));
        }

        /// <summary>
        /// Pays a reward based on full Hp, so overkill damage does not change it. Each active
        /// GoldRevenue booster adds the running reward scaled by its Value, so several boosters
        /// compound rather than add.
        /// </summary>
        public void Kill()
        {
            // Guards against paying twice, for example when a second hit lands during the boss
            // animation.
            if (Dead || _flyingAway)
                return;
            Dead = true;
            var moneyReward = Hp;
            foreach (var config in BoosterController.Instance.GetActiveBoosters(BoosterType.GoldRevenue))
                moneyReward += moneyReward.MultiplyByFloat(config.Value);
            
            ShopManager.Instance.Gold += moneyReward;
            _killEffect.Play(Body.position);
            GoldEarningController.Instance.AddEarnedGold(moneyReward);
            CameraBehaviour.Instance.ShakeCamera(0.7f, _size * 0.5f);
            // Bosses hand pooling over to the 3-second death coroutine; other enemies report and
            // return at once.
            if (IsBoss)
            {
                WaveController.Instance.OnBossDeathAnimStarted();
                PlayDeathAnim(3f);
            }
            else
            {
                EnemyController.Instance.OnKillEnemy(this);
                ReturnToPool();
            }
        }
    }
}
