/*
 * A weapon made of child SphereBehaviour objects that circle the gun. SetUp splits the damage
 * across the children and derives the expand and spin speeds from FireRate. OnProcess grows the
 * orbit radius toward the closest enemy's hit distance, capped at _maxRadius, and shrinks it back
 * toward _baseRadius when no enemy is found. Update then places the spheres evenly on the current
 * radius.
 */
using System.Collections.Generic;
using GalaxyMerge.Controllers;
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    public class SphereGun : GunBehaviour
    {
        private Vector2 _currentDirection;
        private float _prevDamageTime = 0;

        [SerializeField]
        private float _expandMult = 2, _rotMult = 2;

        [SerializeField]
        private float _baseRadius, _maxRadius;
        float _currRadius;
        float _expandSpeed;
        float _rotationSpeed;
        float _rotAngle;

        List<SphereBehaviour> _spheres;

        public override void SetUp(GunStats stats, AircraftBehaviour aircraftBehaviour)
        {
            base.SetUp(stats, aircraftBehaviour);
            // Example: _baseRadius 2, _maxRadius 6, FireRate 1 and _expandMult 2 give 2 units per
            // second, so a full expansion takes 2 seconds.
            _expandSpeed = ((_maxRadius - _baseRadius) / stats.FireRate) / _expandMult;

            Debug.Log(_expandSpeed);
            // In radians per second: FireRate 1 and _rotMult 2 give pi/2, one full turn every 4
            // seconds.
            _rotationSpeed = Mathf.PI / stats.FireRate / _rotMult;
            // Stats.Damage is divided by the number of children, and each sphere is set up with
            // that share.
            Stats.Damage = Stats.Damage.DivideByFloat(transform.childCount);
            _currRadius = _baseRadius;
            _spheres = new List<SphereBehaviour>(transform.childCount);
            for (int i = 0; i < transform.childCount; i++)
            {
                _spheres.Add(transform.GetChild(i).GetComponent<SphereBehaviour>());
                _spheres[i].SetUp(Stats, transform.position, null);
            }
        }

        protected override void OnProcess(GunStats stats, bool alwaysShoot)
        {
            Vector2 shootPos = ShootingPoint.position;

            bool hasTargetAhead;
            RaycastHit2D hit;
            EnemyBehaviour enemy = GetClosestEnemy(out hasTargetAhead, out hit);

            if (enemy != null)
            {
                if (_currRadius < hit.distance && _currRadius < _maxRadius)
                {

                    // Growth stops once the radius reaches the enemy's hit distance or _maxRadius,
                    // whichever comes first.
                    _currRadius += _expandSpeed * Time.deltaTime;
                }
            }
            else if (_currRadius > _baseRadius)
            {
                _currRadius -= _expandSpeed * Time.deltaTime;
            }
        }

        void Update()
        {
            ProcessSpheres();
        }

        void ProcessSpheres()
        {
            // Resetting after 2 pi keeps the angle small without changing any positions.
            if (_rotAngle > Mathf.PI * 2)
            {
                _rotAngle = 0;
            }
            _rotAngle += (_rotationSpeed * Time.deltaTime);
            for (int i = 0; i < _spheres.Count; i++)
            {
                // The spheres are spaced evenly: with 4 children, they sit a quarter turn apart.
                float angle = i * Mathf.PI * 2 / _spheres.Count + _rotAngle;
                Vector3 pos = new Vector3(Mathf.Cos(angle) * _currRadius, Mathf.Sin(angle) * _currRadius);
                _spheres[i].transform.position = transform.position + pos;
            }
        }
        void OnDrawGizmos()
        {
            Gizmos.DrawWireSphere(transform.position, _currRadius + 1f);
            Gizmos.DrawWireSphere(transform.position, _currRadius - 1f);
        }
    }
}
