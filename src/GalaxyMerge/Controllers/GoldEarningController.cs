/*
 * Shows a floating counter for recently earned gold. The counter counts up toward the sum of
 * recent earnings, pulses in scale on each tick, and fades out once no gold has arrived for the
 * fade delay. AddEarnedGold raises the target and recomputes the per-tick step. DoUpdate then
 * advances the shown value once per refresh interval and runs ScaleUpdate every frame. A separate
 * lifetime total is read from the profile in Prepare, increased by both add methods and written
 * back in SaveProfile. Prepare overwrites that total, so it has to run before any gold is added.
 */
using GalaxyMerge.Utils;
using System.Numerics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.Controllers
{
    public class GoldEarningController : SingletonBehaviour<GoldEarningController>, IGlobalControllerListener
    {
        [SerializeField] private Effect _goldEarnEffect;
        [SerializeField] private TextMeshPro _goldEarnedText;
        [SerializeField] private float _fadeDelay = 1f;
        [SerializeField] private float _fadeSpeed = 2f;
        [SerializeField] private float _refreshRate = 0.2f;
        [SerializeField] private float _maxScale;
        [SerializeField] private float _scaleSpeedIn;
        [SerializeField] private float _scaleSpeedOut;
        private float _baseScale;
        private float _currentScale;
        private bool _scaleUpdate;

        private BigInteger _currentGold = 0;
        private BigInteger _totalGold = 0;
        private BigInteger _targetGold = 0;
        private BigInteger _step = 0;
        private float _lastGoldEarnTime = 0;
        private float _lastRefreshTime = 0;

        public void SaveProfile()
        {
            Profile.TotalGoldData.Data.TotalGold = new Model.SerializedBigInteger(_totalGold);
            Profile.TotalGoldData.Save();
        }

        public void Init(GlobalController controller)
        {
            _baseScale = _currentScale = 1f;
        }

        public void Prepare()
        {
            _goldEarnedText.text = string.Empty;
            _totalGold = Profile.TotalGoldData.Data.TotalGold.GetValue();
        }

        public void DoUpdate()
        {
            ScaleUpdate();

            // Once the fade delay has passed since the last earning, the text fades and both
            // counters go back to zero. The next AddEarnedGold then starts a fresh count instead
            // of continuing the old one.
            if (Time.time - _lastGoldEarnTime >= _fadeDelay)
            {
                float alpha = _goldEarnedText.color.a;
                // Lerping the current alpha toward zero by deltaTime times fade speed makes it
                // shrink by a fraction each frame, so it approaches zero without exactly reaching
                // it.
                alpha = Mathf.Lerp(alpha, 0f, Time.deltaTime * _fadeSpeed);
                _goldEarnedText.color = _goldEarnedText.color.SetAlpha(alpha);
                _currentGold = 0;
                _targetGold = 0;
                return;
            }

            if (_targetGold != _currentGold)
            {
                if (Time.time - _lastRefreshTime >= _refreshRate)
                {
                    // The step is added once per refresh interval, and any overshoot is clamped so
                    // the text stops exactly on the target; with current 140, target 150 and step
                    // 40 the value becomes 180 and is clamped to 150.
                    _currentGold += _step;
                    if (_currentGold > _targetGold)
                    {
                        _currentGold = _targetGold;
                    }
                    _goldEarnedText.text = _currentGold.ToPrettyString(true);
                    _lastRefreshTime = Time.time;
                    // Each tick restarts the grow phase, so the text pulses once per count step.
                    _scaleUpdate = true;
                }
            }
        }

        private void ScaleUpdate()
        {
            // Scale grows at the in speed until it passes the maximum, then shrinks at the out
            // speed while above the base. Because the check happens before subtracting, the last
            // shrink step can end slightly below the base.
            if (_scaleUpdate)
            {
                _currentScale += _scaleSpeedIn * Time.deltaTime;
                if (_currentScale > _maxScale)
                {
                    _currentScale = _maxScale;
                    _scaleUpdate = false;
                }
            }
            else if (_currentScale > _baseScale)
            {
                _currentScale -= _scaleSpeedOut * Time.deltaTime;
            }

            var scale = new Vector3(_currentScale, _currentScale);

            // The transform is written only when the computed scale differs from the current one.
            if (_goldEarnedText.transform.localScale != scale)
            {
                _goldEarnedText.transform.localScale = scale;
            }
        }

        public void AddTotalGold(BigInteger amount)
        {
            _totalGold += amount;
        }

        public void AddEarnedGold(BigInteger amount)
        {
            _goldEarnEffect.Play(transform.position + Vector3.up * .75f);

            // A zero target means no count is running (at start or after a fade), so the counter
            // jumps straight to the amount instead of counting up from zero.
            if (_targetGold == 0)
            {
                _currentGold = amount;
                _goldEarnedText.text = _currentGold.ToPrettyString(true);
            }
            _scaleUpdate = true;

            _lastGoldEarnTime = Time.time;

            _targetGold += amount;
            // The remaining gap is divided by 0.25 / refresh rate × fade delay, which is 1.25 with
            // the defaults. Example: the first add of 100 gives a gap of 0 and a step of 0. A
            // second add of 50 makes the target 150, so the gap of 50 gives a step of 40.
            _step = (_targetGold - _currentGold).DivideByFloat(.25f / _refreshRate * _fadeDelay, 1000);
            _goldEarnedText.color = _goldEarnedText.color.SetAlpha(1f);
            // Resetting the refresh time makes the first count step wait a full refresh interval
            // after each earning.
            _lastRefreshTime = Time.time;
            // Earned gold also counts toward the lifetime total; AddTotalGold adds to that total
            // without showing the popup.
            _totalGold += amount;
        }
    }
}
