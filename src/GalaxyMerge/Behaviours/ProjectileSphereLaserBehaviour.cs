/*
 * A projectile that, while flying, beams up to five enemies inside _attackRadius at once. SetUp
 * derives a damage pool from DPS times FireRate and a per-tick damage from Damage times
 * _damagePercent, and builds the laser pool once. Each Process call aligns the body with its
 * velocity and refreshes the enemies in range. It then frees lasers whose target left, and assigns
 * or reuses a laser for each enemy, ticking damage on that laser's own timer. Every tick drains
 * the pool, and the projectile goes back to ProjectileController once the pool reaches zero.
 */
using System.Collections.Generic;
using GalaxyMerge.Controllers;
using GalaxyMerge.Utils;
using UnityEngine;
using BigInteger = System.Numerics.BigInteger;

namespace GalaxyMerge.Behaviours
{
    public class ProjectileSphereLaserBehaviour : ProjectileBehaviour
    {
        [SerializeField]
        private float _attackRadius = 5;
        [SerializeField]
        private float _damagePercent = 0.05f;
        [SerializeField]
        private float _attackSpeed = 0.3f;
        [SerializeField]
        private LaserLineBehaviour _laserPrefab;
        [SerializeField]
        private GameObject _effectGO;

        /// <summary>
        /// _lasers and _laserStatus are parallel lists: index i of one describes the same beam in
        /// the other.
        /// </summary>
        private List<LaserLineBehaviour> _lasers = new List<LaserLineBehaviour>();
        private List<LaserStatus> _laserStatus = new List<LaserStatus>();
        private List<EnemyBehaviour> _enemiesInRadius = new List<EnemyBehaviour>();

        // Damage stuff
        private BigInteger _damage;
        /// <summary>
        /// The total damage budget for one flight; _currentPool is what remains of it.
        /// </summary>
        private BigInteger _damagePool;
        private BigInteger _currentPool;

        public override void SetUp(GunStats stats, Vector2 origin, EnemyBehaviour target)
        {
            base.SetUp(stats, origin, target);

            // Example: DPS 200 and FireRate 2 give a pool of 400.
            _damagePool = stats.DPS.MultiplyByFloat(stats.FireRate);
            _currentPool = _damagePool;
            _damage = stats.Damage.MultiplyByFloat(_damagePercent);
            // The template is disabled before cloning so every new laser starts hidden.
            _laserPrefab.SetActive(false);
            _laserPrefab.gameObject.SetActive(false);
            _effectGO.transform.localScale = Vector3.one;

            // Lasers are created only on the first SetUp and reused when this projectile is set up
            // again, so there are always five.
            if (_lasers.Count == 0)
            {
                for (int i = 0; i < 5; i++)
                {
                    _lasers.Add(Instantiate(_laserPrefab, transform));
                    _lasers[i].SetActive(false);
                    _lasers[i].gameObject.SetActive(false);
                    _laserStatus.Add(new LaserStatus());
                }
            }
        }

        public override void Process()
        {
            if (_fireEffect)
            {
                _fireEffect.emitting = true;
            }

            Vector2 dir = Body.velocity;
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;

            Body.MoveRotation(angle);
            Body.angularVelocity = 0;
            Body.rotation = Body.velocity.ToAngle2D();

            // Check enemies in range
            _enemiesInRadius = SingletonBehaviour<EnemyController>.Instance.GetEnemiesInRadius(transform.position, _attackRadius);
            CheckLasers();
            CheckEnemiesCollision();
        }

        void CheckLasers()
        {
            for (int i = 0; i < _lasers.Count; i++)
            {
                // Lasers are released before any are assigned, so a slot freed this frame can go
                // to another enemy in the same Process call.
                if (!_enemiesInRadius.Contains(_laserStatus[i].target))
                {
                    _laserStatus[i].target = null;
                    _lasers[i].SetActive(false);
                    _lasers[i].gameObject.SetActive(false);
                }
            }
        }

        int GetLaser(EnemyBehaviour target)
        {
            for (int i = 0; i < _lasers.Count; i++)
            {
                // A slot is free when its laser reports inactive. Claiming it records the target
                // and shows the beam.
                if (!_lasers[i].IsActive())
                {
                    _laserStatus[i].target = target;
                    _lasers[i].gameObject.SetActive(true);
                    _lasers[i].SetActive(true);
                    return i;
                }
            }

            // -1 means all five lasers are busy.
            return -1;
        }

        int FindLaserIndex(EnemyBehaviour enemy)
        {
            for (int i = 0; i < _lasers.Count; i++)
            {
                if (_laserStatus[i].target == enemy)
                {
                    return i;
                }
            }

            return -1;
        }

        void CheckEnemiesCollision()
        {
            foreach (var enemy in _enemiesInRadius)
            {
                ShootAt(enemy);
            }
        }

        void ShootAt(EnemyBehaviour enemy)
        {
            var enemyPos = (Vector3)enemy.Body.position;

            int laserIndex = FindLaserIndex(enemy);

            if (laserIndex == -1)
            {
                // An enemy without a beam claims a free one. When none is free, the enemy is
                // skipped this frame and gets neither beam nor damage.
                laserIndex = GetLaser(enemy);
            }

            if (laserIndex == -1)
            {
                return;
            }

            _lasers[laserIndex].SetBeam(transform.position, enemyPos);

            // Each laser has its own timer, so one beam hits its target at most once every
            // _attackSpeed seconds.
            if (_laserStatus[laserIndex].damageTime < Time.time)
            {
                GunStats cStats = new GunStats(Stats);
                // The tick is split across everyone in range: _damage 50 with 4 enemies in range
                // deals 50 divided by 4 to this enemy.
                cStats.Damage = _damage.DivideByFloat(_enemiesInRadius.Count);
                _laserStatus[laserIndex].damageTime = Time.time + _attackSpeed;
                // The pool shrinks by the full _damage, not the split share. With a pool of 400
                // and _damage 50, the projectile lasts eight ticks in total across all beams.
                DecreaseDamagePool(_damage);
                enemy.Damage(cStats, enemyPos, Origin);
            }
        }

        void DecreaseDamagePool(BigInteger damage)
        {
            _currentPool -= damage;

            if (_currentPool <= 0)
            {
                SingletonBehaviour<ProjectileController>.Instance.DestroyProjectile(this);
            }
        }

        /// <summary>
        /// Left empty: this projectile deals damage only through its lasers, not by contact.
        /// </summary>
        protected override void OnCollisionWithEnemy(EnemyBehaviour enemy, Vector3 contactPoint)
        {
        }
    }
    
    /// <summary>
    /// Per-slot state: the enemy a laser is locked on, and the earliest time it may deal damage
    /// again.
    /// </summary>
    class LaserStatus
    {
        public float damageTime;
        public EnemyBehaviour target;
    }
}
