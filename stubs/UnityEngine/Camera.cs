// Stand-in for the Unity engine (headless): an orthographic Camera on a fixed 1080x1920 Screen.
// Screen (0, 0) is the bottom-left corner; the camera's position is the centre of the view; z passes through.
using UnityEngine.Headless;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // The enabled camera on an active object tagged "MainCamera" or named "Main Camera", else the first one.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Object o in Engine.FindObjects(typeof(Camera), false))
                {
                    var cam = (Camera)o;
                    if (!cam.m_enabled) continue;
                    if (cam.m_gameObject.tag == "MainCamera" || cam.name == "Main Camera") return cam;
                    if (first == null) first = cam;
                }
                return first;
            }
        }

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float aspect => (float)Screen.width / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float halfH = orthographicSize, halfW = orthographicSize * aspect;
            return new Vector3(c.x + (position.x / Screen.width * 2f - 1f) * halfW,
                               c.y + (position.y / Screen.height * 2f - 1f) * halfH,
                               position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float halfH = orthographicSize, halfW = orthographicSize * aspect;
            return new Vector3(((position.x - c.x) / halfW + 1f) / 2f * Screen.width,
                               ((position.y - c.y) / halfH + 1f) / 2f * Screen.height,
                               position.z);
        }
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
    }
}
