// Stand-in for the game engine's player loop. The host calls Engine.Frame() about 60 times a second;
// scripts get Awake/OnEnable when added or activated, Start before their first Update, then each frame
// FixedUpdate, Update, LateUpdate and OnGUI; destroyed objects go at the end of the frame. An exception in one
// script's message is logged and the others go on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static float fixedTimeLeft;
        static string pendingScene;

        /// <summary>Builds the named scene; set by the host. Called at the end of a frame after LoadLevel.</summary>
        public static Action<string> SceneLoader;
        public static bool QuitRequested { get; internal set; }

        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            List<MonoBehaviour> live = LiveBehaviours();
            foreach (MonoBehaviour mb in live)
                if (!mb.mStarted && IsRunning(mb)) { mb.mStarted = true; Send(mb, "Start", null, false); }
            // Inside FixedUpdate, deltaTime is the fixed step, as in the engine.
            float frameTime = Time.deltaTime;
            for (fixedTimeLeft += frameTime; fixedTimeLeft >= Time.fixedDeltaTime; fixedTimeLeft -= Time.fixedDeltaTime)
            {
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast(live, "FixedUpdate");
            }
            Time.deltaTime = frameTime;
            Broadcast(live, "Update");
            Broadcast(live, "LateUpdate");
            // Sent once a frame here; Unity calls OnGUI several times a frame, once for each GUI
            // event such as layout and repaint.
            Broadcast(live, "OnGUI");
            GUI.EndPass();
            Input.EndFrame();
            ProcessDestroys();
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadScene(scene);
            }
        }

        /// <summary>Replaces the scene: destroys what is not kept, then lets the host build the named one.</summary>
        public static void LoadScene(string scene)
        {
            foreach (GameObject go in GameObject.All())
                if (go.transform.parent == null && !go.mKeepOnLoad) DestroyNow(go);
            Application.loadedLevelName = scene;
            if (SceneLoader != null) SceneLoader(scene);
        }

        internal static void RequestScene(string scene) { pendingScene = scene; }

        /// <summary>Sends OnApplicationQuit, then destroys everything, as the engine does on exit.</summary>
        public static void Shutdown()
        {
            Broadcast(LiveBehaviours(), "OnApplicationQuit");
            foreach (GameObject go in GameObject.All()) if (go.transform.parent == null) DestroyNow(go);
        }

        static void Broadcast(List<MonoBehaviour> live, string message)
        {
            foreach (MonoBehaviour mb in live) if (mb.mStarted && IsRunning(mb)) Send(mb, message, null, false);
        }

        /// <summary>
        /// Scripts run in the order GameObject.All and each object's component list give them;
        /// Unity's script execution order settings play no part.
        /// </summary>
        static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in GameObject.All())
                foreach (Component c in go.mComponents.ToArray())
                    if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
            return list;
        }

        // A script destroyed this frame gets no more updates, though it goes only at the end of the frame.
        static bool IsRunning(MonoBehaviour mb)
        {
            if (mb.mDestroyed || mb.mDestroying || !mb.enabled || !mb.gameObject.activeInHierarchy) return false;
            for (Transform t = mb.transform; t != null; t = t.parent) if (t.gameObject.mDestroying) return false;
            return true;
        }

        static MethodInfo FindMessage(Type type, string name)
        {
            lock (messageCache)
            {
                Dictionary<string, MethodInfo> methods;
                if (!messageCache.TryGetValue(type, out methods)) messageCache[type] = methods = new Dictionary<string, MethodInfo>();
                MethodInfo found;
                if (!methods.TryGetValue(name, out found))
                {
                    for (Type t = type; t != null && found == null; t = t.BaseType)
                        foreach (MethodInfo m in t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly))
                            if (m.Name == name && m.GetParameters().Length <= 1) { found = m; break; }
                    methods[name] = found;
                }
                return found;
            }
        }

        /// <summary>Calls the named method of a script if it has one; false when it has none.</summary>
        internal static bool Send(MonoBehaviour mb, string name, object value, bool withValue)
        {
            MethodInfo m = FindMessage(mb.GetType(), name);
            if (m == null) return false;
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                // The return value is dropped, so a Start or other message declared as an
                // IEnumerator never runs its body, where Unity runs it as a coroutine.
                m.Invoke(mb, ps.Length == 0 ? null : new object[] { withValue ? value : Default(ps[0].ParameterType) });
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return true;
        }

        static object Default(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }

        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && c.gameObject.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.mAwoken) { mb.mAwoken = true; Send(mb, "Awake", null, false); }
            if (mb.enabled && !mb.mOnEnableCalled && !mb.mDestroyed) { mb.mOnEnableCalled = true; Send(mb, "OnEnable", null, false); }
        }

        static void Sleep(MonoBehaviour mb)
        {
            if (mb.mOnEnableCalled) { mb.mOnEnableCalled = false; Send(mb, "OnDisable", null, false); }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Wake(mb); else Sleep(mb);
        }

        internal static void HierarchyActivated(GameObject go, bool active)
        {
            foreach (Component c in go.mComponents.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.mDestroyed) continue;
                if (active) Wake(mb); else Sleep(mb);
            }
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) HierarchyActivated(child.gameObject, active);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (delay <= 0) obj.mDestroying = true;
            lock (pendingDestroy) pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void ProcessDestroys()
        {
            List<Object> due = new List<Object>();
            lock (pendingDestroy)
            {
                for (int i = pendingDestroy.Count - 1; i >= 0; i--)
                    if (pendingDestroy[i].Value <= Time.time) { due.Add(pendingDestroy[i].Key); pendingDestroy.RemoveAt(i); }
            }
            for (int i = due.Count - 1; i >= 0; i--) if (!due[i].mDestroyed) DestroyNow(due[i]);
        }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            Component c = obj as Component;
            if (go != null)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (Component comp in go.mComponents.ToArray()) DestroyComponent(comp);
                if (go.transform.parent != null) go.transform.parent.ForgetChild(go.transform);
                GameObject.Forget(go);
            }
            else if (c is Transform) { DestroyNow(c.gameObject); return; }
            else if (c != null) { DestroyComponent(c); c.gameObject.mComponents.Remove(c); }
            obj.mDestroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !mb.mDestroyed)
            {
                Sleep(mb);
                if (mb.mAwoken) Send(mb, "OnDestroy", null, false);
            }
            c.mDestroyed = true;
        }

        // Instantiate: copies the object with its children, and each component's serialised fields (public or
        // [SerializeField], not [NonSerialized]); references into the copied hierarchy point at the copies.
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields((Component)pair.Key, (Component)pair.Value, map);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (copy.activeInHierarchy) HierarchyActivated(copy, true);
            return original is GameObject ? copy : map[original];
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(parent == null ? source.name + "(Clone)" : source.name, false);
            copy.mActive = source.mActive;
            copy.tag = source.tag;
            copy.layer = source.layer;
            if (parent != null) copy.transform.parent = parent;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.mComponents)
            {
                if (c is Transform || c.mDestroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(copy);
                copy.mComponents.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform) CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Engine).Assembly;
            for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    // Other reference fields, such as an instance of a [Serializable] class or a
                    // dictionary, keep the same reference and are shared with the original.
                    // Unity's Instantiate gives serialisable classes their own copies and leaves
                    // fields it does not serialise at the new object's initial values.
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
            Behaviour b = from as Behaviour;
            if (b != null && !b.enabled) ((Behaviour)to).enabled = false;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object o = value as Object;
            if (!ReferenceEquals(o, null)) { Object mapped; return map.TryGetValue(o, out mapped) ? mapped : o; }
            Array a = value as Array;
            if (a != null)
            {
                Array copy = (Array)a.Clone();
                if (copy.Rank == 1 && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            IList list = value as IList;
            if (list != null && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }

        internal static Object CloneAsset(Object original)
        {
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            for (Type t = original.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly) f.SetValue(copy, Remap(f.GetValue(original), new Dictionary<Object, Object>()));
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }
}
