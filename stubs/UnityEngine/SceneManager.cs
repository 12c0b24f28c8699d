// Stand-in for Unity's engine (UnityEngine.SceneManagement): scenes built by host-registered builders, and AsyncOperation.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Action finish;

        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            finish();
            progress = 1f;
            isDone = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        internal string sceneName;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly List<Scene> loaded = new List<Scene>();
        static readonly List<AsyncOperation> ops = new List<AsyncOperation>();
        static int nextHandle = 1;

        public static Scene GetActiveScene()
        {
            if (loaded.Count == 0)
            {
                // Unlike Unity, where a scene is always loaded, this stub creates the first entry
                // lazily here, with an empty name and the current active handle.
                loaded.Add(new Scene { handle = Core.activeScene, sceneName = "" });
            }
            return loaded.Find(s => s.handle == Core.activeScene);
        }

        /// <summary>
        /// Loads at once, running the builder inside this call; Unity's LoadScene completes on the
        /// next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Load(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation { finish = () => Load(sceneName, mode) };
            ops.Add(op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            GetActiveScene();
            int i = loaded.FindLastIndex(s => s.sceneName == sceneName);
            if (i < 0)
            {
                Debug.LogError("Scene to unload is invalid: " + sceneName);
                return null;
            }
            Scene scene = loaded[i];
            var op = new AsyncOperation { progress = 0.9f, finish = () => Unload(scene) };
            ops.Add(op);
            return op;
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            GetActiveScene();
            var scene = new Scene { handle = ++nextHandle, sceneName = sceneName };
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in Core.objects.ToArray())
                {
                    if (go.tr.parentTr == null && go.sceneHandle != Core.DdolScene && (go.hideFlags & HideFlags.DontSave) != HideFlags.DontSave)
                    {
                        Core.DestroyNow(go);
                    }
                }
                loaded.Clear();
                Core.activeScene = scene.handle;
            }
            loaded.Add(scene);
            if (!builders.TryGetValue(sceneName, out var build))
            {
                // An unknown name still takes effect here: the scene is listed and, for Single,
                // the old objects are already gone; Unity refuses such a load with an error.
                Debug.LogWarning("Scene '" + sceneName + "' has no registered builder.");
                return;
            }
            int previous = Core.buildScene;
            Core.buildScene = scene.handle;
            try
            {
                build();
            }
            finally
            {
                Core.buildScene = previous;
            }
        }

        static void Unload(Scene scene)
        {
            foreach (var go in Core.objects.ToArray())
            {
                if (go.tr.parentTr == null && go.sceneHandle == scene.handle)
                {
                    Core.DestroyNow(go);
                }
            }
            loaded.RemoveAll(s => s.handle == scene.handle);
            if (Core.activeScene == scene.handle && loaded.Count > 0)
            {
                Core.activeScene = loaded[0].handle;
            }
        }

        // Once a frame: each pending operation moves on; a load stops at 0.9 until its activation is allowed.
        internal static void Process()
        {
            foreach (var op in ops.ToArray())
            {
                if (op.progress < 0.9f)
                {
                    op.progress = Math.Min(0.9f, op.progress + 0.3f);
                }
                else if (op.allowSceneActivation)
                {
                    ops.Remove(op);
                    op.Complete();
                }
            }
        }

        internal static void HostReset()
        {
            builders.Clear();
            loaded.Clear();
            ops.Clear();
            nextHandle = 1;
            Core.activeScene = 1;
            Core.buildScene = 0;
        }
    }
}
