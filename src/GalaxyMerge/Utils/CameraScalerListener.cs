/*
 * Base for components that react when CameraScaler changes the orthographic size, receiving the
 * old and new sizes.
 */
using UnityEngine;

namespace GalaxyMerge.Utils
{
    public abstract class CameraScalerListener : MonoBehaviour
    {
        public abstract void OnScale(float oldSize, float newSize);
    }
}
