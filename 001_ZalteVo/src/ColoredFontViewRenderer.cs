/*
 * Draws and edits table cells whose value is a color with a font, or a color alone. The renderers
 * paint a color swatch with a black border at the left of the cell label and write text to its
 * right. The two label renderers clip drawing to the cell and restore the old clip afterward. The
 * editor puts a text box and a "..." button in one panel: the text box takes a font as text
 * through its type converter, and the button opens a font dialog whose font and color are written
 * back to the model node. ColorFont is the mutable value they share, and the editor changes the
 * cell's own instance in place before returning or storing it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo
{
	/// <summary>
	/// Renders ColorFont cell values as an optional swatch followed by the font's text form; the
	/// shared format, ConvertToString and the other overrides come from the base renderer.
	/// </summary>
	public class ColoredFontViewRenderer : LabelTreeTableViewRenderer
	{
		/// <summary>
		/// When false, DrawCell skips the swatch but still leaves its space empty, so the text
		/// starts at the same place.
		/// </summary>
		private bool _bShowColor;

		public ColoredFontViewRenderer(bool bPathEllipses)
		    : base(bPathEllipses)
		{
			_bShowColor = true;
		}

		public ColoredFontViewRenderer(bool bPathEllipses, bool bShowColor)
		    : base(bPathEllipses)
		{
			_bShowColor = true;
			_bShowColor = bShowColor;
		}

		public override Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
		    return base.GetEditableArea(node, nColumnIndex, g);
		}

		public override void DrawCell(TreeTableViewNode node, int nModelColumnIndex, Graphics g)
		{
			// Unlike the other renderers here, missing node, graphics or view, a value that is not
			// a ColorFont, or a null font draw nothing instead of throwing.
			if (node != null && g != null)
				if (node.View != null)
				{
					var localCellValue = node.CellValues[nModelColumnIndex] as ColorFont;
					if (localCellValue != null && localCellValue.Font != null)
					{
						// Rebuilds the font from its name, size in points and style. It is used
						// only to produce the label text; the text itself is drawn with the view's
						// font.
						var font = new Font(localCellValue.Font.Name, localCellValue.Font.SizeInPoints, localCellValue.Font.Style, GraphicsUnit.Point);
					    var fmt = _leftFormat;
						Rectangle bounds = node.GetBounds(nModelColumnIndex, CellBoundsPortion.CellLabel);
						 
						using (var brush = new SolidBrush(node.View.ForeColor))
						{
						    if (_bShowColor)
						    {
						        using (var brush2 = new SolidBrush(localCellValue.Color))
						        {
						            // Black square first, then the color square one pixel inside
						            // it, which leaves a one-pixel border. With a label height of
						            // 20, the black square is 13x13 at offset 4 and the color
						            // square is 11x11 at offset 5.
						            g.FillRectangle(ColoredFontViewRenderer.BLACK_BRUSH, bounds.X + 4, bounds.Y + 4, bounds.Height - 7, bounds.Height - 7);
						            g.FillRectangle(brush2, bounds.X + 5, bounds.Y + 5, bounds.Height - 9, bounds.Height - 9);
						        }
						    }
						    // The text moves right by height + 5 (25 for height 20) whether or not
						    // the swatch was drawn. The width shrinks only by the height.
						    bounds.X += bounds.Height + 5;
							bounds.Width -= bounds.Height;
							String sz = ConvertToString(font);
							if (sz != null)
								g.DrawString(sz, node.View.Font, brush, bounds, fmt);
						}
					}
				}
		}

		public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
		    return base.GetPreferredWidth(node, nColumnIndex, g);
		}

	    readonly private static Brush BLACK_BRUSH = new SolidBrush(Color.Black);
	}

    /// <summary>
    /// Mutable pair of color and font, used as the cell value. The editor below assigns to its
    /// properties on the instance held by the cell.
    /// </summary>
    public class ColorFont
    {
        private Color _color;
        private Font _font;

        public ColorFont(Color color, Font font)
        {
            _color = color;
            _font = font;
        }

        public Color Color
        {
            get { return _color; }
            set { _color = value; }
        }

        public Font Font
        {
            get { return _font; }
            set { _font = value; }
        }

    }

    /// <summary>
    /// Editor for ColorFont cells, shared through the single instance exposed by ColorFontEditor.
    /// BeginEdit builds the editing panel, AcceptEdit reads the result back from it, and the button
    /// handler commits dialog choices directly to the model.
    /// </summary>
    public class ColorFontTreeTableViewEditor : ITreeTableViewEditor
    {
        private static readonly ColorFontTreeTableViewEditor s_fontEditor = new ColorFontTreeTableViewEditor();

        public static ITreeTableViewEditor ColorFontEditor
        {
            get { return s_fontEditor; }
        }

        /// <summary>
        /// Relies on BeginEdit having added the text box as the panel's first child; any other
        /// layout returns null.
        /// </summary>
        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            if (control.Controls.Count > 0)
                if (control.Controls[0] is TextBox)
                {
                    var textBox = control.Controls[0] as TextBox;
                    var fontColorValue = (ColorFont) textBox.Tag; 
                    // Parses the typed text with the converter for the current font's runtime type
                    // and stores it into the cell's own ColorFont. The color is left unchanged.
                    // Text the converter cannot read makes ConvertFromString return null, which
                    // sets the font to null.
                    fontColorValue.Font = (Font) ConvertFromString(textBox.Text, fontColorValue.Font.GetType());
                    return fontColorValue;
                }
            return null;
        }

        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            TreeTableView view = node.View;
            if (view == null)
            {
                throw new ArgumentException("The node is not associated with a view.");
            }

            // Carried by the button so its click handler can find the node and column after the
            // editing panel exists.
            var nodeIndexCellData = new NodeIndexCellData(node, nColumnIndex);
            var font = (ColorFont) node.CellValues[nColumnIndex];
            HorizontalAlignment horzAlign = view.Columns[nColumnIndex].TextAlign;
            var bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Editable);

            var textBox = new TextBox();
            var button = new Button();
            var panel = new Panel() { Bounds = bounds };

            string text = "...";
            // Button width scales with the view font, e.g. 9 pt gives 27 pixels. The button sits
            // at the right edge, and the text box takes the remaining width.
            var buttonSize = (int)(view.Font.SizeInPoints * 3);

            //create the button
            button.FlatStyle = FlatStyle.Standard;
            button.Text = text;
            button.Size = new Size(buttonSize, bounds.Height);
            button.Location = new Point(bounds.Width - buttonSize, 0);
            button.Font = view.Font;
            button.Tag = nodeIndexCellData;
            button.Click += OnFontButtonClick;

            // adjust the text box size
            bounds.Width -= buttonSize;

            // create the text box
            textBox.AutoSize = false;
            textBox.BackColor = view.BackColor;
            textBox.BorderStyle = BorderStyle.FixedSingle;
            textBox.Size = new Size(bounds.Width, bounds.Height);
            textBox.Location = Point.Empty;
            textBox.Font = view.Font;
            textBox.ForeColor = view.ForeColor;
            // A zero character means editing started without a keystroke, so the current font text
            // is shown and fully selected. Otherwise the typed character replaces it, with the
            // caret placed after it.
            textBox.Text = cImmediate == (char) 0 ? ConvertToString(font.Font) : cImmediate.ToString();
            textBox.TextAlign = horzAlign;
            // The cell's ColorFont instance travels with the text box so AcceptEdit can update it.
            textBox.Tag = font;

            // select all text
            if (cImmediate == (char) 0)
                textBox.SelectAll();
            else
                textBox.Select(1, 0);

            // add to the panel
            panel.Controls.Add(textBox);
            // Added after the text box so the text box stays at index 0, where AcceptEdit looks
            // for it.
            panel.Controls.Add(button);
            return panel;
        }

        /// <summary>
        /// Returns null for null text or when no converter accepts strings for the type.
        /// </summary>
        protected virtual object ConvertFromString(string stText, Type type)
        {
            if (stText != null)
            {
                var typeConv = System.ComponentModel.TypeDescriptor.GetConverter(type);
                if (typeConv != null && typeConv.CanConvertFrom(typeof (string)))
                    return typeConv.ConvertFromString(stText);
            }
            return null;
        }

        /// <summary>
        /// Returns null for a null value or when the converter cannot produce a string.
        /// </summary>
        protected virtual string ConvertToString(object value)
        {
            if (value != null)
            {
                var typeConv = System.ComponentModel.TypeDescriptor.GetConverter(value);

                if (typeConv != null && typeConv.CanConvertTo(typeof (string)))
                    return typeConv.ConvertToString(value);
            }
            return null;
        }

        /// <summary>
        /// Always false, so this editor does not request editing on a single click.
        /// </summary>
        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }

        /// <summary>
        /// Opens a font dialog that also offers color and effects. Confirmed choices go straight
        /// into the model node rather than through AcceptEdit. Throws when the node has no view or
        /// no model node.
        /// </summary>
        private void OnFontButtonClick(object sender, EventArgs e)
        {
            var fd = new FontDialog() { ShowColor = true, ShowEffects = true };

            var tag = (sender as Button).Tag;
            var cellData = tag as NodeIndexCellData;
            if (cellData != null)
            {
                TreeTableView view = cellData.Node.View;
                if (view == null)
                    throw new ArgumentException("The node is not associated with a view.");

                ITreeTableNode modelNode = view.GetModelNode(cellData.Node);
                if (modelNode == null)
                    throw new ArgumentException("The node is not associated to a model node.");

                // The dialog starts from the cell's current font and color. The running inline
                // edit is ended before the modal dialog opens.
                var localCellValue = (ColorFont) cellData.Node.CellValues[cellData.ColumnIndex];

                // init
                fd.Font = localCellValue.Font;
                fd.Color = localCellValue.Color;

                // stop any current edit
                cellData.Node.EndEdit(cellData.ColumnIndex, true);

                // On OK the same ColorFont instance is updated and then passed to the model node's
                // SetValue. Cancel leaves the cell unchanged.
                if (fd.ShowDialog(view) == DialogResult.OK)
                {
                    localCellValue.Font = fd.Font;
                    localCellValue.Color = fd.Color;
                    modelNode.SetValue(cellData.ColumnIndex, localCellValue);
                }
            }
        }
    }

    /// <summary>
    /// Renderer for ColorFont cells that throws on a null node, null graphics or missing view. It
    /// clips to the cell label while drawing.
    /// </summary>
    public class ColorFontTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        static ColorFontTreeTableViewRenderer()
        {
            // Static field initializers such as blackBrush run before this body, so the brush
            // exists when the shared instance is created.
            s_colorLabel = new ColorFontTreeTableViewRenderer(false);
        }

        public ColorFontTreeTableViewRenderer(bool bPathEllipses)
            : base(bPathEllipses)
        {
        }

        private static readonly ITreeTableViewRenderer s_colorLabel;

        public static ITreeTableViewRenderer ColorLabel
        {
            get { return s_colorLabel; }
        }

        private static readonly Brush blackBrush = new SolidBrush(Color.Black);

        /**
         * Draws a Cell of a Tree Table view
         */
        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (g == null)
                throw new ArgumentNullException("g");

            TreeTableView view = node.View;
            if (view == null)
                throw new ArgumentException("The node is not associated with a view.");

            var colorFont = (ColorFont) node.CellValues[nColumnIndex];
            StringFormat fmt = _leftFormat;
            var bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.CellLabel);
            // Saved so the finally block can restore the caller's clip after IntersectClip narrows
            // it to the cell.
            var clip = g.Clip;

            try
            {
                g.IntersectClip(bounds);
                using (var textBrush = new SolidBrush(view.ForeColor))
                {
                    using (var brush = new SolidBrush(colorFont.Color))
                    {
                        // Same bordered-swatch geometry as ColoredFontViewRenderer, one pixel of
                        // black around the color.
                        g.FillRectangle(blackBrush, bounds.X + 4, bounds.Y + 4, bounds.Height - 7, bounds.Height - 7);
                        g.FillRectangle(brush, bounds.X + 5, bounds.Y + 5, bounds.Height - 9, bounds.Height - 9);
                    }

                    bounds.X += bounds.Height + 5;
                    // Here the width shrinks by the full offset (height + 5), so the text
                    // rectangle ends at the cell's right edge.
                    bounds.Width -= bounds.Height + 5;
                    string fontString = ConvertToString(colorFont.Font);
                    g.DrawString(fontString, view.Font, textBrush, bounds, fmt);
                }
            }
            finally
            {
                g.Clip = clip;
            }
        }

        /**
         * Get the area of a cell that is a valid edit area for inline editing
         */
        public override Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return base.GetEditableArea(node, nColumnIndex, g);
        }

        public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return base.GetPreferredWidth(node, nColumnIndex, g);
        }
    }

    /// <summary>
    /// Renders a color cell value, either a Color or a named-color array, as a swatch twice as wide
    /// as it is tall. Beside it goes the color's text, drawn with the font style the base renderer
    /// reports for the node.
    /// </summary>
    public class ColorLabelTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        static ColorLabelTreeTableViewRenderer()
        {
            s_colorLabel = new ColorLabelTreeTableViewRenderer(false);
        }

        public ColorLabelTreeTableViewRenderer(bool bPathEllipses)
            : base(bPathEllipses)
        {
        }

        private static readonly ITreeTableViewRenderer s_colorLabel;

        public static ITreeTableViewRenderer ColorLabel
        {
            get { return s_colorLabel; }
        }

        private static readonly Brush blackBrush = new SolidBrush(Color.Black);

        public override void DrawCell(TreeTableViewNode node, int nModelColumnIndex, Graphics g)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (g == null)
                throw new ArgumentNullException("g");

            TreeTableView view = node.View;
            if (view == null)
                throw new ArgumentException("The node is not associated with a view.");

            ICellObjectHelper cellObject = GetHelperFromObject(node.CellValues[nModelColumnIndex]);
            StringFormat fmt = _leftFormat;
            var bounds = node.GetBounds(nModelColumnIndex, CellBoundsPortion.CellLabel);
            var clip = g.Clip;

            try
            {
                g.IntersectClip(bounds);
                using (var textBrush = new SolidBrush(view.ForeColor))
                {
                    Color color = default(Color);
                    bool bTranslucent = false;
                    // Any alpha below 255 is drawn as the opaque color with the same RGB, so the
                    // swatch never shows the background through it.
                    if (cellObject.Color.A < 255)
                    {
                        color = Color.FromArgb(cellObject.Color.R, cellObject.Color.G, cellObject.Color.B);
                        bTranslucent = true;
                    }
                    else
                        color = cellObject.Color;

                    using (new Font("Tahoma", 12, FontStyle.Bold))
                    {
                        using (var brush = new SolidBrush(color))
                        {
                            // The border is one pixel, as in the other renderers, but both squares
                            // are twice as wide. For height 18 the black rectangle is 29x11 and
                            // the color rectangle is 27x9.
                            g.FillRectangle(blackBrush, bounds.X + 4, bounds.Y + 4, bounds.Height * 2 - 7, bounds.Height - 7);
                            g.FillRectangle(brush, bounds.X + 5, bounds.Y + 5, bounds.Height * 2 - 9, bounds.Height - 9);
                        }
                    }
                    
                    // The text offset, 2 * height + 5, equals the extra width GetPreferredWidth
                    // adds for the swatch.
                    bounds.X += bounds.Height * 2 + 5;
                    bounds.Width -= (bounds.Height*2 + 5);
                    string s = cellObject.ConvertToString(this);
                    // For a translucent plain Color, the label is taken from the opaque color
                    // actually drawn, e.g. alpha 128 red is described as opaque red. Named colors
                    // keep their localized name.
                    if (bTranslucent)
                    {
                        if (cellObject is CellColorObjectHelper)
                            s = GetHelperFromObject(color).ConvertToString(this);
                    }
                    using (var font = new Font(view.Font, GetFontStyle(node, nModelColumnIndex)))
                    {
                            g.DrawString(s, font, textBrush, bounds, fmt);
                    }
                }
            }
            finally
            {
                g.Clip = clip;
            }
        }

        /**
         * Get the area of a cell that is a valid edit area for inline editing
         */
        public override Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return base.GetEditableArea(node, nColumnIndex, g);
        }

        /// <summary>
        /// Maps a cell value to a helper that gives both its swatch color and its label.
        /// </summary>
        internal ICellObjectHelper GetHelperFromObject(object cellValue)
        {
            if (cellValue is Color)
                return new CellColorObjectHelper((Color)cellValue);
            if (NamedColorHelper.IsNamedColor(cellValue))
                return new NamedColorObjectHelper((object[])cellValue);
			// Values that are neither a Color nor a named color are shown as white, with white's
			// text.
			return new CellColorObjectHelper(Color.White);
        }

        /// <summary>
        /// Common view of a cell value for DrawCell: the color to paint and the text to write.
        /// </summary>
        internal interface ICellObjectHelper
        {
            string ConvertToString(ColorLabelTreeTableViewRenderer renderer);
            Color Color { get; }
        }
        internal class NamedColorObjectHelper : ICellObjectHelper
        {
            public NamedColorObjectHelper(object[] namedColor)
            {
                // Rejects arrays that NamedColorHelper does not accept as named colors, so the
                // getters below work only on valid ones.
                if (!NamedColorHelper.IsNamedColor(namedColor))
                    throw new ArgumentException("namedColor");
                _namedColor = namedColor;
            }

            public string ConvertToString(ColorLabelTreeTableViewRenderer renderer)
            {
                return NamedColorHelper.GetLocalizedName(_namedColor);
            }

            public Color Color
            {
                get { return NamedColorHelper.GetColor(_namedColor); }
            }
            private object[] _namedColor;
        }

        /// <summary>
        /// Wraps a plain Color. Its text comes from the renderer's own ConvertToString, which is
        /// why the renderer is passed in.
        /// </summary>
        internal class CellColorObjectHelper : ICellObjectHelper
        {
            public CellColorObjectHelper(Color c)
            {
                _color = c;
            }

            public string ConvertToString(ColorLabelTreeTableViewRenderer renderer)
            {
                return renderer.ConvertToString(_color);
            }
            
            public Color Color
            {
                get { return _color; }
            }

            private Color _color;
        }

        /// <summary>
        /// Adds the swatch space to the base width: 5 + 2 * height, e.g. 41 pixels for a label
        /// height of 18.
        /// </summary>
        public override int GetPreferredWidth(TreeTableViewNode node, int nModelColumnIndex, Graphics g)
        {
            const int width = 5;
            var bounds = node.GetBounds(nModelColumnIndex, CellBoundsPortion.CellLabel);
            int nOffsetForColor = width + bounds.Height * 2;
            return base.GetPreferredWidth(node, nModelColumnIndex, g) + nOffsetForColor;
        }
        }
}
