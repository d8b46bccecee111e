/*
 * Pooled player bullet. Shoot places it at the origin, zeroes the body rotation and launches it
 * along transform.up at the stats' projectile speed. Process re-points the velocity along the
 * current facing while keeping its speed, so turning the body steers the bullet whenever Process
 * runs again. SetCurve can start such a turn after a delay. On contact with an enemy, the bullet
 * applies its stats through Damage and returns via the projectile controller.
 */
using System.Collections;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using UnityEngine;
namespace GalaxyMerge.Behaviours
{
    public class ProjectileBehaviour : PooledBehaviour<ProjectileConfig>
    {
        [SerializeField] protected TrailRenderer _fireEffect = default;
        public GunStats Stats { get; private set; }
        public Vector2 Origin { get; private set; }
        public EnemyBehaviour Target { get; private set; }
        private float _idleTime;
        private float _rotTime;
        private float _rotAngle;
        private AnimationCurve _rotCurve;
        
        /// <summary>
        /// Turns off the trail before repositioning, so no streak is drawn from the bullet's
        /// previous pooled location; Process turns it back on.
        /// </summary>
        public void Shoot(Vector2 origin, GunStats stats)
        {
            if(_fireEffect)
                _fireEffect.emitting = false;
            SetUp(stats, origin, null);
            CachedTransform.position = origin;
            Body.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
            Body.velocity = transform.up * Stats.ProjectileSpeed;
            Process();
        }

        public void SetCurve(float idleTime, float rotTime, float rotAngle, AnimationCurve curve)
        {
            _idleTime = idleTime;
            _rotTime = rotTime;
            _rotAngle = rotAngle;
            _rotCurve = curve;
            // A zero angle skips the coroutine, so the bullet flies straight.
            if (_rotAngle != 0f)
                StartCoroutine(CurveCoroutine());
        }

        public virtual void SetUp(GunStats stats, Vector2 origin, EnemyBehaviour target)
        {
            Stats = stats;
            Origin = origin;
            Target = target;
            Body.rotation = 0f;
        }

        public virtual void Process()
        {
            if(_fireEffect)
                _fireEffect.emitting = true;
            Body.angularVelocity = 0f;
            // Keeps the current speed but points the velocity along the body's facing.
            Body.velocity = (CachedTransform.up.normalized * Body.velocity.magnitude);
        }

        /// <summary>
        /// Waits _idleTime seconds, then over _rotTime seconds adds _rotAngle times the curve value
        /// to the starting z rotation, then snaps to the exact final angle. With a linear curve, 90
        /// degrees and 0.5 s, the bullet has turned 45 degrees after 0.25 s.
        /// </summary>
        private IEnumerator CurveCoroutine()
        {
            yield return new WaitForSeconds(_idleTime);
            Vector3 startRot = transform.rotation.eulerAngles;
            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime/_rotTime;
                var dif = _rotAngle * _rotCurve.Evaluate(t);
                Body.rotation = startRot.z + dif;
                yield return null;
            }
            Body.rotation = startRot.z + _rotAngle;
            yield return null;
        }

        protected virtual void OnCollisionWithEnemy(EnemyBehaviour enemy, Vector3 contactPoint)
        {
            // Clears the trail so the pooled bullet does not carry an old streak into its next
            // shot.
            if(_fireEffect)
                _fireEffect.Clear();
            enemy.Damage(Stats, contactPoint, Origin);
            ProjectileController.Instance.DestroyProjectile(this);
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            EnemyBehaviour hit = other.collider.GetComponent<EnemyBehaviour>();
            if (hit)
            {
                // Falls back to the body position when the collision reports no contact points.
                OnCollisionWithEnemy(hit, other.contactCount > 0 ? other.GetContact(0).point : Body.position);
            }
        }
    }
}
