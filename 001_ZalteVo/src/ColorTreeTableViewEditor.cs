using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZalteVo
{
    /// <summary>
    /// A TreeTable editor that gets a color from user, using the ColorPicker combo box.
    /// Use an instance of this class to get colors from user, or use the static instance
    /// and initialize it with an array of colors. In the first way, the edited cell 
    /// can get any color (and an empty color as well), in the second case, the edited
    /// property is restricted to the given set of colors. The later case consumes less space
    /// on the screen, but restricts the user.
    /// Typical usage:
    /// 1. Static:
    /// PropertiesView props = new PropertiesView(new HashTable(), String.Empty);
    /// PropertyNode colNode = new PropertyNode("Color", "Color");
    /// colNode.Editor = ColorTreeTableViewEditor.ColorEditor;
    /// props.Nodes.Add(colNode);
    /// 2. Dynamic create:
    /// PropertiesView props = new PropertiesView(new HashTable(), String.Empty);
    /// PropertyNode colNode = new PropertyNode("Color", "Color");
    /// colNode.Editor = new ColorTreeTableViewEditor();
    /// props.Nodes.Add(colNode);
    /// </summary>
    public class ColorTreeTableViewEditor : ITreeTableViewEditor
    {
        #region private methods

        //
        // Is an "..." button on the cell requested
        //
        internal void OnButtonClick(object sender, EventArgs e)
        {
            // The button's Tag carries the node and model column captured when the editor was
            // built.
            NodeIndexCellData data = (sender as Button).Tag as NodeIndexCellData;

            if (data != null)
            {
                // The dialog is seeded with the shared custom colours so user-defined swatches
                // carry over between editors.
                ColorDialog col = new ColorDialog();
                if (s_CustomColors != null)
                    col.CustomColors = s_CustomColors;
                TreeTableView treeTableView = data.Node.View;
                if (treeTableView == null)
                    throw new ArgumentException("The node is not associated with a view.");
                ITreeTableNode nodeItem = treeTableView.GetModelNode(data.Node);

                if (nodeItem == null)
                    throw new ArgumentException("The node is not associated to a model node.");

                // A plain Color or a named-colour array becomes the dialog's start colour; any
                // other value leaves the dialog default.
                if (data.Node.CellValues[data.ColumnIndex] is Color)
                {
                    col.Color = (Color)data.Node.CellValues[data.ColumnIndex];
                }
                else if (NamedColorHelper.IsNamedColor(data.Node.CellValues[data.ColumnIndex]))
                {
                    col.Color = NamedColorHelper.GetColor((object[])data.Node.CellValues[data.ColumnIndex]);
                }
                // The in-place edit is closed before the modal dialog opens, so the result is
                // written straight to the model node rather than through AcceptEdit.
                data.Node.EndEdit(data.ColumnIndex, true);

                if (nodeItem is IPropertyNode5)
                    (nodeItem as IPropertyNode5).OnDialogClosed();
           
                DialogResult res = col.ShowDialog(treeTableView);
                // Custom colours are stored back even when the dialog is cancelled, so swatches
                // the user added are kept for the next dialog.
                s_CustomColors = col.CustomColors;

                // NOTE: some syncs to the node and item get lost, 
                // but it does not matter much -- since it does not work well.


                if (res == DialogResult.OK)
                    nodeItem.SetValue(data.ColumnIndex, col.Color);
            }
        }
        #endregion

        #region public
        //   
        // Create a generic combo box for color editor
        //
        public virtual System.Windows.Forms.Control BeginEdit(TreeTableViewNode node, int nModelColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            ColorPicker colorPicker;
            TreeTableView treeTableView = node.View;

            if (treeTableView == null)
                throw new ArgumentException("The node is not associated with a view.");

            NodeIndexCellData data = new NodeIndexCellData(node, nModelColumnIndex);

            // In immediate mode no in-place control is made: the dialog runs here and null is
            // returned, which AcceptEdit also answers with null.
            if (_bUseColorDialogImmediately)
            {
                ColorDialog col = new ColorDialog();
                if (s_CustomColors != null)
                    col.CustomColors = s_CustomColors;

                ITreeTableNode nodeItem = treeTableView.GetModelNode(data.Node);

                if (nodeItem == null)
                    throw new ArgumentException("The node is not associated to a model node.");

                if (data.Node.CellValues[data.ColumnIndex] is Color)
                {
                    col.Color = (Color)data.Node.CellValues[data.ColumnIndex];
                }
                else if (NamedColorHelper.IsNamedColor(data.Node.CellValues[data.ColumnIndex]))
                {
                    col.Color = NamedColorHelper.GetColor((object[])data.Node.CellValues[data.ColumnIndex]);
                }
                data.Node.EndEdit(data.ColumnIndex, true);

                if (nodeItem is IPropertyNode5)
                    (nodeItem as IPropertyNode5).OnDialogClosed();

                DialogResult res = col.ShowDialog(treeTableView);
                s_CustomColors = col.CustomColors;

                // NOTE: some syncs to the node and item get lost, 
                // but it does not matter much -- since it does not work well.


                if (res == DialogResult.OK)
                    nodeItem.SetValue(data.ColumnIndex, col.Color);
               
                return null;
            }

            HorizontalAlignment columnTextAlign = treeTableView.Columns2[nModelColumnIndex].TextAlign;
            Rectangle editorRectangle = node.GetBounds(nModelColumnIndex, CellBoundsPortion.Editable);
            Panel panel = new Panel();

            // Picker choice order: instance named colours, then the shared static set, then a
            // picker that allows empty, else the default picker.
            if (_namedColors != null)
            {
                colorPicker = new ColorPicker(_namedColors, _bAllowAdditionalColors);
            }
            else if (s_colors != null)
                colorPicker = new ColorPicker(s_colors);
            else if (_bAllowEmptyColor) 
                colorPicker = new ColorPicker(true, _bAllowEmptyColor);
            else
                colorPicker = new ColorPicker();


            // The "..." button width scales with the view font, e.g. a 9 pt font gives 27 pixels.
            const float EDITOR_WIDTH_RATIO = 3F;
            int buttonWitdth = (int)(treeTableView.Font.SizeInPoints * EDITOR_WIDTH_RATIO);

            // The panel is made two pixels taller than the editable cell area, and the button
            // takes the same height.
            editorRectangle.Height += 2;
            panel.Bounds = editorRectangle;
            Button button = null;
            // The "..." button is left out when a static colour set is in force, so the user stays
            // within that set.
            if (s_colors == null)
            {
                // Create the "..." button
                button = new Button();
                String stButton = "...";
                button.FlatStyle = FlatStyle.System;
                button.Text = stButton;

                button.Size = new Size(buttonWitdth, editorRectangle.Height);
                button.Location = new Point(editorRectangle.Width - buttonWitdth, 0);
                button.Font = treeTableView.Font;
                button.Tag = data;
                button.Click += new EventHandler(OnButtonClick);

                // The picker's width shrinks by the button width so the two controls sit side by
                // side without overlap.
                editorRectangle.Width -= buttonWitdth;
            }
            // Child bounds are relative to the panel, so the picker starts at the panel origin.
            editorRectangle.Location = Point.Empty;
            colorPicker.Bounds = editorRectangle;

            Object cellValue = node.CellValues[nModelColumnIndex];

            if (cellValue is Color)
            {
                Color otherColor = new Color();
                Color col = (Color)cellValue;
                // Alpha is dropped: FromArgb with three components gives a fully opaque colour
                // with the same RGB.
                otherColor = Color.FromArgb(col.R, col.G, col.B);
                colorPicker.Color = otherColor;
            }
            else if (NamedColorHelper.IsNamedColor(cellValue))
            {
                colorPicker.SelectedNamedColor = (object[])cellValue;
            }
            // The original value's type is kept in Tag; it is null when the cell was empty.
            colorPicker.Tag = (cellValue == null ? null : cellValue.GetType());

            panel.Controls.Add(colorPicker);

            if (s_colors == null)
                panel.Controls.Add(button);
            return panel;
        }

        public virtual bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return _bUseColorDialogImmediately;
        }

        //
        // End the edit, return the value typed by user.
        //
        public virtual object AcceptEdit(TreeTableViewNode node, System.Windows.Forms.Control control)
        {
            if (_bUseColorDialogImmediately)
                return null;

            // The picker is expected to be the first child of the panel BeginEdit built; any other
            // control gives null.
            ColorPicker colorPicker = control.Controls[0] as ColorPicker;
            
            if (colorPicker == null) 
                return null;

            // With named colours a selected named entry wins; otherwise the plain colour is
            // returned.
            if (_namedColors != null)
            {
                object[] namedColor = colorPicker.SelectedNamedColor;
                if (namedColor != null)
                    return namedColor;
            }
    
            Color col = colorPicker.Color;
            
            
            return col;
        }
        #endregion

        #region public properties
        internal bool AllowAdditionalColors
        {
            get { return _bAllowAdditionalColors; }
        }

        /// <summary>
        /// Allow an empty color (which means the value should not be specified).
        /// </summary>
        internal bool AllowEmptyColor 
        {
            get { return _bAllowEmptyColor; }
        }

        /// <summary>
        /// Return the default ColorEditor used by all classes of this type.
        /// Initially, this editor allows choosing color from some subset, and
        /// does not allow to give the user any choice at all. If you need more flexibility,
        /// create a new instance of ColorEditor and use different settings for it.
        /// </summary>
        /// 
        public static ITreeTableViewEditor ColorEditor
        {
            get
            {
                return s_colorEditor;
            }
        }

        /// <summary>
        /// Specify the set of colors the user can choose.
        /// This is a static property -- i.e. it influences all editors of this class.
        /// Set the value to null to allow user to choose any color he wants.
        /// </summary>
        public Color[] Colors
        {
            get { return s_colors; }
            // Setting a colour set also turns off immediate dialog mode on this instance, because
            // a set is only offered through the picker.
            set
            {
                s_colors = value; _bUseColorDialogImmediately = false;
            }
        }

        /// <summary>
        /// Specify the set of custom colors in RGB values 
        /// (that is, each item in the array is the double word in the format of 0x00bbggrr.
        /// This is a static property -- i.e. it influences all editors of this class.
        /// Set the value to null to allow user to choose any color he wants.
        /// </summary>
        public int[] CustomColors
        {
            get { return s_CustomColors; }
            set { s_CustomColors = value; }
        }

        internal object[][] NamedColors
        {
            get { return _namedColors; }
        }


        internal bool UseColorDialogImmediately
        {
            get { return _bUseColorDialogImmediately; }
        }
        #endregion

        #region private fields
        // Default object
        private static ColorTreeTableViewEditor s_colorEditor = new ColorTreeTableViewEditor();
        // Colors for editing options
        private static Color[] s_colors = null;


        /// <summary>
        /// Shared by every instance; null leaves the dialog with its own default custom colours.
        /// </summary>
        private static int[] s_CustomColors = null;

        private bool _bAllowAdditionalColors = true;
        private bool _bAllowEmptyColor = false;
        private bool _bUseColorDialogImmediately = false;

        private Object[][] _namedColors = null;
        #endregion

        #region constructors
        public ColorTreeTableViewEditor()
        {
        }

        public ColorTreeTableViewEditor(bool bAllowAdditionalColors)
        {
            _bAllowAdditionalColors = bAllowAdditionalColors;
        }

        public ColorTreeTableViewEditor(bool bAllowAdditionalColors, bool bAllowEmptyColor)
        {
            _bAllowAdditionalColors = bAllowAdditionalColors;
            _bAllowEmptyColor = bAllowEmptyColor;
        }

        public ColorTreeTableViewEditor(Object[][] namedColors, bool bAllowAdditionalColors)
        {
            _namedColors = namedColors;
            _bAllowAdditionalColors = bAllowAdditionalColors;
        }

        public ColorTreeTableViewEditor(bool bAllowAdditionalColors, bool bAllowEmptyColor, bool bUseColorDialogImmediately)
        {
            _bAllowAdditionalColors = bAllowAdditionalColors;
            _bAllowEmptyColor = bAllowEmptyColor;
            _bUseColorDialogImmediately = bUseColorDialogImmediately;
        }
        #endregion


    }
}
