/*
 * Callback for removed content, carrying a sender and ContentChangedEventArgs.
 */
namespace ZalteVo
{
	public delegate void ContentRemovedEventHandler(object sender, ContentChangedEventArgs e);
}
