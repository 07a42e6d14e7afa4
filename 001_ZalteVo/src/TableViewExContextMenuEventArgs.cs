using System.Drawing;

namespace ZalteVo {
	/// <summary>
	/// The data for ContextMenuTrigger. Cell is null when a right click lands outside every cell.
	/// </summary>
	public class TableViewExContextMenuEventArgs {
		#region Member Variables
		protected TableCell _cell;
		protected Point _clientPosition;
		#endregion

		#region Constructor
		/// <summary>
		/// Construct TableViewExContextMenuEventArgs
		/// </summary>
		/// <param name="position">ClientPosition of TableViewEx or parent control.</param>
		/// <param name="cell">The cell the event is associated with.</param>
		public TableViewExContextMenuEventArgs(Point position, TableCell cell) {
			_cell = cell;
			_clientPosition = position;
		}
		#endregion

		#region Properties

		/// <summary>
		/// The cell the event is associated with.
		/// </summary>
		public TableCell Cell {
			get {return _cell;}
		}

		/// <summary>
		/// The TableViewEx or parent control client position where the event has happen.
		/// </summary>
		public Point ClientPosition {
			get {return _clientPosition;}
		}
		#endregion
	}
}
