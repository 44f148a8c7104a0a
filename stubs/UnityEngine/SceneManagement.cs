// Stand-in for the Unity engine's SceneManager: loads and unloads take effect at the end of the frame (see Host).
using System;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode
{
    Single,
    Additive
}

public static class SceneManager
{
    public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
    public static void LoadScene(string sceneName, LoadSceneMode mode) => Host.QueueScene(sceneName, () => Host.Load(sceneName, mode));

    [Obsolete("use SceneManager.UnloadSceneAsync")]
    public static bool UnloadScene(string sceneName)
    {
        Host.QueueScene(sceneName, () => Host.Unload(sceneName));
        return true;
    }
}
