/*
 * Collects serializable column info for each model column of a node, skipping columns whose
 * renderer yields none; the node's accessibility provider serializes the result to JSON as its
 * value.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
	[DataContract]
	internal class TreeTableViewNodeInfo
	{
		[DataMember]
		internal LList<AbstractTreeTableViewColumnInfo> Columns = new LList<AbstractTreeTableViewColumnInfo>();

		public TreeTableViewNodeInfo(TreeTableViewNode node, TreeTableView ttvControl)
		{
			ITreeTableModel des = ttvControl.Model;
			if (des != null)
			{
				for (int colIndex = 0; colIndex < des.ColumnCount; colIndex++)
				{
					TreeTableViewCellInfo cellInfo = new TreeTableViewCellInfo(node, ttvControl, colIndex);
					AbstractTreeTableViewColumnInfo columnInfo = cellInfo.GetColumnInfo;
					if (columnInfo != null)
						Columns.Add(columnInfo);
				}
			}
		}
	}
}
