/*
 * Keeps one window instance per concrete window type and drives a single shadow image that fades
 * in and out. Start registers every child Window, including inactive ones. GetWindow reads that
 * registry and falls back to a child search for types not yet registered. The two fade coroutines
 * share the shadow image and each other's coroutine handles. Starting either fade stops the other,
 * and a fade already running in the same direction is not restarted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalaxyMerge.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class WindowsManager: SingletonBehaviour<WindowsManager>
    {
        public Image ShadowImage;
        public Image FullScreenShadowImage;
        
        /// <summary>
        /// Each field is non-null only while its coroutine runs. The Start methods and both
        /// coroutines rely on this to detect and stop the opposite fade.
        /// </summary>
        private Coroutine _fadeInCoroutine;
        private Coroutine _fadeOutCoroutine;
        
        /// <summary>
        /// Keys are the windows' runtime types, so each type maps to a single instance.
        /// </summary>
        private readonly Dictionary<Type, Window> _windowsDict = new Dictionary<Type, Window>();
        
        public void Register(Type type, Window window)
        {
            // Only the first window of a type is kept, and only that window gets its Register
            // call.
            if (_windowsDict.ContainsKey(type))
                return;
            
            window.Register();
            
            _windowsDict.Add(type, window);
        }
        
        private void Start()
        {
            // Passing true also collects inactive children, so windows hidden at startup are
            // registered too.
            var windows = GetComponentsInChildren<Window>(true);
            
            foreach (var window in windows)
            {
                Register(window.GetType(), window);
            }
        }

        public T GetWindow<T>() where T: Window
        {
            var type = typeof(T);
            
            // Before Start runs, or for a type with no registered instance, this searches the
            // children directly, including inactive ones. It can return null if no such child
            // exists.
            if(!_windowsDict.ContainsKey(type))
                return GetComponentInChildren<T>(true);
            
            return _windowsDict[type] as T;
        }
        
        /// <summary>
        /// GamePlayWindow is left out of this list and out of AnyWindowsActive, so the main HUD
        /// never counts as an open window.
        /// </summary>
        public IEnumerable<Window> GetActiveWindows()
        {
            foreach (var window in _windowsDict)
            {
                if(window.Value.IsShown && window.Value != Window.Get<GamePlayWindow>())
                    yield return window.Value;
            }
        }
        
        public bool AnyWindowsActive()
        {
            foreach (var window in _windowsDict)
            {
                if(window.Value.IsShown && window.Value != Window.Get<GamePlayWindow>())
                    return true;
            }
            
            return false;
        }

        public void StartFadeIn(float duration, AnimationCurve curve)
        {
            if (_fadeOutCoroutine != null)
            {
                StopCoroutine(_fadeOutCoroutine);
                _fadeOutCoroutine = null;
            }
            
            // A call while a fade-in is already running does nothing, and the new duration and
            // curve are ignored.
            if(_fadeInCoroutine == null)
                _fadeInCoroutine = StartCoroutine(FadeInCoroutine(duration, curve));
        }
        
        public void StartFadeOut(float duration, AnimationCurve curve)
        {
            if (_fadeInCoroutine != null)
            {
                StopCoroutine(_fadeInCoroutine);
                _fadeInCoroutine = null;
            }
            
            if(_fadeOutCoroutine == null)
                _fadeOutCoroutine = StartCoroutine(FadeOutCoroutine(duration, curve));
        }

        /// <summary>
        /// Time.deltaTime / duration moves t from 0 toward 1. With duration 0.5 at 60 fps, each
        /// frame adds about 0.033, so the fade takes about 30 frames. The alpha comes from the
        /// curve at t. After the loop there is one extra frame before the handle is cleared.
        /// </summary>
        private IEnumerator FadeInCoroutine(float duration, AnimationCurve curve)
        {
            ShadowImage.gameObject.SetActive(true);
            
            float t = 0;

            while (t < 1)
            {
                if (_fadeOutCoroutine != null)
                {
                    StopCoroutine(_fadeOutCoroutine);
                    _fadeOutCoroutine = null;
                }
                
                t += Time.deltaTime / duration;
                
                ShadowImage.color = ShadowImage.color.SetAlpha(curve.Evaluate(t));

                yield return null;
            }
            
            yield return null;
            
            _fadeInCoroutine = null;
        }
        
        private IEnumerator FadeOutCoroutine(float duration, AnimationCurve curve)
        {
            ShadowImage.gameObject.SetActive(true);
            
            float t = 0;

            // If a fade-in becomes active during the fade-out, the loop stops it and leaves early.
            while (t < 1)
            {
                if (_fadeInCoroutine != null)
                {
                    StopCoroutine(_fadeInCoroutine);
                    _fadeInCoroutine = null;
                    break;
                }
                
                t += Time.deltaTime / duration;
                
                // The curve is read in reverse (1 - t), so a fade-out plays the fade-in curve
                // backwards.
                ShadowImage.color = ShadowImage.color.SetAlpha(curve.Evaluate(1 - t));

                yield return null;
            }
            
            // The shadow image is deactivated only if this coroutine's handle is still set.
            if(_fadeOutCoroutine != null)
                ShadowImage.gameObject.SetActive(false);
            
            _fadeOutCoroutine = null;
        }
    }
}
