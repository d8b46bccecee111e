/*
 * Base for every UI window. Each instance registers with WindowsManager under its GetWindowType
 * key and joins a static list used to close others. Show activates the object, runs OnShow, raises
 * events, and plays a slide, a full-screen fade, or nothing. Hide runs the matching exit, and
 * OnHide at its end clears IsShown, raises the hidden events and deactivates the object.
 * Subclasses hook in through Init, OnShow, OnStartHiding and OnHide. Overrides of OnHide must call
 * base, or the window stays active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using ZalraTia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public abstract class Window : MonoBehaviour
    {
        /// <summary>
        /// Entries can be destroyed objects, so Show and HideActiveWindows purge the list with
        /// Unity's null check before iterating.
        /// </summary>
        private readonly static List<Window> AllWindows = new List<Window>();
        
        [SerializeField] private bool _showOnAwake;
        [SerializeField] private bool _animateAppear;
        [SerializeField] private bool _fullscreenFade;
        [SerializeField] protected AnimationCurve _hideCurve;
        [SerializeField] private bool _resetPositionOnAwake = true;

        [SerializeField] protected float _fadeTime = 0.5f;

        public UnityEvent OnWindowShown;
        public UnityEvent OnWindowHidden;

        public bool BlockExit;
        public bool LockMerger;
        /// <summary>
        /// A window shown with Stackable set on either itself or another window leaves that other
        /// window open. Otherwise Show hides every other shown window.
        /// </summary>
        public bool Stackable;

        [SerializeField] private Window _parentWindow;
        private RectTransform _rect;
        protected Vector3 _originalPos;
        private Coroutine _showingRoutine;
        private Coroutine _hidingRoutine;
        
        public event Action OnWindowOpen;
        public event Action OnWindowClosed;
        public static event Action<Window> OnWindowShownGlobal;
        public static event Action<Window> OnWindowHiddenGlobal;

        [NonSerialized]
        private bool _registered;
        
        public bool IsShown { get; set; }

        public RectTransform Rect => _rect;

        protected abstract Type GetWindowType();

        /// <summary>
        /// Returns null without showing anything when WindowsManager has no window of type T.
        /// </summary>
        public static T Show<T>() where T : Window
        {
            T window = WindowsManager.Instance.GetWindow<T>();
            if (window == null)
            {
                return null;
            }
            window.Show();
            return window;
        }

        private void Awake()
        {
            Register();
        }

        /// <summary>
        /// Guarded by _registered, so Awake and any earlier caller run it only once. _originalPos
        /// is recorded after the optional reset to local zero and before Init and reparenting. It
        /// is a world position, and the slide animations move relative to it.
        /// </summary>
        public void Register()
        {
            if (_registered)
            {
                return;
            }
            _registered = true;
            WindowsManager.Instance.Register(GetWindowType(), this);
            _rect = GetComponent<RectTransform>();
            if (!AllWindows.Contains(this))
            {
                AllWindows.Add(this);
            }
            IsShown = false;
            if (_resetPositionOnAwake)
            {
                transform.localPosition = Vector3.zero;
            }
            _originalPos = _rect.position;
            Init();

            // Reparenting keeps the local position, so the window keeps its offset inside the
            // parent window.
            if (_parentWindow)
            {
                Vector3 localPos = transform.localPosition;
                transform.SetParent(_parentWindow.transform);
                transform.localPosition = localPos;
            }  
        }

        private void Start()
        {
            // Any window not shown by Start is deactivated, including one whose Init or Show ran
            // earlier only if IsShown is still false.
            gameObject.SetActive(IsShown);
            if (_showOnAwake)
            {
                Show();
            }
        }

        protected virtual void Init()
        {  }

        public static void Hide<T>() where T : Window
        {
            T window = WindowsManager.Instance.GetWindow<T>();
            if (window != null)
            {
                window.Hide();
            }
        }

        public static T Get<T>() where T : Window
        {
            return WindowsManager.Instance.GetWindow<T>();
        }

        public static void HideActiveWindows()
        {
            AllWindows.RemoveAll(w => w == null);
            foreach (Window w in AllWindows)
            {
                if (w.IsShown)
                {
                    w.Hide();
                }
            }
        }

        private IEnumerator ShowCoroutine()
        {
            // Starts 1.2 viewport heights below the rest position and eases y up through
            // _hideCurve. t grows by deltaTime/_fadeTime, so with _fadeTime 0.5 at 60 fps the
            // slide takes about 30 frames.
            float toPos = _originalPos.y;
            _rect.position = _originalPos + new Vector3(0, -Cam.GetViewportSize().y * 1.2f, 0);
            float fromPos = _rect.position.y;
            WindowsManager.Instance.StartFadeIn(_fadeTime, _hideCurve);
            
            if (_animateAppear)
            {
                float t = 0;
                while (t < 1)
                {
                    t += Time.deltaTime / _fadeTime;
                    Vector3 pos = _rect.position;
                    pos.y = Mathf.Lerp(fromPos, toPos, _hideCurve.Evaluate(t));
                    _rect.position = pos;
                    yield return null;
                }

                yield return null;
            }
            
            _showingRoutine = null;
        }

        private IEnumerator HideCoroutine()
        {
            // The target y is minus 1.2 viewport heights, not an offset from _originalPos. OnHide
            // runs only after the slide, so the object stays active while it moves.
            float toPos = -Cam.GetViewportSize().y * 1.2f;
            float fromPos = _originalPos.y;
            OnStartHiding();
            WindowsManager.Instance.StartFadeOut(_fadeTime, _hideCurve);

            if (_animateAppear)
            {
                float t = 0;
                while (t < 1)
                {
                    t += Time.deltaTime / _fadeTime;
                    Vector3 pos = _rect.position;
                    pos.y = Mathf.Lerp(fromPos, toPos, _hideCurve.Evaluate(t));
                    _rect.position = pos;
                    yield return null;
                }
            }
            _hidingRoutine = null;
            OnHide();
        }

        /// <summary>
        /// The shadow image is raised above its siblings and faded in with ShadowImage's colour
        /// through SetAlpha(t). The window is moved into place while hidden, then the shadow fades
        /// out. Since t may overshoot 1, the fade-out starts from that value.
        /// </summary>
        private IEnumerator FullscreenShowCoroutine()
        {
            float t = 0;
            WindowsManager.Instance.FullScreenShadowImage.gameObject.SetActive(true);
            WindowsManager.Instance.FullScreenShadowImage.rectTransform.SetAsLastSibling();
            _rect.position = _originalPos + new Vector3(0, -Cam.GetViewportSize().y * 1.2f, 0);
            
            while (t < 1)
            {
                t += Time.deltaTime / _fadeTime;
                WindowsManager.Instance.FullScreenShadowImage.color = WindowsManager.Instance.ShadowImage.color.SetAlpha(t);
                yield return null;
            }
            
            _rect.position = _originalPos;
            while (t > 0)
            {
                t -= Time.deltaTime / _fadeTime;
                WindowsManager.Instance.FullScreenShadowImage.color = WindowsManager.Instance.ShadowImage.color.SetAlpha(t);
                yield return null;
            }
            
            WindowsManager.Instance.FullScreenShadowImage.gameObject.SetActive(false);
            _showingRoutine = null;
        }

        /// <summary>
        /// Mirrors the full-screen show, but the window is moved off screen under full cover.
        /// OnHide runs only after the shadow has cleared.
        /// </summary>
        private IEnumerator FullscreenHideCoroutine()
        {
            yield return null;
            
            float t = 0;
            _rect.position = _originalPos;
            WindowsManager.Instance.FullScreenShadowImage.gameObject.SetActive(true);
            WindowsManager.Instance.FullScreenShadowImage.rectTransform.SetAsLastSibling();
            
            while (t < 1)
            {
                t += Time.deltaTime / _fadeTime;
                WindowsManager.Instance.FullScreenShadowImage.color = WindowsManager.Instance.ShadowImage.color.SetAlpha(t);
                yield return null;
            }
            
            _rect.position = _originalPos + new Vector3(0, -Cam.GetViewportSize().y * 1.2f, 0);
            while (t > 0)
            {
                t -= Time.deltaTime / _fadeTime;
                WindowsManager.Instance.FullScreenShadowImage.color = WindowsManager.Instance.ShadowImage.color.SetAlpha(t);
                yield return null;
            }
            
            WindowsManager.Instance.FullScreenShadowImage.gameObject.SetActive(false);
            _hidingRoutine = null;
            OnHide();
        }

        public virtual void OnStartHiding()
        {  }

        /// <summary>
        /// Order matters: OnShow runs after activation but before IsShown becomes true. Any hide in
        /// progress is cancelled, so a window reshown mid-hide does not deactivate itself later.
        /// </summary>
        public virtual void Show()
        {
            AllWindows.RemoveAll(w => w == null);
            foreach (Window other in AllWindows)
            {
                if (other != this && !other.Stackable && !Stackable)
                {
                    if (other.IsShown)
                    {
                        other.Hide();
                    }
                }
            }

            gameObject.SetActive(true);
            OnShow();
            if (_hidingRoutine != null)
            {
                StopCoroutine(_hidingRoutine);
                _hidingRoutine = null;
            }
            if (_animateAppear)
            {
                if (_showingRoutine != null)
                {
                    StopCoroutine(_showingRoutine);
                }
                _showingRoutine = StartCoroutine(ShowCoroutine());
            }
            else if (_fullscreenFade)
            {
                if (_showingRoutine != null)
                {
                    StopCoroutine(_showingRoutine);
                }
                _showingRoutine = StartCoroutine(FullscreenShowCoroutine());
            }
            
            IsShown = true;
            OnWindowShown?.Invoke();
            OnWindowOpen?.Invoke();
            OnWindowShownGlobal?.Invoke(this);
            if (LockMerger)
            {
                MergeController.Instance.CanDrag = false;
            }
        }

        /// <summary>
        /// Calls made while a hide is running, or while BlockExit is set, do nothing. With neither
        /// animation flag set, OnHide runs at once. Dragging on the aircraft merger is re-enabled
        /// as soon as the hide starts, before any animation ends.
        /// </summary>
        public void Hide()
        {
            if (_hidingRoutine != null)
            {
                return;
            }

            if (BlockExit)
            {
                return;
            }

            if (_animateAppear)
            {
                _hidingRoutine = StartCoroutine(HideCoroutine());
                
            }
            else if (_fullscreenFade)
            {
                _hidingRoutine = StartCoroutine(FullscreenHideCoroutine());
            }
            else
            {
                OnHide();
            }

            AircraftController.Instance.Merger.CanDrag = true;
        }

        protected virtual void OnShow()
        {  }

        protected virtual void OnHide()
        {
            IsShown = false;
            OnWindowHidden.Invoke();
            OnWindowClosed?.Invoke();
            OnWindowHiddenGlobal?.Invoke(this);
            gameObject.SetActive(false);
        }
    }
}
