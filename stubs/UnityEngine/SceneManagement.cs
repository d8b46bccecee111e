// Stand-in for the Unity engine (headless): SceneManager.LoadSceneAsync — on the next frame everything not marked
// DontDestroyOnLoad is destroyed and the scene's registered builder (Player.RegisterScene) runs.
using UnityEngine.Headless;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            var op = new AsyncOperation();
            Engine.Queue(op, () => Engine.LoadScene(sceneBuildIndex));
            return op;
        }
    }
}

namespace UnityEngine.Assertions
{
    // Placeholder: the namespace is imported, nothing in it is used.
    public static class Assert
    {
        public static void IsTrue(bool condition) { }
    }
}
