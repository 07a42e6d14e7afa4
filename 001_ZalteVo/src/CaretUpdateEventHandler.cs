/*
 * Callback signature for caret updates, carrying a sender and plain EventArgs.
 */
using System;

namespace ZalteVo
{
	public delegate void CaretUpdateEventHandler(object sender, EventArgs e);
}
