using System;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
    /// <summary>
    /// a combo box to pick a color
    /// </summary>
    public class ColorPicker : UserControl
    {
		/// <summary>
		/// Set when the caller supplies a colour list. It replaces the standard known colours.
		/// </summary>
		private IColorItem[] _explicitColors;
        private WeakMulticastDelegate _ehSelectedColorChanged;
        private ComboBox _comboBox;

        private bool _bAllowEmptyColor;
        private bool _bAllowUnknownColor;

        /// <summary>
        /// Allow the user to pick explicit colors, these will replace the standard colors
        /// </summary>
		public Color[] Colors
		{
			set
			{
				// Replaces the whole item list and selects the first item, which raises
				// SelectedColorChanged.
				_explicitColors = Array.ConvertAll<Color, IColorItem>(value, c => new SimpleColorItem(c));
				InitializeColors(_explicitColors);
			}
		}

		/// <summary>
		/// Allow the user to pick explicit named colors, these will replace the standard colors
		/// </summary>
		public object[][] NamedColors
		{
			set
			{
				_explicitColors = Array.ConvertAll<object[], IColorItem>(value, c => new NamedColorItem(c));
				InitializeColors(_explicitColors);
			}
		}

		bool _bAllowAdditionalColors = true;

		string _toolTip = string.Empty;
		ToolTip _tt = new ToolTip();
		public string ToolTip
		{
			get { return _toolTip; }
			set
			{
				try
				{
					_toolTip = value;
					if (_tt != null)
					{
						_tt.SetToolTip(_comboBox, _toolTip);
					}
				}
				catch
				{
				}
			}
		}

        /// <summary>
        /// User selected color
        /// </summary>
        public Color Color
        {
            // Falls back to black when nothing is selected.
            get
            {
                int index = _comboBox.SelectedIndex;
                if (index >= 0)
                    return ((IColorItem)_comboBox.SelectedItem).Color;
                return Color.Black;
            }
            set
            {
                /* select the item that has the right color value */
                foreach (IColorItem item in _comboBox.Items)
                {
                	// Matches plain colours on RGB only, ignoring alpha, and never matches named
                	// or known colour items.
                	if (item is SimpleColorItem && item.Color.R == value.R && item.Color.G == value.G && item.Color.B == value.B)
                    {
     					_comboBox.SelectedItem = item;
                        return;
                    }
                }

                /* special color otherwise */
                if (!_bAllowAdditionalColors)
                    return;

                /* if there's a previously custom color, remove it first */
                for (int i = _comboBox.Items.Count - 1; i >= 0; --i)
                {
                    IColorItem item = (IColorItem)_comboBox.Items[i];
					if (item is SimpleColorItem && !item.Color.IsNamedColor && (_explicitColors == null || Array.IndexOf(_explicitColors, item) < 0))
                    {
                        _comboBox.Items.Remove(item);
                        break;
                    }
                }
				
				IColorItem newItem = new SimpleColorItem(value);
                _comboBox.Items.Add(newItem);
                _comboBox.SelectedItem = newItem;
            }
        }

		public object[] SelectedNamedColor
		{
			get 
			{
				NamedColorItem namedColor = _comboBox.SelectedItem as NamedColorItem;
				if (namedColor != null)
					return NamedColorHelper.CreateNamedColor(namedColor.Color, namedColor.CanonicalName, namedColor.Name);
				if (_comboBox.SelectedItem is KnownColorItem)
				{
					KnownColorItem knownColor = (KnownColorItem)_comboBox.SelectedItem;
					return NamedColorHelper.CreateNamedColor(knownColor.Color, knownColor.Name, knownColor.Name);
				}
				return null;
			}
			set
			{
				if (value == null)
					_comboBox.SelectedItem = null;
				else
				{
                    // A named colour is an array of at least colour, canonical name and display
                    // name.
                    if (value.Length < 3)
                        throw new ArgumentException("SelectedNamedColor", "Unexpected size of describing array");
                    // if already existing, select it
                    foreach (IColorItem item in _comboBox.Items)
                    {
                        NamedColorItem nci = item as NamedColorItem;
                        // Canonical names decide identity, so equal colours under different names
                        // stay separate items.
                        if (nci != null && nci.CanonicalName == NamedColorHelper.GetCanonicalName(value))
                        {
                            _comboBox.SelectedItem = item;
                            return;
                        }
                    }
                    NamedColorItem newItem = new NamedColorItem(value);
					_comboBox.Items.Add(newItem);
					_comboBox.SelectedItem = newItem;
				}
			}
		}
		
        /// <summary>
        /// color changed event
        /// </summary>
        public event EventHandler SelectedColorChanged
        {
            // Handlers are held through WeakMulticastDelegate and added at most once each.
            add { _ehSelectedColorChanged = WeakMulticastDelegate.CombineUnique(_ehSelectedColorChanged, value); }
            remove { _ehSelectedColorChanged = WeakMulticastDelegate.Remove(_ehSelectedColorChanged, value); }
        }

        /// <summary>
        /// create default color picker
        /// </summary>
        public ColorPicker() : this(true)
        {
        }

        /// <summary>
        /// Constructor calls into InitializeComponent and sets up the combo box.
        /// </summary>
        /// <param name="bAllowAdditionalColors">if true color can be selected from a color dialog</param>
        public ColorPicker(bool bAllowAdditionalColors) :this(bAllowAdditionalColors,false)
        {
        }

        public ColorPicker(bool bAllowAdditionalColors,bool bAllowEmptyColor) :this(bAllowAdditionalColors,bAllowEmptyColor,false)
        {
        }

        public ColorPicker(bool bAllowAdditionalColors,bool bAllowEmptyColor, bool bAllowUnknownColor)  
        {
            _bAllowEmptyColor = bAllowEmptyColor;
            _bAllowUnknownColor = bAllowUnknownColor;

            // The flags must be set before InitializeColors, because it reads them to add the
            // empty and unknown items.
            InitializeComponent();
            InitializeColors(COLORS);
            
            // Assigned after InitializeColors, which does not read this flag.
            _bAllowAdditionalColors = bAllowAdditionalColors;
        }


        /// <summary>
        /// Constructor calls into InitializeComponent and initializes the combo box with a list of available colors
        /// </summary>
        /// <param name="colors">available colors</param>
        public ColorPicker(Color[] colors) : this(colors, false)
        {
        }

        /// <summary>
        /// Constructor calls into InitializeComponent and initializes the combo box with a list of available colors
        /// </summary>
        /// <param name="colors">available colors</param>
        /// <param name="bAllowAdditionalColors">if true color can be selected from a color dialog</param>
        public ColorPicker(Color[] colors, bool bAllowAdditionalColors)
        {
            InitializeComponent();
			_explicitColors = Array.ConvertAll<Color, IColorItem>(colors, c => new SimpleColorItem(c));
            
            _bAllowAdditionalColors = bAllowAdditionalColors;

            InitializeColors(_explicitColors);
        }

		/// <summary>
		/// Constructor calls into InitializeComponent and initializes the combo box with a list of available named colors.
		/// </summary>
		/// <param name="namedColors">available named colors</param>
		public ColorPicker(object[][] namedColors) : this(namedColors, true)
		{
		}
		
		/// <summary>
		/// Constructor calls into InitializeComponent and initializes the combo box with a list of available named colors.
		/// </summary>
		/// <param name="namedColors">available named colors</param>
		/// <param name="bAllowAdditionalColors">if true color can be selected from a color dialog</param>
		public ColorPicker(object[][] namedColors, bool bAllowAdditionalColors)
		{
			if (namedColors == null)
				throw new ArgumentNullException("namedColors");
			
			InitializeComponent();
			_explicitColors = Array.ConvertAll<object[], IColorItem>(namedColors, c => new NamedColorItem(c));
			_bAllowAdditionalColors = bAllowAdditionalColors;
			InitializeColors(_explicitColors);
		}
		
		private void InitializeColors(IColorItem[] colors)
		{
			_comboBox.BeginUpdate();
			// Optional empty and unknown entries always come first, so index 0 is one of them when
			// they are enabled.
			_comboBox.Items.Clear();
            if (_bAllowEmptyColor)
            {
				NamedColorItem item = new NamedColorItem(new object[]{Color.Empty, 
														Strings.Color_Empty, 
														Strings.Color_Empty});
				_comboBox.Items.Add(item);
            }
			
            if (_bAllowUnknownColor)
            {
                _comboBox.Items.Add(new UnknownColorItem());
            }

			foreach(var color in colors)
				_comboBox.Items.Add(color);

			// A colour list that is empty throws here when there are no optional entries.
			_comboBox.SelectedIndex = 0;
			_comboBox.EndUpdate();
		}
		
        static readonly StringFormat STRING_FORMAT;
        static readonly IColorItem[] COLORS;

        static ColorPicker()
        {
            STRING_FORMAT = new StringFormat(StringFormat.GenericTypographic);
            STRING_FORMAT.Alignment = StringAlignment.Near;
            STRING_FORMAT.LineAlignment = StringAlignment.Center;
            STRING_FORMAT.FormatFlags |= StringFormatFlags.NoWrap;

			Array colorValues = Enum.GetValues(typeof(KnownColor));
			// Known colours are ordered by ColorComparer. System colours and fully transparent
			// ones are then left out.
			Array.Sort(colorValues, new ColorComparer());
			
			var standardColors = new System.Collections.Generic.List<IColorItem>();
			foreach (KnownColor knownColor in colorValues)
			{
				Color color = Color.FromKnownColor(knownColor);
				if (!(color.IsSystemColor || color.A == 0))
				{
					standardColors.Add(new KnownColorItem(color));
				}
			}
			
			COLORS = standardColors.ToArray();
		}

        /// <summary>
        /// Helper to select the custom color item
        /// </summary>
        public void SelectUnknownColor()
        {
            if (_bAllowUnknownColor)
            {
                foreach (IColorItem color in _comboBox.Items)
                {
                    if (color is UnknownColorItem)
                    {
                        _comboBox.SelectedItem = color;
                        break;
                    }
                }
            }
        }

        public bool IsUnknownColorSelected()
        {
            if (_bAllowUnknownColor)
                return _comboBox.SelectedItem is UnknownColorItem;
            return false;
        }
        
        /// <summary>
        ///  Owner drawing, paint the little rectangle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDrawItem(object sender, DrawItemEventArgs e)
        {
            // The background is painted only when enabled, so a disabled picker keeps its default
            // look.
            if (Enabled)
                e.DrawBackground();
            e.DrawFocusRectangle();

            // in some cases indicates no selection
            if (e.Index >= 0)
            {
                IColorItem col = (IColorItem)_comboBox.Items[e.Index];

                SolidBrush textBrush = new SolidBrush(e.ForeColor);
                SolidBrush brush = new SolidBrush(col.Color);

                Rectangle boxRc = new Rectangle();
                // The swatch sits at a fixed x of 5 and is 5 pixels wider than the item height: a
                // 16-pixel item gives a 21x9 box.
                boxRc.X = 5;
                boxRc.Y = e.Bounds.Y + 3;
                boxRc.Width = e.Bounds.Height + 5;
                boxRc.Height = e.Bounds.Height - 7;

                Rectangle textRc = new Rectangle();
                textRc.X = boxRc.Right + 3;
                textRc.Y = e.Bounds.Y;
                textRc.Width = e.Bounds.Width - textRc.X;
                textRc.Height = e.Bounds.Height;

                e.Graphics.FillRectangle(brush, boxRc);
                e.Graphics.DrawRectangle(Pens.Black, boxRc);
                e.Graphics.DrawString(col.Name, e.Font, textBrush, textRc, STRING_FORMAT);
            }
        }
        
        /// <summary>
        /// Fit control round combo box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnSizeChanged(object sender, EventArgs e)
        {
            // The user control follows the docked combo box size, whose height the combo box fixes
            // itself.
            Width = _comboBox.Width;
            Height = _comboBox.Height;
        }
        
        /// <summary>
        /// Notify subscribers on color change.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (_ehSelectedColorChanged != null)
            {
                _ehSelectedColorChanged.Invoke(new object[] { this, EventArgs.Empty });
            }
        }
        
        #region Component Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        void InitializeComponent()
        {
            this._comboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // _comboBox
            // 
            this._comboBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this._comboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this._comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBox.ItemHeight = 16;
            this._comboBox.Name = "_comboBox";
            this._comboBox.Size = new System.Drawing.Size(150, 22);
            this._comboBox.TabIndex = 0;
            this._comboBox.SizeChanged += new System.EventHandler(this.OnSizeChanged);
            this._comboBox.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChanged);
            this._comboBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
            // 
            // ColorPicker
            // 
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
			        this._comboBox});
            this.Name = "ColorPicker";
            this.Size = new System.Drawing.Size(150, 22);
            this.ResumeLayout(false);

        }
        #endregion



    }
}
