/*
 * Extends the WinForms TreeView with a multi-node selection that it draws itself. OnBeforeSelect
 * cancels every native selection change and instead updates a hashtable of selected nodes through
 * SelectNode, DeselectNode and their batch forms, which raise BeforeSelectEx (vetoable),
 * AfterSelectEx and SelectionChanged. Three node references steer input: the anchor starts Shift
 * ranges, the caret is the keyboard position that gets the focus rectangle, and the click node is
 * the one held down with the mouse. OnPaint drops references to nodes no longer in the tree,
 * computes column widths, then draws each visible node in layers. Key and mouse handlers move
 * these references, change the selection and raise TriggerContextMenu.
 */
#region Using directives

using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using _3S.CoDeSys.Utilities;

#endregion

namespace ZalteVo
{
    public class TreeViewEx : TreeView
    {
        #region Constructors & destructor

        public TreeViewEx()
        {
            // The same StringFormat is used for both measuring and drawing text, so the measured
            // width in GetRealNodeBounds matches what DrawString paints: left aligned, vertically
            // centred, one line and no trimming.
            _stringFormat.Alignment = StringAlignment.Near;
            _stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
            _stringFormat.LineAlignment = StringAlignment.Center;
            _stringFormat.Trimming = StringTrimming.None;

            _linePen = new Pen(SystemColors.Control);
            _linePen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;

            // Creates the internal glyph image list. It must exist before the first paint, because
            // OnPaint reads its image size to work out the column widths.
            InitializeComponent();
            // UserPaint hands all node drawing to OnPaint, and double buffering keeps the many
            // Refresh calls from flickering.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Start of Shift range selections. Setting it repaints but leaves the selection unchanged.
        /// </summary>
        public TreeNode AnchorNode
        {
            get { return _anchorNode; }
            set
            {
                _anchorNode = value;
                Refresh();
            }
        }

        /// <summary>
        /// Keyboard position, drawn with the focus rectangle while the control has focus. Setting
        /// it repaints only.
        /// </summary>
        public TreeNode CaretNode
        {
            get { return _caretNode; }
            set
            {
                _caretNode = value;
                Refresh();
            }
        }

        public virtual TreeNode SelectedNode
        {
            get { throw new InvalidOperationException(); }
            // Replaces the whole selection with this one node. A null value clears the set,
            // because SelectNode(null) empties the hashtable.
            set { SelectedNodes = new TreeNode[] { value }; }
        }

        public TreeNode[] SelectedNodes
        {
            // Returns a fresh array copied from the hashtable keys, so callers may change the
            // selection while looping over it. Hashtable order is unspecified, so the array is not
            // in tree order.
            get
            {
                ICollection nodes = _selectedNodes.Keys;
                TreeNode[] arrNodes = new TreeNode[nodes.Count];

                nodes.CopyTo(arrNodes, 0);

                return arrNodes;
            }
            set
            {
                // Clears without raising SelectionChanged, so that SelectNodes raises it only
                // once, for the whole replacement.
                DeselectAllNodes(false);
                SelectNodes(value, true);

                Refresh();
            }
        }

        #endregion

        #region Event handling

        public event TreeViewExEventHandler AfterSelectEx
        {
            // Each event keeps its own WeakMulticastDelegate holder and is raised by Invoke with
            // an object array of sender and arguments. CombineUnique is used for adding a handler.
            add { _ehAfterSelectEx = WeakMulticastDelegate.CombineUnique(_ehAfterSelectEx, value); }
            remove { _ehAfterSelectEx = WeakMulticastDelegate.Remove(_ehAfterSelectEx, value); }
        }

        /// <summary>
        /// Raised before each single node is selected or deselected. A handler that sets Cancel
        /// stops that one change.
        /// </summary>
        public event TreeViewExCancelEventHandler BeforeSelectEx
        {
            add { _ehBeforeSelectEx = WeakMulticastDelegate.CombineUnique(_ehBeforeSelectEx, value); }
            remove { _ehBeforeSelectEx = WeakMulticastDelegate.Remove(_ehBeforeSelectEx, value); }
        }

        public event EventHandler SelectionChanged
        {
            add { _ehSelectionChanged = WeakMulticastDelegate.CombineUnique(_ehSelectionChanged, value); }
            remove { _ehSelectionChanged = WeakMulticastDelegate.Remove(_ehSelectionChanged, value); }
        }

        public event TreeViewExContextMenuEventHandler TriggerContextMenu
        {
            add { _ehTriggerContextMenu = WeakMulticastDelegate.CombineUnique(_ehTriggerContextMenu, value); }
            remove { _ehTriggerContextMenu = WeakMulticastDelegate.Remove(_ehTriggerContextMenu, value); }
        }

        private WeakMulticastDelegate _ehAfterSelectEx;
        private WeakMulticastDelegate _ehBeforeSelectEx;
        private WeakMulticastDelegate _ehSelectionChanged;
        private WeakMulticastDelegate _ehTriggerContextMenu;

        #endregion

        #region Private instance methods

        /// <summary>
        /// Orders two nodes by tree (pre-order) position. It builds each node's root-to-node path,
        /// and at the first level where the paths differ it returns the difference of sibling
        /// indices. Example: A/B (B at index 1) against A/C (C at index 3) differ at level 1,
        /// giving 1 - 3 = -2, so B comes first. When one path is a prefix of the other, the shorter
        /// one is the ancestor and comes first: A against A/B returns 1 - 2 = -1.
        /// </summary>
        private static int CompareNodes(TreeNode firstNode, TreeNode secondNode)
        {
            ArrayList firstNodes = new ArrayList();
            ArrayList secondNodes = new ArrayList();

            for (; firstNode != null; firstNode = firstNode.Parent)
            {
                // Inserting at 0 while climbing puts the root first in the list.
                firstNodes.Insert(0, firstNode);
            }

            for (; secondNode != null; secondNode = secondNode.Parent)
            {
                secondNodes.Insert(0, secondNode);
            }

            int lLevel;

            for (lLevel = 0; lLevel < Math.Min(firstNodes.Count, secondNodes.Count); lLevel++)
            {
                if (firstNodes[lLevel] != secondNodes[lLevel])
                {
                    return ((TreeNode)firstNodes[lLevel]).Index - ((TreeNode)secondNodes[lLevel]).Index;
                }
            }

            return firstNodes.Count - secondNodes.Count;
        }

        /// <summary>
        /// Loops over the snapshot array from SelectedNodes, which lets DeselectNode remove entries
        /// from the hashtable during the loop. Each node's own deselection runs without
        /// SelectionChanged, which is then raised at most once at the end.
        /// </summary>
        private void DeselectAllNodes(bool bFireSelectionChanged)
        {
            foreach (TreeNode node in SelectedNodes)
            {
                DeselectNode(node, false);
            }

            if (bFireSelectionChanged && _ehSelectionChanged != null)
            {
                object[] args = new object[2] { this, EventArgs.Empty };
                _ehSelectionChanged.Invoke(args);
            }
        }

        private void DeselectNode(TreeNode node, bool bFireSelectionChanged)
        {
            // Cancel starts false. BeforeSelectEx handlers may set it to keep this node selected.
            TreeViewExCancelEventArgs e = new TreeViewExCancelEventArgs(node, false);

            if (_ehBeforeSelectEx != null)
            {
                object[] _args = new object[] { this, e };
                _ehBeforeSelectEx.Invoke(_args);
            }
            if (e.Cancel == false)
            {
                // The key check lets this run for a node that is not selected, and the events
                // below are still raised for it.
                if (_selectedNodes.ContainsKey(node))
                {
                    _selectedNodes.Remove(node);
                }

                TreeViewExEventArgs e1 = new TreeViewExEventArgs(node, false);

                if (_ehAfterSelectEx != null)
                {
                    object[] _args = new object[] { this, e };
                    _ehAfterSelectEx.Invoke(_args);
                }
                if (bFireSelectionChanged && _ehSelectionChanged != null)
                {
                    object[] args = new object[2] { this, EventArgs.Empty };
                    _ehSelectionChanged.Invoke(args);
                }
            }
        }

        /// <summary>
        /// Disposes the container that owns the internal image list.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Paints the highlight and focus rectangle for one node. A node counts as highlighted
        /// while it is selected or held down with the mouse (_clickNode), unless HideSelection is
        /// on and the control lacks focus.
        /// </summary>
        private void DrawBackground(Graphics g, TreeNode node)
        {
            bool bSelected = IsNodeSelected(node) || (node == _clickNode);

            if (ContainsFocus == false && HideSelection)
            {
                bSelected = false;
            }

            // Uses the measured text width, so without FullRowSelect only the text area gets the
            // highlight, not the full native row.
            Rectangle bounds = GetRealNodeBounds(g, node);

            if (FullRowSelect == true)
            {
                bounds.X = 0;
                bounds.Width = Width;
            }

            // adjust to allow room for focus rectangle
            bounds.Width -= 1;
            bounds.Height -= 1;

            Pen outline;
            if (ContainsFocus)
            {
                outline = SystemPens.Highlight;
            }
            else
            {
                outline = new Pen(SystemColors.InactiveCaption);
            }

            // Highlight colour while focused, inactive caption colour otherwise.
            if (bSelected)
            {
                Brush nodeBrush;
                if (ContainsFocus)
                {
                    nodeBrush = new SolidBrush(SystemColors.Highlight);
                }
                else
                {
                    nodeBrush = new SolidBrush(SystemColors.InactiveCaption);
                }
                g.FillRectangle(nodeBrush, bounds);
            }

            // The focus rectangle goes only on the caret, so when the caret is not selected it can
            // be seen on an unselected node.
            if (node == _caretNode && ContainsFocus)
            {
                ControlPaint.DrawFocusRectangle(g, bounds, ForeColor, BackColor);
            }
        }

        /// <summary>
        /// The checkbox column sits to the left of the image column. Example: text at x = 100 with
        /// a 17 pixel image column and 15 pixel glyphs gives x = 100 - 17 - 17 = 66.
        /// </summary>
        private void DrawCheckBox(Graphics g, TreeNode node)
        {
            if (CheckBoxes)
            {
                // Images enum values index the internal glyph strip.
                int index = node.Checked ? (int)Images.Checked : (int)Images.Unchecked;
                Rectangle bounds = GetRealNodeBounds(g, node);
                // The y value centres the glyph on the row. Example: top 16, bottom 32 and height
                // 15 give (48 - 15) / 2 = 16.
                _internalImageList.Draw(
                    g,
                    bounds.Left - _nImageWidth - _nCheckBoxWidth,
                    (bounds.Top + bounds.Bottom - _internalImageList.ImageSize.Height) / 2,
                    _internalImageList.ImageSize.Width,
                    _internalImageList.ImageSize.Height,
                    index);
            }
        }

        /// <summary>
        /// A selected node uses its own SelectedImageIndex, or the control's when that is negative.
        /// Other nodes fall back from ImageIndex in the same way. An index outside the list draws
        /// nothing.
        /// </summary>
        private void DrawImage(Graphics g, TreeNode node)
        {
            if (ImageList != null)
            {
                int index;
                if (IsNodeSelected(node))
                {
                    index = node.SelectedImageIndex >= 0 ? node.SelectedImageIndex : SelectedImageIndex;
                }
                else
                {
                    index = node.ImageIndex >= 0 ? node.ImageIndex : ImageIndex;
                }

                Rectangle bounds = GetRealNodeBounds(g, node);
                if (index >= 0 && index < ImageList.Images.Count)
                {
                    ImageList.Draw(g,
                        bounds.Left - _nImageWidth,
                        (bounds.Top + bounds.Bottom - ImageList.ImageSize.Height) / 2,
                        ImageList.ImageSize.Width,
                        ImageList.ImageSize.Height,
                        index);
                }
            }
        }

        /// <summary>
        /// Draws the dotted tree lines from right to left, one column per level. l starts at the
        /// centre of the indent just left of the plus/minus column. Example: text at 100, image
        /// column 18, no checkboxes, Indent 20 gives l = 100 - 18 - 0 - 10 - 1 = 71, and each
        /// ancestor level is 20 further left.
        /// </summary>
        private void DrawLines(Graphics g, TreeNode node)
        {
            if (ShowLines)
            {
                Rectangle bounds = GetRealNodeBounds(g, node);
                int l = bounds.Left - _nImageWidth - _nCheckBoxWidth - Indent / 2 - 1;
                int t = bounds.Top;
                int b = bounds.Bottom;
                int c = (t + b) / 2 - 1;
                bool bFirst = true;
                int left = l;
                while (node != null)
                {
                    // At every level whose node has a later sibling, a full-height vertical line
                    // runs through the row. At the node's own level, a last child draws only the
                    // top half down to the centre, which forms the corner of an L. Ancestor levels
                    // without a later sibling draw nothing.
                    if (GetNextSibling(node) == null)
                    {
                        if (bFirst)
                        {
                            g.DrawLine(SystemPens.Control, l, t, l, c);
                        }
                    }
                    else
                    {
                        g.DrawLine(SystemPens.Control, l, t, l, b);
                    }
                    node = node.Parent;
                    l -= Indent;
                    bFirst = false;
                }

                // Horizontal stub from the node's own vertical line to the middle of the indent,
                // at the row centre.
                g.DrawLine(SystemPens.Control, left, c, left + Indent / 2, c);
            }
        }

        /// <summary>
        /// Drawn only for nodes with children: minus when expanded, plus when collapsed, in the
        /// column left of the checkbox and image columns.
        /// </summary>
        private void DrawPlusMinus(Graphics g, TreeNode node)
        {
            if (ShowPlusMinus && node.Nodes.Count > 0)
            {
                int index = node.IsExpanded ? (int)Images.Minus : (int)Images.Plus;
                Rectangle bounds = GetRealNodeBounds(g, node);
                _internalImageList.Draw(
                    g,
                    bounds.Left - _nImageWidth - _nCheckBoxWidth - _nPlusMinusWidth,
                    (bounds.Top + bounds.Bottom - _internalImageList.ImageSize.Height) / 2,
                    _internalImageList.ImageSize.Width,
                    _internalImageList.ImageSize.Height,
                    index);
            }
        }

        /// <summary>
        /// Selected text is drawn in the highlight text colour only while focused. Hot tracking
        /// underlines the node under the mouse pointer and switches it to the hot-track colour,
        /// judged against the measured text bounds.
        /// </summary>
        private void DrawText(Graphics g, TreeNode node)
        {
            Font font = node.NodeFont != null ? node.NodeFont : Font;
            Brush brush = null;
            Rectangle bounds = GetRealNodeBounds(g, node);

            if (ContainsFocus && IsNodeSelected(node))
            {
                brush = SystemBrushes.HighlightText;
            }
            else
            {
                brush = SystemBrushes.ControlText;
            }

            if (HotTracking == true)
            {
                Point pt = PointToClient(Control.MousePosition);
                if (bounds.Contains(pt))
                {
                    font = new Font(font, font.Style | FontStyle.Underline);
                    brush = SystemBrushes.HotTrack;
                }
            }
            g.DrawString(node.Text, font, brush, bounds, _stringFormat);
        }

        /// <summary>
        /// Pre-order successor over the whole tree, expanded or not: first child, else next
        /// sibling, else the next sibling of the nearest ancestor that has one, else null at the
        /// end of the tree.
        /// </summary>
        private TreeNode GetNextNode(TreeNode node)
        {
            if (node.Nodes.Count != 0)
            {
                return node.Nodes[0];
            }
            TreeNode nextNode = GetNextSibling(node);
            if (nextNode != null)
            {
                return nextNode;
            }
            for (TreeNode n = node.Parent; n != null; n = n.Parent)
            {
                nextNode = GetNextSibling(n);
                if (nextNode != null)
                {
                    return nextNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Root nodes have no Parent, so their siblings come from the control's own Nodes
        /// collection.
        /// </summary>
        private TreeNode GetNextSibling(TreeNode node)
        {
            int i = node.Index;

            if (node.Parent == null)
            {
                if (i + 1 < Nodes.Count)
                {
                    return Nodes[i + 1];
                }
            }
            else
            {
                if (i + 1 < node.Parent.Nodes.Count)
                {
                    return node.Parent.Nodes[i + 1];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the nodes between two endpoints in pre-order, inclusive, whichever order the
        /// endpoints are given in. With bVisibleOnly, nodes inside collapsed branches are skipped,
        /// but the end node is always added. The walk relies on endNode coming after startNode in
        /// pre-order, which the swap below guarantees.
        /// </summary>
        private TreeNode[] GetNodeRange(TreeNode startNode, TreeNode endNode, bool bVisibleOnly)
        {
            ArrayList selRange = new ArrayList();

            // Without an anchor in this tree, the range is the end node alone.
            if (startNode == null || startNode.TreeView != this)
            {
                startNode = endNode;
            }

            // A positive compare means start lies after end, so they are swapped and the walk
            // always goes forward.
            if (CompareNodes(startNode, endNode) > 0)
            {
                TreeNode tempNode = startNode;
                startNode = endNode;
                endNode = tempNode;
            }

            for (TreeNode node = startNode; node != endNode; node = GetNextNode(node))
            {
                if (bVisibleOnly == false || IsNodeVisible(node))
                {
                    selRange.Add(node);
                }
            }

            selRange.Add(endNode);

            TreeNode[] selNodes = new TreeNode[selRange.Count];
            selRange.CopyTo(selNodes);

            return selNodes;
        }

        /// <summary>
        /// Keeps the native position and height but replaces the width with the measured text
        /// width, rounded up, using the node's own font if it has one.
        /// </summary>
        private Rectangle GetRealNodeBounds(Graphics g, TreeNode node)
        {
            System.Diagnostics.Debug.Assert(g != null);
            System.Diagnostics.Debug.Assert(node != null);

            Rectangle nodeBounds = node.Bounds;
            Font nodeFont = node.NodeFont != null ? node.NodeFont : Font;
            nodeBounds.Width = (int)Math.Ceiling(g.MeasureString(node.Text, nodeFont, -1, _stringFormat).Width);

            return nodeBounds;
        }

        /// <summary>
        /// Loads a 15 by 15 glyph strip from the class resources, with magenta as transparent. The
        /// Images enum values are used as indices into this strip, so its image order must match
        /// Plus, Minus, Checked, Unchecked.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ResourceManager resources = new ResourceManager(typeof(TreeViewEx));

            _internalImageList = new ImageList(components);
            _internalImageList.ColorDepth = ColorDepth.Depth8Bit;
            _internalImageList.ImageSize = new Size(15, 15);
            _internalImageList.ImageStream =
                    ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_internalImageList.ImageStream")));
            _internalImageList.TransparentColor = Color.Magenta;
        }

        /// <summary>
        /// Selection membership comes only from the private hashtable. The native SelectedNode is
        /// not used.
        /// </summary>
        public bool IsNodeSelected(TreeNode node)
        {
            return _selectedNodes.ContainsKey(node);
        }

        /// <summary>
        /// Visible here means every ancestor is expanded. Scroll position is not considered, and
        /// root nodes are always visible.
        /// </summary>
        private static bool IsNodeVisible(TreeNode node)
        {
            if (node == null)
            {
                return false;
            }

            for (node = node.Parent; node != null; node = node.Parent)
            {
                if (!node.IsExpanded)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Intercepts every native selection change. Changes from mouse or keyboard (Action other
        /// than Unknown) are turned into multi-selection: Ctrl toggles the node and makes it the
        /// anchor, Shift selects the visible range from the anchor, and a plain click selects only
        /// that node.
        /// </summary>
        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            if (e.Action != TreeViewAction.Unknown)
            {
                _caretNode = e.Node;

                if ((Control.ModifierKeys & Keys.Control) != 0)
                {
                    _anchorNode = e.Node;
                    ToggleNodeSelection(e.Node);
                }
                else if ((Control.ModifierKeys & Keys.Shift) != 0)
                {
                    DeselectAllNodes(false);
                    SelectNodes(GetNodeRange(_anchorNode, e.Node, true), true);
                }
                else
                {
                    _anchorNode = e.Node;
                    DeselectAllNodes(false);
                    SelectNode(e.Node, true);
                }
            }
            // Always cancelled, so the base control's own selected node never changes and all
            // selection state stays in the hashtable.
            e.Cancel = true;
            Refresh();
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            // Clicking a node that is already selected, with focus, no modifiers and label editing
            // enabled, arms label editing for the coming mouse-up.
            if (_clickNode != null && IsNodeSelected(_clickNode) && ContainsFocus && Control.ModifierKeys == Keys.None
                && LabelEdit)
            {
                _doLabelEditOnMouseUp = true;
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            // Repaints because highlight colours and the focus rectangle depend on ContainsFocus.
            Refresh();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // From here on, Control means move the caret and leave the selection as it is, while
            // Shift means select the range from the anchor to the new caret.
            bool bExtendSelection = (e.KeyData & Keys.Control) > 0;
            bool bAddSelection = (e.KeyData & Keys.Shift) > 0;
            switch (e.KeyData)
            {
                // Numeric-keypad plus and minus expand or collapse the caret node.
                case Keys.Add:
                    if (_caretNode != null)
                    {
                        _caretNode.Expand();
                    }
                    e.Handled = true;
                    break;

                case Keys.Subtract:
                    if (_caretNode != null)
                    {
                        _caretNode.Collapse();
                    }
                    e.Handled = true;
                    break;

                // Escape clears the selection and raises SelectionChanged once.
                case Keys.Escape:
                    DeselectAllNodes(true);
                    Refresh();
                    e.Handled = true;
                    break;

                // Space toggles the caret node and keeps the anchor in place.
                case Keys.Space:
                    if (_caretNode != null)
                    {
                        ToggleNodeSelection(_caretNode);
                        Refresh();
                    }
                    e.Handled = true;
                    break;

                case Keys.Prior:
                // These flag combinations have the same value as Shift+PageUp and Ctrl+PageUp,
                // because PageUp (Prior) equals Space | LButton in the Keys enum.
                case Keys.Space | Keys.Shift | Keys.LButton:
                case Keys.Space | Keys.LButton | Keys.Control:
                    {
                        TreeNode upperNode = _caretNode;
                        TreeNode pageUpNode = null;
                        // Runs VisibleCount times, and each pass stores the current node before
                        // stepping up. The caret thus ends VisibleCount - 1 visible nodes higher,
                        // or on the first visible node. Example: VisibleCount 10 moves it 9 rows
                        // up.
                        for (int i = VisibleCount - 1; i >= 0; i--)
                        {
                            if (upperNode == null)
                            {
                                break;
                            }
                            pageUpNode = upperNode;
                            upperNode = upperNode.PrevVisibleNode;
                        }
                        if (pageUpNode != null)
                        {
                            _caretNode = pageUpNode;

                            if (!bExtendSelection)
                            {
                                DeselectAllNodes(false);
                                if (bAddSelection)
                                {
                                    SelectNodes(GetNodeRange(_anchorNode, _caretNode, true), true);
                                }
                                else
                                {
                                    _anchorNode = pageUpNode;
                                    SelectNode(pageUpNode, true);
                                }
                            }

                            Refresh();
                        }
                        e.Handled = true;
                    }
                    break;

                case Keys.Next:
                // Same values as Shift+PageDown and Ctrl+PageDown. The walk mirrors PageUp using
                // NextVisibleNode.
                case Keys.RButton | Keys.Shift | Keys.Space:
                case Keys.RButton | Keys.Space | Keys.Control:
                    {
                        TreeNode topNode = _caretNode;
                        TreeNode pageDownNode = null;
                        for (int i = VisibleCount - 1; i >= 0; i--)
                        {
                            if (topNode == null)
                            {
                                break;
                            }
                            pageDownNode = topNode;
                            topNode = topNode.NextVisibleNode;
                        }
                        if (pageDownNode != null)
                        {
                            _caretNode = pageDownNode;

                            if (!bExtendSelection)
                            {
                                DeselectAllNodes(false);
                                if (bAddSelection)
                                {
                                    SelectNodes(GetNodeRange(_anchorNode, _caretNode, true), true);
                                }
                                else
                                {
                                    _anchorNode = pageDownNode;
                                    SelectNode(pageDownNode, true);
                                }
                            }

                            Refresh();
                        }
                        e.Handled = true;
                    }
                    break;

                case Keys.End:
                // Same values as Shift+End and Ctrl+End. The caret goes to the last visible node
                // of the tree.
                case Keys.RButton | Keys.End | Keys.Shift | Keys.Space:
                case Keys.RButton | Keys.End | Keys.Space | Keys.Control:
                    {
                        TreeNode node = _caretNode;
                        TreeNode last = null;
                        for (; node != null; node = node.NextVisibleNode)
                        {
                            last = node;
                        }
                        if (last != null)
                        {
                            _caretNode = last;

                            if (!bExtendSelection)
                            {
                                DeselectAllNodes(false);
                                if (bAddSelection)
                                {
                                    SelectNodes(GetNodeRange(_anchorNode, _caretNode, true), true);
                                }
                                else
                                {
                                    _anchorNode = last;
                                    SelectNode(last, true);
                                }
                            }

                            Refresh();
                        }
                        e.Handled = true;
                    }
                    break;

                case Keys.Home:
                // Same values as Shift+Home and Ctrl+Home. The caret goes to the first visible
                // node.
                case Keys.Space | Keys.Shift | Keys.MButton:
                case Keys.Space | Keys.MButton | Keys.Control:
                    {
                        TreeNode node = _caretNode;
                        TreeNode first = null;
                        for (; node != null; node = node.PrevVisibleNode)
                        {
                            first = node;
                        }
                        if (first != null)
                        {
                            _caretNode = first;

                            if (!bExtendSelection)
                            {
                                DeselectAllNodes(false);
                                if (bAddSelection)
                                {
                                    SelectNodes(GetNodeRange(_anchorNode, _caretNode, true), true);
                                }
                                else
                                {
                                    _anchorNode = first;
                                    SelectNode(first, true);
                                }
                            }

                            Refresh();
                        }
                        e.Handled = true;
                    }
                    break;

                // Left collapses an expanded caret. On a collapsed node it selects the parent
                // alone and makes the parent caret and anchor. Modifiers are not checked.
                case Keys.Left:
                    if (_caretNode != null)
                    {
                        if (!_caretNode.IsExpanded)
                        {
                            if (_caretNode.Parent != null)
                            {
                                TreeNode parentNode = _caretNode.Parent;

                                _caretNode = parentNode;
                                _anchorNode = parentNode;
                                DeselectAllNodes(false);
                                SelectNode(parentNode, true);
                                Refresh();
                            }
                        }
                        else
                        {
                            _caretNode.Collapse();
                        }
                    }
                    e.Handled = true;
                    break;

                // Same values as Shift+Up and Ctrl+Up. The caret moves to the previous visible
                // node, and nothing happens at the top.
                case Keys.RButton | Keys.Up | Keys.MButton | Keys.Space | Keys.Shift:
                case Keys.Up | Keys.MButton | Keys.Space | Keys.Control:
                case Keys.Up:
                    if (_caretNode != null)
                    {
                        TreeNode prev = _caretNode != null ? _caretNode.PrevVisibleNode : null;
                        if (prev != null)
                        {
                            _caretNode = prev;

                            if (!bExtendSelection)
                            {
                                DeselectAllNodes(false);
                                if (bAddSelection)
                                {
                                    SelectNodes(GetNodeRange(_anchorNode, _caretNode, true), true);
                                }
                                else
                                {
                                    _anchorNode = prev;
                                    SelectNode(prev, true);
                                }
                            }

                            Refresh();
                        }
                    }
                    e.Handled = true;
                    break;

                // Right only acts on a collapsed node with children: it expands the node and
                // selects its first child alone. An already expanded node stays where it is.
                case Keys.Right:
                    if (_caretNode != null && _caretNode.Nodes.Count > 0)
                    {
                        if (!_caretNode.IsExpanded)
                        {
                            _caretNode.Expand();
                            TreeNode next_node = _caretNode.Nodes[0];

                            _caretNode = next_node;
                            _anchorNode = next_node;
                            DeselectAllNodes(false);
                            SelectNode(next_node, true);
                            Refresh();
                        }
                    }
                    e.Handled = true;
                    break;

                case Keys.Down:
                // Same values as Shift+Down and Ctrl+Down.
                case Keys.Down | Keys.Shift | Keys.Space | Keys.Back:
                case Keys.Down | Keys.Control | Keys.Space | Keys.Back:
                    {
                        TreeNode next = _caretNode != null ? _caretNode.NextVisibleNode : null;
                        if (next != null)
                        {
                            _caretNode = next;

                            if (!bExtendSelection)
                            {
                                DeselectAllNodes(false);
                                if (bAddSelection)
                                {
                                    SelectNodes(GetNodeRange(_anchorNode, _caretNode, true), true);
                                }
                                else
                                {
                                    _anchorNode = next;
                                    SelectNode(next, true);
                                }
                            }

                            Refresh();
                        }
                        e.Handled = true;
                    }
                    break;

                // The menu key opens the context menu at the centre of the caret's native bounds,
                // in client coordinates. The event is left unhandled.
                case Keys.Apps:
                    {
                        TreeNode node = _caretNode;
                        if (node != null)
                        {
                            Point pNode = new Point();
                            pNode.X = node.Bounds.X + node.Bounds.Width / 2; ;
                            pNode.Y = node.Bounds.Y + node.Bounds.Height / 2;

                            OnTriggerContextMenu(new TreeViewExContextMenuEventArgs(pNode, node));
                        }
                    }
                    break;

                case Keys.F2:
                    if (LabelEdit && _caretNode != null)
                    {
                        _caretNode.BeginEdit();
                    }
                    e.Handled = true;
                    break;

                // Ctrl+Space sets every selected node's check state to the opposite of the caret's
                // state, so a mixed selection becomes uniform.
                case Keys.Control | Keys.Space:
                    if (CheckBoxes && _caretNode != null)
                    {
                        bool bCheck = !_caretNode.Checked;
                        foreach (TreeNode node in _selectedNodes.Keys)
                        {
                            node.Checked = bCheck;
                        }
                        Refresh();
                    }
                    e.Handled = true;
                    break;

                case Keys.Control | Keys.Add:
                    ExpandAll();
                    e.Handled = true;
                    break;

                // Moves the caret to the root of its branch before collapsing everything, so the
                // caret stays on a node that remains visible.
                case Keys.Control | Keys.Subtract:
                    {
                        TreeNode node = _caretNode;
                        TreeNode n = null;
                        for (; node != null; node = node.Parent)
                        {
                            n = node;
                        }
                        _caretNode = n;
                        CollapseAll();
                    }
                    e.Handled = true;
                    break;

            }

            // Scrolls or expands so the new caret can be seen. The key still goes to the base
            // handler afterwards.
            if (_caretNode != null)
            {
                _caretNode.EnsureVisible();
            }

            base.OnKeyDown(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);

            // Repaints to switch to the unfocused highlight colours and remove the focus
            // rectangle.
            Refresh();
        }

        /// <summary>
        /// Records the node under the left or right button so DrawBackground highlights it while
        /// the button is held. It repaints only when that node changes.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
            {
                TreeNode node = GetNodeAt(e.X, e.Y);

                if (node != _clickNode)
                {
                    _clickNode = node;

                    Refresh();
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Any mouse move clears the pressed node, and OnMouseUp then does nothing for that
            // press.
            if (_clickNode != null)
            {
                _clickNode = null;
                Refresh();
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// On release over a pressed node, an armed left click starts label editing if the pointer
        /// is still inside the node's native bounds, and a right click raises TriggerContextMenu at
        /// the pointer. The edit flag is cleared after every release, whether used or not.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (_clickNode != null)
            {
                if (_doLabelEditOnMouseUp && e.Button == MouseButtons.Left)
                {
                    if (_clickNode.Bounds.Contains(new Point(e.X, e.Y)))
                    {
                        _clickNode.BeginEdit();
                    }
                }
                else if (e.Button == MouseButtons.Right)
                {
                    Point p = new Point(e.X, e.Y);
                    OnTriggerContextMenu(new TreeViewExContextMenuEventArgs(p, _clickNode));
                }

                _clickNode = null;

                Refresh();
            }
            _doLabelEditOnMouseUp = false;

            base.OnMouseUp(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Mono's TreeView paints its own nodes even with UserPaint: they are cleared first
            // (on Windows the background is already painted, so this changes nothing).
            e.Graphics.Clear(BackColor);
            base.OnPaint(e);
            // Nodes taken out of the tree have no TreeView. References to them are dropped here so
            // later drawing and keyboard steps do not act on them.
            if (_anchorNode != null && _anchorNode.TreeView == null)
            {
                _anchorNode = null;
            }
            if (_caretNode != null && _caretNode.TreeView == null)
            {
                _caretNode = null;
            }
            if (_clickNode != null && _clickNode.TreeView == null)
            {
                _clickNode = null;
            }

            // Removed nodes also leave the selection, raising SelectionChanged once for each.
            foreach (TreeNode node in SelectedNodes)
            {
                if (node != null && node.TreeView == null)
                {
                    DeselectNode(node, true);
                }
            }

            // Column widths are glyph width plus 2 pixels, or 0 when the column is hidden.
            // Example: 15-pixel glyphs give 17. They must be set before the draw helpers below,
            // which subtract them from the text's left edge.
            _nPlusMinusWidth = ShowPlusMinus ? _internalImageList.ImageSize.Width + 2 : 0;
            _nCheckBoxWidth = CheckBoxes ? _internalImageList.ImageSize.Width + 2 : 0;
            _nImageWidth = ImageList != null ? ImageList.ImageSize.Width + 2 : 0;

            // Draws only from the top visible node down through expanded nodes, in layers:
            // background first so the lines, glyphs and text lie on top of it.
            for (TreeNode node = TopNode; node != null; node = node.NextVisibleNode)
            {
                DrawBackground(e.Graphics, node);
                DrawLines(e.Graphics, node);
                DrawPlusMinus(e.Graphics, node);
                DrawCheckBox(e.Graphics, node);
                DrawImage(e.Graphics, node);
                DrawText(e.Graphics, node);
            }
        }

        /// <summary>
        /// Raised by right mouse release and by the menu key. Derived classes can override to
        /// change how the context menu is requested.
        /// </summary>
        protected virtual void OnTriggerContextMenu(TreeViewExContextMenuEventArgs e)
        {
            if (_ehTriggerContextMenu != null)
            {
                object[] args = new object[2] { this, e };
                _ehTriggerContextMenu.Invoke(args);
            }
        }

        /// <summary>
        /// Adds one node to the selection unless a BeforeSelectEx handler cancels. The hashtable
        /// maps each node to itself, so selecting a node twice leaves one entry. A null node clears
        /// the whole selection.
        /// </summary>
        private void SelectNode(TreeNode node, bool bFireSelectionChanged)
        {
            TreeViewExCancelEventArgs ee = new TreeViewExCancelEventArgs(node, true);

            if (_ehBeforeSelectEx != null)
            {
                object[] _args = new object[] { this, ee };
                _ehBeforeSelectEx.Invoke(_args);
            }
            if (ee.Cancel == false)
            {
                if (node == null)
                {
                    _selectedNodes.Clear();
                }
                else
                {
                    _selectedNodes[node] = node;
                }

                TreeViewExEventArgs e = new TreeViewExEventArgs(node, true);

                if (_ehAfterSelectEx != null)
                {
                    object[] _args = new object[] { this, ee };
                    _ehAfterSelectEx.Invoke(_args);
                }
                if (bFireSelectionChanged && _ehSelectionChanged != null)
                {
                    object[] args = new object[2] { this, EventArgs.Empty };
                    _ehSelectionChanged.Invoke(args);
                }
            }
        }

        /// <summary>
        /// Selects each node without its own SelectionChanged, then raises that event at most once
        /// for the batch. Vetoed nodes are skipped but still count towards that one event.
        /// </summary>
        private void SelectNodes(TreeNode[] nodes, bool bFireSelectionChanged)
        {
            foreach (TreeNode node in nodes)
            {
                SelectNode(node, false);
            }

            if (bFireSelectionChanged && _ehSelectionChanged != null)
            {
                object[] args = new object[2] { this, EventArgs.Empty };
                _ehSelectionChanged.Invoke(args);
            }
        }

        /// <summary>
        /// Selection toggles in both directions raise SelectionChanged.
        /// </summary>
        private void ToggleNodeSelection(TreeNode node)
        {
            if (IsNodeSelected(node))
            {
                DeselectNode(node, true);
            }
            else
            {
                SelectNode(node, true);
            }
        }
        #endregion

        #region Private instance fields

        /// <summary>
        /// Anchor for Shift ranges. It may point to a removed node until the next paint clears it,
        /// and GetNodeRange then treats an anchor from another tree or none as absent.
        /// </summary>
        private TreeNode _anchorNode;
        private TreeNode _caretNode;
        /// <summary>
        /// Node held down with the left or right mouse button. It is cleared on release or mouse
        /// move.
        /// </summary>
        private TreeNode _clickNode;
        /// <summary>
        /// Set by OnClick, read and cleared in OnMouseUp.
        /// </summary>
        private bool _doLabelEditOnMouseUp;
        private ImageList _internalImageList;
        private Pen _linePen;
        private StringFormat _stringFormat = new StringFormat(StringFormat.GenericTypographic);
        /// <summary>
        /// Pixel widths of the plus/minus, checkbox and image columns, recomputed at every paint.
        /// </summary>
        private int _nPlusMinusWidth;
        private int _nCheckBoxWidth;
        private int _nImageWidth;
        private IContainer components;

        #endregion

        #region Private instance fields

        /// <summary>
        /// Selected nodes, each stored as both key and value. It holds the whole selection for this
        /// control.
        /// </summary>
        private Hashtable _selectedNodes = new Hashtable();

        #endregion

        #region Private types

        /// <summary>
        /// Indices into the internal glyph strip, so the order must match the images in the
        /// resource.
        /// </summary>
        private enum Images
        {
            Plus,
            Minus,
            Checked,
            Unchecked
        }

        #endregion
    }

    /// <summary>
    /// Passed to BeforeSelectEx, and Select tells whether the node is about to be selected or
    /// deselected. Setting Cancel stops that change.
    /// </summary>
    public class TreeViewExCancelEventArgs : TreeViewExEventArgs
    {
        public TreeViewExCancelEventArgs(TreeNode node, bool bSelect) : base(node, bSelect)
        {
        }

        public bool Cancel
        {
            get { return _bCancel; }
            set { _bCancel = value; }
        }

        private bool _bCancel;
    }

    /// <summary>
    /// ClientPosition is in control client coordinates: the mouse point on right release, or the
    /// node centre from the menu key.
    /// </summary>
    public class TreeViewExContextMenuEventArgs
    {
        public TreeViewExContextMenuEventArgs(Point position, TreeNode node)
        {
            _node = node;
            _clientPosition = position;
        }

        public Point ClientPosition
        {
            get { return _clientPosition; }
        }

        public TreeNode Node
        {
            get { return _node; }
        }

        private Point _clientPosition;
        private TreeNode _node;
    }

    /// <summary>
    /// Select is true for a selection and false for a deselection of Node, which is null when the
    /// whole selection is cleared.
    /// </summary>
    public class TreeViewExEventArgs
    {
        public TreeViewExEventArgs(TreeNode node, bool bSelect)
        {
            _node = node;
            _bSelect = bSelect;
        }

        public TreeNode Node
        {
            get { return _node; }
        }

        public bool Select
        {
            get { return _bSelect; }
        }

        private bool _bSelect;
        private TreeNode _node;
    }
}
