// Plain stand-in for the Unity engine's GameObject, Component, Behaviour and MonoBehaviour (the
// engine is not part of this project). The player loop that calls the scripts is in EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal EngineHost.SceneData sceneData;
        bool active = true;

        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when a tag that
        /// is not defined is set.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { go = this });
            sceneData = EngineHost.NewObjectScene;
            EngineHost.gameObjects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && (ReferenceEquals(transform.parentTransform, null) || transform.parentTransform.gameObject.activeInHierarchy); }
        }
        public Scene scene { get { return new Scene(Root.sceneData); } }

        internal GameObject Root
        {
            get { Transform t = transform; while (!ReferenceEquals(t.parentTransform, null)) { t = t.parentTransform; } return t.gameObject; }
        }

        /// <summary>In a loaded scene (not a prefab the host keeps aside) and not destroyed.</summary>
        internal bool InWorld { get { return !destroyed && Root.sceneData != null && Root.sceneData.loaded; } }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            active = value;
            EngineHost.Refresh(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component component;
            if (type == typeof(RectTransform))
            {
                component = transform.ToRectTransform();
            }
            else
            {
                component = (Component)Activator.CreateInstance(type);
                component.go = this;
                components.Add(component);
            }
            EngineHost.Refresh(this, component);
            return component;
        }

        internal IEnumerable<T> Live<T>()
        {
            foreach (Component c in components.ToArray())
            {
                if (!c.destroyed && c is T t)
                {
                    yield return t;
                }
            }
        }

        public T GetComponent<T>()
        {
            foreach (T t in Live<T>())
            {
                return t;
            }
            return default(T);
        }

        public T[] GetComponents<T>() { return new List<T>(Live<T>()).ToArray(); }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            Collect(this, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go.Live<T>());
            foreach (Transform child in go.transform.children.ToArray())
            {
                Collect(child.gameObject, found);
            }
        }

        /// <summary>
        /// Parents are searched here whether or not they are active, unlike Unity, whose
        /// GetComponentInParent skips inactive objects by default.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; !ReferenceEquals(t, null); t = t.parentTransform)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Find compares each active object's whole name, so a path such as "Parent/Child" matches
        /// nothing in this stub, unlike Unity, which searches down the hierarchy along such a path.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineHost.ActiveObjects())
            {
                if (go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub (and null from
        /// FindGameObjectWithTag), unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineHost.ActiveObjects().FindAll(go => go.tag == tag).ToArray();
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] found = FindGameObjectsWithTag(tag);
            return found.Length > 0 ? found[0] : null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        /// <summary>As in the engine, a destroyed component's object and transform can't be read.</summary>
        public GameObject gameObject { get { return destroyed ? throw new InvalidOperationException("The " + GetType().Name + " has been destroyed but you are still trying to access it.") : go; } }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public override string name { get { return go.name; } set { go.name = value; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken, onEnableCalled, started;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    EngineHost.Refresh(go, this);
                }
            }
        }

        public bool isActiveAndEnabled { get { return isEnabled && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine); }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal int lastStepFrame;
        internal bool done;
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
    }
}
