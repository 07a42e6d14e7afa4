// Stand-in for the outside controls library's CollectionWithEvents: a CollectionBase that tells
// its listeners when it is cleared and when an item is inserted or removed.
using System.Collections;

namespace _3S.CoDeSys.ControlsContrib.Collections
{
    public delegate void CollectionClear();

    public delegate void CollectionChange(int index, object value);

    public abstract class CollectionWithEvents : CollectionBase
    {
        public event CollectionClear Clearing;
        public event CollectionChange Inserted;
        public event CollectionChange Removed;

        protected override void OnClear()
        {
            Clearing?.Invoke();
            base.OnClear();
        }

        protected override void OnInsertComplete(int index, object value)
        {
            base.OnInsertComplete(index, value);
            Inserted?.Invoke(index, value);
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            base.OnRemoveComplete(index, value);
            Removed?.Invoke(index, value);
        }

        protected override void OnSetComplete(int index, object oldValue, object newValue)
        {
            base.OnSetComplete(index, oldValue, newValue);
            Removed?.Invoke(index, oldValue);
            Inserted?.Invoke(index, newValue);
        }
    }
}
