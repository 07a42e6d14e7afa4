/*
 * Typed wrapper over an inherited list with events that stores TableColumnHeader objects, casting
 * them on read and passing each operation to base.List.
 */
using System;


namespace ZalteVo.Collections
{
	public class TableColumnHeaderCollection : _3S.CoDeSys.ControlsContrib.Collections.CollectionWithEvents
	{
		#region Indexer

		public TableColumnHeader this[int nIndex]
		{
			get
			{
				return (TableColumnHeader)base.List[nIndex];
			}

			set
			{
				base.List[nIndex] = value;
			}
		}

		#endregion

		#region Methods

		public virtual int Add(TableColumnHeader tvc)
		{
			return base.List.Add(tvc);
		}

		/// <summary>
		/// Adds the headers one by one in their order, so each one goes through Add.
		/// </summary>
		public virtual void AddRange(TableColumnHeaderCollection c)
		{
			foreach (TableColumnHeader header in c)
			{
				Add(header);
			}
		}

		public virtual bool Contains(TableColumnHeader tvc)
		{
			return base.List.Contains(tvc);
		}

		public virtual int IndexOf(TableColumnHeader tvc)
		{
			return base.List.IndexOf(tvc);
		}

		public virtual void Insert(int nIndex, TableColumnHeader tvc)
		{
			base.List.Insert(nIndex, tvc);
		}

		/// <summary>
		/// Places the headers one after another from nIndex and keeps their order: inserting [A, B]
		/// at 2 puts A at 2 and B at 3.
		/// </summary>
		public virtual void InsertRange(int nIndex, TableColumnHeaderCollection c)
		{
			int nIndex2 = 0;
			foreach (TableColumnHeader header in c)
			{
				Insert(nIndex + nIndex2, header);
				nIndex2++;
			}
		}

		public virtual void Remove(TableColumnHeader tvc)
		{
			base.List.Remove(tvc);
		}

		#endregion
	}
}
