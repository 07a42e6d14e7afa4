using System;
using System.Drawing;

namespace ZalteVo {

    /// <summary>
    /// One cell of a quick tip parameter line: immutable text with a font style, plus an internal
    /// layout position and size. Equality and hashing use only Text and FontStyle, so two cells
    /// with the same text and style are equal wherever they were laid out.
    /// </summary>
    public class QuickTipParameterCell {

        #region Constructors (1) 

        public QuickTipParameterCell(string text, FontStyle fontStyle) {
            // Rejecting null keeps Text non-null for GetHashCode, since the setter is private.
            if (text == null) {
                throw new ArgumentNullException("text");
            }
            this.Text = text;
            this.FontStyle = fontStyle;
        }

        #endregion Constructors 

        #region Methods (2) 

        // Public Methods (2) 

        public override bool Equals(object obj) {
          QuickTipParameterCell parameterCell2 = obj as QuickTipParameterCell;
          if (parameterCell2 == null) {
            return false;
          }
          if (this.Text != parameterCell2.Text)
          {
            return false;
          }
          if (this.FontStyle != parameterCell2.FontStyle)
          {
            return false;
          }
          return true;
        }

          public override int GetHashCode() {
              return this.Text.GetHashCode() ^ this.FontStyle.GetHashCode();
          }

        #endregion Methods 
        #region Properties (7) 

        // Public Properties (2) 

        public FontStyle FontStyle { get; private set; }

        public string Text { get; private set; }

        // Internal Properties (5) 

        internal int Height { get; set; }

        /// <summary>
        /// Composed fresh from X, Y, Width and Height on each read. Because Rectangle is a struct,
        /// changing the returned value has no effect on the cell.
        /// </summary>
        internal Rectangle LayoutRectangle {
            get {
                return new Rectangle(this.X, this.Y, this.Width, this.Height); 
            }
        }

        internal int Width { get; set; }

        internal int X { get; set; }

        internal int Y { get; set; }
        #endregion Properties 
    }
}
