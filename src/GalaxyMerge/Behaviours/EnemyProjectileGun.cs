/*
 * Enemy gun that fires one pooled projectile straight down from its shooting point whenever an
 * aircraft is active and at least FireRate seconds have passed since the last shot.
 */
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    public class EnemyProjectileGun : EnemyGunBehaviour
    {
        public void Shoot(Vector3 origin, AircraftBehaviour target)
        {
            var projectile = EnemyProjectileController.Instance.PickProjectile(ProjectileConfig);
            LastShotTime = Time.time;
            // Aims at a point one unit below the origin, so every shot travels straight down
            // whatever the target's position.
            projectile.Shoot(origin + Vector3.down, origin, Stats);
        }

        public override void Process()
        {
            var target = GetClosestEnemy(out bool canHit);
            if (target)
            {
                // For example, a FireRate of 1.5 allows at most one shot every 1.5 s.
                if(canHit && Time.time - LastShotTime >= Stats.FireRate)
                    Shoot(ShootingPoint.position, target);
            }
        }
    }
}
