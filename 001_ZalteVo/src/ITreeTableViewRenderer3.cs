namespace ZalteVo
{
	using System.Collections.Generic;

	/// <summary>
	/// Extends the tooltip-aware renderer with a string-dictionary form of a cell and a renderer
	/// type name.
	/// </summary>
	public interface ITreeTableViewRenderer3 : ITreeTableViewRenderer2, ITreeTableViewRenderer
	{
		Dictionary<string, string> GetSerializedRepresentation(TreeTableViewNode node, int nColumnIndex);
		string RendererType { get; }
	}
}
