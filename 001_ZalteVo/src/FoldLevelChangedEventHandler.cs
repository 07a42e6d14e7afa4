/*
 * Callback that receives a sender and FoldLevelChangedEventArgs.
 */
namespace ZalteVo
{
	public delegate void FoldLevelChangedEventHandler(object sender, FoldLevelChangedEventArgs e);
}
