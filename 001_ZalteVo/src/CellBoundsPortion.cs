/*
 * Serializable enum naming five cell regions, from node to editable area.
 */
using System;

namespace ZalteVo
{
	[Serializable]
	public enum CellBoundsPortion
	{
		Node,
		Cell,
		CellLabel,
		PlusMinus,
		Editable
	}
}
