// Stand-in for the Unity engine (UnityEngine), which no registry serves: a plain simulated engine with the
// members that the plug-in, the example and the tests call. Engine runs it on a simulated clock with a fixed
// frame step: Awake when a component is added, Start before its first frame, coroutines that wait for null
// (next frame) or WaitForSeconds, a level unload and a quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Passing a Component flags only that component, so its GameObject is still destroyed by
    /// UnloadLevel, unlike Unity, which keeps the component's GameObject.
    /// </summary>
    public class Object
    {
        internal bool keepOnLoad;

        public static void DontDestroyOnLoad(Object target) => target.keepOnLoad = true;
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public string name;
        public Transform transform = new Transform();

        public GameObject(string name)
        {
            this.name = name;
            live.Add(this);
        }

        public static GameObject Find(string name) => live.Find(o => o.name == name);

        /// <summary>
        /// Only Awake is sent here; Unity also sends OnEnable right after Awake.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            component.Call("Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Only OnDisable is sent; Unity also sends OnDestroy.
        /// </summary>
        internal void Destroy()
        {
            live.Remove(this);
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>())
            {
                behaviour.Call("OnDisable");
                behaviour.coroutines.Clear();
            }
        }
    }

    public class Component : Object
    {
        internal GameObject gameObject;

        internal void Call(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { routine = routine };
            coroutines.Add(coroutine);
            coroutine.Resume();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.done = true;
            coroutines.Remove(routine);
        }
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal long resumeAt;
        internal bool done;

        /// <summary>
        /// A yielded Coroutine or nested IEnumerator only waits one frame here, where Unity waits
        /// until it finishes.
        /// </summary>
        internal void Resume()
        {
            if (!routine.MoveNext())
                done = true;
            else if (routine.Current is WaitForSeconds wait)
                resumeAt = Engine.now + (long)Math.Ceiling(wait.seconds * 1000);
            else
                resumeAt = Engine.now + 1;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Transform
    {
        public Vector3 position;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
    }

    public static class Random
    {
        private static readonly System.Random source = new System.Random();

        public static float value => (float)source.NextDouble();

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 s, where Unity gives each frame's measured time.
        /// </summary>
        public static float deltaTime => Engine.FrameMilliseconds / 1000f;
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Print(message);

        public static void LogWarning(object message) => Engine.Print("Warning: " + message);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
    }

    /// <summary>
    /// The engine's main loop on a simulated clock, counted in milliseconds.
    /// </summary>
    public static class Engine
    {
        internal const int FrameMilliseconds = 20;
        internal static long now;

        internal static void Print(object message) => Console.WriteLine($"[{now / 1000.0,7:0.00}] {message}");

        /// <summary>
        /// No Update is ever sent, only Start and coroutine steps; Unity sends Update every frame.
        /// </summary>
        public static void Run(float seconds)
        {
            for (long end = now + (long)(seconds * 1000); now < end; )
            {
                now += FrameMilliseconds;
                MonoBehaviour[] behaviours = GameObject.live.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();
                foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
                foreach (MonoBehaviour behaviour in behaviours)
                {
                    foreach (Coroutine coroutine in behaviour.coroutines.ToArray())
                        if (!coroutine.done && now >= coroutine.resumeAt)
                            coroutine.Resume();
                    behaviour.coroutines.RemoveAll(c => c.done);
                }
            }
        }

        /// <summary>
        /// Destroys every object that was not passed to DontDestroyOnLoad.
        /// </summary>
        public static void UnloadLevel()
        {
            foreach (GameObject gameObject in GameObject.live.Where(o => !o.keepOnLoad).ToArray())
                gameObject.Destroy();
        }

        /// <summary>
        /// Destroys the rest and sets the clock back, as a new start of the game would find it.
        /// </summary>
        public static void Quit()
        {
            foreach (GameObject gameObject in GameObject.live.ToArray())
                gameObject.Destroy();
            now = 0;
        }
    }
}
