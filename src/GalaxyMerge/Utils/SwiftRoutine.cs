/*
 * Runs coroutines for code that is not a MonoBehaviour (static classes, assets, SDK callbacks) or
 * that must outlive its own object, on a hidden host object kept across scene loads. Actions
 * queued from other threads run in the host's next Update. Asset bundles are downloaded here too.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace GalaxyMerge.Utils
{
    public static class SwiftRoutine
    {
        private static readonly ConcurrentQueue<Action> MainThreadQueue = new ConcurrentQueue<Action>();
        private static RoutineHost _host;
        // The thread that created the host and runs its Update: the player loop's.
        private static int _mainThreadId;

        private static RoutineHost Host
        {
            get
            {
                if (_host == null)
                {
                    var go = new GameObject("SwiftRoutine");
                    Object.DontDestroyOnLoad(go);
                    _host = go.AddComponent<RoutineHost>();
                    _mainThreadId = Thread.CurrentThread.ManagedThreadId;
                }

                return _host;
            }
        }

        /// <summary>
        /// Called off the main thread, the routine starts in the host's next Update and null is returned.
        /// </summary>
        public static Coroutine Start(IEnumerator routine)
        {
            if (_host != null && Thread.CurrentThread.ManagedThreadId != _mainThreadId)
            {
                WaitForMainThread(() => Start(routine));
                return null;
            }

            return Host.StartCoroutine(routine);
        }

        public static void Stop(Coroutine routine)
        {
            if (routine != null && _host != null)
            {
                _host.StopCoroutine(routine);
            }
        }

        /// <summary>
        /// Each frame checks condition, then runs action; ends the first time condition is false.
        /// </summary>
        public static Coroutine DoEveryFrameWhile(Func<bool> condition, Action action)
        {
            return Start(EveryFrameWhile(condition, action));
        }

        public static void Schedule(Action action, float delay)
        {
            Start(Delayed(action, delay));
        }

        public static void WaitForMainThread(Action action)
        {
            MainThreadQueue.Enqueue(action);
            _ = Host;
        }

        /// <summary>
        /// Requests the asset bundle at url; once the download is done onDone gets the bundle, or null on a
        /// network error.
        /// </summary>
        public static void DownloadAssetBundle(string url, Action<AssetBundle> onDone)
        {
            Start(DownloadingAssetBundle(url, onDone));
        }

        private static IEnumerator DownloadingAssetBundle(string url, Action<AssetBundle> onDone)
        {
            using (UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(url))
            {
                yield return request.SendWebRequest();
                if (request.isNetworkError)
                {
                    Debug.LogError("Cannot download asset bundle " + url + ": " + request.error);
                    onDone?.Invoke(null);
                }
                else
                {
                    onDone?.Invoke(DownloadHandlerAssetBundle.GetContent(request));
                }
            }
        }

        private static IEnumerator EveryFrameWhile(Func<bool> condition, Action action)
        {
            while (condition())
            {
                action();
                yield return null;
            }
        }

        private static IEnumerator Delayed(Action action, float delay)
        {
            yield return new WaitForSeconds(delay);
            action();
        }

        private class RoutineHost : MonoBehaviour
        {
            private void Update()
            {
                _mainThreadId = Thread.CurrentThread.ManagedThreadId;
                while (MainThreadQueue.TryDequeue(out Action action))
                {
                    action();
                }
            }
        }
    }
}
