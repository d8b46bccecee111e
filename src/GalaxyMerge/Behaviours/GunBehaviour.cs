/*
 * Base for aircraft guns, plus the GunStats bundle that all guns share. SetUp copies the given
 * stats, applies this gun's coefficients and derives per-shot damage. Process passes either
 * override stats or the gun's own stats to the subclass's OnProcess. Both targeting helpers prefer
 * the aircraft's locked target while it is alive. Otherwise they choose the non-appearing enemy
 * whose direction lies closest to straight up from the shooting point.
 */
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    public abstract class GunBehaviour : MonoBehaviour
    {
        [SerializeField] private string _projectileId = "bullet";

        /// <summary>
        /// LaserGun uses this flag to decide whether firing needs a raycast hit ahead or a target
        /// found by the search.
        /// </summary>
        public bool Primary = true;

        [SerializeField] private float firerateCoef = 1;
        [SerializeField] private float _projectileSpeedCoef = 1;
        [SerializeField] protected Transform _shootingPoint;
        /// <summary>
        /// Public weight for this gun; nothing in this class reads it.
        /// </summary>
        public float WeaponCoef = 1;

        protected float LastShotTime;
        
        protected AircraftBehaviour _aircraft;
        
        public Transform ShootingPoint => _shootingPoint;
        public GunStats Stats { get; private set; }
        public ProjectileConfig ProjectileConfig { get; private set; }
        
        private void OnValidate()
        {
            if (_shootingPoint == null)
                _shootingPoint = transform.Find("shootingPoint");
        }

        public virtual void Init()
        {
        }

        public virtual void SetUp(GunStats stats, AircraftBehaviour aircraftBehaviour)
        {
            // Copies the stats so that the coefficient changes below never touch the caller's
            // object.
            Stats = new GunStats(stats);
            _aircraft = aircraftBehaviour;
            if (!string.IsNullOrEmpty(_projectileId))
                ProjectileConfig = ProjectileConfigManager.Instance.GetById(_projectileId);
            Stats.FireRate *= firerateCoef;
            Stats.ProjectileSpeed *= _projectileSpeedCoef;
            // Per-shot damage is DPS scaled by FireRate times ImpactCoef. Since FireRate is the
            // interval between shots, the damage per second stays tied to DPS.
            Stats.Damage = Stats.DPS.MultiplyByFloat(Stats.FireRate * Stats.ImpactCoef);
            // A floor of 1, so a tiny DPS or a zero rate still makes every hit do damage.
            if (Stats.Damage <= 0)
                Stats.Damage = 1;
        }

        public void Process(bool alwaysShoot, GunStats stats = null)
        {
            if(stats == null)
                stats = Stats;
            OnProcess(stats, alwaysShoot);
        }

        /// <summary>
        /// shootDir works out to straight up. The search keeps the enemy with the highest dot
        /// product, meaning the smallest angle from up. The start value of -1 and the strict
        /// comparison mean an enemy directly below is never picked.
        /// </summary>
        protected EnemyBehaviour GetEnemyAhead()
        {
            if (_aircraft.TargetEnemy && !_aircraft.TargetEnemy.Dead)
                return _aircraft.TargetEnemy;

            var enemies = EnemyController.Instance.ActiveEnemies;
            if (enemies.Count == 0)
                return null;
            Vector2 origin = _shootingPoint.position;
            Vector2 shootDir = ((Vector2)_shootingPoint.position + Vector2.up - origin).normalized;
            float bestDot = -1f;
            EnemyBehaviour best = null;
            foreach (var t in enemies)
            {
                if(t.IsAppearing)
                    continue;
                var diff = (t.Body.position - origin).normalized;
                var dot = Vector2.Dot(shootDir, diff);
                if (dot > bestDot)
                {
                    best = t;
                    bestDot = dot;
                }
            }
            return best;
        }

        /// <summary>
        /// Raycasts straight up first, so hit and canHit are filled on every path past the
        /// shooting-point check. A returned locked target keeps the raycast's canHit even if the
        /// ray struck a different enemy. Any appearing enemy in the list forces canHit to false.
        /// </summary>
        protected EnemyBehaviour GetClosestEnemy(out bool canHit, out RaycastHit2D hit)
        {
            if (_shootingPoint == null)
            {
                canHit = false;
                hit = new RaycastHit2D();
                return null;
            }
            Vector2 origin = _shootingPoint.position;
            canHit = EnemyController.Instance.RaycastClosestEnemy(origin, Vector2.up, out hit);
            Vector2 shootDir = ((Vector2)_shootingPoint.position + Vector2.up - origin).normalized;
            
            if (_aircraft.TargetEnemy && !_aircraft.TargetEnemy.Dead)
                return _aircraft.TargetEnemy;

            var enemies = EnemyController.Instance.ActiveEnemies;
            if (enemies.Count == 0 || WaveController.Instance.CurrentWave != null && WaveController.Instance.CurrentWave == null)
                return null;
            float bestDot = -1f;
            EnemyBehaviour best = null;
            foreach (var t in enemies)
            {
                if (t.IsAppearing)
                {
                    canHit = false;
                    continue;
                }
                var diff = (t.Body.position - origin).normalized;
                var dot = Vector2.Dot(shootDir, diff);
                if (dot > bestDot)
                {
                    best = t;
                    bestDot = dot;
                }
            }
            return best;
        }

        protected abstract void OnProcess(GunStats stats, bool alwaysShoot);
    }

    /// <summary>
    /// Mutable bundle of gun numbers; the copy constructor copies every field.
    /// </summary>
    public class GunStats
    {
        public GunStats() {}
        public GunStats(GunStats stats)
        {
            Damage = stats.Damage;
            DPS = stats.DPS;
            CritChance = stats.CritChance;
            CritAmount = stats.CritAmount;
            FireRate = stats.FireRate;
            ProjectileSpeed = stats.ProjectileSpeed;
            ImpactCoef = stats.ImpactCoef;
        }
        
        public System.Numerics.BigInteger Damage;
        public System.Numerics.BigInteger DPS;
        public float CritChance;
        public float CritAmount;
        public float FireRate;
        public float ProjectileSpeed;
        public float ImpactCoef;
    }
}
