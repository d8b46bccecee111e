/*
 * One orbiting sphere of a SphereGun, which damages enemies it touches using the Stats handed to
 * it in SetUp.
 */
using GalaxyMerge.Utils;
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    public class SphereBehaviour : MonoBehaviour
    {
        private float _hitCd = 0.2f;
        private float _currCd;
        private EnemyBehaviour _lastHit;

        public GunStats Stats;
        

        public void SetUp(GunStats stats, Vector2 origin, EnemyBehaviour target)
        {
            Stats = stats;
        }

        private void OnCollisionWithEnemy(EnemyBehaviour enemy, Vector3 contactPoint)
        {
            // A new enemy is hit at once, but the same enemy only again after _hitCd: hits at 1.0
            // and 1.1 on one enemy deal damage once. Appearing enemies are ignored.
            if ((_currCd < Time.time || enemy != _lastHit) && !enemy.IsAppearing)
            {
                _currCd = Time.time + _hitCd;
                _lastHit = enemy;
                enemy.Damage(Stats, contactPoint, transform.position);
            }
        }
        private void OnTriggerEnter2D(Collider2D other)
        {
            EnemyBehaviour enemy = other.GetComponent<EnemyBehaviour>();
            if (enemy) OnCollisionWithEnemy(enemy, enemy.Body.position);
        }
    }
}
