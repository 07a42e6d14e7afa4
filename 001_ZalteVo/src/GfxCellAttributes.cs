/*
 * Keeps a cell's attributes in a map keyed by arbitrary objects and reports changes through the
 * Changed event. Define and Reset read the effective value before and after changing the map, and
 * raise Changed only when the two differ. The comparison is by reference because both sides are
 * typed object, so storing a newly boxed value type counts as a change even when it is equal in
 * value. Clone copies each entry into a fresh instance through Define, cloning ICloneable values
 * and sharing the rest.
 */
using System;
using System.Collections.Generic;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
    public sealed class GfxCellAttributes : ICloneable
    {
        #region Public Constructors

        public GfxCellAttributes()
        {
            _attrs = new _3S.CoDeSys.Utilities.LDictionary<object, object>();
        }

        #endregion Public Constructors

        #region Public Events

        /// <summary>
        /// Add goes through WeakMulticastDelegate.CombineUnique and remove through
        /// WeakMulticastDelegate.Remove; RaiseChanged invokes whatever is left.
        /// </summary>
        public event GfxCellAttributesEventHandler Changed
        {
            add
            {
                this._ehChanged = WeakMulticastDelegate.CombineUnique(this._ehChanged, value);
            }
            remove
            {
                this._ehChanged = WeakMulticastDelegate.Remove(this._ehChanged, value);
            }
        }
        #endregion Public Events

        #region Public Methods

        /// <returns>
        /// An object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            GfxCellAttributes a = new GfxCellAttributes();
            // The new instance has no subscribers yet, so the Define calls below notify no one.
            foreach (KeyValuePair<object, object> c in _attrs)
            {
                if (c.Value is ICloneable)
                {
                    a.Define(c.Key, ((ICloneable)c.Value).Clone());

                }
                else
                {
                    a.Define(c.Key, c.Value);
                }
            }

            return a;
        }

        public void Define(object attribute, object value)
        {
            // An undefined key reads as null, so defining a missing key as null raises nothing.
            object r = this[attribute];

            this._attrs[attribute] = value;

            object a = this[attribute];

            if (r != a)
            {
                this.RaiseChanged(new GfxCellAttributesEventArgs(this, attribute, r, a));
            }
        }

        public void Reset(object attribute)
        {
            object r = this[attribute];

            // After removal the lookup yields null, so Changed fires only when the key held a
            // non-null value.
            _attrs.Remove(attribute);

            object a = this[attribute];

            if (r != a)
            {
                this.RaiseChanged(new GfxCellAttributesEventArgs(this, attribute, r, a));
            }
        }
        #endregion Public Methods

        #region Public Properties

        public object this[object attribute]
        {
            get
            {
                return this[attribute, null];
            }
        }

        /// <summary>
        /// Returns defaultValue only for missing keys; a key stored with a null value still returns
        /// null.
        /// </summary>
        public object this[object attribute, object defaultValue]
        {
            get
            {
                if (_attrs.ContainsKey(attribute))
                {
                    return _attrs[attribute];
                }
                else
                {
                    return defaultValue;
                }
            }
        }
        #endregion Public Properties

        #region Private Functions

        /// <summary>
        /// Forwards the other instance's args unchanged, so their Attrs still names that other
        /// instance.
        /// </summary>
        private void OnBaseAttrsChanged(object sender, GfxCellAttributesEventArgs e)
        {
            this.RaiseChanged(e);
        }

        private void RaiseChanged(GfxCellAttributesEventArgs e)
        {
            if (_ehChanged != null)
            {
                // Handlers receive the usual sender and args pair as an argument array.
                object[] a = { this, e };
                _ehChanged.Invoke(a);
            }
        }
        #endregion Private Functions

        #region Private Fields

        LDictionary<object, object> _attrs;

        WeakMulticastDelegate _ehChanged;
        #endregion Private Fields
    }
}
