/*
 * Declares the handler signature for vertical scroll events, using plain EventArgs.
 */
namespace ZalteVo
{
	using System;

	public delegate void ScrollVerticallyEventHandler(object sender, EventArgs e);
}
