/*
 * A continuous beam weapon. When the target condition holds and the fire-rate cooldown has passed,
 * OnProcess starts a beam that stays on for _beamTime seconds. While it is on, the beam points
 * straight up and its length is fitted to the raycast hit. The hit enemy takes damage at most once
 * per FireRate, tracked apart from the shot cooldown. SetUp must run first to hide the beam parts
 * and hash the animation name.
 */
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    public class RailGun : GunBehaviour
    {
        [SerializeField]
        private AudioClip _beamSound;

        [SerializeField]
        private Transform _beam;

        [SerializeField]
        private Transform _beamEnd;

        [SerializeField]
        private GameObject _beamGO;

        [SerializeField]
        private float _beamTime;

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private string _beamAnimation;
        private int _beamAnimHash;

        private float _beamEndTime;
        private Vector2 _currentDirection;
        private float _prevDamageTime = 0;
        private bool _beamActive;

        public override void SetUp(GunStats stats, AircraftBehaviour aircraftBehaviour)
        {
            base.SetUp(stats, aircraftBehaviour);
            _beam.gameObject.SetActive(false);
            _beamEnd.gameObject.SetActive(false);
            _beamGO.SetActive(false);
            // Hashing once avoids a string lookup on every Animator.Play.
            _beamAnimHash = Animator.StringToHash(_beamAnimation);
        }

        protected override void OnProcess(GunStats stats, bool alwaysShoot)
        {
            bool hasTargetAhead;
            Vector2 shootPos = ShootingPoint.position;
            RaycastHit2D hit;
            EnemyBehaviour enemy = GetClosestEnemy(out hasTargetAhead, out hit);

            if (alwaysShoot)
            {
                hasTargetAhead = true;
            }

            if (((hasTargetAhead) && (Primary)) || ((!hasTargetAhead) && (!Primary)))
            {
                // _beamActive blocks restarting a beam that is still running.
                if ((Time.time - LastShotTime) >= stats.FireRate && !_beamActive)
                {
                    LastShotTime = Time.time;
                    _animator.Play(_beamAnimHash);
                    _beamGO.SetActive(true);
                    _beamActive = true;
                    _beam.gameObject.SetActive(true);
                    _beamEnd.gameObject.SetActive(true);
                    _beamEndTime = Time.time + _beamTime;
                }

            }
            else if (_beamActive)
            {
                // Losing the target condition hides only the impact end; the beam itself stays
                // until _beamEndTime.
                _beamEnd.gameObject.SetActive(false);
            }

            // Example: _beamTime 1.5 and a shot at 4.0 keep the beam on until time 5.5.
            if (Time.time > _beamEndTime)
            {
                _beamActive = false;
                _beamGO.SetActive(false);
                _beamEnd.gameObject.SetActive(false);
            }


            // The beam is always aimed along world up.
            _currentDirection = Vector2.up;
            _beam.up = _currentDirection;
            if (_beamActive)
            {
                if (enemy)
                {
                    _beamEnd.position = hit.point;
                    _beamEnd.up = -_currentDirection;
                    // Damage uses _prevDamageTime, so with FireRate 0.5 an enemy under the beam is
                    // hit twice a second.
                    if (Time.time - _prevDamageTime >= stats.FireRate)
                    {
                        enemy.Damage(stats, hit.point, shootPos);
                        SingletonBehaviour<SoundManager>.Instance.PlaySound(_beamSound);
                        _prevDamageTime = Time.time;
                    }

                    // If collider is found then beam should end in front of it
                    _beam.localScale = new Vector3(1f, hit.distance - 1, 1f);
                }
                else
                {
                    // With no enemy, the beam is drawn at a fixed length of 20, and the end is
                    // moved far away to x -10000 instead of being disabled.
                    _beam.localScale = new Vector3(1f, 20f, 1f);
                    _beamEnd.position = new Vector3(-10000, 0f);
                }
            }
        }
    }
}
