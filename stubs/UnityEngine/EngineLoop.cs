// Stand-in for the Unity engine: the frame loop, and the Inspector's setting of fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Routine> routines = new List<Routine>();

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float resumeTime;
            /// <summary>The method an Invoke call waits to call; null for a coroutine.</summary>
            public string invoke;
        }

        /// <summary>Empties the scene and sets the clock back, for a new scene.</summary>
        public static void Clear()
        {
            objects.Clear();
            routines.Clear();
            Time.time = 0;
        }

        public static void Run(float seconds)
        {
            for (var frames = (int)MathF.Round(seconds / Time.deltaTime); frames > 0; frames--)
                Frame();
        }

        /// <summary>
        /// One frame: Start before a behaviour's first update, FixedUpdate, the physics step,
        /// Update, then the coroutines that are due; active objects only.
        /// </summary>
        public static void Frame()
        {
            Time.time += Time.deltaTime;
            Send("FixedUpdate");
            Physics.Step();
            Send("Update");
            foreach (var routine in routines.ToArray())
                if (routines.Contains(routine) && Time.time >= routine.resumeTime)
                    Step(routine);
        }

        internal static void Step(Routine routine)
        {
            routines.Remove(routine);
            if (!routine.body.MoveNext())
                return;
            // WaitForSeconds resumes after that time; null and WaitForEndOfFrame next frame.
            routine.resumeTime = Time.time + ((routine.body.Current as WaitForSeconds)?.seconds ?? Time.deltaTime / 2) - 0.001f;
            routines.Add(routine);
        }

        private static void Send(string message)
        {
            var behaviours = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Behaviour>());
            foreach (var behaviour in behaviours.Where(b => b.enabled).ToArray())
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }

                Call(behaviour, message);
            }
        }

        /// <summary>Calls a behaviour's message method, public or not, if it has one.</summary>
        internal static void Call(Behaviour behaviour, string method, params object[] args) =>
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(behaviour, args);
    }

    /// <summary>Sets and reads fields, serialized or private, as the Inspector shows them.</summary>
    public static class Inspector
    {
        public static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);

        public static T Get<T>(object target, string field) => (T)Field(target, field).GetValue(target);

        private static FieldInfo Field(object target, string name)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
                if (type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) is { } field)
                    return field;
            throw new MissingFieldException(target.GetType().Name, name);
        }
    }
}
