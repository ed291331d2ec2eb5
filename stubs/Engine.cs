// Stand-in for the Unity engine's object model and player loop: objects, GameObjects, components,
// the transform hierarchy, Instantiate and Destroy, and Engine, the host's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static List<Object> all = new List<Object>();
        internal bool                destroyed;

        public Object()
        {
            all.Add(this);
        }

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object o) => Engine.doomed.Add(o);
        /// <summary>
        /// In Unity this keeps the object through a scene load; this stub has no scenes and does
        /// nothing.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }
        public static GameObject Instantiate(GameObject original, Transform parent = null) => Engine.Copy(original, parent);

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return all.OfType<T>().Where(c => c.gameObject.activeInHierarchy).ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity also sends Awake and OnEnable to a new ScriptableObject; this stub only runs the
        /// constructor.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.all.OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        public string             name;
        public int                layer;
        public Transform          transform;
        internal bool             activeSelf = true;
        internal List<Component>  components = new List<Component>();

        public GameObject(string name = "", params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
        }

        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy)
            {
                Engine.Toggle(this, value ? "OnEnable" : "OnDisable");
            }
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            Attach(c);
            (c as MonoBehaviour)?.Send("OnValidate");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
            {
                return default;
            }

            var found = GetComponent<T>();
            return found != null ? found : transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform  transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Unity's enabled is a property whose change sends OnEnable or OnDisable; here it is a
        /// plain field, read only when picking which behaviours get messages.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal int stage;

        internal void Send(string message, params object[] args)
        {
            var method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
            {
                Engine.Guard(() => method.Invoke(this, args));
            }
        }
    }

    public enum Space
    {
        Self
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3              localPosition;
        public Quaternion           localRotation = Quaternion.identity;
        public Vector3              localScale = Vector3.one;
        internal List<Transform>    children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 position
        {
            get => parent ? parent.TransformPoint(localPosition) : localPosition;
            set => localPosition = parent ? parent.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parent ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
        }

        public Vector3 lossyScale => parent ? Vector3.Scale(parent.lossyScale, localScale) : localScale;
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 localEulerAngles => localRotation.eulerAngles;
        public Vector3 up => rotation * Vector3.up;
        public int childCount => children.Count;

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform newParent)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            Attach(newParent);
            position = pos;
            rotation = rot;
            localScale = newParent ? Vector3.Scale(scale, Vector3.Inverse(newParent.lossyScale)) : scale;
        }

        internal void Attach(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public void LookAt(Transform target, Vector3 worldUp)
        {
            Vector3 forward = target.position - position;
            if (forward.magnitude > 1e-5f)
            {
                rotation = Quaternion.LookRotation(forward, worldUp);
            }
        }

        public void Rotate(float x, float y, float z, Space relativeTo) => localRotation = localRotation * Quaternion.Euler(x, y, z);
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p) => Vector3.Scale(Quaternion.Inverse(rotation) * (p - position), Vector3.Inverse(lossyScale));
    }

    public class RectTransform : Transform
    {
    }

    public static class Engine
    {
        internal static List<Object> doomed = new List<Object>();

        public static void RunFrame(float seconds)
        {
            Time.unscaledDeltaTime = seconds;
            Time.deltaTime = seconds * Time.timeScale;
            Wake(Live(0));
            foreach (var b in Live(1))
            {
                b.stage = 2;
                b.Send("Start");
            }
            foreach (var b in Live(2))
            {
                b.Send("Update");
            }
            Timer.Tick();
            DG.Tweening.Tween.Tick();
            foreach (var b in Live(2))
            {
                b.Send("LateUpdate");
            }
            Input.touches = new Touch[0];
            Input.keysDown.Clear();
            foreach (var o in doomed.ToList())
            {
                Remove(o);
            }
            doomed.Clear();
        }

        public static void Pause(bool paused)
        {
            foreach (var b in Live(2))
            {
                b.Send("OnApplicationPause", paused);
            }
        }

        public static void Clear()
        {
            Object.all.ForEach(o => o.destroyed = true);
            Object.all.Clear();
            doomed.Clear();
            Timer.timers.Clear();
            DG.Tweening.Tween.running.Clear();
            Input.touches = new Touch[0];
            Input.keysDown.Clear();
            PlayerPrefs.values.Clear();
            Time.timeScale = 1;
        }

        // The inspector: sets serialized fields by name, then OnValidate runs as in the editor.
        public static void Set(Component c, params object[] namesAndValues)
        {
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                c.GetType().GetField((string)namesAndValues[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .SetValue(c, namesAndValues[i + 1]);
            }
            (c as MonoBehaviour)?.Send("OnValidate");
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError((e as TargetInvocationException)?.InnerException ?? e);
            }
        }

        private static List<MonoBehaviour> Live(int stage)
        {
            return Object.all.OfType<MonoBehaviour>().Where(b => b.stage == stage && b.enabled && b.gameObject.activeInHierarchy).ToList();
        }

        private static void Wake(IEnumerable<MonoBehaviour> behaviours)
        {
            foreach (var b in behaviours)
            {
                b.stage = 1;
                b.Send("Awake");
                b.Send("OnEnable");
            }
        }

        // A woken behaviour hears its object's hierarchy being switched on or off, as in Unity.
        internal static void Toggle(GameObject go, string message)
        {
            go.components.OfType<MonoBehaviour>().Where(b => b.stage > 0 && b.enabled).ToList().ForEach(b => b.Send(message));
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeSelf)
                {
                    Toggle(child.gameObject, message);
                }
            }
        }

        private static void Remove(Object o)
        {
            if (!o)
            {
                return;
            }

            o.destroyed = true;
            Object.all.Remove(o);
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform)
                {
                    Remove(child.gameObject);
                }
                go.components.ToList().ForEach(Remove);
                go.transform.Attach(null);
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
            }
        }

        internal static GameObject Copy(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var copy = Clone(original, parent, map);
            copy.name += "(Clone)";
            // Unity's clone keeps the original's active state, so an inactive template gives an
            // inactive copy; this stub always switches the copy's root on.
            copy.activeSelf = true;
            // Unity copies only serialized fields. This loop copies every instance field from the
            // component's class down to Component, private ones included, and points references
            // into the copied hierarchy at their copies.
            foreach (var (from, to) in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        f.SetValue(to, Map(f.GetValue(from), map));
                    }
                }
            }
            var behaviours = map.Values.OfType<MonoBehaviour>().ToList();
            behaviours.ForEach(b => b.stage = 0);
            Wake(behaviours.Where(b => b.enabled && b.gameObject.activeInHierarchy));
            return copy;
        }

        private static GameObject Clone(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, original.transform.GetType()) { layer = original.layer, activeSelf = original.activeSelf };
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.Attach(parent);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (var c in original.components.Skip(1))
            {
                var n = (Component)Activator.CreateInstance(c.GetType());
                copy.Attach(n);
                map[c] = n;
            }
            foreach (Transform child in original.transform)
            {
                Clone(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        private static object Map(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out var copy))
            {
                return copy;
            }
            if (value is Array array)
            {
                array = (Array)array.Clone();
                for (int i = 0; i < array.Length; i++)
                {
                    array.SetValue(Map(array.GetValue(i), map), i);
                }
                return array;
            }
            return value;
        }
    }
}
