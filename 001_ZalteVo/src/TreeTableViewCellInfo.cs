/*
 * Builds a serializable description of one cell by choosing a column-info type from the renderer
 * that the model assigns to that column. The result is stored in ColumnInfo, which callers
 * serialize to JSON.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;


namespace ZalteVo
{
	[DataContract]
	internal class TreeTableViewCellInfo
	{
		private int _nColumn;
		private TreeTableViewNode _node;
		private ITreeTableViewRenderer _renderer;
		
		[DataMember]
		internal AbstractTreeTableViewColumnInfo ColumnInfo;

		/// <summary>
		/// Newtonsoft.Json calls ShouldSerialize&lt;Member&gt; methods by convention, so a null
		/// ColumnInfo is left out of the JSON instead of being written as null.
		/// </summary>
		public bool ShouldSerializeColumnInfo()
		{
			return ColumnInfo != null;
		}
		
		public TreeTableViewCellInfo(TreeTableViewNode node, TreeTableView ttvControl, int nColumn)
		{
			_node = node;
			_nColumn = nColumn;
			ITreeTableModel des = ttvControl.Model;
			if (des != null)
			{
				_renderer = des.GetColumnRenderer(nColumn);
				// Runs only when a model exists; without one, _renderer and ColumnInfo both stay
				// null.
				ColumnInfo = this.GetColumnInfo;
			}
		}

		public AbstractTreeTableViewColumnInfo GetColumnInfo
		{
			get
			{
				// Order matters: ITreeTableViewRenderer3 is tested first, so a renderer matching
				// several types gets the first matching info. Anything unmatched falls through to
				// the general, string-based info.
				if (_renderer == null)
					return null;
				else if (_renderer is ITreeTableViewRenderer3)
					return new SpecificTreeTableViewColumnInfo(_renderer as ITreeTableViewRenderer3, _node, _nColumn);
				else if (_renderer is IconLabelTreeTableViewRenderer)
					return new IconLabelTreeTableViewColumnInfo(_node.CellValues[_nColumn] as IconLabelTreeTableViewCellData);
				else if (_renderer is LabelTreeTableViewRenderer)
					return new LabelTreeTableViewColumnInfo(_renderer.GetStringRepresentation(_node, _nColumn));
				else if (_renderer is CheckBoxTreeTableViewRenderer)
				{
					// Unboxes the stored value, so a checkbox column must hold a bool at this
					// column of CellValues.
					return new CheckBoxTreeTableViewColumnInfo((bool)_node.CellValues[_nColumn]);
				}
				else //catch-all
					return new GeneralTreeTableViewColumnInfo(_renderer.GetStringRepresentation(_node, _nColumn));
			}
		}

	}
}
