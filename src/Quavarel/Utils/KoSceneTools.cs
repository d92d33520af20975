/*
 * Thin static wrappers that load a scene by name through SceneManager, either right away or
 * asynchronously, returning the AsyncOperation for tracking progress.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Quavarel.Utils
{
    public static class KoSceneTools
    {
        public static void LoadScene(string sceneName)
        {
            SceneManager.LoadScene(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return SceneManager.LoadSceneAsync(sceneName);
        }
    }
}
