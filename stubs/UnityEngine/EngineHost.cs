// Plain stand-in for the Unity engine's player loop and the host's side of it (the engine is not
// part of this project). The engine calls the scripts; here the host (the example or a test)
// calls EngineHost: it resets the world, builds objects the way a scene holds them, sets the
// input for the next frame, delivers contacts between two colliders and runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal sealed class SceneData
        {
            public string name;
            public int buildIndex;
            public bool loaded = true;
        }

        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly List<string> buildScenes = new List<string>();
        internal static SceneData activeScene = new SceneData { name = "Scene" };
        static readonly SceneData keptScene = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1 };
        static int? pendingLoad;
        static int building, prefabBuilding, frame;

        /// <summary>Errors the scripts logged or threw while the host ran them.</summary>
        public static readonly List<string> Errors = new List<string>();

        /// <summary>True once a script asked the application to quit.</summary>
        public static bool QuitRequested { get { return Application.quitRequested; } }

        internal static SceneData NewObjectScene { get { return prefabBuilding > 0 ? null : activeScene; } }

        /// <summary>A fresh world: no objects, time at zero, the build list of scene names with the
        /// first one loaded.</summary>
        public static void Reset(params string[] sceneNames)
        {
            foreach (GameObject go in gameObjects)
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
            }
            gameObjects.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
            buildScenes.Clear();
            buildScenes.AddRange(sceneNames);
            activeScene = new SceneData { name = sceneNames.Length > 0 ? sceneNames[0] : "Scene" };
            pendingLoad = null;
            building = prefabBuilding = 0;
            frame = 0;
            Errors.Clear();
            Application.quitRequested = false;
            Time.frameTime = Time.fixedStepTime = Time.frameDelta = Time.realTime = Time.realDelta = 0;
            Time.inFixedStep = false;
            Time.timeScale = 1.0f;
            Time.fixedDeltaTime = 0.02f;
            Physics2D.ResetWorld();
            Input.ResetInput();
            AudioListener.volume = 1.0f;
            SceneManager.ClearHandlers();
        }

        /// <summary>Builds objects the way a scene holds them: their scripts wake (Awake,
        /// OnEnable) only once the whole build is done and its fields are set.</summary>
        public static void Build(Action build)
        {
            building++;
            try
            {
                build();
            }
            finally
            {
                building--;
            }
            RefreshAll();
        }

        /// <summary>A prefab: an object kept aside from the scene (no updates, not found by
        /// Find) that scripts clone with Instantiate. Children built inside stay with it.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build = null)
        {
            prefabBuilding++;
            try
            {
                GameObject prefab = new GameObject(name);
                build?.Invoke(prefab);
                return prefab;
            }
            finally
            {
                prefabBuilding--;
            }
        }

        /// <summary>A blank sprite of the given size in world units (missing art).</summary>
        public static Sprite BlankSprite(string name, float width = 1, float height = 1)
        {
            return new Sprite { name = name, rect = new Rect(0, 0, width * 100, height * 100), pixelsPerUnit = 100 };
        }

        /// <summary>A silent sound clip of the given length.</summary>
        public static AudioClip SilentClip(string name, float length = 0.5f)
        {
            return new AudioClip { name = name, length = length };
        }

        // ---------------------------------------------------------------- input

        /// <summary>The mouse for the next frame: its screen position and whether the left
        /// button is held.</summary>
        public static void SetMouse(Vector2 screenPosition, bool held)
        {
            Input.nextMousePosition = screenPosition;
            Input.nextMouseHeld = held;
        }

        /// <summary>One finger on the screen for the next frame, or none (null).</summary>
        public static void SetTouch(Vector2? screenPosition) { Input.nextTouch = screenPosition; }

        public static void SetKey(KeyCode key, bool held)
        {
            if (held)
            {
                Input.nextKeys.Add(key);
            }
            else
            {
                Input.nextKeys.Remove(key);
            }
        }

        /// <summary>The clips an audio source played, in order.</summary>
        public static List<AudioClip> Played(AudioSource source) { return source.played; }

        /// <summary>The volume each of those clips played at (the source's volume times a one-shot's
        /// scale).</summary>
        public static List<float> PlayedVolumes(AudioSource source) { return source.playedVolumes; }

        /// <summary>The state an animator was last told to play.</summary>
        public static string PlayedState(Animator animator) { return animator.state; }

        // ---------------------------------------------------------------- frames

        public static void Frame(float seconds = 1.0f / 60.0f)
        {
            frame++;
            Input.NextFrame();
            Time.realTime += seconds;
            Time.realDelta = seconds;
            Time.frameDelta = seconds * Time.timeScale;
            Time.frameTime += Time.frameDelta;

            foreach (MonoBehaviour b in LiveBehaviours(false))
            {
                if (!b.started && IsLive(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }

            // There is no cap on catch-up: a long frame runs as many fixed steps as fit, unlike
            // Unity, whose Time.maximumDeltaTime limits both the steps and deltaTime.
            while (Time.fixedDeltaTime > 0 && Time.fixedStepTime + Time.fixedDeltaTime <= Time.frameTime + 1e-5f)
            {
                Time.fixedStepTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    Call("FixedUpdate");
                    Physics2D.Simulate(Time.fixedDeltaTime);
                }
                finally
                {
                    Time.inFixedStep = false;
                }
            }

            Call("Update");
            StepCoroutines();
            Call("LateUpdate");
            FlushDestroys();
            if (pendingLoad.HasValue)
            {
                LoadPendingScene();
            }
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame();
            }
        }

        /// <summary>Runs frames (about real time, so web requests can finish) until the condition
        /// holds; false when it did not within the time given.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds = 10.0f)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Frame();
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }

        static void Call(string message)
        {
            foreach (MonoBehaviour b in LiveBehaviours(true))
            {
                if (IsLive(b))
                {
                    Send(b, message);
                }
            }
        }

        static bool IsLive(Behaviour b)
        {
            return !b.destroyed && b.awoken && b.enabled && b.gameObject.InWorld && b.gameObject.activeInHierarchy;
        }

        static List<MonoBehaviour> LiveBehaviours(bool started)
        {
            List<MonoBehaviour> live = new List<MonoBehaviour>();
            foreach (GameObject go in ActiveObjects())
            {
                foreach (MonoBehaviour b in go.Live<MonoBehaviour>())
                {
                    if (IsLive(b) && (!started || b.started))
                    {
                        live.Add(b);
                    }
                }
            }
            return live;
        }

        internal static List<GameObject> ActiveObjects()
        {
            return gameObjects.FindAll(go => go.InWorld && go.activeInHierarchy);
        }

        internal static List<Object> FindAll(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in ActiveObjects())
            {
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component c in go.Live<Component>())
                {
                    if (type.IsInstanceOfType(c))
                    {
                        found.Add(c);
                    }
                }
            }
            return found;
        }

        // ---------------------------------------------------------------- messages

        /// <summary>Calls a script message by name, private methods included, as the engine does;
        /// a throw is logged and the loop goes on.</summary>
        internal static bool Send(Object target, string message, object argument = null)
        {
            MethodInfo method = FindMessage(target.GetType(), message, argument == null ? 0 : 1) ?? (argument == null ? null : FindMessage(target.GetType(), message, 0));
            if (method == null)
            {
                return false;
            }
            try
            {
                object result = method.Invoke(target, method.GetParameters().Length == 1 ? new[] { argument } : null);
                if (result is IEnumerator routine && target is MonoBehaviour owner)
                {
                    StartCoroutine(owner, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Errors.Add(target.GetType().Name + "." + message + ": " + e.InnerException);
                Console.Error.WriteLine("Exception in " + target.GetType().Name + "." + message + ": " + e.InnerException);
            }
            return true;
        }

        static MethodInfo FindMessage(Type type, string message, int parameterCount)
        {
            if (messages.TryGetValue((type, message, parameterCount), out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; found == null && t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == message && m.GetParameters().Length == parameterCount)
                    {
                        found = m;
                        break;
                    }
                }
            }
            messages[(type, message, parameterCount)] = found;
            return found;
        }

        /// <summary>Wakes, enables and disables the behaviours under an object as its activity or
        /// place in the world changed (Awake once, then OnEnable / OnDisable).</summary>
        internal static void Refresh(GameObject go, Component only = null)
        {
            if (building > 0 || go.destroyed)
            {
                return;
            }
            bool live = go.InWorld && go.activeInHierarchy;
            foreach (Component c in go.components.ToArray())
            {
                if ((only != null && !ReferenceEquals(c, only)) || !(c is Behaviour b) || b.destroyed)
                {
                    continue;
                }
                if (live && !b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
                bool on = live && b.awoken && b.enabled && !b.destroyed;
                if (on && !b.onEnableCalled)
                {
                    b.onEnableCalled = true;
                    Send(b, "OnEnable");
                }
                else if (!on && b.onEnableCalled)
                {
                    b.onEnableCalled = false;
                    Send(b, "OnDisable");
                }
            }
            if (only == null)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    Refresh(child.gameObject);
                }
            }
        }

        static void RefreshAll()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (ReferenceEquals(go.transform.parentTransform, null))
                {
                    Refresh(go);
                }
            }
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = owner };
            coroutine.stack.Push(routine);
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        static void Step(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Errors.Add("coroutine of " + c.owner.GetType().Name + ": " + e);
                    Console.Error.WriteLine("Exception in a coroutine of " + c.owner.GetType().Name + ": " + e);
                    break;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitingOn = top.Current;
                c.lastStepFrame = frame;
                return;
            }
            c.done = true;
        }

        static void StepCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && (c.owner == null || !c.owner.gameObject.activeInHierarchy))
                {
                    c.done = true;
                }
                if (c.done)
                {
                    coroutines.Remove(c);
                    continue;
                }
                // A yielded value that is not an enumerator, an AsyncOperation or a Coroutine
                // resumes one frame later, after Update, whatever its type; Unity resumes some
                // yield instructions at other points, such as WaitForFixedUpdate after a fixed
                // step.
                bool ready = c.waitingOn is AsyncOperation operation ? operation.isDone
                    : c.waitingOn is Coroutine other ? other.done
                    : frame > c.lastStepFrame;
                if (ready)
                {
                    Step(c);
                }
            }
        }

        // ---------------------------------------------------------------- destroy and clone

        internal static void Destroy(Object obj, bool immediate)
        {
            if (obj == null)
            {
                return;
            }
            if (immediate)
            {
                DestroyNow(obj);
            }
            else if (!pendingDestroy.Contains(obj))
            {
                pendingDestroy.Add(obj);
            }
        }

        static void FlushDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object obj = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go.components.ToArray())
                {
                    DestroyComponent(c);
                }
                Transform parent = go.transform.parentTransform;
                if (!ReferenceEquals(parent, null))
                {
                    parent.children.Remove(go.transform);
                }
                go.destroyed = true;
                gameObjects.Remove(go);
            }
            else if (obj is Component component && !(obj is Transform))
            {
                DestroyComponent(component);
                component.go.components.Remove(component);
            }
            else if (!(obj is Component))
            {
                // Assets and other non-component objects are only marked; a Transform matches no
                // branch and is left as it is, where Unity refuses with an error.
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                if (b.onEnableCalled)
                {
                    b.onEnableCalled = false;
                    Send(b, "OnDisable");
                }
                if (b.awoken)
                {
                    Send(b, "OnDestroy");
                }
            }
            Physics2D.Forget(c);
            c.destroyed = true;
        }

        internal static void KeepOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go != null)
            {
                go.Root.sceneData = keptScene;
            }
        }

        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original is ScriptableObject)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            GameObject source = original is Component sourceComponent ? sourceComponent.gameObject : original as GameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            int keptPrefabBuilding = prefabBuilding;
            building++;
            prefabBuilding = 0;
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    if (pair.Key is Component && !(pair.Key is Transform))
                    {
                        CopyFields(pair.Key, pair.Value, map);
                    }
                }
                clone.name = source.name + "(Clone)";
                if (parent != null)
                {
                    clone.transform.SetParent(parent, false);
                }
                if (position.HasValue)
                {
                    clone.transform.position = position.Value;
                    clone.transform.rotation = rotation.Value;
                }
            }
            finally
            {
                building--;
                prefabBuilding = keptPrefabBuilding;
            }
            Refresh(clone);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            map[source] = clone;
            if (!source.activeSelf)
            {
                clone.SetActive(false);
            }
            Transform t = source.transform is RectTransform ? clone.transform.ToRectTransform() : clone.transform;
            t.localPos = source.transform.localPos;
            t.localRot = source.transform.localRot;
            t.localScl = source.transform.localScl;
            if (source.transform is RectTransform sourceRect)
            {
                RectTransform rect = (RectTransform)t;
                rect.anchoredPosition = sourceRect.anchoredPosition;
                rect.offsetMax = sourceRect.offsetMax;
                rect.pivot = sourceRect.pivot;
                rect.sizeDelta = sourceRect.sizeDelta;
            }
            map[source.transform] = t;
            foreach (Component c in source.components)
            {
                if (!(c is Transform) && !c.destroyed)
                {
                    Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.go = clone;
                    clone.components.Add(copy);
                    map[c] = copy;
                }
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CloneTree(child.gameObject, map);
                childClone.transform.parentTransform = t;
                childClone.sceneData = null;
                t.children.Add(childClone.transform);
            }
            return clone;
        }

        /// <summary>Engine components copy their whole state; scripts copy what the engine would
        /// serialize (public fields and [SerializeField] ones). References into the cloned tree
        /// point at the copies.</summary>
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engineType || (Serialized(f) && SerializableType(f.FieldType)))
                    {
                        f.SetValue(to, Remap(f.GetValue(from), map));
                    }
                }
            }
            if (from is Behaviour b)
            {
                ((Behaviour)to).enabled = b.enabled;
            }
        }

        static bool Serialized(FieldInfo f)
        {
            return !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);
        }

        static bool SerializableType(Type t)
        {
            if (t.IsArray)
            {
                return SerializableType(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return SerializableType(t.GetGenericArguments()[0]);
            }
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsClass && t.IsSerializable && !t.IsGenericType);
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object copy) ? copy : o;
            }
            if (value is Events.UnityEvent || (value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(Events.UnityEvent<>)))
            {
                // Listeners added at run time are not cloned: a copy starts with none.
                return Activator.CreateInstance(value.GetType());
            }
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            if (value != null && value.GetType().IsClass && value.GetType().IsSerializable && !(value is string) && value.GetType().Assembly != typeof(Object).Assembly)
            {
                object copy = Activator.CreateInstance(value.GetType(), true);
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }

        // ---------------------------------------------------------------- scenes

        internal static void RequestLoad(int buildIndex) { pendingLoad = buildIndex; }

        internal static int BuildIndexOf(string sceneName) { return buildScenes.IndexOf(sceneName); }

        static void LoadPendingScene()
        {
            int index = pendingLoad.Value;
            pendingLoad = null;
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (ReferenceEquals(go.transform.parentTransform, null) && go.sceneData == activeScene)
                {
                    DestroyNow(go);
                }
            }
            activeScene.loaded = false;
            // An index outside the build list still replaces the scene here, with an empty name;
            // Unity's LoadScene refuses a scene that is not in the build settings.
            activeScene = new SceneData { name = index >= 0 && index < buildScenes.Count ? buildScenes[index] : "", buildIndex = index };
            Build(() => SceneManager.RaiseSceneLoaded(new Scene(activeScene)));
        }

        // ---------------------------------------------------------------- contacts

        public enum Contact { Enter, Stay, Exit }

        /// <summary>Delivers a contact between two colliders, as the physics engine would: trigger
        /// messages when either is a trigger, collision messages otherwise, to both objects and
        /// to the objects of their bodies, disabled scripts included, as in the engine. Ignored
        /// pairs, disabled colliders and inactive objects get nothing. relativeVelocity is b's
        /// velocity relative to a.</summary>
        public static void Touch(Collider2D a, Collider2D b, Vector2 relativeVelocity = default(Vector2), Contact phase = Contact.Enter, Vector2? normal = null)
        {
            if (a == null || b == null || !a.enabled || !b.enabled || !a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy || Physics2D.IsIgnored(a, b))
            {
                return;
            }
            // No Rigidbody2D is needed on either side, and Stay is sent only when the host asks
            // for it; Unity reports nothing between two colliders that have no body, and it sends
            // Stay by itself on every step while they touch.
            if (a.isTrigger || b.isTrigger)
            {
                string message = "OnTrigger" + phase + "2D";
                Deliver(a, message, b);
                Deliver(b, message, a);
                return;
            }
            // The point is the midpoint of the two objects' positions, and the default normal is
            // the direction from b's position to a's; Unity takes both from the colliders' shapes
            // where they meet.
            Vector2 point = ((Vector2)a.transform.position + (Vector2)b.transform.position) * 0.5f;
            Vector2 n = normal ?? ((Vector2)(a.transform.position - b.transform.position)).normalized;
            Collision2D forA = new Collision2D(a, b, relativeVelocity, point, n);
            Collision2D forB = new Collision2D(b, a, -relativeVelocity, point, -n);
            Physics2D.TrackContact(a, forA, phase == Contact.Exit);
            Physics2D.TrackContact(b, forB, phase == Contact.Exit);
            string collisionMessage = "OnCollision" + phase + "2D";
            Deliver(a, collisionMessage, forA);
            Deliver(b, collisionMessage, forB);
        }

        static void Deliver(Collider2D own, string message, object argument)
        {
            List<GameObject> targets = new List<GameObject> { own.gameObject };
            Rigidbody2D body = own.attachedRigidbody;
            if (body != null && body.gameObject != own.gameObject)
            {
                targets.Add(body.gameObject);
            }
            foreach (GameObject target in targets)
            {
                foreach (MonoBehaviour script in target.Live<MonoBehaviour>())
                {
                    if (script.gameObject.activeInHierarchy)
                    {
                        Send(script, message, argument);
                    }
                }
            }
        }
    }
}
