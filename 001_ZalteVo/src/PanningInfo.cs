using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo
{
	/// <summary>
	/// Describes the mouse panning state when the middle mouse button is pressed.
	/// </summary>
	class PanningInfo
	{
		/// <summary>
		/// Both points are fixed for one drag; the scroll position is later derived from the
		/// current mouse position relative to StartClickPoint.
		/// </summary>
		internal PanningInfo (Point startClickPoint, Point startAutoScrollPosition)
		{
			StartClickPoint = startClickPoint;
			StartAutoScrollPosition = startAutoScrollPosition;
		}

		/// <summary>
		/// The auto-scroll position when the panning began.
		/// </summary>
		internal Point StartAutoScrollPosition
		{
			get;
			private set;
		}

		/// <summary>
		/// The mouse click position when the panning began.
		/// </summary>
		internal Point StartClickPoint
		{
			get;
			private set;
		}
	} // class PanningInfo
} // namespace ZalteVo
