/*
 * Caches the scene camera and its transform in static fields. The cache is refilled whenever the
 * cached camera is missing or destroyed, which Unity's bool check on objects reports as false.
 */
using UnityEngine;

namespace GalaxyMerge.Utils
{
    public static class Cam
    {
        private static Camera _cam;
        private static Transform _camTransform;
        public static Camera Main
        {
            get
            {
                if (!_cam) CacheAll();
                    
                return _cam;
            }
        }

        private static void CacheAll()
        {
            _cam = Camera.main;
            
            // Falls back to any camera when none is tagged main.
            if (!_cam) _cam = Object.FindObjectOfType<Camera>();

            if (!_cam) return;

            _camTransform = _cam.transform;
        }
        
        public static Transform Transform
        {
            get 
            {
                if (!_cam) CacheAll();
                return _camTransform;
            }
        }
        
        public static Vector2 GetViewportSize()
        {
            if (Main == null) return Vector2.zero;
            // Gives the world size of an orthographic view: size 5 and aspect 0.5 give (5, 10).
            return new Vector2(Main.orthographicSize * Main.aspect * 2, Main.orthographicSize * 2);
        }
    }

}
