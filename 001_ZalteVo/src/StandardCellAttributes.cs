using System;

namespace ZalteVo
{
	/// <summary>
	/// The fields below are identity keys; they are compared by reference, not by value.
	/// </summary>
	public abstract class StandardCellAttributes
	{
        #region Constructor and Destructor

        protected StandardCellAttributes()
        {}

        #endregion

        #region Fields

        public static readonly object BACK_COLOR = new Object(); // Backcolor of a cell
        public static readonly object CURSOR     = new Object(); // Cursor when the mouse is over a cell
        public static readonly object FONT       = new Object(); // Font of a cell
        public static readonly object FORE_COLOR = new Object(); // Forecolor of a cell
        
        #endregion
    }
}
