/*
 * Sprite-based beam. SetBeam points the beam and its end cap along a direction, stretches the
 * beam's y scale to the given distance and moves the cap to the end point. IsActive reads
 * activeInHierarchy, so it is also false while a parent is inactive.
 */
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    public class LaserBehaviour : MonoBehaviour
    {
        [SerializeField] private Transform _beam = null;
        [SerializeField] private Transform _beamEnd = null;

        
        public void SetUp()
        {
            SetActive(false);
        }

        public bool IsActive()
        {
            return _beam.gameObject.activeInHierarchy;
        }
        
        public void SetActive(bool active)
        {
            _beam.gameObject.SetActive(active);
            _beamEnd.gameObject.SetActive(active);
        }
        
        public void SetBeam(Vector3 dir, float distance, Vector3 endPos)
        {
            _beam.up = dir;
            _beamEnd.up = dir;
            _beam.localScale = new Vector3(1f, distance, 1f);
            _beamEnd.position = endPos;
        }
    }
}
