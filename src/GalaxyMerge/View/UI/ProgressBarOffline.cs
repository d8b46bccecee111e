/*
 * A progress bar that places an arrow image at the fill edge. It replaces the base SetProgress
 * without calling it, so the particle effect never runs.
 */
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
            Rect barRect = _bar.rectTransform.rect;
            // Lerps between the rect's left and right edges, then converts to world space. A
            // progress of 0.5 puts the arrow at the bar's horizontal centre.
            float arrowX = _bar.rectTransform.TransformPoint(new Vector3(Mathf.Lerp(barRect.xMin, barRect.xMax, progress), 0, 0)).x;
            Vector3 arrowPos = new Vector3(arrowX, _bar.transform.position.y, _bar.transform.position.z);
            _arrow.rectTransform.position = arrowPos;
        }
    }
}
