/*
 * Loads the registered items one after another, reporting the done fraction, then raises
 * OnFinished and calls the caller back. Each StartLoading takes the items registered so far and
 * empties the queue. Handlers whose object has been destroyed (a window of an unloaded scene) are
 * dropped instead of called.
 */
using System;
using System.Collections.Generic;
using SwiftGoogleSheetParser;

namespace GalaxyMerge.Utils
{
    public static class LoadingManager
    {
        private static readonly List<ILoadable> Queue = new List<ILoadable>();

        public static event Action<float> OnProgressChanged;
        public static event Action OnFinished;

        public static void Register(ILoadable item)
        {
            if (!Queue.Contains(item))
            {
                Queue.Add(item);
            }
        }

        public static void StartLoading(Action onComplete)
        {
            var items = new List<ILoadable>(Queue);
            Queue.Clear();
            LoadNext(items, 0, onComplete);
        }

        private static void LoadNext(List<ILoadable> items, int index, Action onComplete)
        {
            if (index >= items.Count)
            {
                foreach (Action handler in LiveHandlers(OnFinished))
                {
                    handler();
                }
                onComplete?.Invoke();
                return;
            }

            // A loader calling back twice must not load the rest twice.
            var called = false;
            items[index].Load(() =>
            {
                if (called) return;
                called = true;
                foreach (Action<float> handler in LiveHandlers(OnProgressChanged))
                {
                    handler((index + 1f) / items.Count);
                }
                LoadNext(items, index + 1, onComplete);
            });
        }

        private static List<Delegate> LiveHandlers(Delegate handlers)
        {
            var live = new List<Delegate>();
            if (handlers == null) return live;
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                if (handler.Target is UnityEngine.Object target && target == null)
                {
                    OnProgressChanged -= handler as Action<float>;
                    OnFinished -= handler as Action;
                }
                else
                {
                    live.Add(handler);
                }
            }
            return live;
        }
    }
}
