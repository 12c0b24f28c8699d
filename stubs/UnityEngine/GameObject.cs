// Stand-in for Unity's engine (UnityEngine): GameObject (components, activation, messages, find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal Transform tr;
        internal bool activeSelfValue = true, dying;
        internal int sceneHandle;

        /// <summary>
        /// Any integer is kept here, while Unity logs an error and rejects a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, while Unity throws when a tag that is not defined in the
        /// project's tag list is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool active, bool rect = false)
        {
            this.name = name;
            activeSelfValue = active;
            sceneHandle = Core.buildScene != 0 ? Core.buildScene : Core.activeScene;
            tr = rect ? new RectTransform() : new Transform();
            tr.go = this;
            comps.Add(tr);
            Core.objects.Add(this);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !isDestroyed && !dying && activeSelfValue && (tr.parent == null || tr.parent.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue != value && !isDestroyed)
            {
                activeSelfValue = value;
                Core.RefreshTree(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(tr is RectTransform))
                {
                    Core.MakeRect(this);
                    return tr;
                }
                return type.IsInstanceOfType(tr) ? tr : null;
            }
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: cannot add abstract or non-component type " + type.Name);
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var need in new[] { rc.m_Type0, rc.m_Type1 })
                {
                    if (need != null && !need.IsAbstract && GetComponent(need) == null)
                    {
                        AddComponent(need);
                    }
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Core.Attach(this, c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in comps)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in comps)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            Collect(list, false, true);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive, false);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool includeInactive, bool selfOnly)
        {
            if (!selfOnly && !includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (var c in comps)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            if (!selfOnly)
            {
                foreach (var ch in tr.children)
                {
                    ch.go.Collect(list, includeInactive, false);
                }
            }
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = tr; t != null; t = t.parent)
            {
                if (includeInactive || t.go.activeInHierarchy)
                {
                    var c = t.go.GetComponent<T>();
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return default(T);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool found = false;
            foreach (var c in comps.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.isDestroyed)
                {
                    found |= Core.CallByName(mb, methodName, value, true);
                }
            }
            if (!found && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public static GameObject Find(string name)
        {
            return Core.objects.Find(g => g.activeInHierarchy && g.name == name);
        }
    }
}
