/*
 * Pooled enemy bullet. Shoot places it at the origin and sends it toward a target point at the
 * stats' projectile speed. Process turns the body to face along its velocity. When it touches an
 * aircraft, it pushes the aircraft away, plays an explosion and hands itself back to the
 * projectile controller; collisions with anything else are ignored.
 */
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    public class EnemyProjectileBehaviour : PooledBehaviour<EnemyProjectileConfig>
    {
        /// <summary>
        /// Multiplied by the struck aircraft's mass, so the push gives the same acceleration to
        /// light and heavy aircraft.
        /// </summary>
        [SerializeField] private float _force = 100f;
        
        [SerializeField] private Effect _explosionEffect = null;
        
        public GunStats Stats { get; private set; }
        public Vector2 Origin { get; private set; }
        public AircraftBehaviour Target { get; private set; }

        public void Shoot(Vector2 target, Vector2 origin, GunStats stats)
        {
            // No target is stored, so the bullet flies in a straight line.
            SetUp(stats, origin, null);
            CachedTransform.position = origin;
            Body.velocity = (target - origin).normalized * Stats.ProjectileSpeed;
            Process();
        }

        public virtual void SetUp(GunStats stats, Vector2 origin, AircraftBehaviour target)
        {
            Stats = stats;
            Origin = origin;
            Target = target;
        }

        public virtual void Process()
        {
            Vector2 velocity = Body.velocity;
            // Atan2 measures from the +x axis, and subtracting 90 aligns the sprite's up axis with
            // the velocity; moving straight down gives -90 - 90 = -180.
            float angle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg - 90f;
            Body.MoveRotation(angle);
            // Clears any spin left from the rotation change or from collisions.
            Body.angularVelocity = 0f;
        }

        protected virtual void OnCollisionWithAircraft(AircraftBehaviour aircraft)
        {
            Vector2 position = Body.position;
            var dir = (aircraft.Body.position - position).normalized;
            aircraft.Body.AddForce(_force * dir * aircraft.Body.mass);
            _explosionEffect.Play(position);
            EnemyProjectileController.Instance.DestroyProjectile(this);
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            AircraftBehaviour hit = other.collider.GetComponent<AircraftBehaviour>();
            if (hit)
            {
                OnCollisionWithAircraft(hit);
            }
        }
    }
}
