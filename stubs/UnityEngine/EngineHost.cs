// Stand-in for the Unity engine: EngineHost (stand-in only) is the frame loop and the object registry that the
// engine itself would run: MonoBehaviour messages, coroutines, Destroy, Instantiate, blank placeholders, prefabs.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> all = new List<GameObject>();          // scene objects and prefabs
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();       // in the order added
        static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static bool launched;    // the focus a phone gives the app on opening has been sent

        /// <summary>All live GameObjects in the scene (prefabs made by CreatePrefab are not in it).</summary>
        public static IEnumerable<GameObject> Objects => all.Where(g => !g.destroyed && !g.Root.isAsset).ToArray();

        /// <summary>Runs the action at the start of the next Step, on the frame-loop thread (safe from any thread).</summary>
        public static void Post(Action action) => posted.Enqueue(action);

        /// <summary>A prefab asset: not in the scene, gets no messages; Instantiate makes live copies of it.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name, null, true);

        /// <summary>One frame: posted actions, pending Start (on the first frame, then the launch's
        /// OnApplicationFocus(true)), OnMouseDrag, Update, coroutines, LateUpdate, end-of-frame Destroy.</summary>
        public static void Step(float dt)
        {
            Time.Advance(dt);
            while (posted.TryDequeue(out Action a)) Guard(a, "posted action");
            RunStarts();
            if (!launched) { launched = true; SendApplicationFocus(true); }
            Input.SendDrag();
            // Step never sends FixedUpdate, unlike Unity, which calls FixedUpdate on its fixed
            // timestep alongside Update.
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.started && Runnable(mb)) Call(mb, "Update");
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (!c.owner.go.Live || c.owner.destroyed) c.done = true;
                else if (Ready(c)) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.started && Runnable(mb)) Call(mb, "LateUpdate");
            foreach (var d in doomed.ToArray()) if (d.at <= Time.time) { doomed.Remove(d); DestroyNow(d.obj); }
            behaviours.RemoveAll(mb => mb.destroyed);
            Input.EndFrame();
        }

        /// <summary>Steps until that much game time has passed.</summary>
        public static void Run(float seconds, float dt = 0.05f)
        {
            for (float t = 0f; t < seconds - dt * 0.001f; t += dt) Step(dt);
        }

        /// <summary>Destroys everything at once (OnDisable/OnDestroy are sent) and clears the registry, Time, Input,
        /// coroutines, posted actions, Resources registrations and the PlayerPrefs cache: the next Step launches again.</summary>
        public static void Reset()
        {
            foreach (GameObject g in all.ToArray()) if (g.transform.parentT == null) DestroyNow(g);
            all.Clear(); behaviours.Clear(); doomed.Clear(); coroutines.Clear();
            launched = false;
            while (posted.TryDequeue(out _)) { }
            Time.Reset(); Input.Reset(); Resources.Reset(); PlayerPrefs.Reset();
        }

        public static void SendApplicationQuit() { Broadcast("OnApplicationQuit"); PlayerPrefs.Save(); }
        public static void SendApplicationPause(bool paused) => Broadcast("OnApplicationPause", paused);
        public static void SendApplicationFocus(bool focus) => Broadcast("OnApplicationFocus", focus);
        public static void PointerDown(Vector3 screenPos) => Input.Down(screenPos);
        public static void PointerMove(Vector3 screenPos) => Input.Move(screenPos);
        public static void PointerUp(Vector3 screenPos) => Input.Up(screenPos);
        public static void SetTouches(params Touch[] touches) => Input.Set(touches);

        // ---- messages ----
        static bool Runnable(MonoBehaviour mb) => !mb.destroyed && mb.awoken && mb.enabled && mb.go.Live;

        static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                MonoBehaviour[] due = behaviours.Where(mb => !mb.started && Runnable(mb)).ToArray();
                if (due.Length == 0) return;
                foreach (MonoBehaviour mb in due)
                {
                    if (mb.started || !Runnable(mb)) continue;
                    mb.started = true;
                    if (Call(mb, "Start") is IEnumerator e) StartCoroutine(mb, e, "Start");
                }
            }
        }

        static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (Runnable(mb)) Call(mb, message, args);
        }

        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            if (methods.TryGetValue((type, name, argc), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(Any).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc);
            return methods[(type, name, argc)] = m;
        }

        /// <summary>Calls a message if the object's class has it (public or not); an exception is logged, as Unity does.</summary>
        internal static object Call(Object target, string message, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), message, args.Length);
            if (m == null) return null;
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args.Length == 0 ? null : args, null); }
            catch (Exception e) { LogException(e, target.GetType().Name + "." + message); return null; }
        }

        internal static void LogException(Exception e, string where) => Console.WriteLine("Exception in " + where + ": " + e);
        static void Guard(Action a, string where) { try { a(); } catch (Exception e) { LogException(e, where); } }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (!mb.destroyed && mb.enabled && !mb.onEnabled && mb.go.Live) { mb.onEnabled = true; Call(mb, "OnEnable"); }
        }
        static void Deactivate(MonoBehaviour mb)
        {
            if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
            StopCoroutines(mb, c => true);
        }

        /// <summary>A component was added: blank placeholders for its unwired engine fields, then Awake/OnEnable if live.</summary>
        internal static void Added(Component c)
        {
            if (c.GetType().Assembly != typeof(Object).Assembly) FillPlaceholders(c);
            if (c is BoxCollider2D box) box.Fit();
            if (c is MonoBehaviour mb) { behaviours.Add(mb); if (mb.go.Live) Activate(mb); }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.go.Live || mb.destroyed) return;
            if (mb.enabled) Activate(mb);
            else if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
        }

        /// <summary>The object's "live" state (active in the scene) may have changed: Awake/OnEnable or OnDisable down the tree.</summary>
        internal static void ActivityChanged(GameObject g, bool was)
        {
            bool now = g.Live;
            if (was == now) return;
            void Walk(GameObject o)
            {
                if (o.destroyed) return;
                foreach (Component c in o.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed) { if (now) Activate(mb); else Deactivate(mb); }
                foreach (Transform ch in o.transform.children.ToArray()) if (ch.go.activeSelf) Walk(ch.go);
            }
            Walk(g);
        }

        // ---- Destroy ----
        internal static void Destroy(Object obj, float t)
        {
            if (Object.Alive(obj)) doomed.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject g)
            {
                var tree = new List<GameObject>();
                void Collect(GameObject o) { tree.Add(o); foreach (Transform ch in o.transform.children) Collect(ch.go); }
                Collect(g);
                foreach (GameObject o in tree)
                    foreach (Component c in o.components.ToArray()) if (c is MonoBehaviour mb) Finish(mb);
                g.transform.parentT?.children.Remove(g.transform);
                g.transform.parentT = null;
                foreach (GameObject o in tree) { o.destroyed = true; foreach (Component c in o.components) c.destroyed = true; all.Remove(o); }
            }
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb) Finish(mb);
                c.go.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void Finish(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            Deactivate(mb);
            if (mb.awoken) Call(mb, "OnDestroy");
            mb.destroyed = true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.go.Live)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, method = method };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines) if (c.owner == owner && which(c)) c.done = true;
        }

        static void Advance(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { LogException(e, "coroutine " + c.owner.GetType().Name + "." + (c.method ?? c.routine.GetType().Name)); more = false; }
            if (!more || c.done) { c.done = true; return; }
            object y = c.routine.Current;
            c.frame = Time.frameCount;
            if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
            if (y is IEnumerator nested) y = StartCoroutine(c.owner, nested, null);
            c.wait = y;
        }

        /// <summary>
        /// Only WaitForSeconds, a nested coroutine and WWW are waited on here; any other yielded
        /// value resumes on the next frame, whereas Unity, for example, resumes a WaitForEndOfFrame
        /// late in the same frame.
        /// </summary>
        static bool Ready(Coroutine c) => c.wait switch
        {
            WaitForSeconds _ => Time.time >= c.resumeAt - 1e-5f,
            Coroutine n => n.done,
            WWW www => www.isDone,
            _ => Time.frameCount > c.frame,
        };

        // ---- Instantiate ----
        internal static Object Instantiate(Object original)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component oc) return ((GameObject)Instantiate(oc.go)).components[oc.go.components.IndexOf(oc)];
            if (!(original is GameObject src))
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject Clone(GameObject o, Transform p)
            {
                var g = new GameObject(o.name, p, false) { tag = o.tag };
                if (!o.activeSelf) g.SetActiveSilently(false);
                map[o] = g;
                foreach (Component c in o.components)
                {
                    if (c.destroyed) continue;
                    Component n;
                    if (c is Transform t)
                    {
                        n = t is RectTransform ? g.AddComponent(typeof(RectTransform)) : g.transform;
                        n.transform.localPosition = t.localPosition; n.transform.localRotation = t.localRotation; n.transform.localScale = t.localScale;
                    }
                    else { n = (Component)Activator.CreateInstance(c.GetType(), true); n.go = g; g.components.Add(n); }
                    map[c] = n;
                }
                foreach (Transform ch in o.transform.children) Clone(ch.go, g.transform);
                return g;
            }
            // Built detached, so nothing gets messages before every field is copied.
            GameObject root = Clone(src, null);
            root.isAsset = true;
            root.name = src.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
                else if (pair.Key is RectTransform r) CopyFields(r, (Component)pair.Value, map);
            if (!src.isAsset && src.transform.parentT != null) { root.transform.position = src.transform.position; root.transform.rotation = src.transform.rotation; root.transform.localScale = src.transform.lossyScale; }
            root.isAsset = false;
            foreach (Component c in map.Values.OfType<MonoBehaviour>()) behaviours.Add((MonoBehaviour)c);
            ActivityChanged(root, false);
            return root;
        }

        static bool IsEngine(Type t) => t.Assembly == typeof(Object).Assembly;

        /// <summary>Engine components copy all their fields; game scripts copy their serialized ones (public or
        /// [SerializeField], of a type Unity serializes), as Unity's Instantiate does.</summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Transform)) continue;
                foreach (FieldInfo f in t.GetFields(Any))
                {
                    if (f.IsLiteral || (!IsEngine(t) && (f.IsInitOnly || !Serialized(f) || !Serializable(f.FieldType)))) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, IsEngine(t)));
                }
            }
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
        }

        static bool Serialized(FieldInfo f) =>
            (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute));

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (IsEngine(t)) return t.IsValueType;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, bool engine)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case string _: return v;
                case Array a:
                    {
                        Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                        for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, engine), i);
                        return n;
                    }
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    {
                        var n = (IList)Activator.CreateInstance(v.GetType());
                        foreach (object x in l) n.Add(CopyValue(x, map, engine));
                        return n;
                    }
                case Delegate d:
                    {
                        Delegate r = null;
                        foreach (Delegate part in d.GetInvocationList())
                            r = Delegate.Combine(r, part.Target is Object t && map.TryGetValue(t, out Object nt)
                                ? Delegate.CreateDelegate(d.GetType(), nt, part.Method) : part);
                        return r;
                    }
            }
            Type type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || (type.IsValueType && (engine || IsEngine(type)))) return v;
            if (!engine && !Serializable(type)) return v;
            object copy = type.IsValueType ? v : Activator.CreateInstance(type, true);
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Any))
                    if (!f.IsLiteral && (engine || (Serialized(f) && Serializable(f.FieldType))))
                        f.SetValue(copy, CopyValue(f.GetValue(v), map, engine));
            return copy;
        }

        // ---- placeholders ----
        /// <summary>As if the scene wired each unset public engine-type field of a game script to blank art.</summary>
        static void FillPlaceholders(Component c)
        {
            // Here an unset public field of an engine type on a game script gets a new blank
            // object; in Unity such a field stays unassigned, and using it throws
            // UnassignedReferenceException.
            for (Type t = c.GetType(); t != null && !IsEngine(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.GetValue(c) != null) continue;
                    Type ft = f.FieldType;
                    if (ft.IsArray && ft.GetArrayRank() == 1 && Fillable(ft.GetElementType()))
                    {
                        // A null public array of such a type gets 16 placeholders here; Unity's
                        // serializer gives a public array field that nothing set an empty array.
                        Array a = Array.CreateInstance(ft.GetElementType(), 16);
                        for (int i = 0; i < 16; i++) a.SetValue(Placeholder(ft.GetElementType(), f.Name + i, c.go), i);
                        f.SetValue(c, a);
                    }
                    else if (Fillable(ft)) f.SetValue(c, Placeholder(ft, f.Name, c.go));
                }
        }

        static bool Fillable(Type t) => typeof(Object).IsAssignableFrom(t) && !t.IsAbstract &&
            (t == typeof(GameObject) || IsEngine(t)) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);

        /// <summary>A blank object of the type: components sit on a new child object named after the field
        /// (with a RectTransform under a UI object); assets are new instances.</summary>
        internal static Object Placeholder(Type t, string name, GameObject owner)
        {
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                var g = new GameObject(name, owner?.transform, false);
                if (owner?.transform is RectTransform || t == typeof(RectTransform)) g.AddComponent(typeof(RectTransform));
                if (t == typeof(GameObject)) return g;
                return t == typeof(Transform) || t == typeof(RectTransform) ? g.transform : g.AddComponent(t);
            }
            var o = (Object)Activator.CreateInstance(t, true);
            o.name = name;
            return o;
        }
    }
}
