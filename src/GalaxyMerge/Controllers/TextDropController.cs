/*
 * Shows short-lived floating text labels drawn from a pool of TextMeshPro copies. Init builds the
 * pool and must run before DropText. DropText picks a holder, starts it with a sampled speed, drag
 * and lifetime, and tracks it. DoUpdate moves, damps and fades each tracked label every frame and
 * hides it when its timer runs out. Prepare empties the tracked list and resets the pool.
 */
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using TMPro;
using UnityEngine;

namespace GalaxyMerge.Controllers
{
    public class TextDropController : SingletonBehaviour<TextDropController>, IGlobalControllerListener
    {
        [SerializeField]
        private TextMeshPro _textPrefab;
        [SerializeField]
        private int _poolCapacity = 100;
        [SerializeField]
        private RandomFloat _velocityRange;
        [SerializeField]
        private RandomFloat _dragRange;
        [SerializeField]
        private RandomFloat _durationRange;
        [SerializeField]
        private AnimationCurve _alphaCurve;

        /// <summary>
        /// Labels currently animating; DoUpdate walks this list every frame and drops holders whose
        /// IsActive went false.
        /// </summary>
        private readonly List<TextHolder> _activeTexts = new List<TextHolder>(100);

        private Pool<TextHolder> _textPool;

        public void SaveProfile()
        {
        }

        public void Init(GlobalController controller)
        {
            // The prefab is hidden first so every copy the pool instantiates starts inactive until
            // PickFromPool shows it.
            _textPrefab.gameObject.SetActive(false);

            _textPool = new Pool<TextHolder>(() => new TextHolder(Instantiate(_textPrefab)), _poolCapacity);
        }

        public TextHolder DropText(string message, Color color, Vector3 position, Vector2 velocity,
            float fontSize = 1, float duration = 1)
        {
            var holder = _textPool.Pick();

            // Velocity is scaled by a sampled speed, and the duration argument scales a sampled
            // base lifetime, so duration 2 with a sampled 0.8 gives 1.6 seconds.
            holder.SetUp(message, color, position, velocity * GetSpeed(), _dragRange.Value, _durationRange.Value * duration,
                fontSize);

            _activeTexts.Add(holder);

            return holder;
        }

        public float GetSpeed()
        {
            return _velocityRange.Value;
        }

        public void Prepare()
        {
            _activeTexts.Clear();
            _textPool.Reset();
        }

        public void DoUpdate()
        {
            float dt = Time.deltaTime;

            var doRemove = false;
            foreach (TextHolder text in _activeTexts)
            {
                var pos = (Vector2)text.Transform.position;

                // A shaking label is placed at StartPoint plus a 0.05 to 0.1 unit jitter each
                // frame, discarding earlier movement, so only this frame's velocity step moves it
                // off that point.
                if (text.IsShaking)
                {
                    pos = text.StartPoint + Random.insideUnitCircle * Random.Range(0.05f, 0.1f);
                }

                pos += text.Velocity * dt;

                // Drag multiplies velocity once per frame, not per second; with drag 0.9 the speed
                // falls below half after seven frames.
                text.Velocity *= text.Drag;

                text.Transform.position = pos;

                text.Timer -= dt;

                // t falls from 1 at spawn to 0 at expiry, so the alpha curve is read from its
                // right end to its left.
                float t = text.Timer / text.Duration;

                text.Text.color = text.Text.color.SetAlpha(_alphaCurve.Evaluate(t));

                if (text.Timer <= 0)
                {
                    // Removal waits until after the loop because the list cannot change while
                    // foreach enumerates it.
                    doRemove = true;
                    text.IsActive = false;
                    text.Text.gameObject.SetActive(false);
                }
            }

            if (doRemove)
            {
                _activeTexts.RemoveAll(t => !t.IsActive);
            }
        }
    }

    /// <summary>
    /// Pooled wrapper around one TextMeshPro instance plus the motion and timer state that DoUpdate
    /// advances.
    /// </summary>
    public class TextHolder : IPoolable
    {
        public float Drag = 0.1f;

        public float Duration;

        private const string EMPTY = "";

        public float Timer;

        public float Gravity;
        public bool IsActive;
        public bool IsShaking;
        public Vector2 StartPoint;
        public TextMeshPro Text;

        public Transform Transform;
        public Vector2 Velocity;
        private float _fontSize;

        public TextHolder(TextMeshPro text)
        {
            Text = text;
            Text.text = EMPTY;
            Transform = text.transform;
            // The prefab's font size is stored once so SetUp always scales from the original; a
            // base of 4 with fontScale 1.5 gives 6 every time.
            _fontSize = text.fontSize;
        }

        public void SetUp(string msg, Color color, Vector2 position, Vector2 velocity, float drag, float duration, float fontScale)
        {
            StartPoint = position;

            Text.text = msg;
            Text.color = color;

            Transform.position = position;

            Velocity = velocity;
            Drag = drag;

            Duration = duration;
            Timer = duration;

            Text.fontSize = _fontSize * fontScale;
        }

        /// <summary>
        /// Reports IsActive, which PickFromPool sets and which Reset or expiry in DoUpdate clears.
        /// </summary>
        public bool IsBeingUsed()
        {
            return IsActive;
        }

        public void PickFromPool()
        {
            Text.gameObject.SetActive(true);
            IsActive = true;
            IsShaking = false;
        }

        public void Init()
        {
        }

        public void Reset()
        {
            Text.gameObject.SetActive(false);
            IsShaking = false;
            IsActive = false;
        }
    }
}
