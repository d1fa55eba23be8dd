// Plain stand-in for the Unity engine's object model (the engine is not part of this project):
// Object with Unity's null rules, ScriptableObject, the attributes the scripts carry, Debug,
// Application, Screen and Time. Only what the game's scripts use.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceId;
        internal readonly int instanceId = ++nextInstanceId;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public int GetInstanceID() { return instanceId; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode() { return instanceId; }

        public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { EngineHost.Destroy(obj, false); }

        public static void DestroyImmediate(Object obj) { EngineHost.Destroy(obj, true); }

        public static void DontDestroyOnLoad(Object target) { EngineHost.KeepOnLoad(target); }

        public static T Instantiate<T>(T original) where T : Object
        {
            return EngineHost.Clone(original, null, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return EngineHost.Clone(original, parent, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return EngineHost.Clone(original, null, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return EngineHost.Clone(original, parent, position, rotation);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in EngineHost.FindAll(typeof(T)))
            {
                return (T)o;
            }
            return null;
        }

        public static T FindAnyObjectByType<T>() where T : Object { return FindObjectOfType<T>(); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return EngineHost.FindAll(typeof(T)).ConvertAll(o => (T)o).ToArray();
        }

        public static Object[] FindObjectsOfType(Type type) { return EngineHost.FindAll(type).ToArray(); }

        /// <summary>
        /// sortMode is ignored in this stub, so InstanceID gives no sorting. Unity orders the
        /// results by instance ID in that case.
        /// </summary>
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) { return FindObjectsOfType(type); }
    }

    public enum FindObjectsSortMode { None, InstanceID }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// The new() constraint demands a public parameterless constructor. Unity's
        /// CreateInstance&lt;T&gt; only needs a ScriptableObject type.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            T instance = new T();
            EngineHost.Send(instance, "Awake");
            EngineHost.Send(instance, "OnEnable");
            return instance;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }

        public static void LogError(object message)
        {
            EngineHost.Errors.Add(Convert.ToString(message));
            Console.Error.WriteLine("Error: " + message);
        }
    }

    public static class Application
    {
        /// <summary>The game's data folder; the host sets it (tests use a temporary one).</summary>
        public static string dataPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets");
        internal static bool quitRequested;

        /// <summary>
        /// Quit only sets a flag in this stub. In Unity it ends the running player.
        /// </summary>
        public static void Quit() { quitRequested = true; }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are fixed, writable fields here. In Unity they are read-only and follow
        /// the actual window.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Time
    {
        internal static float frameTime, fixedStepTime, frameDelta, realTime, realDelta;
        internal static bool inFixedStep;

        /// <summary>Scaled time; inside FixedUpdate it is the fixed time, as in the engine.</summary>
        public static float time { get { return inFixedStep ? fixedStepTime : frameTime; } }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
        public static float unscaledDeltaTime { get { return realDelta; } }
        public static float fixedTime { get { return fixedStepTime; } }
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1.0f;
    }
}
