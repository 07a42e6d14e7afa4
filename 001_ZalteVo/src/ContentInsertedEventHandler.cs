/*
 * Callback for inserted content, carrying a sender and ContentChangedEventArgs.
 */
namespace ZalteVo
{
	public delegate void ContentInsertedEventHandler(object sender, ContentChangedEventArgs e);
}
