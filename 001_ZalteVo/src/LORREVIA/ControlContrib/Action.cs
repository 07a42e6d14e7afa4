/*
 * Internal text actions: none, trim, home or end.
 */
using System;

namespace LORREVIA.ControlContrib
{
	internal enum Action
	{
		None,
		Trim,
		Home,
		End
	}
}
