/*
 * On Init, sets the camera's orthographic size from its aspect ratio. Remap maps the aspect range
 * onto the size range, and any aspect outside that range is pinned to the nearest end size. Every
 * CameraScalerListener found in the scene is then told the old and new sizes, so anchors and
 * colliders can follow the new size.
 */
using UnityEngine;
using GalaxyMerge.Controllers;

namespace GalaxyMerge.Utils
{
    public class CameraScaler : MonoBehaviour, IGlobalControllerListener
    {
        [SerializeField]
        private float _minAspect;
        [SerializeField]
        private float _maxAspect;
        [SerializeField]
        private float _maxSize;
        [SerializeField]
        private float _minSize;

        public void Process()
        {
            
        }

        public void SaveProfile()
        {
        }

        public void Init(GlobalController controller)
        {
            float old = Cam.Main.orthographicSize;
            var aspect = Cam.Main.aspect;
            float newSize = aspect.Remap(_minAspect, _maxAspect, _minSize, _maxSize);
            // Outside the aspect range the end size is used, whatever Remap returned.
            if (aspect > _maxAspect) newSize = _maxSize;
            if (aspect < _minAspect) newSize = _minSize;
            Cam.Main.orthographicSize = newSize;
            // FindObjectsOfType returns only active objects, so a listener that is inactive at
            // this point is not told about the change.
            foreach (var listener in FindObjectsOfType<CameraScalerListener>())
            {
                listener.OnScale(old, newSize);
            }
        }

        public void Prepare()
        {
        }

        public void DoUpdate()
        {
        }
    }
}
