// Plain stand-in for the Unity player, not Unity's API: holds the scene and runs its frames.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs a frame as the Unity player does: Awake once on each new behaviour, then Start once,
    /// then Update on all, then each coroutine to its next yield.
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<IEnumerator> Coroutines = new List<IEnumerator>();
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>
        /// An object kept out of the scene, as a prefab: Find doesn't see it and its scripts don't
        /// run. Instantiate puts a copy of it in the scene.
        /// </summary>
        public static GameObject Prefab(string name)
        {
            return new GameObject(name, false);
        }

        public static void Frame()
        {
            float now = (float)Clock.Elapsed.TotalSeconds;
            Time.deltaTime = now - Time.time;
            Time.time = now;
            List<MonoBehaviour> fresh;
            while ((fresh = Behaviours().Where(b => !b.started).ToList()).Count > 0)
            {
                foreach (MonoBehaviour behaviour in fresh.Where(b => !b.awoken))
                {
                    behaviour.awoken = true;
                    Call(behaviour, "Awake");
                }
                foreach (MonoBehaviour behaviour in fresh)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in Behaviours())
            {
                Call(behaviour, "Update");
            }
            foreach (IEnumerator routine in Coroutines.ToList())
            {
                if (!routine.MoveNext())
                {
                    Coroutines.Remove(routine);
                }
            }
        }

        /// <summary>
        /// Empties the scene.
        /// </summary>
        public static void Clear()
        {
            Objects.Clear();
            Coroutines.Clear();
        }

        private static List<MonoBehaviour> Behaviours()
        {
            return Objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        private static void Call(MonoBehaviour behaviour, string method)
        {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
            if (info != null)
            {
                try
                {
                    info.Invoke(behaviour, null);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }
}
