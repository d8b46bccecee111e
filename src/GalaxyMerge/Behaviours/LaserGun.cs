/*
 * Continuous-beam aircraft gun. On each OnProcess it decides whether the beam should be on and
 * switches the visuals and a looping sound only on a change. While the beam is on and the upward
 * raycast hits an enemy, it deals one Damage tick per FireRate seconds and draws the beam to the
 * hit point. It also listens to the aircraft's action changes and shuts everything off when the
 * aircraft goes idle or off screen.
 */
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    public class LaserGun : GunBehaviour
    {
        [SerializeField] private GameObject _beamGO = null;
        [SerializeField] private LaserBehaviour _laser = null;
        [SerializeField] private AudioClip _laserSound = null;
        private AudioSource _audioSource = null;
        
        private Vector2 _currentDirection;
        private float _prevDamageTime;
        private bool _beamActive = false;
        
        public override void SetUp(GunStats stats, AircraftBehaviour aircraftBehaviour)
        {
            base.SetUp(stats, aircraftBehaviour);
            _beamGO.SetActive(false);
            _laser.SetUp();
            _beamGO.SetActive(false);
            _beamActive = false;
            // Adds a handler so the beam and sound stop on Idle or IsOffScreen even when OnProcess
            // is no longer called.
            aircraftBehaviour.OnAircraftActionChanged += StopSound;
        }

        public override void Init()
        {
        }

        protected override void OnProcess(GunStats stats, bool alwaysShoot)
        {
            Vector2 origin = ShootingPoint.position;
            var enemy = GetClosestEnemy(out var hasTargetAhead, out var hit);
            // A primary gun fires only with an enemy in the ray. A secondary gun fires when
            // nothing is in the ray but the search found an enemy. alwaysShoot forces the beam on
            // in every case.
            if ((hasTargetAhead && Primary) || (!hasTargetAhead && !Primary && enemy) || alwaysShoot)
            {
                if (!_beamActive)
                {
                    _beamActive = true;
                    _laser.SetActive(true);
                    _beamGO.SetActive(true);
                    // Stops any previous loop first, so the gun owns at most one playing sound.
                    ClearSoundChannel();
                    _audioSource = SoundManager.Instance.PlayLoopSound(_laserSound);
                }
            }
            else
            {
                if (_beamActive)
                {
                    _beamActive = false;
                    _laser.SetActive(false);
                    _beamGO.SetActive(false);
                    ClearSoundChannel();
                }
            }
            // The beam always points straight up.
            _currentDirection = Vector2.up;
            if (_beamActive)
            {
                if (enemy && hasTargetAhead)
                {
                    // For example, a FireRate of 0.2 gives five damage ticks per second while the
                    // ray stays on the enemy.
                    if (Time.time - _prevDamageTime >= stats.FireRate)
                    {
                        enemy.Damage(stats, hit.point, origin);
                        _prevDamageTime = Time.time;
                    }

                    _laser.SetBeam(_currentDirection, hit.distance, hit.point);
                }
                else
                {
                    // With no enemy in the ray, the beam is drawn 100 units long and the end cap
                    // is parked far off screen.
                    _laser.SetBeam(_currentDirection, 100f, new Vector3(-10000, 0f));
                }
            }
        }
        
        /// <summary>
        /// Only IsOffScreen and Idle shut the beam off; a later OnProcess can turn it on again.
        /// </summary>
        public void StopSound(AircraftAction action)
        {
            if (action != AircraftAction.IsOffScreen && action != AircraftAction.Idle)
                return;
            ClearSoundChannel();
            _beamActive = false;
            _laser.SetActive(false);
            _beamGO.SetActive(false);
        }
        
        
        /// <summary>
        /// The null check makes repeated calls harmless.
        /// </summary>
        private void ClearSoundChannel()
        {
            if (_audioSource != null)
            {
                SoundManager.Instance.StopLoopSound(_audioSource);
                _audioSource = null;
            }
        }
    }
}
