/*
 * Pools projectiles by config and keeps a list of those in use, which are processed each physics
 * step. A destroyed projectile goes back to the pool at once but stays in the active list until
 * the end of the next FixedUpdate, where inactive entries are removed in one pass.
 */
using GalaxyMerge.Behaviours;
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using SwiftGoogleSheetParser;
using System.Collections.Generic;
using UnityEngine;

namespace GalaxyMerge.Controllers
{
    public class ProjectileController : BehaviourController<ProjectileBehaviour, ProjectileConfig, ProjectileController>
    {
        /// <summary>
        /// The starting capacity of 100 only avoids early resizing; the list grows past it as
        /// needed.
        /// </summary>
        private readonly List<ProjectileBehaviour> _activeProjectiles = new List<ProjectileBehaviour>(100);

        /// <summary>
        /// Flag indicating if any projectiles where destroyed during current frame update.
        /// It's required to clean-up inactive projectiles from active list.
        /// </summary>
        private bool _hasDestroyedProjectiles;

        public override List<ProjectileConfig> GetConfigs()
        {
            return ProjectileConfigManager.Instance.Items;
        }

        public ProjectileBehaviour PickProjectile(ProjectileConfig config)
        {
            var projectile = PickFromPool(config);

            // A pooled object can be handed out again before it has been pruned, so the linear
            // Contains check keeps it from being listed twice.
            if (!_activeProjectiles.Contains(projectile))
                _activeProjectiles.Add(projectile);

            return projectile;
        }

        public void DestroyProjectile(ProjectileBehaviour projectileBehaviour)
        {
            _hasDestroyedProjectiles = true;
            // DestroyProjectile never touches the list, so calling it while the loop below runs
            // does not change the collection being iterated.
            projectileBehaviour.ReturnToPool();
        }

        private void FixedUpdate()
        {
            foreach (var projectile in _activeProjectiles)
            {
                projectile.Process();
            }

            if (_hasDestroyedProjectiles)
            {
                // Pruning runs only on physics steps after a destroy was flagged, and removes
                // every entry whose IsActive returns false.
                _activeProjectiles.RemoveAll(p => !p.IsActive());
                _hasDestroyedProjectiles = false;
            }
        }
    }
}
