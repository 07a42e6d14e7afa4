/*
 * Event data carrying the IntelliSense item that was chosen, fixed at construction.
 */
using System;

namespace ZalteVo
{
    public class IntelliSenseEventArgs : EventArgs
    {
        #region Public property
        public IntelliSenseItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
        }
        #endregion

        #region Construction
        public IntelliSenseEventArgs(IntelliSenseItem selectedItem)
        {
            _selectedItem = selectedItem;
        }
        #endregion

        #region Private variables
        private  IntelliSenseItem _selectedItem;
        #endregion
    }
}
