// Stand-in for the Unity engine, not the engine itself: time, logging, attributes, events, animation,
// materials, renderers and sphere raycasts, only as far as the game's code calls them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        /// <summary>
        /// The context object is ignored here and the message goes to standard output with an Error
        /// prefix; Unity's Debug.LogError writes to its console and uses the context to highlight
        /// that object in the editor.
        /// </summary>
        public static void LogError(object message, Object context = null) => Console.WriteLine("Error: " + message);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly List<KeyValuePair<AnimationClip, AnimationClip>> overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();

        /// <summary>
        /// Gives only the pairs applied so far, while Unity's GetOverrides lists every clip of the
        /// controller, with null where no override is set.
        /// </summary>
        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> result)
        {
            result.Clear();
            result.AddRange(overrides);
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> values)
        {
            foreach (var value in values)
            {
                overrides.RemoveAll(o => o.Key == value.Key);
                overrides.Add(value);
            }
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.GetValueOrDefault(name);
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.GetValueOrDefault(name);
        /// <summary>
        /// A trigger is kept as a bool that stays true until something sets it otherwise, while
        /// Unity keeps triggers as their own parameter type and resets one when a transition
        /// consumes it.
        /// </summary>
        public void SetTrigger(string name) => bools[name] = true;
    }

    public class Material : Object
    {
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.GetValueOrDefault(name);

        public void Lerp(Material start, Material end, float t)
        {
            foreach (string key in start.colors.Keys.Union(end.colors.Keys))
            {
                colors[key] = Color.Lerp(start.GetColor(key), end.GetColor(key), t);
            }
        }

        protected override void OnCloned() => colors = new Dictionary<string, Color>(colors);
    }

    public class MeshRenderer : Component
    {
        private Material current;
        private bool ownCopy;

        // Reading gives the renderer its own copy of the material, made once, as the engine does.
        public Material material
        {
            get
            {
                if (!ownCopy && current != null)
                {
                    current = Instantiate(current);
                    ownCopy = true;
                }
                return current;
            }
            set
            {
                current = value;
                ownCopy = false;
            }
        }
    }

    public class SphereCollider : Component
    {
        public float radius = 0.5f;
    }

    public struct RaycastHit
    {
        public SphereCollider collider;
        public float distance;
    }

    public static class Physics
    {
        // The nearest sphere on the ray within maxDistance; spheres the ray starts inside are not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            foreach (var go in Engine.objects)
            {
                foreach (var sphere in go.activeInHierarchy ? go.GetComponents<SphereCollider>() : Array.Empty<SphereCollider>())
                {
                    Vector3 offset = origin - sphere.transform.position;
                    float b = Vector3.Dot(offset, dir), c = offset.sqrMagnitude - sphere.radius * sphere.radius;
                    float distance = -b - Mathf.Sqrt(b * b - c);
                    if (c > 0f && b * b >= c && distance >= 0f && distance <= maxDistance && (hitInfo.collider == null || distance < hitInfo.distance))
                    {
                        hitInfo = new RaycastHit { collider = sphere, distance = distance };
                    }
                }
            }
            return hitInfo.collider != null;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private UnityAction listeners;

        public void AddListener(UnityAction call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }

    // No caller adds a listener to these, so invoking one reaches nobody.
    [Serializable]
    public class UnityEvent<T0>
    {
        public void Invoke(T0 arg0)
        {
        }
    }
}
