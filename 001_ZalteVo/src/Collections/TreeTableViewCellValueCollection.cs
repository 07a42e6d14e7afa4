/*
 * Holds one value per column and raises Changed with EventArgs.Empty after each clear, insert,
 * remove or replace through List, and when Placeholder actually changes.
 */
using System;
using System.Collections;

namespace ZalteVo.Collections
{
	public class TreeTableViewCellValueCollection : System.Collections.CollectionBase
	{
		#region Fields
		
		private bool _placeholder;
		
		#endregion

		#region Events
		
		public event EventHandler Changed;

		#endregion

		#region Indexer

		public object this[int nModelColumnIndex]
		{
			get
			{
				return List[nModelColumnIndex];
			}

			set
			{
				List[nModelColumnIndex] = value;
			}
		}

		#endregion

		#region Methods

		public int Add(object value)
		{
			return List.Add(value);
		}

		/// <summary>
		/// Raises Changed only when a handler is attached, with this collection as the sender.
		/// </summary>
		protected virtual void OnChanged()
		{
			if (Changed != null)
			{
				Changed(this, EventArgs.Empty);
			}
		}

		#endregion

		#region Properties
		
		public bool Placeholder
		{
			get
			{
				return _placeholder;
			}

			// Setting the current value again raises no Changed event.
			set
			{
				if (value != _placeholder)
				{
					_placeholder = value;
					OnChanged();
				}
			}
		}
		
		#endregion

		#region "Collectionbase event overrides"

		/// <summary>
		/// CollectionBase calls these overrides after each completed change, so all list changes go
		/// through OnChanged.
		/// </summary>
		protected override void OnClearComplete()
		{
			OnChanged();
		}

		protected override void OnInsertComplete(int nIndex, object value)
		{
			OnChanged();
		}

		protected override void OnRemoveComplete(int nIndex, object value)
		{
			OnChanged();

		}

		protected override void OnSetComplete(int nIndex, object oldValue, object newValue)
		{
			OnChanged();
		}

		#endregion
	}
}
