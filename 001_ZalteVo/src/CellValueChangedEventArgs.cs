namespace ZalteVo
{
    public class CellValueChangedEventArgs
    {
        /// <summary>
        /// Backing field for <see cref="Cell">Cell</see>.
        /// </summary>
        protected TableCell _cell;

        public CellValueChangedEventArgs(TableCell cell)
        {
            _cell = cell;
        }

        /// <summary>
        /// Gets the cell query is about.
        /// </summary>
        public TableCell Cell
        {
            get { return _cell; }
        }

    }
}
