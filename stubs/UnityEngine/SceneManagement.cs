// Plain stand-in for the Unity engine's scene management and events (the engine is not part of
// this project). The host sets the build list (EngineHost.Reset); LoadScene swaps the active
// scene at the end of the frame, destroys what was not kept and raises sceneLoaded, where the
// host builds the new scene's objects.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly EngineHost.SceneData data;

        internal Scene(EngineHost.SceneData data) { this.data = data; }

        public string name { get { return data != null ? data.name : ""; } }
        public int buildIndex { get { return data != null ? data.buildIndex : -1; } }

        public GameObject[] GetRootGameObjects()
        {
            EngineHost.SceneData scene = data;
            return EngineHost.gameObjects.FindAll(go => !go.destroyed && ReferenceEquals(go.transform.parent, null) && go.sceneData == scene).ToArray();
        }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings { get { return EngineHost.buildScenes.Count; } }

        public static Scene GetActiveScene() { return new Scene(EngineHost.activeScene); }

        public static void LoadScene(int sceneBuildIndex) { EngineHost.RequestLoad(sceneBuildIndex); }

        public static void LoadScene(string sceneName) { EngineHost.RequestLoad(EngineHost.BuildIndexOf(sceneName)); }

        internal static void RaiseSceneLoaded(Scene scene) { sceneLoaded?.Invoke(scene, LoadSceneMode.Single); }

        internal static void ClearHandlers() { sceneLoaded = null; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        /// <summary>Removes the listeners added at run time, as the engine's does.</summary>
        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
