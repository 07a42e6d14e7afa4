using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation.Provider;

namespace ZalteVo.Common
{
	/// <summary>
	/// base class for AutomationPeer which represents a control displaying a list of child control
	/// </summary>
	/// <remarks>
	/// Three patterns t run within a scope of another one:
	/// Fragment:
	///  An element that has a sense of physical structure or arrangement
	///     and that can logically be considered to form a whole.
	///  Any one fragment element is contained within a fragment root.
	///  (Each fragment element is visually contained within it's root element)
	///  Directly or indirectly, a fragment element functions within the scope of it's containing fragment root.
	/// Fragment root:
	///  A fragment root is itself a fragment.
	///  It implements all the members of the IRawElementProviderFragmentRoot interface.
	///  It is the only fragment root within any given element tree fragment.
	///  A fragment root element contains exactly one "top-level" fragment element.
	///  A fragment root element has a coordinate system that is global to it's fragment.
	///  A fragment root provider has a specific instance associated with a specific window handle
	///   (HWND, or HandleRef in the .NET Framework).
	/// </remarks>
	[ComVisible(true)]
	public abstract class AbstractFragmentRootProvider : AbstractFragmentProvider, IRawElementProviderFragmentRoot
	{
		/// <summary>
		/// Passes no parent and no root to the base, then makes this instance its own fragment
		/// root.
		/// </summary>
		public AbstractFragmentRootProvider()
			: base(null, null)
		{
			_fragmentRoot = this;
		}

		/// <summary>
		/// Returns null for both hit testing and focus until a derived class overrides them.
		/// </summary>
		public virtual IRawElementProviderFragment ElementProviderFromPoint(double x, double y)
		{
			return null;
		}

		public virtual IRawElementProviderFragment GetFocus()
		{
			return null;
		}

		#region IRawElementProviderFragment Members

		/// <summary>
		/// Reports no runtime id and an empty rectangle; derived classes override these to expose
		/// real values.
		/// </summary>
		public override int[] GetRuntimeId()
		{
			return null;
		}

		public override System.Windows.Rect BoundingRectangle
		{
			get { return new Rect(); }
		}
		#endregion
	}
}
