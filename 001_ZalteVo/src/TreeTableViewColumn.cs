/*
 * Describes one column of the tree-table view: its name, alignment, renderer, editor and
 * editability, plus a free Tag. Everything except Tag is fixed at construction.
 */
using System;
using System.Windows.Forms;

namespace ZalteVo
{
	public class TreeTableViewColumn
	{
		private HorizontalAlignment _alignment;
		private bool _bEditable = true;
		private ITreeTableViewEditor _editor = TextBoxTreeTableViewEditor.TextBox;
		private ITreeTableViewRenderer _renderer = LabelTreeTableViewRenderer.NormalString;
		private string _stName = string.Empty;
		private object _oTag;
		
		/// <summary>
		/// Rejects a null name, renderer or editor, so those getters never return null; alignment
		/// and the editable flag are taken as given.
		/// </summary>
		public TreeTableViewColumn(string stName, HorizontalAlignment alignment, ITreeTableViewRenderer renderer, ITreeTableViewEditor editor, bool bEditable)
		{
			if (stName == null)
				throw new ArgumentNullException("stName");
			if (renderer == null)
				throw new ArgumentNullException("renderer");
			if (editor == null)
				throw new ArgumentNullException("editor");
				
			_stName = stName;
			_alignment = alignment;
			_renderer = renderer;
			_editor = editor;
			_bEditable = bEditable;
		}

		public HorizontalAlignment Alignment
		{
			get { return _alignment; }
		}
		
		public bool Editable
		{
			get { return _bEditable; }
		}
		
		public ITreeTableViewEditor Editor
		{
			get { return _editor; }
		}
		
		public string Name
		{
			get { return _stName; }
		}
		
		public ITreeTableViewRenderer Renderer
		{
			get { return _renderer; }
		}
		
		public object Tag
		{
			get { return _oTag; }
			set { _oTag = value; }
		}
	}
}
