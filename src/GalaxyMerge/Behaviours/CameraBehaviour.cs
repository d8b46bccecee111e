/*
 * Shakes the camera along one random direction for a given duration. Strength is scaled down and
 * capped, and new requests are ignored while a shake runs or while the parallax is switching
 * zones. Pressing V starts a test shake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GalaxyMerge.Utils;
using GalaxyMerge.Visuals;

namespace GalaxyMerge.Behaviours
{
    public class CameraBehaviour : SingletonBehaviour<CameraBehaviour>
    {
        [SerializeField]
        private AnimationCurve curve;

        private Vector3 _originalPos;
        private bool _isShaking;

        private void Awake()
        {
            _originalPos = Cam.Transform.position;
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.V))
            {
                ShakeCamera(1f, 1f);
            }
        }

        public void ShakeCamera(float duration, float strength = 1f)
        {
            if (_isShaking || Parallax.Instance.IsSwitchingZone)
            {
                return;
            }

            // Strength is scaled to 35% and capped at 0.75: 1 becomes 0.35, while 3 would be 1.05
            // and is capped.
            strength *= 0.35f;
            strength = Mathf.Min(strength, 0.75f);
            StartCoroutine(Shake(strength, duration));
        }

        private IEnumerator Shake(float strength, float duration)
        {
            _isShaking = true;
            var t = 0f;

            float x, y;

            var xSign = Random.value < 0.5f ? -1 : 1;
            var ySign = Random.value < 0.5f ? -1 : 1;

            // aX in [0,1] and aY = sqrt(1 - aX²) form a unit direction (aX 0.6 gives aY 0.8); the
            // random signs pick the quadrant.
            var aX = Random.value;

            var aY = Mathf.Sqrt(1f - aX * aX);

            aX *= xSign;
            aY *= ySign;

            while (t <= 1f)
            {
                t += Time.deltaTime / duration;

                x = curve.Evaluate(t) * strength * aX;
                y = curve.Evaluate(t) * strength * aY;

                Cam.Transform.position = new Vector3(x, y, Cam.Transform.position.z);

                yield return null;
            }

            // The original position is restored and the flag is cleared one frame later, so a new
            // shake can start only after that frame.
            Cam.Transform.position = _originalPos;

            yield return null;

            _isShaking = false;
        }
    }
}
