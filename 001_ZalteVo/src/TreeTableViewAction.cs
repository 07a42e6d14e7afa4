/*
 * Serializable enum that records how a tree-table action came about or what it did.
 */
namespace ZalteVo
{
	using System;

	[Serializable]
	public enum TreeTableViewAction : int
	{
		Unknown,
		ByKeyboard,
		ByMouse,
		Collapse,
		Expand
	}
}
