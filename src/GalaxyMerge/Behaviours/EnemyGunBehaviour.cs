/*
 * Base for guns on enemies. EnemyBehaviour passes itself and its GunStats to SetUp, then calls
 * Process every frame; each subclass implements Process to decide when to fire. SetUp also
 * resolves the projectile config by id. GetClosestEnemy gives subclasses a target and reports
 * whether any aircraft exists.
 */
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    public abstract class EnemyGunBehaviour : MonoBehaviour
    {
        [SerializeField] private Transform _shootingPoint = null;
        [SerializeField] private string _projectileId = "bullet";
        [SerializeField] private float _projectileSpeed = 1f;
        
        private RaycastHit2D[] _raycastBuffer = new RaycastHit2D[4];
        private readonly List<AircraftBehaviour> _aircraftBuffer = new List<AircraftBehaviour>(12);
        
        /// <summary>
        /// Subclasses compare this against Stats.FireRate, treating FireRate as the seconds between
        /// shots.
        /// </summary>
        protected float LastShotTime;
        
        private EnemyBehaviour _owner;

        public Transform ShootingPoint => _shootingPoint;
        public EnemyProjectileConfig ProjectileConfig { get; private set; }
        public GunStats Stats { get; private set; }

        /// <summary>
        /// In the editor, falls back to a child named shootingPoint when none is assigned.
        /// </summary>
        private void OnValidate()
        {
            if (_shootingPoint == null)
                _shootingPoint = transform.Find("shootingPoint");
        }

        /// <summary>
        /// Stores the owner's GunStats by reference, so later changes the owner makes are seen
        /// here.
        /// </summary>
        public virtual void SetUp(EnemyBehaviour enemyBehaviour, GunStats gunStats)
        {
            Stats = gunStats;
            _owner = enemyBehaviour;
            if(!string.IsNullOrEmpty(_projectileId))
                ProjectileConfig = EnemyProjectileConfigManager.Instance.GetById(_projectileId);
        }
        public abstract void Process();

        /// <summary>
        /// Returns the first entry of the active aircraft list, not one chosen by distance; with no
        /// aircraft it returns null and canHit is false.
        /// </summary>
        protected AircraftBehaviour GetClosestEnemy(out bool canHit)
        {
            if (AircraftController.Instance.ActiveAircrafts.Count == 0)
            {
                canHit = false;
                return null;
            }

            canHit = true;
            return AircraftController.Instance.ActiveAircrafts[0];
        }
    }
}
