/*
 * Declares the handler signature for horizontal scroll events, using plain EventArgs.
 */
namespace ZalteVo
{
	using System;

	public delegate void ScrollHorizontallyEventHandler(object sender, EventArgs e);
}
