/*
 * Slides a side bar horizontally to show a text message, animating its anchored x with coroutines
 * on a singleton behaviour. ShowMessage and HideMessage each stop whichever routine is running
 * before starting their own, so only one routine moves the bar at a time. Showing sets the text,
 * eases x from its current value to the requested size along the shared curve over _appearTime
 * seconds, and then may wait and hide. Hiding eases x back to zero.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using GalaxyMerge.Utils;

namespace GalaxyMerge.UI
{
    public class SideBarMessage : SingletonBehaviour<SideBarMessage>
    {
        [SerializeField]
        private TextMeshProUGUI _messageText;
        [SerializeField]
        private RectTransform _barRect;
        [SerializeField]
        private float _appearTime;
        [SerializeField]
        private AnimationCurve _appearCurve;

        private Coroutine _showingRoutine;
        private Coroutine _hidingRoutine;

        protected override void Awake()
        {
            // An x of 0 is the hidden position used by the hide routine; y is kept as authored.
            _barRect.anchoredPosition = new Vector2(0, _barRect.anchoredPosition.y);
        }

        public void ShowMessage(string msg, float duration, float size = 140)
        {
            if (_showingRoutine != null) StopCoroutine(_showingRoutine);
            if (_hidingRoutine != null) StopCoroutine(_hidingRoutine);
            _hidingRoutine = null;
            _showingRoutine = StartCoroutine(ShowingSideBarMessage(msg, size, duration));
        }

        public void HideMessage()
        {
            if (_showingRoutine != null) StopCoroutine(_showingRoutine);
            if (_hidingRoutine != null) StopCoroutine(_hidingRoutine);
            _showingRoutine = null;
            _hidingRoutine = StartCoroutine(HidingSideBarMessage());
        }

        IEnumerator HidingSideBarMessage()
        {
            float t = 0f;
            var pos = _barRect.anchoredPosition;
            // Starting from the current x lets an interrupted show continue smoothly from wherever
            // the bar is.
            float startX = pos.x;
            while (t < 1f)
            {
                pos.x = Mathf.Lerp(startX, 0, _appearCurve.Evaluate(t));
                _barRect.anchoredPosition = pos;
                // With _appearTime 0.5 at 60 frames per second, t grows by about 0.033 a frame, so
                // the slide takes about 30 frames.
                t += Time.deltaTime / _appearTime;
                yield return null;
            }
            // The loop can end with t just past 1, so x is snapped to the exact target.
            pos.x = 0;
            _barRect.anchoredPosition = pos;
            _hidingRoutine = null;
        }

        IEnumerator ShowingSideBarMessage(string msg, float size, float duration = 0)
        {
            _messageText.text = msg;
            float t = 0f;
            var pos = _barRect.anchoredPosition;
            float startPos = pos.x;
            while (t < 1f)
            {
                pos.x = Mathf.Lerp(startPos, size, _appearCurve.Evaluate(t));
                _barRect.anchoredPosition = pos;
                t += Time.deltaTime / _appearTime;
                yield return null;
            }
            pos.x = size;
            _barRect.anchoredPosition = pos;
            
            if (duration > 0)
            {
                // This wait uses real time, so Time.timeScale does not change how long the message
                // stays; the slide itself uses scaled deltaTime.
                yield return new WaitForSecondsRealtime(duration);
                // The field is cleared first so that HideMessage does not try to stop this routine
                // while it is still running.
                _showingRoutine = null;
                HideMessage();
            }
            else
            {
                // A duration of zero or less leaves the bar shown until HideMessage is called.
                _showingRoutine = null;
            }
        }
    }
}
