using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZalteVo
{
    /// <summary>
    /// This class represents an extended color picker, containing two numeric up / down controls separated by a color slider.
    /// </summary>
    public partial class ColorAlphaControl : UserControl
    {
        #region Data

        bool _bInValueChanged = false;
        int _value = 0;

        #endregion

        /// <summary>
        /// Occurs when the value of the picker has been changed.
        /// </summary>
        public event EventHandler<EventArgs> ValueChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        public ColorAlphaControl()
        {
            InitializeComponent();
        }

        #region callbacks
        // slider changed ...
        private void _ColorSlider__ValueChanged(object sender, EventArgs e)
        {
            // The field is set before the guard, so Value is correct even while both controls are
            // being synchronized.
            _value = _ColorSlider.Value;

            if (!_bInValueChanged)
                SetValueInControls();
        }

        // numeric up down changed ..
        private void _numericUpDown_TextChanged(object sender, EventArgs e)
        {
            // Both TextChanged and ValueChanged feed the value, so typed text is taken before the
            // value is committed.
            _value = (int)_numericUpDown.Value;

            if (!_bInValueChanged)
                SetValueInControls();
        }

        // numeric up down value changed ...
        private void _numUpDown_ValueChanged(object sender, EventArgs e)
        {
            _value = (int)_numericUpDown.Value;

            if (!_bInValueChanged)
                SetValueInControls();
        }
        #endregion

        /// <summary>
        /// Initialization/
        /// </summary>
        /// <param name="rect">Rectangle in which the <paramref name="ColorAlphaControl"/> has to be placed.</param>
        /// <param name="value">Initial color value.</param>
        /// <param name="ParentColorValue">Parent color</param>
        public void Initialize(Rectangle rect, object value, Color ParentColorValue)
        {
            _value = (int)value;
            _numericUpDown.Value = Convert.ToDecimal(value);
            Bounds = rect;

            // 50 pixels go to the numeric box and 4 to margins; the slider covers 0 to 255, the
            // alpha range.
            _ColorSlider.InitializeValues(rect.Width - 50 - 4, value, 0, 255, ParentColorValue);
            _numericUpDown.Location = new Point(_ColorSlider.Location.X + _ColorSlider.Width + 2, 0);
        }

        #region methods
        /// <summary>
        /// Raise the <see cref="ColorAlphaControl.ValueChanged"/> event.
        /// </summary>
        private void RaiseValueChanged()
        {
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the current value in the color slider as well as in the up down control.
        /// </summary>
        private void SetValueInControls()
        {
            // Setting both controls raises their change events again; the flag stops that from
            // recursing and from raising ValueChanged twice.
            _bInValueChanged = true;
            _numericUpDown.Value = _value;
            _ColorSlider.Value = _value;

            RaiseValueChanged();

            _bInValueChanged = false;
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets the current selected value. 
        /// </summary>
        public int Value
        {
            get { return _value; }
        }

        #endregion

    }
}
