/*
 * A fillable image bar that can move a particle effect to the bar's fill edge and replay it when
 * the fill changes enough.
 */
using GalaxyMerge.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class ProgressBar : MonoBehaviour
    {
        [SerializeField]
        protected Image _bar;
        
        [SerializeField]
        private ParticleSystem _onBarChangeEffect;

        public float Progress => _bar.fillAmount;

        private float _target;
        private float _prev;

        public virtual void SetProgress(float progress)
        {
            _bar.fillAmount = progress;
            if (_onBarChangeEffect != null) 
            {
                // The effect's X comes from the screen-width fraction. For example, a fill of 0.25
                // on a screen 1080 pixels wide gives pixel 270, which is then turned into a world
                // point. Y and Z come from the bar itself.
                Vector3 effectPos = new Vector3(Screen.width * _bar.fillAmount, 0, 0);
                effectPos = Cam.Main.ScreenToWorldPoint(effectPos);
                effectPos.y = transform.position.y;
                effectPos.z = transform.position.z;

                _onBarChangeEffect.transform.position = effectPos;
                if (!_onBarChangeEffect.isPlaying)
                {
                    // The effect replays only when the fill has dropped below the last played
                    // value or risen more than 0.1 above it. With _prev at 0.3, a fill of 0.35
                    // does nothing and 0.45 plays.
                    if (_prev > _bar.fillAmount || _prev + 0.1f < _bar.fillAmount) 
                    {
                        _prev = _bar.fillAmount;
                        _onBarChangeEffect.Play();
                    }
                }
            }
        }
    }
}
