namespace ZalteVo
{
    /// <summary>
    /// Supplies information when a cell is about to be edited.
    /// </summary>
    public class CellEditEventArgs
    {
        #region Fields

        /// <summary>
        /// Backing field for <see cref="CancelEdit">CancelEdit</see>.
        /// </summary>
        protected bool _cancel;

        /// <summary>
        /// Backing field for <see cref="Cell">Cell</see>.
        /// </summary>
        protected TableCell _cell;

        /// <summary>
        /// Backing field for <see cref="Value">Value</see>.
        /// </summary>
        protected object _value;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes the edit cell query event arguments.
        /// </summary>
        public CellEditEventArgs(TableCell cell, object newValue)
        {
            _cell = cell;
            _value = newValue;
        }

        #endregion

        #region Properties

        /// <summary>
		/// Gets or sets whether editing should be cancelled.  Default is false.
		/// </summary>
		public bool CancelEdit
		{
			get { return _cancel; }
			set { _cancel = value; }
		}

		/// <summary>
		/// Gets the cell query is about.
		/// </summary>
		public TableCell Cell
		{
			get { return _cell; }
		}

		/// <summary>
		/// Gets the new value to be edited.
		/// </summary>
		public object Value
		{
			get { return _value; }
		}

		#endregion
    }
}
