/*
 * Declares a loader that fills a zoomable image item on demand for a size.
 */
namespace ZalteVo
{
	public interface IZoomableImageOnDemandProvider
	{
		void LoadImageFromItem(ZoomableImageListViewItem item, int iPreferedSize);
	}
}
