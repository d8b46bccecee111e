/*
 * Hands out pooled enemy projectiles and advances each of them every physics step. PickProjectile
 * registers a projectile in the active list, and FixedUpdate calls Process on each entry.
 * DestroyProjectile returns a projectile to the pool and marks the list for cleanup, so inactive
 * entries are pruned after the loop rather than during it.
 */
using System.Collections.Generic;
using GalaxyMerge.Behaviours;
using GalaxyMerge.Configs;

namespace GalaxyMerge.Controllers
{
    public class EnemyProjectileController : BehaviourController<EnemyProjectileBehaviour, EnemyProjectileConfig, EnemyProjectileController>
    {
        private readonly List<EnemyProjectileBehaviour> _activeProjectiles = new List<EnemyProjectileBehaviour>(100);
        private          bool                       _hasDestroyedProjectiles;

        public override List<EnemyProjectileConfig> GetConfigs()
        {
            return SwiftGoogleSheetParser.SheetDictionarySingleton<EnemyProjectileConfig, Managers.EnemyProjectileConfigManager>.Instance.Items;
        }

        public EnemyProjectileBehaviour PickProjectile(EnemyProjectileConfig config)
        {
            var projectileBehaviour = PickFromPool(config);
            // A projectile returned to the pool stays listed until the next cleanup, so if it is
            // picked again it is not added twice.
            if (!_activeProjectiles.Contains(projectileBehaviour))
                _activeProjectiles.Add(projectileBehaviour);
            return projectileBehaviour;
        }

        public void DestroyProjectile(EnemyProjectileBehaviour projectileBehaviour)
        {
            // Only sets a flag; the projectile leaves the list during the next FixedUpdate.
            _hasDestroyedProjectiles = true;
            projectileBehaviour.ReturnToPool();
        }

        private void FixedUpdate()
        {
            foreach (var p in _activeProjectiles)
            {
                p.Process();
            }

            if (!_hasDestroyedProjectiles)
            {
                return;
            }

            // Runs after the loop so the list is not changed while it is enumerated, and removes
            // every entry whose IsActive reports false.
            _activeProjectiles.RemoveAll(p=>!p.IsActive());
            _hasDestroyedProjectiles = false;
        }
    }
}
