/*
 * Toggles the merge area between visible and hidden layouts by animating UI and camera-anchor
 * values between two serialized AreaSetup presets. SetMergeAreaVisible starts a coroutine that
 * evaluates the target preset's curve each frame and passes the result to MoveItems, which lerps
 * every field from one preset to the other. When the animation finishes it raises
 * OnVisibilityChanged and reassigns aircraft slots. Prepare has to run first because it caches the
 * merger anchor and gameplay window that the animation writes to. The O key toggles visibility
 * from DoUpdate.
 */
using GalaxyMerge.Utils;
using GalaxyMerge.View.UI;
using System;
using System.Collections;
using UnityEngine;

namespace GalaxyMerge.Controllers
{
    public class ManualFlightController : SingletonController<ManualFlightController>, IGlobalControllerListener
    {
        [Serializable]
        public class AreaSetup
        {
            public float MergerMargin;
            public float GamePlayWindowPosY;
            public float GoBackButtonAlpha;
            public float GemsAlpha;
            public float AnimDuration;
            public float AircraftArrangementMargin;
            public float WaveProgressWheel;
            public AnimationCurve Curve;
        }

        public event Action<bool> OnVisibilityChanged;

        /// <summary>
        /// Set to the destination state at the start of an animation, so while IsAnimating is true
        /// it already reports where the animation is heading.
        /// </summary>
        public bool IsMergeAreaVisible { get; set; }

        public bool IsAnimating { get => _isAnimating; }

        [SerializeField] private AreaSetup _visibleSetUp;
        [SerializeField] private AreaSetup _hiddenSetup;

        [SerializeField] private RectTransform _progressWheel;

        private GamePlayWindow _gamePlayWindow;
        private CameraAnchor _merger;

        private Coroutine _mergeAnim;
        private bool _isAnimating;

        public void SaveProfile()
        {
        }

        public void Init(GlobalController controller)
        {
        }

        public void Prepare()
        {
            _merger = AircraftController.Instance.Merger.GetComponentInParent<CameraAnchor>();
            _gamePlayWindow = Window.Get<GamePlayWindow>();
            IsMergeAreaVisible = true;
        }

        public void DoUpdate()
        {
            if (Input.GetKeyDown(KeyCode.O))
            {
                SetMergeAreaVisible(!IsMergeAreaVisible);
            }
        }

        public void SetMergeAreaVisible(bool isVisible)
        {
            // A request for the state the area is already in is ignored. A request made during an
            // animation is dropped rather than queued.
            if (isVisible == IsMergeAreaVisible)
            {
                return;
            }

            if (_isAnimating)
            {
                return;
            }

            if (_mergeAnim != null)
            {
                StopCoroutine(_mergeAnim);
            }
            _mergeAnim = StartCoroutine(MergeAreaAnimation(isVisible));
        }

        private void MoveItems(float v, AreaSetup current, AreaSetup target)
        {
            var pos = _gamePlayWindow.Rect.anchoredPosition;
            var margin = _merger.Margin;
            // Only the y component of the merger margin is animated; x keeps its current value,
            // and Process reapplies the anchor.
            margin.y = Mathf.Lerp(current.MergerMargin, target.MergerMargin, v);
            _merger.Margin = margin;
            _merger.Process();

            pos.y = Mathf.Lerp(current.GamePlayWindowPosY, target.GamePlayWindowPosY, v);
            _gamePlayWindow.Rect.anchoredPosition = pos;

            _gamePlayWindow.GemsGroup.alpha = Mathf.Lerp(current.GemsAlpha, target.GemsAlpha, v);

            _gamePlayWindow.ShowMergerButtonGroup.alpha = Mathf.Lerp(current.GoBackButtonAlpha, target.GoBackButtonAlpha, v);

            // The overlay fades together with the go-back button group.
            _gamePlayWindow.OverlayImageGroup.alpha = _gamePlayWindow.ShowMergerButtonGroup.alpha;

            _progressWheel.position = new Vector3(_progressWheel.position.x, Mathf.Lerp(current.WaveProgressWheel, target.WaveProgressWheel, v), _progressWheel.position.z);

            var marginY = Mathf.Lerp(current.AircraftArrangementMargin, target.AircraftArrangementMargin, v);
            // The aircraft arrangement margin is replaced with a vector whose x is zero before
            // Process reapplies it.
            SingletonBehaviour<AircraftController>.Instance.CameraAnchor.Margin = new Vector2(0, marginY);
            SingletonBehaviour<AircraftController>.Instance.CameraAnchor.Process();
        }

        private IEnumerator MergeAreaAnimation(bool show)
        {
            _isAnimating = true;
            IsMergeAreaVisible = show;
            // The animation always starts from the full opposite preset, not from wherever the
            // layout currently sits.
            var current = show ? _hiddenSetup : _visibleSetUp;
            var target = show ? _visibleSetUp : _hiddenSetup;

            // Raycast blocking switches at once: the go-back button takes input only while hiding
            // the area, and the gems group only while showing it.
            _gamePlayWindow.ShowMergerButtonGroup.blocksRaycasts = !show;
            _gamePlayWindow.GemsGroup.blocksRaycasts = show;

            var t = 0f;
            while (t <= 1f)
            {
                var v = target.Curve.Evaluate(t);
                MoveItems(v, current, target);
                // Progress is normalised by the target's duration; with AnimDuration 0.5 at 60
                // frames per second, t grows by about 0.033 per frame, about 30 frames in all.
                t += Time.deltaTime / target.AnimDuration;
                yield return null;
            }
            // The loop exits once t passes 1, possibly before evaluating exactly 1, so this call
            // snaps every value onto the target preset.
            MoveItems(1, current, target);

            _isAnimating = false;
            OnVisibilityChanged?.Invoke(show);
            SingletonBehaviour<AircraftController>.Instance.AssignAircraftSlots();
        }
    }
}
