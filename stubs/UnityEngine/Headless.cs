// Stand-in for the Unity engine (headless): the host API used by the project's start, host/ and the tests.
using System;

namespace UnityEngine.Headless
{
    public static class Player
    {
        // Set by Application.Quit() (and by Quit()); the host stops reading commands when it is set.
        public static bool QuitRequested { get; internal set; }

        public static void RegisterScene(int buildIndex, Action build) => Engine.Scenes[buildIndex] = build;

        // Destroys everything not marked DontDestroyOnLoad, then runs the scene's builder.
        public static void LoadScene(int buildIndex) => Engine.LoadScene(buildIndex);

        // One frame of 1/30 s: fixed steps, Update, coroutines, Invoke timers, end-of-frame destroys.
        public static void Frame() => Engine.Frame();

        // Frames until that much game (scaled) time has passed.
        public static void Wait(float seconds)
        {
            double end = Time.s_time + seconds, unscaledEnd = Time.s_unscaledTime + seconds;
            while (Time.s_time < end - 1e-6)
            {
                if (Time.timeScale <= 0f && Time.s_unscaledTime >= unscaledEnd - 1e-6) break;
                Frame();
            }
        }

        // OnApplicationPause(true) then OnApplicationQuit to every live MonoBehaviour; PlayerPrefs saved.
        public static void Quit()
        {
            Engine.Broadcast("OnApplicationPause", true);
            Engine.Broadcast("OnApplicationQuit", null);
            PlayerPrefs.Save();
            QuitRequested = true;
        }

        // Tests: destroys every object (DontDestroyOnLoad too), time back to 0, Resources and PlayerPrefs caches dropped.
        public static void Reset() => Engine.Reset();

        // path = folder + "/" + obj.name, e.g. "AssetLoaders/Aircrafts" or "Prefabs/plane1".
        public static void RegisterResource(string path, Object obj) => Resources.Register(path, obj);
    }
}
