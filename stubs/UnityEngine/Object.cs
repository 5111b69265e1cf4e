// Stand-in for the Unity engine, not the engine itself: objects, components, their lifecycle and the
// engine's cloning, only as far as the game's code calls them. Positions follow parents by translation
// only. Engine.Frame is this stand-in's own frame step; Engine.Reset unloads the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Uses plain reference equality. Unity overloads == so that a destroyed object compares equal
    /// to null, which never happens with this stub.
    /// </summary>
    public class Object
    {
        public virtual string name { get; set; } = "";

        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            if (original is Component component)
            {
                var map = new Dictionary<object, object>();
                Engine.Clone(component.gameObject, parent, map);
                return (T)map[original];
            }
            // Anything but a component, a GameObject included, is copied shallowly here. The copy
            // shares its component list and transform, keeps its name without "(Clone)" and is
            // never added to the scene's object list. Unity instead clones a GameObject's whole
            // hierarchy.
            var clone = (Object)original.MemberwiseClone();
            clone.OnCloned();
            return (T)clone;
        }

        protected virtual void OnCloned()
        {
        }

        // Nothing here holds engine memory, so destroying only lets the object go.
        public static void Destroy(Object obj)
        {
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this, awoken = true };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Engine.Fill(component, 0);
            components.Add(component);
            if (activeInHierarchy)
            {
                Engine.Activate(component);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy)
            {
                Engine.Propagate(this, !was);
            }
        }
    }

    public class Component : Object
    {
        internal bool awoken;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled != value && gameObject.activeInHierarchy)
                {
                    isEnabled = value;
                    Engine.Send(this, value ? "OnEnable" : "OnDisable");
                }
                isEnabled = value;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localEulerAngles { get; set; }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 world = position;
                SetParent(value);
                position = world;
            }
        }

        public Vector3 forward
        {
            get
            {
                // Built from the local angles only, so a rotated parent does not turn it. Unity's
                // forward is in world space.
                float pitch = localEulerAngles.x * Mathf.Deg2Rad, yaw = localEulerAngles.y * Mathf.Deg2Rad;
                return new Vector3(Mathf.Sin(yaw) * Mathf.Cos(pitch), -Mathf.Sin(pitch), Mathf.Cos(yaw) * Mathf.Cos(pitch));
            }
        }

        internal void SetParent(Transform value)
        {
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
        }
    }

    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // One frame: moves Time.time on by the scaled step and runs Update on every enabled behaviour.
        public static void Frame(float deltaTime)
        {
            // Only Update is sent. Unlike Unity, no Start runs before a behaviour's first Update,
            // and no LateUpdate follows it.
            Time.time += deltaTime * Time.timeScale;
            foreach (var go in objects.ToArray())
            {
                foreach (var component in go.components.ToArray())
                {
                    if (go.activeInHierarchy && component is Behaviour behaviour && behaviour.enabled)
                    {
                        Send(component, "Update");
                    }
                }
            }
        }

        public static void Reset()
        {
            foreach (var go in objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    // Roots are only deactivated, which sends OnDisable. Unlike Unity's scene
                    // unload, no OnDestroy is sent to anything.
                    go.SetActive(false);
                }
            }
            objects.Clear();
            Time.time = 0f;
            Time.timeScale = 1f;
        }

        internal static void Send(Component component, string message)
        {
            var key = (component.GetType(), message);
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                for (Type type = component.GetType(); method == null && type != null; type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                }
                methods[key] = method;
            }
            method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal static void Activate(Component component)
        {
            if (!component.awoken)
            {
                component.awoken = true;
                Send(component, "Awake");
            }
            if (component is Behaviour behaviour && behaviour.enabled)
            {
                Send(component, "OnEnable");
            }
        }

        internal static void Propagate(GameObject go, bool active)
        {
            foreach (var component in go.components.ToArray())
            {
                if (active)
                {
                    Activate(component);
                }
                else if (component is Behaviour behaviour && behaviour.enabled)
                {
                    Send(component, "OnDisable");
                }
            }
            foreach (var child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Propagate(child.gameObject, active);
                }
            }
        }

        internal static GameObject Clone(GameObject original, Transform parent, Dictionary<object, object> map)
        {
            var pairs = new List<(Component, Component)>();
            GameObject clone = CloneTree(original, map, pairs);
            clone.name = original.name + "(Clone)";
            clone.transform.SetParent(parent);
            foreach (var (from, to) in pairs)
            {
                foreach (var field in Serialized(from.GetType()))
                {
                    field.SetValue(to, Copy(field.GetValue(from), map, field.GetValue(to)));
                }
            }
            if (clone.activeInHierarchy)
            {
                Propagate(clone, true);
            }
            return clone;
        }

        private static GameObject CloneTree(GameObject original, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var clone = new GameObject(original.name);
            clone.SetActive(original.activeSelf);
            map[original] = clone;
            map[original.transform] = clone.transform;
            clone.transform.localPosition = original.transform.localPosition;
            clone.transform.localEulerAngles = original.transform.localEulerAngles;
            foreach (var component in original.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(component.GetType());
                copy.gameObject = clone;
                clone.components.Add(copy);
                map[component] = copy;
                pairs.Add((component, copy));
            }
            foreach (var child in original.transform.children)
            {
                CloneTree(child.gameObject, map, pairs).transform.SetParent(clone.transform);
            }
            return clone;
        }

        // Serialized as the engine does: public or [SerializeField], not [NonSerialized], of a serializable type.
        private static IEnumerable<FieldInfo> Serialized(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type fieldType = field.FieldType;
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsNotSerialized && !field.IsInitOnly
                        && (typeof(Object).IsAssignableFrom(fieldType) || fieldType.IsSerializable && !typeof(Delegate).IsAssignableFrom(fieldType)))
                    {
                        yield return field;
                    }
                }
            }
        }

        private static bool IsPlain(object value) => value is string || value.GetType().IsPrimitive || value.GetType().IsEnum;

        // Null arrays, lists, strings and serializable classes are filled with empty ones.
        internal static void Fill(object target, int depth)
        {
            foreach (var field in Serialized(target.GetType()))
            {
                Type type = field.FieldType;
                object value = field.GetValue(target);
                if (value == null && !typeof(Object).IsAssignableFrom(type))
                {
                    value = type == typeof(string) ? "" : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type, true);
                    field.SetValue(target, value);
                }
                if (value != null && depth < 7 && !IsPlain(value) && !(value is Object) && !(value is IEnumerable))
                {
                    Fill(value, depth + 1);
                    field.SetValue(target, value);
                }
            }
        }

        private static object Copy(object value, Dictionary<object, object> map, object existing)
        {
            if (value == null || IsPlain(value))
            {
                return value;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out object clone) ? clone : obj;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Copy(array.GetValue(i), map, null), i);
                }
                return copy;
            }
            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Copy(item, map, null));
                }
                return copy;
            }
            object result = existing ?? RuntimeHelpers.GetUninitializedObject(value.GetType());
            foreach (var field in Serialized(value.GetType()))
            {
                field.SetValue(result, Copy(field.GetValue(value), map, field.GetValue(result)));
            }
            return result;
        }
    }
}
