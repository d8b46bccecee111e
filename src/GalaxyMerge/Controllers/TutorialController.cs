/*
 * Plays tutorial hint animations of a finger sprite and starts the tutorial session. Prepare
 * either enables waves and assist logic when the saved tutorial is complete, or creates and starts
 * a TutorialSession0 that DoUpdate then drives each frame. Click and drag hints run as coroutines
 * that wait for the player to stop pressing or dragging, fade the finger in, play the click effect
 * and may restart themselves. Global window events pause a running hint when a window opens and
 * restart a repeating one when it closes.
 */
using System.Collections;
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Profile;
using GalaxyMerge.View.UI;
using SwiftGoogleSheetParser;
using ZalraTia;
using UnityEngine;
using GalaxyMerge.Tutorial;
using GalaxyMerge.Utils;
using StateData = GalaxyMerge.Profile.ProfileNode<GalaxyMerge.Profile.TutorialData.TutorialDataContainer, GalaxyMerge.Profile.TutorialData>;

namespace GalaxyMerge.Controllers
{
    public class TutorialController : SingletonController<TutorialController>, IGlobalControllerListener
    {
        [SerializeField]
        private float _fingerMoveTime = 1f;
        [SerializeField]
        private AnimationCurve _fingerMoveCurve;
        [SerializeField]
        private SpriteRenderer _fingerSprite;
        [SerializeField]
        private Transform _finger;
        [SerializeField]
        private ParticleSystem _clickEffect;

        private Transform _startPos;
        private Vector3 _endPos;
        /// <summary>
        /// _fingerShow holds the current fade coroutine and _fingerRoutine the latest hint
        /// coroutine, which a repeating hint replaces each time it restarts itself.
        /// </summary>
        private Coroutine _fingerShow;
        private Coroutine _fingerRoutine;

        private FingerAction _currentFingerAction;
        private bool _resumeFingerAction;

        private TutorialSession tutorial;

        protected override void Awake()
        {
            base.Awake();

            _finger.gameObject.SetActive(false);
            Window.OnWindowShownGlobal += OnWindowShown;
            Window.OnWindowHiddenGlobal += OnWindowHidden;
        }

        private void OnWindowShown(Window window)
        {
            if (_fingerRoutine != null)
            {
                // StopFingerAnim clears both the stored action and the resume flag, so the action
                // is copied first and restored only if it repeats, and the flag is set afterwards;
                // a one-shot hint is therefore not resumed.
                var fingerAction = _currentFingerAction;
                StopFingerAnim();
                if (fingerAction != null && fingerAction.Repeat)
                    _currentFingerAction = fingerAction;
                _resumeFingerAction = true;
                StopCoroutine(_fingerRoutine);
            }
        }

        private void OnWindowHidden(Window window)
        {
            if (_currentFingerAction != null && _resumeFingerAction)
            {
                // The stored action is restarted as a click hint at its StartPos with its
                // Duration, whichever hint method first created it.
                _fingerRoutine = StartCoroutine(FingerClickAnim(_currentFingerAction.StartPos,
                    _currentFingerAction.Duration, _currentFingerAction.Repeat));
                if (!_currentFingerAction.Repeat)
                {
                    _currentFingerAction = null;
                }
                _resumeFingerAction = false;
            }
        }

        public void ShowFingerDragAnim(Transform startPos, Vector3 endPos, float duration, bool repeat)
        {
            // A drag hint is not started while a window is open, and no state changes in that
            // case; the click hint has no such check.
            if (WindowsManager.Instance.AnyWindowsActive())
            {
                return;
            }
            _startPos = startPos;
            _endPos = endPos;
            _currentFingerAction = new FingerAction
            {
                StartPos = _startPos,
                Duration = duration,
                EndPos = endPos,
                Repeat = repeat
            };
            _fingerRoutine = StartCoroutine(FingerDragAnim(duration, repeat));
        }

        public void ShowFingerClickAnim(Transform pos, float duration = 1f, bool repeat = false)
        {
            _currentFingerAction = new FingerAction
            {
                StartPos = pos,
                Duration = duration,
                Repeat = repeat
            };

            _fingerRoutine = StartCoroutine(FingerClickAnim(pos, duration, repeat));
        }

        public void StopFingerAnim()
        {
            // StopAllCoroutines ends every coroutine on this behaviour, including fades and repeat
            // chains; ShowFinger(false) then starts a fresh fade-out, so the finger fades rather
            // than vanishing.
            StopAllCoroutines();
            ShowFinger(false);
            _currentFingerAction = null;
            _resumeFingerAction = false;
        }

        private IEnumerator ShowFingerRoutine(bool show)
        {
            var t = 0f;
            // Fading starts from the current alpha, so an interrupted fade continues from where it
            // stopped; t grows by deltaTime/0.25, so a full fade takes about 0.25 seconds, and the
            // final line sets the exact target.
            float from = _fingerSprite.color.a;
            float to = show ? 1f : 0f;
            while (t < 1f)
            {
                _fingerSprite.color = _fingerSprite.color.SetAlpha(Mathf.Lerp(from, to, t));
                t += Time.deltaTime / 0.25f;
                yield return null;
            }

            _fingerSprite.color = _fingerSprite.color.SetAlpha(to);
        }

        IEnumerator FingerClickAnim(Transform pos, float duration, bool repeat)
        {
            _finger.gameObject.SetActive(false);
            // Waits with the finger hidden while any key or mouse button is held or an item is
            // being dragged.
            while (Input.anyKey || AircraftController.Instance.Merger.IsDraggingItem())
            {
                yield return null;
            }

            _finger.transform.position = pos.position;
            _finger.gameObject.SetActive(true);
            ShowFinger(true);
            // With duration 1 the click plays 0.25 seconds after fade-in, fade-out starts at 1.25
            // seconds and a repeat begins at 2.25 seconds, plus any wait for input.
            yield return new WaitForSeconds(duration / 4f);
            DoFingerClick();
            yield return new WaitForSeconds(duration);
            ShowFinger(false);

            yield return new WaitForSeconds(duration);
            if (repeat)
            {
                // A repeat starts a new coroutine and stores it, so window handling stops the
                // newest link in the chain.
                _fingerRoutine = StartCoroutine(FingerClickAnim(pos, duration, repeat));
            }
        }

        IEnumerator FingerDragAnim(float duration, bool repeat)
        {
            _finger.transform.position = _startPos.position;
            yield return new WaitForSeconds(1);
            while (Input.anyKey || AircraftController.Instance.Merger.IsDraggingItem() || WindowsManager.Instance.AnyWindowsActive())
            {
                yield return null;
            }

            _finger.gameObject.SetActive(true);
            ShowFinger(true);
            var t = 0f;
            yield return new WaitForSeconds(0.25f);
            DoFingerClick();
            yield return new WaitForSeconds(0.5f);
            while (t < 1f)
            {
                // If the player starts dragging, the hint fades out and ends without repeating.
                if (MergeController.Instance.IsDraggingItem())
                {
                    ShowFinger(false);
                    yield break;
                }

                var x = _fingerMoveCurve.Evaluate(t);
                // The start Transform's position is read every frame, so the path follows it if it
                // moves; t advances by deltaTime/duration, so the move lasts duration seconds and
                // is shaped by the curve.
                _finger.position = Vector3.Lerp(_startPos.position, _endPos, x);
                t += Time.deltaTime / duration;
                yield return null;
            }

            ShowFinger(false);

            if (repeat)
            {
                while (WindowsManager.Instance.AnyWindowsActive())
                {
                    yield return null;
                }
                _fingerRoutine = StartCoroutine(FingerDragAnim(duration, repeat));
            }
        }

        void DoFingerClick()
        {
            _clickEffect.transform.position = _finger.position;
            _clickEffect.Play();
        }

        public void SaveProfile()
        {
        }

        void ShowFinger(bool show)
        {
            // The previous fade is stopped so two fades never fight over the alpha.
            if (_fingerShow != null)
            {
                StopCoroutine(_fingerShow);
            }
            _fingerShow = StartCoroutine(ShowFingerRoutine(show));
        }

        public void Init(GlobalController controller)
        {
        }

        public void Prepare()
        {
            if (StateData.Data.Completed)
            {
                // Spawning is switched back on if it is off, so waves run once the tutorial is
                // done.
                if (WaveController.Instance.CanSpawnWave == false)
                {
                    WaveController.Instance.CanSpawnWave = true;
                }

                Debug.Log("Tutorial is completed");
                IngameAssistLogic.Instance.ActivateAssistLogic(true);
            }
            else
            {
                tutorial = new TutorialSession0();
                // The session is started before it is prepared; DoUpdate forwards Update to it
                // only after this branch, since tutorial stays null otherwise.
                tutorial.OnSessionStart();
                tutorial.Prepare();
            }
        }

        public void DoUpdate()
        {
            if (tutorial != null)
            {
                tutorial.Update();
            }
        }

        class FingerAction
        {
            public float Duration;
            public Transform StartPos;
            public Vector3 EndPos;
            public bool Repeat;
        }
    }
}
