/*
 * Gives a UI Automation fragment element its tree navigation. Navigate returns the parent from the
 * stored field and asks a virtual hook for each other direction. Each hook returns null by
 * default, meaning there is no such element. A derived class supplies the runtime id and the
 * bounds, and overrides only the hooks for the neighbours it actually has.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation.Provider;

namespace ZalteVo.Common
{
	/// <summary>
	/// base class for a UI Automation element that is part of a fragment: navigation goes to the
	/// parent given at construction and to the children and siblings that a derived class returns.
	/// </summary>
	[ComVisible(true)]
	public abstract class AbstractFragmentProvider : AbstractSimpleProvider, IRawElementProviderFragment
	{
		protected IRawElementProviderFragment _fragmentParent;
		protected IRawElementProviderFragmentRoot _fragmentRoot;

		/// <summary>
		/// Both references are stored as given, and FragmentRoot hands the root back out; nothing
		/// here checks either argument for null.
		/// </summary>
		protected AbstractFragmentProvider(IRawElementProviderFragment fragmentParent, IRawElementProviderFragmentRoot fragmentRoot)
		{
			_fragmentParent = fragmentParent;
			_fragmentRoot = fragmentRoot;
		}

		protected virtual IRawElementProviderFragment GetFirstChild()
		{
			return null;
		}

		protected virtual IRawElementProviderFragment GetLastChild()
		{
			return null;
		}

		protected virtual IRawElementProviderFragment GetNextSibling()
		{
			return null;
		}

		protected virtual IRawElementProviderFragment GetPreviousSibling()
		{
			return null;
		}

		#region IRawElementProviderFragment Members

		public IRawElementProviderFragment Navigate(NavigateDirection direction)
		{
			switch (direction)
			{
				case NavigateDirection.Parent: return _fragmentParent;
				case NavigateDirection.FirstChild: return GetFirstChild();
				case NavigateDirection.LastChild: return GetLastChild();
				case NavigateDirection.NextSibling: return GetNextSibling();
				case NavigateDirection.PreviousSibling: return GetPreviousSibling();
			}
			// Any other value of the direction gets null, which UI Automation reads as no element
			// in that direction.
			return null;
		}

		public abstract int[] GetRuntimeId();

		public abstract Rect BoundingRectangle { get; }

		public virtual IRawElementProviderSimple[] GetEmbeddedFragmentRoots()
		{
			return null;
		}

		public virtual void SetFocus()
		{
		}

		public IRawElementProviderFragmentRoot FragmentRoot
		{
			get { return _fragmentRoot; }
		}
		#endregion
	}
}
