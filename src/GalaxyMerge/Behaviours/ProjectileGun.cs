/*
 * Fires a pooled projectile when the targeting conditions allow it. OnProcess finds the closest
 * enemy and decides whether this gun should fire, based on whether a target lies ahead and whether
 * the gun is primary. It then checks the fire-rate cooldown. Shoot stamps LastShotTime, takes a
 * projectile from ProjectileController, sets its flight curve and heading, and plays the sound and
 * an optional muzzle flash.
 */
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    public class ProjectileGun : GunBehaviour
    {
        [SerializeField]
        private ParticleSystem muzzleFlash;

        [SerializeField]
        private AudioClip shootSound;

        [SerializeField]
        private float _idleTime;

        [SerializeField]
        private float _rotTime;

        [SerializeField]
        private float _rotAngle;

        [SerializeField]
        private AnimationCurve _rotCurve;

        /// <summary>
        /// When false, the gun fires on cooldown whenever OnProcess gets an enemy or alwaysShoot is
        /// set, wherever the enemy is.
        /// </summary>
        [SerializeField]
        private bool _needsTarget = true;

        public void Shoot(Vector3 origin, EnemyBehaviour target, GunStats stats)
        {
            // Setup last shot
            LastShotTime = Time.time;

            // Spawn the projectile
            ProjectileBehaviour projectile = SingletonBehaviour<ProjectileController>.Instance.PickProjectile(ProjectileConfig);
            // Set up the projectile
            projectile.Shoot(origin, stats);
            projectile.SetCurve(_idleTime, _rotTime, _rotAngle, _rotCurve);
            // The heading is the shooting point's z rotation in degrees, so the projectile flies
            // along the muzzle direction.
            projectile.Body.rotation = _shootingPoint.transform.rotation.eulerAngles.z;

            SingletonBehaviour<SoundManager>.Instance.PlaySound(shootSound);
            if (muzzleFlash != null)
            {
                muzzleFlash.Play();
            }
        }

        protected override void OnProcess(GunStats stats, bool alwaysShoot)
        {
            // quick exit
            if (_shootingPoint == null)
            {
                return;
            }

            bool hasTargetAhead;
            RaycastHit2D hit;
            EnemyBehaviour enemy = GetClosestEnemy(out hasTargetAhead, out hit);

            if (alwaysShoot)
            {
                // With alwaysShoot, every frame counts as having a target ahead.
                hasTargetAhead = true;
            }

            if (enemy || alwaysShoot)
            {
                // && binds tighter than ||. This passes when a primary gun has a target ahead,
                // when a non-primary gun has none ahead while _needsTarget is set, or whenever
                // _needsTarget is false.
                if (((hasTargetAhead) && (Primary)) || ((!hasTargetAhead) && (!Primary)) && _needsTarget || !_needsTarget)
                {
                    // Cooldown example: with FireRate 0.5 and a last shot at 10.0, the next shot
                    // is allowed from time 10.5.
                    if ((Time.time - LastShotTime) >= stats.FireRate)
                    {
                        Shoot(ShootingPoint.position, enemy, stats);
                    }
                }
            }
        }
    }
}
