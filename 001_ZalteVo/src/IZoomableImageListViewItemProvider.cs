/*
 * Declares a provider that returns zoomable image list items for a preferred size.
 */
namespace ZalteVo
{
	public interface IZoomableImageListViewItemProvider
	{
		ZoomableImageListViewItem[] GetZoomableImageListViewItems(int iPreferedSize);
	}
}
