/*
 * LineRenderer beam variant: SetBeam draws a two-point line between the given positions, SetActive
 * toggles the line's object, and SetUp starts it hidden.
 */
using UnityEngine;

namespace GalaxyMerge.Behaviours
{
    public class LaserLineBehaviour : MonoBehaviour
    {
        [SerializeField] private LineRenderer _beam = null;

        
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
        }
        
        public void SetBeam(Vector3 startPos, Vector3 endPos)
        {
            _beam.positionCount = 2;
            _beam.SetPosition(0, startPos);
            _beam.SetPosition(1, endPos);
        }
    }
}
