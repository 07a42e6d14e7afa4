// Stand-in for the outside utilities library's WeakMulticastDelegate: a multicast list of
// delegates that holds their targets weakly and calls only those still alive.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace _3S.CoDeSys.Utilities
{
    public sealed class WeakMulticastDelegate
    {
        private sealed class Entry
        {
            internal WeakReference Target;
            internal MethodInfo Method;
        }

        private readonly Entry[] _entries;

        private WeakMulticastDelegate(Entry[] entries)
        {
            _entries = entries;
        }

        /// <summary>Returns a new list holding the handlers of both, each handler at most once.</summary>
        public static WeakMulticastDelegate CombineUnique(WeakMulticastDelegate wmd, Delegate d)
        {
            if (d == null)
                return wmd;
            var list = new List<Entry>(wmd != null ? wmd._entries : new Entry[0]);
            foreach (Delegate single in d.GetInvocationList())
            {
                if (IndexOf(list, single) < 0)
                    list.Add(new Entry { Target = single.Target != null ? new WeakReference(single.Target) : null, Method = single.Method });
            }
            return new WeakMulticastDelegate(list.ToArray());
        }

        /// <summary>Returns a new list without the handlers of the delegate, or null when none is left.</summary>
        public static WeakMulticastDelegate Remove(WeakMulticastDelegate wmd, Delegate d)
        {
            if (wmd == null || d == null)
                return wmd;
            var list = new List<Entry>(wmd._entries);
            foreach (Delegate single in d.GetInvocationList())
            {
                int index = IndexOf(list, single);
                if (index >= 0)
                    list.RemoveAt(index);
            }
            list.RemoveAll(e => e.Target != null && !e.Target.IsAlive);
            return list.Count > 0 ? new WeakMulticastDelegate(list.ToArray()) : null;
        }

        /// <summary>Calls every handler whose target is still alive, in the order they were added.</summary>
        public void Invoke(params object[] args)
        {
            foreach (Entry entry in _entries)
            {
                object target = null;
                if (entry.Target != null && (target = entry.Target.Target) == null)
                    continue;
                try
                {
                    entry.Method.Invoke(target, args);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        private static int IndexOf(List<Entry> list, Delegate d)
        {
            return list.FindIndex(e => e.Method == d.Method && (e.Target == null ? d.Target == null : ReferenceEquals(e.Target.Target, d.Target)));
        }
    }
}
