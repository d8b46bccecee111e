/*
 * A piercing projectile that damages each enemy it passes through once per shot. Trigger contacts
 * go to OnCollisionWithEnemy, which records every enemy hit so repeated triggers do not deal
 * damage twice. Process only keeps the body facing along its velocity with the fire effect on.
 */
using System.Collections.Generic;
using UnityEngine;
using GalaxyMerge.Utils;

namespace GalaxyMerge.Behaviours
{
    public class ProjectileWaveBehaviour : ProjectileBehaviour
    {
        public override void SetUp(GunStats stats, Vector2 origin, EnemyBehaviour target)
        {
            base.SetUp(stats, origin, target);
            // A fresh list on every SetUp lets a reused projectile hit enemies it struck on its
            // previous flight.
            _hitEnemies = new List<EnemyBehaviour>(5);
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
        }

        protected override void OnCollisionWithEnemy(EnemyBehaviour enemy, Vector3 contactPoint)
        {
            if (!_hitEnemies.Contains(enemy))
            {
                _hitEnemies.Add(enemy);
                enemy.Damage(Stats, contactPoint, Origin);
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            EnemyBehaviour enemy = other.GetComponent<EnemyBehaviour>();
            // The enemy's body position is passed as the contact point.
            if (enemy) OnCollisionWithEnemy(enemy, enemy.Body.position);
        }
        
        
        private List<EnemyBehaviour> _hitEnemies = new List<EnemyBehaviour>(5);
    }
}
