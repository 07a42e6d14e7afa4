/*
 * Draws a cell's text and lets the user edit it in place. BeginEdit lays a borderless TextBox over
 * the cell on the host control. Return or a host focus change commits through EndEdit(false), and
 * Escape cancels with EndEdit(true). BeforeEdit can veto starting an edit, and AfterEdit can veto
 * committing one. The lazily built _format is shared by painting, Alignment and Wrap, so settings
 * made through those properties persist across paints.
 */
using System;
using System.Collections.Generic;
using _3S.CoDeSys.Utilities;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace ZalteVo
{
    public class GfxTextCell : GfxCell
    {
        #region Events

        /// <summary>
        /// Raised from EndEdit before the new text is read; setting Cancel leaves the text box open
        /// and makes EndEdit return false.
        /// </summary>
        public event CancelEventHandler AfterEdit
        {
            add { _ehAfterEdit = WeakMulticastDelegate.CombineUnique(_ehAfterEdit, value); }
            remove { _ehAfterEdit = WeakMulticastDelegate.Remove(_ehAfterEdit, value); }
        }
        private WeakMulticastDelegate _ehAfterEdit;

        /// <summary>
        /// Occurs after the Alignment property was changed.
        /// </summary>
        public event EventHandler AlignmentChanged
        {
            add { _ehAlignmentChanged = WeakMulticastDelegate.CombineUnique(_ehAlignmentChanged, value); }
            remove { _ehAlignmentChanged = WeakMulticastDelegate.Remove(_ehAlignmentChanged, value); }
        }
        private WeakMulticastDelegate _ehAlignmentChanged;

        /// <summary>
        /// Occurs when the cell would enter edit mode, can be canceled.
        /// </summary>
        public event CancelEventHandler BeforeEdit
        {
            add { _ehBeforeEdit = WeakMulticastDelegate.CombineUnique(_ehBeforeEdit, value); }
            remove { _ehBeforeEdit = WeakMulticastDelegate.Remove(_ehBeforeEdit, value); }
        }
        private WeakMulticastDelegate _ehBeforeEdit;

        public event EventHandler EditableChanged
        {
            add { _ehEditableChanged = WeakMulticastDelegate.CombineUnique(_ehEditableChanged, value); }
            remove { _ehEditableChanged = WeakMulticastDelegate.Remove(_ehEditableChanged, value); }
        }
        private WeakMulticastDelegate _ehEditableChanged;
        #endregion

        #region Attributes

        /// <summary>
        /// Copied into _format only when the format is first built or through the Alignment setter.
        /// </summary>
        protected StringAlignment _alignment = StringAlignment.Center;
        private bool _bEditable = true;
        protected StringFormat _format;
        /// <summary>
        /// Non-null only while an edit is active; EndEdit tests it to know whether there is a text
        /// box to take down.
        /// </summary>
        private TextBox _inlineTextBox;

        #endregion

        #region Methods

        /// <summary>
        /// EndEdit(false) commits any edit already running, and if AfterEdit vetoes that commit no
        /// new edit starts. Returns true only when a text box was placed; it returns false when the
        /// cell is not editable, BeforeEdit cancels or there is no host Control.
        /// </summary>
        public virtual bool BeginEdit()
        {
            if (EndEdit(false))
                if (Editable)
                {
                    CancelEventArgs e = new CancelEventArgs();
                    OnBeforeEdit(e);
                    if (e.Cancel)
                        return false;
                    if (Control != null)
                    {
                        _inlineTextBox = new TextBox();
                        _inlineTextBox.BorderStyle = BorderStyle.None;
                        _inlineTextBox.Bounds = Control.RectangleToControl(AbsoluteBounds);
                        _inlineTextBox.Font = Font;
                        _inlineTextBox.ForeColor = ForeColor;
                        // A TextBox does not accept a transparent BackColor, so white is used
                        // instead.
                        _inlineTextBox.BackColor = (BackColor != Color.Transparent) ? BackColor : Color.White;
                        _inlineTextBox.Text = Text;
                        // The box is added to the host before SelectAll and Focus, since a TextBox
                        // without a parent cannot take focus.
                        Control.Controls.Add(_inlineTextBox);
                        _inlineTextBox.SelectAll();
                        _inlineTextBox.Focus();
                        // EndEdit detaches both of these handlers when the edit ends.
                        _inlineTextBox.KeyDown += OnInlineTextBoxKeyDown;
                        Control.FocusChanged += OnControlFocusChanged;
                        return true;
                    }
                }
            return false;
        }

        /// <summary>
        /// Returns false only when AfterEdit cancels a commit, and the box then stays open.
        /// Otherwise the handlers are unhooked, the box is removed, focus returns to the host and
        /// the field is cleared before Text is assigned. With no active edit it only invalidates
        /// and returns true, which lets BeginEdit use it as a precondition.
        /// </summary>
        public virtual bool EndEdit(bool bCancel)
        {
            string	strNewText = null;
            if(_inlineTextBox != null && Control != null) {
                if(!bCancel) {
                    CancelEventArgs e = new CancelEventArgs();
                    OnAfterEdit(e);
                    if(e.Cancel)
                        return false;
                    strNewText = _inlineTextBox.Text;
                }
                _inlineTextBox.KeyDown -= OnInlineTextBoxKeyDown;
                Control.FocusChanged -= OnControlFocusChanged;
                Control.Controls.Remove(_inlineTextBox);
                Control.Focus();
                _inlineTextBox = null;
            }
            // strNewText stays null on cancel or when no edit was active, so Text is left
            // unchanged.
            if(strNewText != null)
                Text = strNewText;
            // Under Mono the host does not repaint the area of the removed TextBox afterwards.
            Invalidate();
            return true;
        }

        public override Size GetPreferredSize(Graphics measurementGraphics)
        {
            if(measurementGraphics == null)
                throw new ArgumentNullException("measurementGraphics");
            // Measures with the caller's Graphics, unlike PreferredSize, which creates one from
            // the host control.
            return measurementGraphics.MeasureString(Text, Font).ToSize();
        }
        /// <summary>
        /// Builds the format only once, with horizontal alignment from _alignment, vertical
        /// centering and ellipsis trimming; later calls leave an existing format, including its
        /// NoWrap flag, untouched.
        /// </summary>
        protected void InitFormat()
        {
            if(_format == null)
            {
                _format = new StringFormat(StringFormat.GenericDefault);
                _format.Alignment = _alignment;
                _format.LineAlignment = StringAlignment.Center;
                _format.Trimming = StringTrimming.EllipsisCharacter;
            }
        }

        /// <summary>
        /// The same CancelEventArgs instance goes to every handler, so a Cancel set by any handler
        /// is visible to the caller afterwards.
        /// </summary>
        protected virtual void OnAfterEdit(CancelEventArgs e)
        {
            if (_ehAfterEdit != null)
            {
                object[] invokeArgs = new object[] { this, e };
                _ehAfterEdit.Invoke(invokeArgs);
            }
        }

        protected virtual void OnAlignmentChanged(EventArgs e)
        {
            if (_ehAlignmentChanged != null)
            {
                object[] invokeArgs = new object[] { this, e };
                _ehAlignmentChanged.Invoke(invokeArgs);
            }
        }

        protected virtual void OnBeforeEdit(CancelEventArgs e)
        {
            if (_ehBeforeEdit != null)
            {
                object[] invokeArgs = new object[] { this, e };
                _ehBeforeEdit.Invoke(invokeArgs);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            // Only a click while the cell already has focus starts editing.
            if (Focused)
                BeginEdit();
        }

        private void OnControlFocusChanged(object sender, EventArgs e)
        {
            // A focus change on the host commits the edit once this cell is no longer focused.
            if (!Focused)
                EndEdit(false);
        }

        protected virtual void OnEditableChanged(EventArgs e)
        {
            if (_ehEditableChanged != null)
            {
                object[] invokeArgs = new object[] { this, e };
                _ehEditableChanged.Invoke(invokeArgs);
            }
        }

        private void OnInlineTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Return commits and Escape cancels; other keys reach the text box normally.
            if(e.KeyCode == Keys.Return)
                EndEdit(false);
            else if(e.KeyCode == Keys.Escape)
                EndEdit(true);
        }

        private void OnInlineTextBoxLostFocus(object sender, EventArgs e)
        {
            EndEdit(false);
        }

        /// <summary>
        /// Text is blue when the cell is selected. It is drawn in the bounds widened by 5 pixels,
        /// and a focused cell gets a focus rectangle inflated by 1 pixel in the text color.
        /// Example: bounds (10,10,100,20) give a text rectangle 105 wide and a focus rectangle
        /// (9,9,102,22).
        /// </summary>
        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            base.OnPaintCellLayer(e);
            Color fontColor = Selected ? Color.Blue : ForeColor;
            InitFormat();

            using (Brush fontBrush = new SolidBrush(fontColor))
            {
                using (Brush bgBrush = new SolidBrush(BackColor))
                {
                    e.Graphics.FillRectangle(bgBrush, AbsoluteBounds);
                }

                Rectangle rect = AbsoluteBounds;
                rect.Width += 5;

                e.Graphics.DrawString(Text, Font, fontBrush, rect, _format);
            }
            if(Focused)
            {
                Rectangle rect = AbsoluteBounds;
                rect.Inflate(1, 1);
                ControlPaint.DrawFocusRectangle(e.Graphics, rect, fontColor, BackColor);
            }
        }
        #endregion

        #region Properties

        public StringAlignment Alignment
        {
            get { return _alignment; }
            set
            {
                // AlignmentChanged is raised only when the value actually changes.
                if (value != _alignment)
                {
                    _alignment = value;
                    // An existing format is updated in place so a Wrap setting made earlier is kept.
                    if (_format != null)
                        _format.Alignment = value;
                    OnAlignmentChanged(EventArgs.Empty);
                }
            }
        }

        public override Rectangle DisplayRectangle
        {
            // Expressed in the cell's own coordinates: origin at zero with the cell's size.
            get { return new Rectangle(Point.Empty, Size); }
        }

        public bool Editable
        {
            get { return _bEditable; }
            set
            {
                // EditableChanged is raised only on an actual change; an edit already in progress
                // is not ended here.
                if (value != _bEditable)
                {
                    _bEditable = value;
                    OnEditableChanged(EventArgs.Empty);
                }
            }
        }

        public Control InlineTextBox
        {
            // Null whenever no edit is in progress.
            get { return _inlineTextBox; }
        }

        public override Size PreferredSize
        {
            get
            {
                using (Graphics g = Control.CreateGraphics())
                {
                    SizeF	sizef = g.MeasureString(Text, Font, -1);
                    return sizef.ToSize();
                }
            }
        }

        public override bool UserCanMove
        {
            // The user can select these cells but can neither move nor resize them.
            get { return false; }
        }

        public override bool UserCanResize
        {
            get { return false; }
        }

        public override bool UserCanSelect
        {
            get { return true; }
        }

        /// <summary>
        /// Wrap is true when NoWrap is absent from the format flags. Both accessors build the
        /// format first, so a setting made before the first paint persists. Example: false adds
        /// NoWrap, and true clears only that bit with &amp;~, keeping any other flags.
        /// </summary>
        public bool Wrap
        {
            get
            {
                InitFormat();
                return (_format.FormatFlags & StringFormatFlags.NoWrap) == 0;
            }
            set
            {
                InitFormat();
                if(value)
                    _format.FormatFlags = _format.FormatFlags &~ StringFormatFlags.NoWrap;
                else
                    _format.FormatFlags |= StringFormatFlags.NoWrap;
            }
        }

#endregion
    }
}
