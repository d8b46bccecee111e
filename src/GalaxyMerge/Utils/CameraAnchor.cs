/*
 * Pins this object to an edge or corner of the orthographic camera view, offset by a margin.
 * Process offsets from the camera's position on the axes the anchor names and keeps the other axes
 * as they are. It runs on OnValidate, which with ExecuteInEditMode also updates the object in the
 * editor, and again whenever CameraScaler reports a new size through OnScale.
 */
using UnityEngine;

namespace GalaxyMerge.Utils
{
    [ExecuteInEditMode]
    public class CameraAnchor : CameraScalerListener
    {
        [SerializeField]
        private Vector2 _margin;
        public Vector2 Margin
        { 
            get => _margin;
            set => _margin = value;
        }

        [SerializeField]
        private TextAnchor _anchor;
        [SerializeField]
        private bool _attachToCamera;

        [ContextMenu("Process")]
        public void Process()
        {
            // With no camera in the scene the position is left unchanged.
            if (!Cam.Main) return;

            var trans = transform;
            // Halved because offsets are measured from the camera's centre; for size 5 and aspect
            // 0.5, the half size is (2.5, 5).
            var viewportSize = Cam.GetViewportSize() / 2;
            var pos = trans.position;
            var camPos = Cam.Transform.position;
            // The margin is always added, so pulling inward from a right or top edge needs a
            // negative margin. With the camera at the origin, that half size and margin (0.5,
            // 0.5), LowerLeft lands at (-2, -4.5). Anchors with no case here, such as UpperLeft or
            // MiddleCenter, leave the position unchanged.
            switch (_anchor)
            {
                case TextAnchor.UpperCenter:
                    trans.position = new Vector3(pos.x,
                                                 camPos.y + viewportSize.y + _margin.y,
                                                 pos.z);
                    break;
                case TextAnchor.LowerLeft:
                    trans.position = new Vector3(camPos.x - viewportSize.x + _margin.x,
                                                 camPos.y - viewportSize.y + _margin.y,
                                                 pos.z);
                    break;
                case TextAnchor.LowerRight:
                    trans.position = new Vector3(camPos.x + viewportSize.x + _margin.x,
                                                 camPos.y - viewportSize.y + _margin.y,
                                                 pos.z);
                    break;
                case TextAnchor.MiddleLeft:
                    trans.position = new Vector3(camPos.x - viewportSize.x + _margin.x,
                                                 pos.y,
                                                 pos.z);
                    break;
                case TextAnchor.MiddleRight:
                    trans.position = new Vector3(camPos.x + viewportSize.x + _margin.x,
                                                 pos.y,
                                                 pos.z);
                    break;
                case TextAnchor.LowerCenter:
                    trans.position = new Vector3(pos.x,
                                                 camPos.y - viewportSize.y + _margin.y,
                                                 pos.z);
                    break;
            }
        }

        private void Start()
        {
            if (_attachToCamera)
            {
                // SetParent keeps the world position by default, and afterwards the object moves
                // with the camera.
                transform.SetParent(Cam.Transform);
            }
        }

        private void OnValidate()
        {
            Process();
        }

        public override void OnScale(float oldSize, float newSize)
        {
            Process();
        }
    }
}
