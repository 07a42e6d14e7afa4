using System.Collections.Generic;
using ZalteVo;

namespace AutoPkgManager
{
    /// <summary>
    /// A row of DetailForm's file tree: name, version and install state. Made with its parent, it
    /// joins the parent's children; a root node has no parent.
    /// </summary>
    internal class DetailDataNode : ITreeTableNode
    {
        private readonly object[] _values;
        private readonly DetailModel _model;
        private readonly DetailDataNode _parent;
        private readonly List<DetailDataNode> _children = new List<DetailDataNode>();

        public DetailDataNode(string sName, string sVersion, string sInstallState, DetailModel model, DetailDataNode parent)
        {
            // The view takes no null cell value: a file without a version shows an empty cell.
            _values = new object[] { sName ?? "", sVersion ?? "", sInstallState ?? "" };
            _model = model;
            _parent = parent;
            if (parent != null)
            {
                parent._children.Add(this);
            }
        }

        public int ChildCount
        {
            get { return _children.Count; }
        }

        public bool HasChildren
        {
            get { return _children.Count > 0; }
        }

        public ITreeTableNode Parent
        {
            get { return _parent; }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return _children[nIndex];
        }

        public int GetIndex(ITreeTableNode node)
        {
            return _children.IndexOf(node as DetailDataNode);
        }

        public object GetValue(int nColumnIndex)
        {
            return _values[nColumnIndex];
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public void SetValue(int nColumnIndex, object value)
        {
            _values[nColumnIndex] = value;
            _model.RaiseChanged(new TreeTableModelEventArgs(_parent, _parent == null ? -1 : _parent.GetIndex(this), this));
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            DetailDataNode node = _children[nIndex1];
            _children[nIndex1] = _children[nIndex2];
            _children[nIndex2] = node;
        }
    }
}
