// Stand-in for Unity's engine (UnityEngine): the world, the object life cycle, Instantiate's copy and the player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Core
    {
        internal const int DdolScene = -1;
        internal const int Awake = 0, OnEnable = 1, Start = 2, Update = 3, FixedUpdate = 4, LateUpdate = 5, OnGUI = 6, OnDisable = 7, OnDestroy = 8;
        static readonly string[] MagicNames = { "Awake", "OnEnable", "Start", "Update", "FixedUpdate", "LateUpdate", "OnGUI", "OnDisable", "OnDestroy" };
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<(Object obj, double at)> destroyQueue = new List<(Object, double)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<InvokeCall> invokes = new List<InvokeCall>();
        internal static HashSet<Renderer> visible = new HashSet<Renderer>();
        internal static int buildScene, activeScene = 1;

        static readonly Dictionary<Type, MethodInfo[]> magic = new Dictionary<Type, MethodInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();

        internal class InvokeCall
        {
            public MonoBehaviour owner;
            public string method;
            public double at;
            public int frame;
        }

        static bool IsBase(Type t) => t == null || t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component)
            || t == typeof(ScriptableObject) || t == typeof(Object) || t == typeof(object);

        static MethodInfo Magic(Object o, int which)
        {
            Type type = o.GetType();
            if (!magic.TryGetValue(type, out var ms))
            {
                ms = new MethodInfo[MagicNames.Length];
                for (int i = 0; i < ms.Length; i++)
                {
                    for (Type t = type; ms[i] == null && !IsBase(t); t = t.BaseType)
                    {
                        ms[i] = t.GetMethod(MagicNames[i], All, null, Type.EmptyTypes, null);
                    }
                }
                magic[type] = ms;
            }
            return ms[which];
        }

        internal static object Call(Object target, int which)
        {
            var m = Magic(target, which);
            return m == null ? null : Call(target, m, null);
        }

        static object Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return null;
        }

        internal static bool CallByName(MonoBehaviour mb, string name, object value, bool allowArg)
        {
            for (Type t = mb.GetType(); !IsBase(t); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(All))
                {
                    if (m.Name != name)
                    {
                        continue;
                    }
                    var ps = m.GetParameters();
                    if (ps.Length == 0)
                    {
                        Call(mb, m, null);
                        return true;
                    }
                    if (ps.Length == 1 && allowArg && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                    {
                        Call(mb, m, new[] { value });
                        return true;
                    }
                }
            }
            return false;
        }

        internal static void Wake(ScriptableObject so)
        {
            Call(so, Awake);
            Call(so, OnEnable);
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable state in line with its object's activity and its enabled flag.
        internal static void Refresh(Behaviour b)
        {
            if (b.isDestroyed || b.go == null)
            {
                return;
            }
            bool active = b.go.activeInHierarchy && !b.dying;
            if (active && !b.awoken)
            {
                b.awoken = true;
                Call(b, Awake);
                if (b.isDestroyed)
                {
                    return;
                }
                active = b.go.activeInHierarchy && !b.dying;
            }
            if (!active && b is MonoBehaviour mb && mb.running > 0)
            {
                StopCoroutines(mb);
            }
            bool want = active && b.enabled;
            if (want == b.enabledState)
            {
                return;
            }
            b.enabledState = want;
            if (want)
            {
                b.enableFrame = Time.frameCount;
            }
            Call(b, want ? OnEnable : OnDisable);
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (var c in go.comps.ToArray())
            {
                if (c is Behaviour b)
                {
                    Refresh(b);
                }
            }
            foreach (var ch in go.tr.children.ToArray())
            {
                RefreshTree(ch.go);
            }
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.go = go;
            go.comps.Add(c);
            if (c is Behaviour b)
            {
                behaviours.Add(b);
                Refresh(b);
            }
        }

        internal static void MakeRect(GameObject go)
        {
            Transform old = go.tr;
            var rt = new RectTransform { go = go, m_LocalPosition = old.m_LocalPosition, m_LocalRotation = old.m_LocalRotation, m_LocalScale = old.m_LocalScale };
            rt.parentTr = old.parentTr;
            if (old.parentTr != null)
            {
                var sib = old.parentTr.children;
                sib[sib.IndexOf(old)] = rt;
            }
            rt.children = old.children;
            foreach (var ch in rt.children)
            {
                ch.parentTr = rt;
            }
            go.comps[0] = rt;
            go.tr = rt;
            old.isDestroyed = true;
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.owner == mb)
                {
                    c.Stop();
                }
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o))
            {
                return;
            }
            if (o is GameObject go)
            {
                go.dying = true;
                RefreshTree(go);
                CallDestroy(go);
                go.tr.parentTr?.children.Remove(go.tr);
                Kill(go);
            }
            else if (o is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (o is Component c)
            {
                if (c is Behaviour b)
                {
                    b.dying = true;
                    Refresh(b);
                    if (b.awoken)
                    {
                        Call(b, OnDestroy);
                    }
                }
                c.go.comps.Remove(c);
                KillComponent(c);
            }
            else
            {
                if (o is ScriptableObject)
                {
                    Call(o, OnDisable);
                    Call(o, OnDestroy);
                }
                o.isDestroyed = true;
            }
        }

        static void CallDestroy(GameObject go)
        {
            foreach (var c in go.comps.ToArray())
            {
                if (c is Behaviour b && b.awoken && !b.isDestroyed)
                {
                    Call(b, OnDestroy);
                }
            }
            foreach (var ch in go.tr.children.ToArray())
            {
                CallDestroy(ch.go);
            }
        }

        static void Kill(GameObject go)
        {
            objects.Remove(go);
            go.isDestroyed = true;
            foreach (var c in go.comps)
            {
                KillComponent(c);
            }
            foreach (var ch in go.tr.children)
            {
                Kill(ch.go);
            }
        }

        static void KillComponent(Component c)
        {
            c.isDestroyed = true;
            if (c is Behaviour b)
            {
                behaviours.Remove(b);
            }
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                invokes.RemoveAll(i => i.owner == mb);
            }
        }

        // ---- Instantiate: a deep copy of the hierarchy; fields copied as Unity serializes them.

        internal static Object Clone(Object original, Transform parent, bool worldStays, Action<Transform> place)
        {
            if (!Object.Alive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<Object, Object>();
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if (src == null)
            {
                Object copy = HasDefaultCtor(original.GetType()) ? (Object)Activator.CreateInstance(original.GetType(), true) : original.ShallowCopy();
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so)
                {
                    Wake(so);
                }
                return copy;
            }
            GameObject root = CloneGo(src, map, false);
            root.name = src.name + "(Clone)";
            foreach (var kv in map)
            {
                if (kv.Key is Component)
                {
                    CopyFields(kv.Key, kv.Value, map, 0);
                }
            }
            Transform rt = root.tr, st = src.tr;
            if (place != null || parent == null || worldStays)
            {
                rt.m_LocalPosition = st.position;
                rt.m_LocalRotation = st.rotation;
            }
            rt.SetParent(parent, worldStays && place == null);
            place?.Invoke(rt);
            root.activeSelfValue = src.activeSelfValue;
            RefreshTree(root);
            return map[original];
        }

        static GameObject CloneGo(GameObject s, Dictionary<Object, Object> map, bool active)
        {
            var g = new GameObject(s.name, active, s.tr is RectTransform) { layer = s.layer, tag = s.tag };
            map[s] = g;
            map[s.tr] = g.tr;
            for (int i = 1; i < s.comps.Count; i++)
            {
                var n = (Component)Activator.CreateInstance(s.comps[i].GetType(), true);
                n.go = g;
                g.comps.Add(n);
                map[s.comps[i]] = n;
                if (n is Behaviour b)
                {
                    behaviours.Add(b);
                }
            }
            foreach (var ch in s.tr.children)
            {
                var cg = CloneGo(ch.go, map, ch.go.activeSelfValue);
                cg.tr.parentTr = g.tr;
                g.tr.children.Add(cg.tr);
            }
            return g;
        }

        internal static object New(Type t) => t.IsValueType || HasDefaultCtor(t) ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static bool HasDefaultCtor(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (!serialized.TryGetValue(type, out var fs))
            {
                var list = new List<FieldInfo>();
                bool unityStruct = (type.Namespace ?? "").StartsWith("UnityEngine");
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(All))
                    {
                        if (!f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serializable(f.FieldType)
                            && (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || (type.IsValueType && unityStruct)))
                        {
                            list.Add(f);
                        }
                    }
                }
                serialized[type] = fs = list.ToArray();
            }
            return fs;
        }

        internal static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            // Nested containers such as int[][] or List<List<int>> pass this check, because each
            // level only asks about its element type; Unity does not serialize nested arrays or
            // lists.
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(t.GetGenericArguments()[0]);
            }
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || (t.Namespace ?? "").StartsWith("System"))
            {
                return false;
            }
            // Any struct outside the System namespaces counts as serializable here, even without
            // [Serializable]; Unity serializes a custom struct only when it carries that
            // attribute.
            return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in SerializedFields(src.GetType()))
            {
                if (TryCopy(f.GetValue(src), f.FieldType, map, depth, out object v))
                {
                    f.SetValue(dst, v);
                }
            }
        }

        static bool TryCopy(object v, Type declared, Dictionary<Object, Object> map, int depth, out object r)
        {
            r = v;
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum)
            {
                return true;
            }
            if (v is Object o)
            {
                r = map.TryGetValue(o, out var m) ? m : o;
                return true;
            }
            if (depth > 10)
            {
                return false;
            }
            if (v is Array a)
            {
                Type et = declared.IsArray ? declared.GetElementType() : a.GetType().GetElementType();
                var na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    if (TryCopy(a.GetValue(i), et, map, depth + 1, out object e))
                    {
                        na.SetValue(e, i);
                    }
                }
                r = na;
                return true;
            }
            Type t = v.GetType();
            if (v is IList list && t.IsGenericType)
            {
                Type et = t.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in list)
                {
                    nl.Add(TryCopy(x, et, map, depth + 1, out object e) ? e : null);
                }
                r = nl;
                return true;
            }
            if (t.IsValueType && (t.Namespace ?? "").StartsWith("UnityEngine") || !t.IsDefined(typeof(SerializableAttribute), false))
            {
                return t.IsValueType;
            }
            object n = New(t);
            CopyFields(v, n, map, depth + 1);
            r = n;
            return true;
        }

        // ---- The player loop.

        static void RunAll(int which)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.started && b.enabledState && !b.isDestroyed)
                {
                    Call(b, which);
                }
            }
        }

        static void Resume(Func<Coroutine, bool> due)
        {
            var list = coroutines.FindAll(c => due(c));
            foreach (var c in list)
            {
                if (!c.done)
                {
                    c.Advance();
                }
            }
        }

        // After LateUpdate, as Unity culls: a renderer is visible when its position lies in an orthographic camera's view.
        static void Cull()
        {
            // Only the renderer's position is tested, and only against orthographic cameras. A
            // perspective camera never makes anything visible here, and a renderer whose bounds
            // reach into the view while its position lies outside stays invisible. Unity tests
            // renderer bounds against every camera.
            var cams = Camera.cameras.FindAll(c => Object.Alive(c) && c.enabledState && c.orthographic);
            var now = new HashSet<Renderer>();
            foreach (var go in objects)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (var c in go.comps)
                {
                    if (c is Renderer r && r.enabled && cams.Exists(cam => cam.Sees(r.transform.position)))
                    {
                        now.Add(r);
                    }
                }
            }
            var was = visible;
            visible = now;
            foreach (var r in was)
            {
                if (!now.Contains(r) && Object.Alive(r.go))
                {
                    r.go.SendMessage("OnBecameInvisible", null, SendMessageOptions.DontRequireReceiver);
                }
            }
            foreach (var r in now)
            {
                if (!was.Contains(r))
                {
                    r.go.SendMessage("OnBecameVisible", null, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        internal static void Step(float dt)
        {
            Time.Advance(dt);
            Input.NextFrame();
            int frame = Time.frameCount;
            foreach (var b in behaviours.ToArray())
            {
                if (b.enabledState && !b.started && b.enableFrame < frame && !b.isDestroyed)
                {
                    b.started = true;
                    if (Call(b, Start) is IEnumerator e && b is MonoBehaviour mb && mb.go.activeInHierarchy)
                    {
                        mb.StartCoroutine(e);
                    }
                }
            }
            // Each fixed step runs only FixedUpdate and fixed-update coroutines. No physics
            // simulation runs and no collision or trigger messages are sent, which Unity does
            // after each FixedUpdate.
            while (Time.fixedD + Time.fixedDeltaTime <= Time.timeD + 1e-6)
            {
                Time.fixedD += Time.fixedDeltaTime;
                Time.inFixed = true;
                try
                {
                    RunAll(FixedUpdate);
                    Resume(c => c.kind == Coroutine.Fixed);
                }
                finally
                {
                    Time.inFixed = false;
                }
            }
            RunAll(Update);
            double now = Time.timeD;
            Resume(c => c.frame < frame && (c.kind == Coroutine.Frame || (c.kind == Coroutine.Seconds && now >= c.until)
                || (c.kind == Coroutine.Async && c.op.isDone)));
            var calls = invokes.FindAll(i => i.frame < frame && now >= i.at);
            invokes.RemoveAll(calls.Contains);
            foreach (var i in calls)
            {
                if (Object.Alive(i.owner) && !CallByName(i.owner, i.method, null, false))
                {
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
                }
            }
            RunAll(LateUpdate);
            Cull();
            RunAll(OnGUI);
            Resume(c => c.kind == Coroutine.EndOfFrame);
            // Destroy requests are carried out only after culling, OnGUI and end-of-frame
            // coroutines. An object destroyed during Update can therefore still become visible and
            // get OnGUI in that frame. Unity carries out destruction before rendering.
            var dead = destroyQueue.FindAll(d => d.at <= now);
            destroyQueue.RemoveAll(dead.Contains);
            foreach (var d in dead)
            {
                DestroyNow(d.obj);
            }
            SceneManagement.SceneManager.Process();
        }
    }

    public static class UnityHost
    {
        public static readonly List<string> Logs = new List<string>();

        public static void Step(float dt) => Core.Step(dt);

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            int n = (int)Math.Round(seconds / dt);
            for (int i = 0; i < n; i++)
            {
                Core.Step(dt);
            }
        }

        public static void Press(KeyCode key) => Input.Queue(key, 0);
        public static void Hold(KeyCode key) => Input.Queue(key, 1);
        public static void Release(KeyCode key) => Input.Queue(key, 2);

        public static void RegisterScene(string name, Action build) => SceneManagement.SceneManager.builders[name] = build;

        public static void SetPlayerPrefsFile(string path) => PlayerPrefs.SetFile(path);

        public static void SetSensor(string name, params float[] values) => InputSystem.InputSystem.HostSetSensor(name, values);

        public static void Reset()
        {
            for (int pass = 0; pass < 3 && Core.objects.Count > 0; pass++)
            {
                foreach (var go in Core.objects.ToArray())
                {
                    if (go.tr.parentTr == null)
                    {
                        Core.DestroyNow(go);
                    }
                }
            }
            foreach (var go in Core.objects)
            {
                go.isDestroyed = true;
                go.comps.ForEach(c => c.isDestroyed = true);
            }
            Core.objects.Clear();
            Core.behaviours.Clear();
            Core.coroutines.Clear();
            Core.invokes.Clear();
            Core.visible.Clear();
            Core.destroyQueue.Clear();
            Time.HostReset();
            Input.HostReset();
            SceneManagement.SceneManager.HostReset();
            PlayerPrefs.HostReset();
            AssetsState.HostReset();
            EventSystems.EventSystem.HostReset();
            InputSystem.InputSystem.HostReset();
            Rendering.PostProcessing.PostProcessManager.HostReset();
            DG.Tweening.DOTween.HostReset();
            global::cInput.HostReset();
            global::Messenger.HostReset();
            FMODUnity.RuntimeManager.HostReset();
            lock (Logs)
            {
                Logs.Clear();
            }
        }

        internal static void Write(string line)
        {
            lock (Logs)
            {
                Logs.Add(line);
            }
            Console.WriteLine(line);
        }
    }
}
