/*
 * Launches one rocket per shot once the fire-rate cooldown has passed and an enemy is available.
 * OnProcess picks the target with GetEnemyAhead when alwaysShoot is set, and with GetClosestEnemy
 * otherwise. It fires when a primary gun has the target ahead, or when a non-primary gun does not.
 */
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    public class RocketGun : GunBehaviour
    {
        public void Shoot(Vector3 origin, EnemyBehaviour target, GunStats stats)
        {
            // Setup last shot
            LastShotTime = Time.time;

            // Spawn the projectile
            ProjectileBehaviour projectile = SingletonBehaviour<ProjectileController>.Instance.PickProjectile(ProjectileConfig);
            // The rotation must be set before SetUp, because RocketBehaviour.SetUp adds its random
            // start angle to the current rotation.
            projectile.CachedTransform.rotation = _shootingPoint.rotation;

            // Set up the projectile
            projectile.SetUp(stats, origin, target);

            // Play shoot sound
            SingletonBehaviour<SoundManager>.Instance.PlaySound("rocket");
        }

        protected override void OnProcess(GunStats stats, bool alwaysShoot)
        {
            // Not ready to shoot? quit direct
            if ((Time.time - LastShotTime) < stats.FireRate)
            {
                return;
            }

            bool hasTargetAhead = false;

            RaycastHit2D hit;
            EnemyBehaviour enemy = null;
            if (alwaysShoot)
            {
                enemy = GetEnemyAhead();
                hasTargetAhead = enemy != null;
            }
            else
            {
                enemy = GetClosestEnemy(out hasTargetAhead, out hit);
            }

            if (enemy)
            {
                if (((hasTargetAhead) && (Primary)) || ((!hasTargetAhead) && (!Primary)))
                {
                    if (enemy)
                    {
                        Shoot(ShootingPoint.position, enemy, stats);
                    }
                }
            }
        }
    }
}
