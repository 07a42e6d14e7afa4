/*
 * Pairs a tree-table node with a model column index to identify one cell; both are stored as
 * given, with no null or range checks.
 */
namespace ZalteVo
{
	public class NodeIndexCellData
	{
		#region Data Members

		private TreeTableViewNode _node;
		private int _nModelColumnIndex;
		#endregion

		#region Public Methods

		public NodeIndexCellData(TreeTableViewNode node, int nModelColumnIndex)
		{
			_node=node;	
			_nModelColumnIndex = nModelColumnIndex;
		}
		#endregion

		#region Public Properties

		public int ColumnIndex
		{
			get
			{
				return _nModelColumnIndex;
			}
		}

		public TreeTableViewNode  Node
		{
			get
			{
				return _node;
			}
		}
		#endregion
	}
}
