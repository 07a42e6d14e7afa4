using System;
using System.Windows.Forms;

namespace ZalteVo
{
	/// <summary>
	/// Hands the data object of a drag that starts in the text area to the handlers before the
	/// drag begins, so they can add formats of their own.
	/// </summary>
	public class BeginDragDropEventArgs : EventArgs
	{
		private DataObject _data;

		public BeginDragDropEventArgs(DataObject data)
		{
			_data = data;
		}

		public DataObject Data
		{
			get { return _data; }
		}
	}
}
