/*
 * Declares a tree-table node with per-column values and editability, indexed children and a parent
 * link.
 */
namespace ZalteVo
{
	public interface ITreeTableNode
	{
		ITreeTableNode GetChild(int nIndex);
		int GetIndex(ITreeTableNode node);
		object GetValue(int nColumnIndex);
		bool IsEditable(int nColumnIndex);
		void SetValue(int nColumnIndex, object value);
		/// <summary>
		/// Exchanges two children, both addressed by index.
		/// </summary>
		void SwapChildren(int nIndex1, int nIndex2);
		
		int ChildCount { get; }
		bool HasChildren { get; }
		ITreeTableNode Parent { get; }
	}
}
