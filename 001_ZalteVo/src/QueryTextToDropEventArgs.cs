/*
 * Event arguments carrying text about to be dropped and the int offset it goes to. Handlers can
 * replace TextToDrop, while Offset stays fixed, and QueryTextToDropEventArgs2 also carries the
 * Windows Forms IDataObject.
 */
using System;
using System.Windows.Forms;

namespace ZalteVo
{
	public class QueryTextToDropEventArgs : EventArgs
	{
		private int    _offset;
		private string _textToDrop;

		public QueryTextToDropEventArgs(string textToDrop, int offset)
		{
			_textToDrop = textToDrop;
			_offset     = offset;
		}

		public int Offset
		{
			get
			{
				return _offset;
			}
		}

		public string TextToDrop
		{
			get
			{
				return _textToDrop;
			}

			set
			{
				_textToDrop = value;
			}
		}
	}
    public class QueryTextToDropEventArgs2 : QueryTextToDropEventArgs
    {
        public IDataObject DataObject { get; private set; }

        public QueryTextToDropEventArgs2(string textToDrop, int offset, IDataObject dataObject)
            : base(textToDrop, offset) 
        {
            DataObject = dataObject; 
        }
    }
}
