// Stand-in for Unity: the frame loop a host drives, calling the scripts' messages as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static int frameCount { get; private set; }

        /// <summary>Forgets every object, as loading a new scene would.</summary>
        public static void Clear()
        {
            objects.Clear();
        }

        /// <summary>
        /// One frame of Time.deltaTime: Start once on behaviours not yet started, then Update, the
        /// coroutine steps and LateUpdate, on active behaviours only.
        /// </summary>
        public static void RunFrame()
        {
            frameCount++;
            Time.realtimeSinceStartup += Time.deltaTime;

            for (int i = 0; i < objects.Count; i++)
                foreach (MonoBehaviour b in Behaviours(objects[i]))
                    if (!b.started)
                    {
                        b.started = true;
                        Send(b, "Start");
                    }

            foreach (MonoBehaviour b in Started()) Send(b, "Update");

            foreach (MonoBehaviour b in Started())
                foreach (var routine in b.coroutines.ToArray())
                    if (routine.Value < frameCount && b.gameObject.activeSelf && !Step(routine.Key))
                        b.coroutines.Remove(routine);

            foreach (MonoBehaviour b in Started()) Send(b, "LateUpdate");
        }

        internal static void Awake(Component c)
        {
            if (c is MonoBehaviour b && !b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
        }

        /// <summary>Advances a coroutine; false when it has ended or thrown.</summary>
        internal static bool Step(IEnumerator routine)
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception e)
            {
                Report(e);
                return false;
            }
        }

        static List<MonoBehaviour> Started()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject o in objects.ToArray())
                foreach (MonoBehaviour b in Behaviours(o))
                    if (b.started) list.Add(b);
            return list;
        }

        static List<MonoBehaviour> Behaviours(GameObject o)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            if (!o.activeSelf) return list;
            foreach (Component c in o.components)
                if (c is MonoBehaviour b) list.Add(b);
            return list;
        }

        /// <summary>
        /// Calls the named message, private ones too, if the script has it. An exception it throws
        /// is printed and the frame goes on.
        /// </summary>
        static void Send(MonoBehaviour b, string message)
        {
            if (!b.gameObject.activeSelf) return;
            MethodInfo method = Find(b.GetType(), message);
            if (method == null) return;
            try
            {
                method.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        static MethodInfo Find(Type type, string message)
        {
            if (messages.TryGetValue((type, message), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            messages[(type, message)] = found;
            return found;
        }

        static void Report(Exception e)
        {
            Debug.Log(e.GetType().Name + ": " + e.Message);
        }
    }

    public static class Time
    {
        public static float deltaTime { get { return 1f / 60f; } }
        public static float realtimeSinceStartup { get; internal set; }
    }

    public static class Input
    {
        /// <summary>Set by the host as its pointer moves; y grows upward.</summary>
        public static Vector3 mousePosition { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Random
    {
        static readonly System.Random source = new System.Random();

        /// <summary>The upper bound is excluded.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return source.Next(minInclusive, maxExclusive);
        }
    }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
}
