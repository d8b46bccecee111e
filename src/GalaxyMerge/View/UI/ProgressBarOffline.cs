using GalaxyMerge.Controllers;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class ProgressBarOffline : ProgressBar
    {
        [SerializeField]
        private Image _arrow;

        public override void SetProgress(float progress)
        {
            _bar.fillAmount = progress;
            Vector3 arrowPos = new Vector3(_bar.rectTransform.position.x, _bar.transform.position.y, _bar.transform.position.z);
            _arrow.rectTransform.position = arrowPos;
        }
    }
}
