// Plain stand-in for Unity's events, not Unity itself: an event calls its listeners.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T>(T arg);

    public class UnityEvent<T>
    {
        private readonly List<UnityAction<T>> listeners = new List<UnityAction<T>>();

        public void AddListener(UnityAction<T> call)
        {
            lock (listeners)
            {
                listeners.Add(call);
            }
        }

        public void Invoke(T arg)
        {
            UnityAction<T>[] calls;
            lock (listeners)
            {
                calls = listeners.ToArray();
            }
            foreach (UnityAction<T> call in calls)
            {
                call(arg);
            }
        }
    }
}

// The scripts name Unity's UI namespace and use nothing in it.
namespace UnityEngine.UI
{
}
