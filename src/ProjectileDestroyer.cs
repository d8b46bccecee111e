/*
 * Clears projectiles that enter this trigger. A player or enemy projectile is returned to its pool
 * and then removed from its controller. Both component checks run, so a collider is handled for
 * whichever kind it carries.
 */
using GalaxyMerge.Behaviours;
using GalaxyMerge.Controllers;
using GalaxyMerge.Utils;
using UnityEngine;

public class ProjectileDestroyer : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D other)
    {
        var projectile = other.GetComponent<ProjectileBehaviour>();
        if(projectile)
        {
            projectile.ReturnToPool();
            SingletonBehaviour<ProjectileController>.Instance.DestroyProjectile(projectile);
        }

        var enemyProjectile = other.GetComponent<EnemyProjectileBehaviour>();
        if(enemyProjectile)
        {
            enemyProjectile.ReturnToPool();
            SingletonBehaviour<EnemyProjectileController>.Instance.DestroyProjectile(enemyProjectile);
        }
    }
}
