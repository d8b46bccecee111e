/*
 * Scales this object's transform by the ratio of new to old camera size: going from 5 to 6
 * multiplies the scale by 1.2.
 */
using UnityEngine;

namespace GalaxyMerge.Utils
{
    public class ColliderScalerListener : CameraScalerListener
    {
        public override void OnScale(float oldSize, float newSize)
        {
            var scale = newSize / oldSize;
            GetComponent<BoxCollider2D>().transform.localScale *= scale;
        }
    }
}
