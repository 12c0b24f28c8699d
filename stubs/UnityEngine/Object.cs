// Stand-in for Unity's engine (UnityEngine): the base Object (life, ==/bool, Destroy, Instantiate, find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        static int nextId;
        internal int id = ++nextId;
        internal bool isDestroyed;
        string m_Name = "";

        public string name { get => GetName(); set => SetName(value); }
        public HideFlags hideFlags { get; set; }

        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value;

        public int GetInstanceID() => id;

        internal Object ShallowCopy()
        {
            var o = (Object)MemberwiseClone();
            o.id = ++nextId;
            return o;
        }

        public override string ToString() => isDestroyed ? "null" : name + " (" + GetType().FullName + ")";

        internal static bool Alive(Object o) => (object)o != null && !o.isDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = !Alive(a), bn = !Alive(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => Alive(o);

        public static void Destroy(Object obj, float t = 0f)
        {
            if (Alive(obj))
            {
                Core.destroyQueue.Add((obj, Time.now + t));
            }
        }

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub and every call goes straight to
        /// Core.DestroyNow, whereas Unity refuses to destroy an asset unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => Core.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null)
            {
                return;
            }
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.sceneHandle = Core.DdolScene;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Core.Clone(original, null, false, null);

        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var go in Core.objects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T g)
                {
                    list.Add(g);
                }
                foreach (var c in go.comps)
                {
                    if (c is T t)
                    {
                        list.Add(t);
                    }
                }
            }
            return list.ToArray();
        }
    }
}
