// Stand-in for the Unity engine's object model (Object, GameObject, Component, MonoBehaviour,
// Transform): only what src/ and example/ call, run by the text player in Player.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] public string name;
        [NonSerialized] internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && this == null;
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only GameObjects can be copied here: the cast throws for any other Object, where
            // Unity's Instantiate also clones a component along with its object.
            var copy = Copy((GameObject)(object)original, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance));
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent);
            UnityPlayer.Awaken(copy);
            return (T)(object)copy;
        }

        /// <summary>
        /// position and rotation are ignored, while Unity places the copy at them.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => Instantiate(original, parent);

        // Copies a hierarchy with its components' serialized fields; references inside the copied
        // hierarchy point at the copies, and each copy gets events of its own.
        static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false) { activeSelf = source.activeSelf, tag = source.tag };
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components.Skip(1))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = go;
                go.components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in source.transform.children)
                Copy(child.gameObject, map).transform.SetParent(go.transform);
            for (int i = 0; i < source.components.Count; i++)
                for (var t = source.components[i].GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsDefined(typeof(NonSerializedAttribute), false))
                        {
                            object v = f.GetValue(source.components[i]);
                            if (v is Object o && map.TryGetValue(o, out var mapped)) v = mapped;
                            else if (v is Events.UnityEventBase e) v = e.Clone();
                            f.SetValue(go.components[i], v);
                        }
            return go;
        }

        public static void Destroy(Object obj) => UnityPlayer.toDestroy.Add(obj);

        /// <summary>
        /// Only a GameObject is accepted; Unity also takes a component and keeps its object.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).keep = true;
    }

    public class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool keep, prefab;
        public bool activeSelf { get; internal set; } = true;
        /// <summary>
        /// Any string is accepted as a tag, while Unity throws when setting a tag not defined in
        /// its tag list.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool root)
        {
            this.name = name;
            components.Add(new RectTransform { gameObject = this });
            if (root) UnityPlayer.roots.Add(this);
        }

        public Transform transform => (Transform)components[0];

        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value) UnityPlayer.Awaken(this);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            components.Add(c);
            UnityPlayer.Awaken(this);
            return c;
        }

        /// <summary>
        /// Matches whole names only, where Unity's GameObject.Find also takes a path with slashes.
        /// </summary>
        public static GameObject Find(string name) => UnityPlayer.SceneObjects().FirstOrDefault(g => g.name == name);

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => UnityPlayer.SceneObjects().FirstOrDefault(g => g.tag == tag);
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject gameObjectField;
        public GameObject gameObject { get => gameObjectField; internal set { gameObjectField = value; name = value.name; } }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal int frame;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { routine = routine, owner = this };
            if (UnityPlayer.Step(c)) UnityPlayer.coroutines.Add(c);
            return c;
        }

        public void StopAllCoroutines() => UnityPlayer.coroutines.RemoveAll(c => c.owner == this);
    }

    public class Transform : Component
    {
        [NonSerialized] internal Transform parentField;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;

        /// <summary>
        /// parent is read-only here and only SetParent moves an object, while Unity's parent also
        /// has a setter.
        /// </summary>
        public Transform parent => parentField;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform FindChild(string n) => children.FirstOrDefault(c => c.gameObject.name == n);

        public void SetParent(Transform p)
        {
            if (parentField is null) UnityPlayer.roots.Remove(gameObject); else parentField.children.Remove(this);
            parentField = p;
            if (p is null) UnityPlayer.roots.Add(gameObject); else p.children.Add(this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(parentField.children.Count - 1);

        public void SetSiblingIndex(int index)
        {
            parentField.children.Remove(this);
            parentField.children.Insert(index, this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }
}
