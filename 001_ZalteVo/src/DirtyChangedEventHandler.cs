/*
 * Callback for a change of the dirty state, with plain EventArgs.
 */
using System;

namespace ZalteVo
{
	public delegate void DirtyChangedEventHandler(object sender, EventArgs e);
}
