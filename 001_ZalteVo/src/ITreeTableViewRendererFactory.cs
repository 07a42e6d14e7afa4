/*
 * Declares a factory that returns a column renderer for a given Guid.
 */
namespace ZalteVo
{
	using System;

	public interface ITreeTableViewRendererFactory
	{
		ITreeTableViewRenderer CreateTreeTableViewRenderer(Guid guid);
	}
}
