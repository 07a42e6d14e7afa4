/*
 * Renders a cell holding a GenericCellTreeTableViewCellData as a label of its ToString text, and
 * any other value as empty text; one shared instance is exposed through Generic.
 */
using System.Windows.Forms;
using System.Drawing;

namespace ZalteVo
{
	public class GenericCellTreeTableViewRenderer : LabelTreeTableViewRenderer
	{
		public GenericCellTreeTableViewRenderer()
			: base(false)
		{ }

		protected override string ConvertToString(object value)
		{
			GenericCellTreeTableViewCellData cellData = value as GenericCellTreeTableViewCellData;
			if (cellData != null)
			{
				return cellData.ToString();
			}
			else
			{ return string.Empty; }
		}

		public override int GetPreferredWidth(TreeTableViewNode node, int nModelColumnIndex, Graphics g)
		{
			int nPreferredWidth = base.GetPreferredWidth(node, nModelColumnIndex, g);
			// Cells holding this data type get a vertical scroll bar's width of extra space on top
			// of the base label width.
			if (node.CellValues[nModelColumnIndex] is GenericCellTreeTableViewCellData)
			{
				nPreferredWidth += SystemInformation.VerticalScrollBarWidth;
			}
			return nPreferredWidth;
		}


		private static ITreeTableViewRenderer s_generic = new GenericCellTreeTableViewRenderer();
		public static ITreeTableViewRenderer Generic { get { return s_generic; } }
	}
}
