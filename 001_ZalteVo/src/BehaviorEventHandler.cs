/*
 * Callback signature that receives a sender object and BehaviorEventArgs.
 */
namespace ZalteVo
{
	public delegate void BehaviorEventHandler(object sender, BehaviorEventArgs e);
}
