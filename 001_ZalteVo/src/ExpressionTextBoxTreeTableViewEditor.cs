/*
 * Tree-table text editor whose accepted value is the control's raw text.
 */
using System.Windows.Forms;

namespace ZalteVo
{
	public class ExpressionTextBoxTreeTableViewEditor : TextBoxTreeTableViewEditor
	{
        public override object AcceptEdit (TreeTableViewNode node, Control control) 
        {
            return control.Text;
        }

        /// <summary>
        /// Hides the base TextBox property with a single shared instance of this subclass.
        /// </summary>
        public static new ITreeTableViewEditor TextBox
        {
            get { return s_textBox; }
        }

        private static ITreeTableViewEditor s_textBox = new ExpressionTextBoxTreeTableViewEditor();
	}

}
