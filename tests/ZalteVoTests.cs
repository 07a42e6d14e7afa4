/*
 * Model adds three columns and root Rows through UnderlyingModel. Each Row reports its own inserts
 * and value changes through the model's Raise methods, which is how a TreeTableView learns of
 * them. Show puts a view over a model in a shown form, pumping messages so it has a handle, and
 * each test disposes the form. The tests cover expanding, selecting and editing rows, the order of
 * visible rows, keyboard focus moves, the model's insert and remove events, and the JSON form of
 * node and cell infos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalteVo;

namespace Tests
{
    public class ZalteVoTests
    {
        /// <summary>A row of a test model; a change of value is told to the model, as a model's nodes do.</summary>
        class Row : ITreeTableNode
        {
            readonly ITreeTableModel _model;
            readonly object[] _values;
            readonly List<Row> _children = new List<Row>();

            public Row(ITreeTableModel model, Row parent, params object[] values) { _model = model; Parent = parent; _values = values; }

            /// <summary>
            /// The child is added before Inserted is raised with index Count - 1, so a listener
            /// reading the parent already finds it.
            /// </summary>
            public Row Add(params object[] values)
            {
                var child = new Row(_model, this, values);
                _children.Add(child);
                _model.RaiseInserted(new TreeTableModelEventArgs(this, _children.Count - 1, child));
                return child;
            }

            public ITreeTableNode GetChild(int nIndex) { return _children[nIndex]; }
            public int GetIndex(ITreeTableNode node) { return _children.IndexOf((Row)node); }
            public object GetValue(int nColumnIndex) { return _values[nColumnIndex]; }
            public bool IsEditable(int nColumnIndex) { return true; }
            /// <summary>
            /// A root has no Parent, so its index is looked up through the model's Sentinel. The
            /// event carries the parent (null for a root), the index and the row.
            /// </summary>
            public void SetValue(int nColumnIndex, object value)
            {
                _values[nColumnIndex] = value;
                _model.RaiseChanged(new TreeTableModelEventArgs(Parent, (Parent ?? _model.Sentinel).GetIndex(this), this));
            }
            public void SwapChildren(int nIndex1, int nIndex2) { }
            public int ChildCount { get { return _children.Count; } }
            public bool HasChildren { get { return _children.Count > 0; } }
            public ITreeTableNode Parent { get; private set; }
        }

        /// <summary>A model built as the manager builds its own: columns and roots go to the underlying model.</summary>
        class Model : AbstractTreeTableModel
        {
            public Model()
            {
                // Column indexes match each Row's values: 0 is the name, 1 the value edited in a
                // TextBox, 2 a checkbox.
                UnderlyingModel.AddColumn("Name", HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
                UnderlyingModel.AddColumn("Value", HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
                UnderlyingModel.AddColumn("On", HorizontalAlignment.Left, new CheckBoxTreeTableViewRenderer(), new CheckBoxTreeTableViewEditor(), true);
            }

            public Row AddRoot(params object[] values)
            {
                var row = new Row(this, null, values);
                UnderlyingModel.AddRootNode(row);
                return row;
            }

            public void RemoveRoot(ITreeTableNode node) { UnderlyingModel.RemoveRootNode(node); }
            public void Clear() { UnderlyingModel.ClearRootNodes(); }
        }

        /// <summary>
        /// The view has a handle and layout once the form is shown and its messages pumped. The
        /// caller owns and disposes the form.
        /// </summary>
        static TreeTableView Show(ITreeTableModel model, out Form form)
        {
            form = new Form();
            var view = new TreeTableView { Dock = DockStyle.Fill, Model = model };
            form.Controls.Add(view);
            form.Show();
            Application.DoEvents();
            return view;
        }

        [Fact]
        public void TreeTableViewShowsExpandsAndEditsTheModel()
        {
            var model = new Model();
            Row motor = model.AddRoot("Motor", 1, true);
            Row speed = motor.Add("Speed", 1450, false);
            model.AddRoot("Pump", 2, false);
            Form form;
            TreeTableView view = Show(model, out form);
            using (form)
            {
                // view.Nodes holds the roots, which start collapsed.
                Assert.Equal(new[] { "Motor", "Pump" }, view.Nodes.Cast<TreeTableViewNode>().Select(n => (string)n.CellValues[0]));
                TreeTableViewNode motorNode = view.Nodes[0];
                Assert.False(motorNode.Expanded);
                motorNode.Expand();
                Assert.True(motorNode.Expanded);
                // After Expand, the child has a view row under Motor's row and is visible.
                TreeTableViewNode speedNode = view.GetViewNode(speed);
                Assert.Same(motorNode, speedNode.Parent);
                Assert.True(speedNode.Visible);

                view.SetSelected(speedNode, true);
                Assert.Same(speedNode, view.SelectedNodes.Single());
                speedNode.Focus(1);
                Assert.True(speedNode.BeginEdit(1));
                // The editor is a TextBox on the view's first child control, and it is gone after
                // EndEdit.
                TextBox editor = view.Controls[0].Controls.OfType<TextBox>().Single();
                Assert.Equal("1450", editor.Text);
                editor.Text = "1500";
                speedNode.EndEdit(1, false);
                // The text goes back to the model as the cell's own type, and the view shows it.
                Assert.Equal(1500, speed.GetValue(1));
                Assert.Equal(1500, speedNode.CellValues[1]);
                Assert.Empty(view.Controls[0].Controls.OfType<TextBox>());
            }
        }

        [Fact]
        public void ExpandAllPlacesEachRootsChildrenUnderIt()
        {
            var model = new Model();
            model.AddRoot("Motor", 1, true).Add("Speed", 1450, false);
            model.AddRoot("Pump", 2, false).Add("Pressure", 3, false);
            Form form;
            TreeTableView view = Show(model, out form);
            using (form)
            {
                // Visible rows run depth first: each root, then its children.
                view.ExpandAll();
                Assert.Equal(new[] { "Motor", "Speed", "Pump", "Pressure" }, Enumerable.Range(0, view.VisibleRowCount).Select(i => (string)view.GetNodeAtRow(i).CellValues[0]));
            }
        }

        [Fact]
        public void NavigationKeysMoveTheFocusOnceOntoTheHighlightedRow()
        {
            var model = new Model();
            model.AddRoot("Motor", 1, true).Add("Speed", 1450, false);
            model.AddRoot("Pump", 2, false);
            Form form;
            TreeTableView view = Show(model, out form);
            using (form)
            {
                view.ExpandAll();
                // Motor starts selected and focused in column 1.
                view.SetSelected(view.Nodes[0], true);
                view.Nodes[0].Focus(1);
                Control list = view.Controls[0];
                // Down goes from Motor to Speed, End to Pump (the last visible row), and Up back
                // to Speed. After each key the selected row is also the focused one, still in
                // column 1.
                foreach (Keys key in new[] { Keys.Down, Keys.End, Keys.Up })
                {
                    // As the message loop does: the key is preprocessed, then sent to the list's WndProc.
                    Message keyDown = Message.Create(list.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
                    // A key handled in preprocessing is not sent again, so each key is delivered
                    // once.
                    if (!list.PreProcessMessage(ref keyDown))
                        _3S.CoDeSys.PInvoke.User32.SendMessage(list.Handle, 0x100, (uint)key, 0);
                    int nColumn;
                    Assert.Same(view.SelectedNodes.Single(), view.GetFocusedNode(out nColumn));
                    Assert.Equal(1, nColumn);
                }
                Assert.Equal("Speed", view.FocusedNode.CellValues[0]);
            }
        }

        [Fact]
        public void ModelNotificationsInsertAndRemoveViewNodes()
        {
            var model = new Model();
            var events = new List<string>();
            // Each event is logged as text, so the whole sequence is compared at the end.
            model.Inserted += (s, e) => events.Add("inserted " + (e.Parent == null ? "root" : "child") + " " + e.ChildIndex);
            model.Removed += (s, e) => events.Add("removed " + e.ChildIndex);
            model.StructureChanged += (s, e) => events.Add("structure " + e.ChildIndex);
            Form form;
            TreeTableView view = Show(model, out form);
            using (form)
            {
                Row a = model.AddRoot("A", 0, false);
                Row b = model.AddRoot("B", 0, false);
                a.Add("A1", 0, false);
                // Rows added after the view is shown appear in it: two roots and one child under
                // A.
                Assert.Equal(2, view.Nodes.Count);
                Assert.Single(view.Nodes[0].Nodes);

                model.RemoveRoot(a.GetChild(0));   // not a root: nothing is removed or told
                // Removing root a raises Removed with index 0 and leaves only b's row.
                model.RemoveRoot(a);
                Assert.Same(b, view.GetModelNode(view.Nodes.Cast<TreeTableViewNode>().Single()));

                // Clear raises one StructureChanged with index -1, not a Removed for each root.
                model.Clear();
                Assert.Empty(view.Nodes);
                Assert.Equal(new[] { "inserted root 0", "inserted root 1", "inserted child 0", "removed 0", "structure -1" }, events);
            }
        }

        [Fact]
        public void ColumnInfosDescribeEachCellByItsRenderer()
        {
            var model = new Model();
            model.AddRoot("Motor", 7, true);
            Form form;
            TreeTableView view = Show(model, out form);
            using (form)
            {
                TreeTableViewNode node = view.Nodes[0];
                // Checked through JSON: each column names its renderer kind as Type and its text
                // as Label, so the value 7 shows as "7". The checkbox cell adds Checked and has an
                // empty Label.
                JObject info = JObject.Parse(JsonConvert.SerializeObject(new TreeTableViewNodeInfo(node, view)));
                Assert.Equal(JArray.Parse("[{'Type':'Label','Label':'Motor'},{'Type':'Label','Label':'7'},{'Type':'CheckBox','Label':'','Checked':true}]"), info["Columns"]);
                // A cell info holds only the info of its own column, under ColumnInfo.
                JObject cell = JObject.Parse(JsonConvert.SerializeObject(new TreeTableViewCellInfo(node, view, 2)));
                Assert.Equal(JObject.Parse("{'ColumnInfo':{'Type':'CheckBox','Label':'','Checked':true}}"), cell);
            }
        }
    }
}
