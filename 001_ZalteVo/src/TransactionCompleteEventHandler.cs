/*
 * Declares the handler signature for transaction completion, using plain EventArgs.
 */
namespace ZalteVo
{
	using System;

	public delegate void TransactionCompleteEventHandler(object sender, EventArgs e);
}
