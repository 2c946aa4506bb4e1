// Stand-in for the Unity engine: objects, components and the scripting members called.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Only null converts to false here; Unity also gives false for a destroyed object.
        /// </summary>
        public static implicit operator bool(Object obj) => obj is not null;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            EngineLoop.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            EngineLoop.objects.FirstOrDefault(o => o.activeInHierarchy && o.CompareTag(tag));

        public bool CompareTag(string tag) => this.tag == tag;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            var found = GetComponent<T>();
            return found != null || !transform.parent ? found : transform.parent.gameObject.GetComponentInParent<T>();
        }

        /// <summary>Adds the components that RequireComponent names first.</summary>
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        private Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(required.type.IsInstanceOfType))
                    AddComponent(required.type);
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy && component is Behaviour behaviour)
                EngineLoop.Call(behaviour, "OnEnable");
            return component;
        }

        /// <summary>Deactivating stops the coroutines, not the Invoke calls, of what it hides.</summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value)
                return;
            activeSelf = value;
            // This stub sends no OnDisable, which Unity calls on each enabled behaviour that
            // deactivation hides.
            if (!value)
                EngineLoop.routines.RemoveAll(r => r.invoke == null && !r.owner.gameObject.activeInHierarchy);
            else if (activeInHierarchy)
                foreach (var behaviour in components.OfType<Behaviour>().Where(b => b.enabled).ToArray())
                    EngineLoop.Call(behaviour, "OnEnable");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        internal bool started;
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Console.WriteLine(message);

        /// <summary>Runs the routine at once up to its first yield.</summary>
        public void StartCoroutine(IEnumerator routine) =>
            EngineLoop.Step(new EngineLoop.Routine { owner = this, body = routine });

        public void StopCoroutine(IEnumerator routine) => EngineLoop.routines.RemoveAll(r => r.body == routine);

        /// <summary>Stops the routines started by that name: nothing here starts one so.</summary>
        public void StopCoroutine(string methodName)
        {
        }

        public void StopAllCoroutines() => EngineLoop.routines.RemoveAll(r => r.owner == this);
        public void Invoke(string methodName, float time) =>
            EngineLoop.Step(new EngineLoop.Routine { owner = this, body = InvokeAfter(methodName, time), invoke = methodName });

        public void CancelInvoke(string methodName) => EngineLoop.routines.RemoveAll(r => r.owner == this && r.invoke == methodName);

        private IEnumerator InvokeAfter(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            EngineLoop.Call(this, methodName);
        }
    }

    /// <summary>A child follows its parent's position and rotation.</summary>
    public class Transform : Component
    {
        /// <summary>
        /// A plain field: assigning it keeps localPosition, unlike Unity's parent setter, which
        /// keeps the world position.
        /// </summary>
        public Transform parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            // There is no scale here, while Unity also applies the parent's scale to the local
            // offset.
            get => parent ? parent.position + parent.rotation * localPosition : localPosition;
            set => localPosition = parent ? Quaternion.Inverse(parent.rotation) * (value - parent.position) : value;
        }

        public Quaternion rotation
        {
            get => parent ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 eulerAngles
        {
            set => rotation = Quaternion.Euler(value);
        }
    }

    /// <summary>Keeps its parameters (triggers and bools as 1 or 0) and layer weights.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        private readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        /// <summary>
        /// Triggers stay at 1 in this stub; Unity resets a trigger once a transition consumes it.
        /// </summary>
        public void SetTrigger(string name) => parameters[name] = 1;
        public void SetBool(string name, bool value) => parameters[name] = value ? 1 : 0;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) =>
            parameters[name] = Mathf.Lerp(GetFloat(name), value, deltaTime / dampTime);
        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;
        public bool GetBool(string name) => GetFloat(name) != 0;
        public int GetInteger(string name) => (int)GetFloat(name);
        public float GetFloat(string name) => parameters.GetValueOrDefault(name);
        public float GetLayerWeight(int layerIndex) => layerWeights.GetValueOrDefault(layerIndex);
    }

    public class AudioSource : Behaviour
    {
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForEndOfFrame
    {
    }

    public static class Time
    {
        /// <summary>
        /// Each frame adds a constant 0.02 s, so 50 frames make one second; Unity's deltaTime
        /// varies from frame to frame.
        /// </summary>
        public const float deltaTime = 0.02f;
        public static float time { get; internal set; }
    }

    /// <summary>Writes to the console; DrawLine draws nothing, as there is no renderer.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0)
        {
        }
    }

    /// <summary>A fixed seed, so that runs repeat.</summary>
    public static class Random
    {
        private static readonly System.Random random = new System.Random(1);

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 point;
                do
                    point = new Vector3(random.NextSingle(), random.NextSingle(), random.NextSingle()) * 2 - new Vector3(1, 1, 1);
                while (point.sqrMagnitude > 1);
                return point;
            }
        }
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
        public static float Sqrt(float f) => MathF.Sqrt(f);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type) => this.type = type;
    }

    public class SerializeField : Attribute
    {
    }

    public class HideInInspector : Attribute
    {
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }
}
