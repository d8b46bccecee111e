/*
 * Shows a translated line of dialogue and slides a character image in from beyond the right edge
 * of the view. ShowDialogue sets the text and shows the window, and OnShow resets the window's
 * position and starts the slide. Hiding raises OnDialogueEnd so a caller can go on.
 */
using GalaxyMerge.Utils;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class DialogueWindow : Window
    {
        private float _startX;
        private float _targetX;
        private Vector3 _charPos;

        [SerializeField] private TMP_Text _speechBubble;
        [SerializeField] private Image _character;

        public Action OnDialogueEnd;

        protected override Type GetWindowType()
        {
            return typeof(DialogueWindow);
        }

        protected override void Init()
        {
            base.Init();

            _charPos = Vector3.zero;
        }

        protected override void OnShow()
        {
            base.OnShow();

            Rect.position = _originalPos;
            _startX = _character.transform.position.x;
            // The start point is off screen, at 1.2 times the viewport width.
            _targetX = Cam.GetViewportSize().x * 1.2f;

            SwiftRoutine.Start(CharacterSlideIn());
        }

        private IEnumerator CharacterSlideIn()
        {
            // Waits one fade time before moving, then spends another fade time on the slide.
            yield return new WaitForSeconds(_fadeTime);

            _character.transform.position = Rect.position + _charPos;

            float t = 0;

            while (t < _fadeTime)
            {
                Vector3 pos = Rect.position + _charPos;

                // A curve value of 0 places the character at _targetX, off screen, and a value of
                // 1 places it at its recorded starting x.
                float t1 = _hideCurve.Evaluate(t / _fadeTime);

                pos.x = Mathf.Lerp(_targetX, _startX, t1);
                _character.transform.position = pos;

                t += Time.deltaTime;

                yield return null;
            }

            // Local positions are zeroed at the end, so the character and window settle at their
            // parents' origins whatever the curve left.
            _character.transform.localPosition = Vector3.zero;
            this.transform.localPosition = Vector3.zero;
            yield return null;
        }

        public void ShowDialogue(string dialogueKey)
        {
            _speechBubble.text = Local.Translate(dialogueKey);
            this.Show();
        }

        protected override void OnHide()
        {
            base.OnHide();
            OnDialogueEnd?.Invoke();
        }
    }
}
