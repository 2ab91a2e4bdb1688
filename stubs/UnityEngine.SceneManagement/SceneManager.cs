// Plain stand-in for Unity's scene manager, written from what the game's scripts call. There are no
// scene files: the host builds a scene's objects when sceneLoaded is raised.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static readonly List<(string, LoadSceneMode, AsyncOperation)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();

        /// <summary>Raised at the start of the frame after a load was asked for, so the host creates the scene's objects.</summary>
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var operation = new AsyncOperation();
            pending.Add((sceneName, mode, operation));
            return operation;
        }

        internal static void LoadPending()
        {
            var loads = pending.ToList();
            pending.Clear();
            foreach (var (sceneName, mode, operation) in loads)
            {
                if (mode == LoadSceneMode.Single)
                    foreach (var go in Engine.SceneObjects.Where(o => o.transform.parent == null && !o.dontDestroyOnLoad))
                        Engine.DestroyNow(go);
                sceneLoaded?.Invoke(new Scene { name = sceneName }, mode);
                operation.progress = 1;
                operation.isDone = true;
            }
        }

        internal static void Reset() { pending.Clear(); }
    }
}
