using System;

namespace ZalteVo
{
	/// <summary>
	/// Information about the select Item in ImageListView
	/// </summary>
	[Serializable]
	public class SelectedItemChangeEventArgs : EventArgs
	{
		private ZoomableImageListViewItem _item;

		public SelectedItemChangeEventArgs(
		  ZoomableImageListViewItem item
			)
		{
			_item = item;
		}

		public ZoomableImageListViewItem Item
		{
			get { return _item; }
		}
	}
}
