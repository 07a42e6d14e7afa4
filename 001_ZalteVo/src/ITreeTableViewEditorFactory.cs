/*
 * Declares a factory that returns a column editor for a given Guid.
 */
namespace ZalteVo
{
	using System;

	public interface ITreeTableViewEditorFactory
	{
		ITreeTableViewEditor CreateTreeTableViewEditor(Guid guid);
	}
}
