// Stand-ins for the outside utilities library's collections: the list, dictionary and set that
// its callers use as they use the framework's own.
using System.Collections.Generic;

namespace _3S.CoDeSys.Utilities
{
    public class LList<T> : List<T>
    {
        public LList() { }
        public LList(int capacity) : base(capacity) { }
    }

    public class LDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public LDictionary() { }
        public LDictionary(int capacity) : base(capacity) { }
    }

    public class LHashSet<T> : HashSet<T>
    {
        public LHashSet() { }
    }
}
