using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZalteVo
{
    /// <summary>
    /// Tree table view editor for to show the color alpha control.
    /// </summary>
    public class ColorAndAlphaTreeTableViewEditor : ColorTreeTableViewEditor
    {      
        /// <summary>
        /// Initializes a new instance of the <see cref="ColorTreeTableViewEditor"/> class without any named color.
        /// </summary>
        public ColorAndAlphaTreeTableViewEditor()
        {            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorTreeTableViewEditor"/> class.
        /// </summary>
        /// <param name="bAllowAdditionalColors">Whether to allow entering further colors.</param>
        public ColorAndAlphaTreeTableViewEditor(bool bAllowAdditionalColors)
            : base(bAllowAdditionalColors)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorTreeTableViewEditor"/> class allowing empty color.
        /// </summary>
        /// <param name="bAllowAdditionalColors">Whether to allow entering further colors.</param>
        /// <param name="bAllowEmptyColor">Whether to allow setting an empty color.</param>
        public ColorAndAlphaTreeTableViewEditor(bool bAllowAdditionalColors, bool bAllowEmptyColor)
            : base(bAllowAdditionalColors, bAllowEmptyColor)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorTreeTableViewEditor"/> class.
        /// </summary>
        /// <param name="bAllowAdditionalColors">Whether to allow entering further colors.</param>
        /// <param name="namedColors">A collection of selectable named colors.
        /// 
        /// If <c>null</c>, no named colors will be selectable and the user must enter a valid
        /// color name, otherwise the color picker will oversee the RGB transformation.
        /// 
        /// See also <c>System.Drawing.NamedColorHelper.GetColorAndName</c>.
        /// </param>
        public ColorAndAlphaTreeTableViewEditor(object[][] namedColors, bool bAllowAdditionalColors)
            : base(namedColors, bAllowAdditionalColors)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorTreeTableViewEditor"/> class.
        /// </summary>
        /// <param name="bAllowAdditionalColors">Whether to allow entering further colors.</param>
        /// <param name="bAllowEmptyColor">Whether to allow setting an empty color.</param>
        /// <param name="bUseColorDialogImmediately">Whether to use the color dialog immediately when the editor's <c>BeginEdit</c> method
        /// is accessed</param>
        public ColorAndAlphaTreeTableViewEditor(bool bAllowAdditionalColors, bool bAllowEmptyColor, bool bUseColorDialogImmediately)
            : base(bAllowAdditionalColors, bAllowEmptyColor, bUseColorDialogImmediately)
        {
        }



        /// <summary>
        /// Accepts editing in the rendering control and returns the interpreted value.
        /// </summary>
        /// <param name="node">The edited node.</param>
        /// <param name="control">The rendering control..</param>
        /// <returns>The new color.</returns>
        public override object AcceptEdit(TreeTableViewNode node, Control control)
        {
            if (this.UseColorDialogImmediately)
                return null;

            // Opaque by default when no alpha control is present.
            int nAlpha = 255;
            // Control 0 is the picker and control 1 the alpha control, because BeginEdit adds them
            // in that order.
            if (control.Controls.Count > 1)
            {
                ColorAlphaControl alphaPicker = control.Controls[1] as ColorAlphaControl;

                if (alphaPicker != null)
                    nAlpha = alphaPicker.Value;

            }

            ColorPicker picker = control.Controls[0] as ColorPicker;

            if (null == picker)
                return null;

            // With named colors, a value that matches no named entry produces no result and leaves
            // the cell unchanged.
            if (NamedColors != null)
            {
                object[] namedColor = picker.SelectedNamedColor;

                if (namedColor != null)
                    return NamedColorHelper.CreateNamedColor(Color.FromArgb(nAlpha, picker.Color), (string)namedColor[1], (string)namedColor[2]);
                else
                    return null;
            }
            else
                return Color.FromArgb(nAlpha, picker.Color);
        }

        /// <summary>
        /// Creates the color picker for editing a color (or showing the color dialog if set to immediate)
        /// </summary>
        /// <param name="node">The edited node.</param>
        /// <param name="nModelColumnIndex">The edited cell's model column index.</param>
        /// <param name="cImmediate">The first character to place in the rendering control.</param>
        /// <param name="bEditComplete">Whether the editing can be ended.</param>
        /// <returns>The rendering control</returns>
        public override Control BeginEdit(TreeTableViewNode node, int nModelColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            ColorPicker picker;

            TreeTableView view = node.View;

            if (view == null)
                throw new ArgumentException("The node is not associated with a view.");

            NodeIndexCellData cellData = new NodeIndexCellData(node, nModelColumnIndex);

            if (UseColorDialogImmediately)
            {
                ColorDialog dlg = new ColorDialog();

                if (CustomColors != null)
                    dlg.CustomColors = CustomColors;

                ITreeTableNode modelNode = view.GetModelNode(cellData.Node);
                if (modelNode == null)
                    throw new ArgumentException("The node is not associated to a model node.");

                if (cellData.Node.CellValues[cellData.ColumnIndex] is Color)
                    dlg.Color = (Color)cellData.Node.CellValues[cellData.ColumnIndex];
                else if (NamedColorHelper.IsNamedColor(cellData.Node.CellValues[cellData.ColumnIndex]))
                    dlg.Color = NamedColorHelper.GetColor((object[])cellData.Node.CellValues[cellData.ColumnIndex]);

                // The inline edit ends before the modal dialog opens, and the value is written to
                // the model node directly.
                cellData.Node.EndEdit(cellData.ColumnIndex, true);

                CustomColors = dlg.CustomColors;

                if (modelNode is IPropertyNode5)
                    (modelNode as IPropertyNode5).OnDialogClosed();

                if (DialogResult.OK == dlg.ShowDialog(view))
                    modelNode.SetValue(cellData.ColumnIndex, dlg.Color);

                return null;
            }

            HorizontalAlignment nAlign = view.Columns2[nModelColumnIndex].TextAlign;
            Rectangle boundsEdit = node.GetBounds(nModelColumnIndex, CellBoundsPortion.Editable);

            Rectangle boundsSlider = boundsEdit;


            Panel pnl = new Panel();

            // setup picker
            if (NamedColors != null)
                picker = new ColorPicker(NamedColors, AllowAdditionalColors);

            else if (Colors != null)
                picker = new ColorPicker(Colors);

            else if (AllowEmptyColor)
                picker = new ColorPicker(true, AllowEmptyColor);

            else
                picker = new ColorPicker();

            // setup button
            int nButtonWidth = (int)(view.Font.SizeInPoints * 3);
            // Half of the cell is reserved for the alpha control, to the right of the picker and
            // its button.
            int nWidth3 = boundsEdit.Width / 2;

            boundsEdit.Height += 2;
            pnl.Bounds = boundsEdit;


            Button button = null;

            if (Colors == null)
            {
                button = new Button();

                string strText = "...";

                button.FlatStyle = FlatStyle.System;
                button.Text = strText;
                button.Size = new Size(nButtonWidth, boundsEdit.Height);
                // The button sits just left of the alpha half; the picker then takes what is left,
                // from the left edge.
                button.Location = new Point(boundsEdit.Width - nButtonWidth - nWidth3, 0);
                button.Font = view.Font;
                button.Tag = cellData;
                button.Click += new EventHandler(OnButtonClick);
                boundsEdit.Width = boundsEdit.Width - nButtonWidth;

            }


            boundsEdit.Width = boundsEdit.Width - nWidth3;

            // Child bounds are relative to the panel, which itself has the cell bounds.
            boundsEdit.Location = Point.Empty;


            picker.Bounds = boundsEdit;

            object current = node.CellValues[nModelColumnIndex]; // get current value to init color
            Color selected = Color.Black;
            if (current is Color)
            {
                Color newCol = new Color();
                Color curCol = (Color)current;
                selected = curCol;
                // The picker gets an opaque color; alpha is edited separately and merged again in
                // AcceptEdit.
                newCol = Color.FromArgb(curCol.R,curCol.G,curCol.B);
                picker.Color = newCol;                
            }
            else if (NamedColorHelper.IsNamedColor(current))
            {
                picker.SelectedNamedColor = (object[])current;
                selected = picker.Color;
            }


            #region Colorslider
            ColorAlphaControl colSlider = new ColorAlphaControl();
            
            // The alpha control fills the right half of the panel and matches the picker's
            // enlarged height.
            boundsSlider = new Rectangle(new Point(boundsSlider.Width - nWidth3, 0),new Size( nWidth3, boundsEdit.Height));

            // init value                
            colSlider.Initialize(boundsSlider, Convert.ToInt32(selected.A), picker.Color);
            #endregion


            // The type of the original value is stored so the result can keep a plain or named
            // form.
            picker.Tag = (current != null) ? current.GetType() : null;    // remember type of edited color

            pnl.Controls.Add(picker);
            pnl.Controls.Add(colSlider);

            if (Colors == null)
                pnl.Controls.Add(button);

            return pnl;
        }

        /// <summary>
        /// Determines whether to immediately start editing the node in a specified column.
        /// </summary>
        /// <param name="node">The node with the cell edited.</param>
        /// <param name="nColumnIndex">The cell's column index.</param>
        /// <returns>Always <c>false</c>.</returns>
        public override bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }

        /// <summary>
        /// Gets the editor for the color style.
        /// </summary>
        public static ITreeTableViewEditor ColorEditor
        {
            get
            {
                return s_colorEditor;
            }
        }

        private static ColorAndAlphaTreeTableViewEditor s_colorEditor = new ColorAndAlphaTreeTableViewEditor();
    }

}
