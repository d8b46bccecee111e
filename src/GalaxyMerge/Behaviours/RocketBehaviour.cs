/*
 * A homing rocket with area damage. SetUp places it at the origin, adds a random angle to the
 * rotation the gun already gave it, and launches it along its up vector at _shootVelocity. Process
 * waits _navigationDelay, turns the trails on once, and then pushes the body toward a living
 * target each frame with a force that eases off near it. Contact with an enemy, or reaching
 * _maxDuration, calls Explode. Explode plays the effect, detaches the trails and hands the rocket
 * to ProjectileController. _exploded stops further processing until the next SetUp.
 */
using System.Collections.Generic;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    public class RocketBehaviour : ProjectileBehaviour
    {
        [SerializeField]
        private FloatRange _startAngle;

        [SerializeField]
        private float _navigationDelay;

        [SerializeField]
        private float _shootVelocity;

        [SerializeField]
        private float _radius = 3f;

        [SerializeField]
        private float _force = 30000f;

        [SerializeField]
        private float _maxSpeed = 5f;

        [SerializeField]
        private float _maxDuration = 5f;

        [SerializeField]
        private float _slowingDistance = 1f;

        [SerializeField]
        private float _velocityMultiplier = 1f;

        [SerializeField]
        private TrailRenderer _fireEffectUnderlay;

        [SerializeField]
        private Effect _explosionEffect;
        private float _speed;
        private float _launchTime;
        private float _angle;
        private bool _firedUp;
        private bool _exploded;
        private float _currentAngle;
        private Vector2 _direction;
        private Vector3 _fireEffectPos;
        private Vector3 _fireEffectUnderlayPos;
        private Transform _fireEffectTransform;
        private Transform _fireEffectUnderlayTransform;
        private float _navSpeed;
        private readonly GunStats _aoeStats = new GunStats();

        /// <summary>
        /// These static buffers are shared by all rockets and are filled and read within one
        /// DealAOEDamage call. At most 32 colliders are gathered per explosion.
        /// </summary>
        private static readonly Collider2D[] ColliderBuffer = new Collider2D[32];
        private static readonly List<EnemyBehaviour> EnemyBuffer = new List<EnemyBehaviour>(25);

        /// <summary>
        /// Remembers the trail transforms and their local offsets, so SetUp can reattach them after
        /// Explode has detached them.
        /// </summary>
        public override void Init()
        {
            base.Init();

            if (_fireEffect)
            {
                _fireEffectTransform = _fireEffect.transform;
                _fireEffectPos = _fireEffectTransform.localPosition;
            }

            if (_fireEffectUnderlay)
            {
                _fireEffectUnderlayTransform = _fireEffectUnderlay.transform;
                _fireEffectUnderlayPos = _fireEffectUnderlayTransform.localPosition;
            }
        }

        protected override void OnCollisionWithEnemy(EnemyBehaviour enemy, Vector3 contactPoint)
        {
            // Handle AOE
            if (_radius > 0)
            {
                DealAOEDamage();
            }
            else
            {
                // With _radius zero or below, only the enemy touched takes damage, at the full
                // Stats.
                enemy.Damage(Stats, Body.position, Origin);
            }
            Explode();
        }

        private void DealAOEDamage()
        {
            Vector2 pos = Body.position;
            int count = Physics2D.OverlapCircleNonAlloc(pos, _radius, ColliderBuffer);

            // Only colliders with an EnemyBehaviour count toward the split.
            EnemyBuffer.Clear();
            for (int i = 0; i < count; i++)
            {
                EnemyBehaviour enemy = ColliderBuffer[i].GetComponent<EnemyBehaviour>();
                if (enemy)
                {
                    EnemyBuffer.Add(enemy);
                }
            }

            // Calculate the AOE damage
            _aoeStats.CritAmount = Stats.CritAmount;
            _aoeStats.CritChance = Stats.CritChance;
            // The damage is split evenly: 100 across 3 enemies gives each about 33. Max with 1
            // keeps the divisor non-zero when no enemy is found.
            _aoeStats.Damage = Stats.Damage / Mathf.Max(EnemyBuffer.Count, 1);

            // Each share is at least 1, so large groups still take some damage.
            if (_aoeStats.Damage < 1)
            {
                _aoeStats.Damage = 1;
            }

            // Apply the AOE damage
            foreach (EnemyBehaviour enemy in EnemyBuffer)
            {
                enemy.Damage(_aoeStats, enemy.Position, Origin);
                // Scaling by mass gives every enemy the same acceleration away from the blast
                // centre, whatever its mass.
                enemy.Body.AddForce(_force * (enemy.Position - pos).normalized * enemy.Body.mass);
            }
        }

        public void Explode()
        {
            // Spawn the fancy
            Vector2 pos = Body.position;
            _explosionEffect.Play(pos);

            // Rip off the vfx
            if (_fireEffect)
            {
                // Unparenting leaves the trails in the world after the rocket is handed to
                // ProjectileController; SetUp reparents them.
                _fireEffectTransform.SetParent(null);
            }

            if (_fireEffectUnderlay)
            {
                _fireEffectUnderlayTransform.SetParent(null);
            }

            _exploded = true;
            SingletonBehaviour<ProjectileController>.Instance.DestroyProjectile(this);
        }

        public override void Process()
        {
            //Not ready for navigation?
            if (Time.time - _launchTime < _navigationDelay || _exploded)
            {
                return;
            }

            //Check FX
            if (!_firedUp)
            {
                if (_fireEffect)
                {
                    _fireEffect.emitting = true;
                }

                if (_fireEffectUnderlay)
                {
                    _fireEffectUnderlay.emitting = true;
                }

                _firedUp = true;
            }

            //Navigate!
            if (Target && !Target.Dead)
            {
                Vector2 toTarget = Target.Position - Body.position;
                float dist = Mathf.Sqrt(toTarget.x * toTarget.x + toTarget.y * toTarget.y);

                // The force magnitude is _maxSpeed/_slowingDistance inside _slowingDistance and
                // _maxSpeed/dist beyond it. With _maxSpeed 5 and _slowingDistance 1, a target 4
                // away gives 1.25 and one 0.5 away gives 5.
                Vector2 velocity = Mathf.Min(_maxSpeed * (dist / _slowingDistance), _maxSpeed) / dist * toTarget.normalized;
                velocity *= _velocityMultiplier;
                // This is a force, not a set velocity, so the rocket curves toward the target over
                // several frames.
                Body.AddForce(velocity);
                Body.rotation = Body.velocity.ToAngle2D();
            }

            //Check if it's time to explode
            if (Time.time - _launchTime >= _maxDuration)
            {
                Explode();
            }
        }

        public override void SetUp(GunStats stats, Vector2 origin, EnemyBehaviour target)
        {
            base.SetUp(stats, origin, target);

            _speed = 0;

            CachedTransform.position = origin;
            _launchTime = Time.time;
            // The random offset is added to the rotation the gun set before SetUp, spreading
            // rockets around the muzzle direction.
            CachedTransform.eulerAngles += new Vector3(0, 0, _startAngle.Random);
            Body.velocity = CachedTransform.up * _shootVelocity;
            _direction = Body.velocity;
            _speed = Body.velocity.magnitude;
            _firedUp = false;
            _exploded = false;
            _navSpeed = 0;

            if (_fireEffect)
                _fireEffectTransform.localPosition = _fireEffectPos;

            // Undoes Explode: the trails are cleared, kept off until navigation starts, and
            // reattached at their original offsets.
            if (_fireEffect)
            {
                _fireEffect.Clear();
                _fireEffect.emitting = false;
                _fireEffectTransform.SetParent(transform);
                _fireEffectTransform.localPosition = _fireEffectPos;
            }

            if (_fireEffectUnderlay)
            {
                _fireEffectUnderlay.Clear();
                _fireEffectUnderlay.emitting = false;
                _fireEffectUnderlayTransform.SetParent(transform);
                _fireEffectUnderlayTransform.localPosition = _fireEffectUnderlayPos;
            }
        }
    }
}
