/*
 * xUnit tests drive a shown TableView through its edit cycle. Show builds a form with a one-row
 * table; each test opens an edit with BeginEdit, reaches the editor control through Editor,
 * changes it, then closes the edit with EndEdit or a key message and checks the cell's stored
 * value. Each test owns its form and disposes it through using, so no window outlives a test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZalteVo;

namespace Tests
{
    public class ZalteVoTableTests
    {
        /// <summary>
        /// Shared by the choice renderer and editor; a choice cell stores an index into it, so the
        /// value 1 in Show reads as "Manual".
        /// </summary>
        static readonly string[] s_modes = { "Off", "Manual", "Automatic" };

        /// <summary>A shown table of one row: a string, a numeric (0 to 3000) and a choice cell.</summary>
        static TableView Show(out Form form)
        {
            form = new Form();
            var table = new TableView { Dock = DockStyle.Fill };
            table.Columns.Add(new TableColumnHeader { Text = "Drive" });
            table.Columns.Add(new TableColumnHeader { Text = "Speed", Renderer = new NumericTableCellRenderer("0", HorizontalAlignment.Right),
                Editor = new NumericTableCellEditor(0, 3000, 10, 0, false) });
            table.Columns.Add(new TableColumnHeader { Text = "Mode", Renderer = new FixedChoiceTableCellRenderer(s_modes, HorizontalAlignment.Left),
                Editor = new FixedChoiceTableCellEditor(s_modes) });
            table.Cells.AddRow();
            table.Cells[0, 0] = new TableCell { Value = "Pump" };
            // The numeric cell holds a decimal, the type the range test compares against.
            table.Cells[0, 1] = new TableCell { Value = 900m };
            table.Cells[0, 2] = new TableCell { Value = 1 };
            form.Controls.Add(table);
            form.Show();
            // Handles the messages that Show queued, so the table is laid out before a test starts
            // editing.
            Application.DoEvents();
            return table;
        }

        static T Editor<T>(TableView table) where T : Control
        {
            // Editors are children of the table's first child control; Single fails the test if
            // there is no editor or more than one of that type.
            return table.Controls[0].Controls.OfType<T>().Single();
        }

        [Fact]
        public void TableViewEditsStringAndChoiceCells()
        {
            Form form;
            TableView table = Show(out form);
            using (form)
            {
                var changed = new List<object>();
                // Collects each new cell value in the order the edits end, for the assertion
                // below.
                TableView.CellValueChangedHandler handler = (sender, e) => changed.Add(e.Cell.Value);
                table.CellValueChanged += handler;

                Assert.True(table.BeginEdit(0, 0));
                TextBox text = Editor<TextBox>(table);
                Assert.Equal("Pump", text.Text);
                text.Text = "Water pump";
                // Passing false keeps the typed text, as the "Water pump" in the collected values
                // shows.
                table.EndEdit(false);
                Assert.Empty(table.Controls[0].Controls.OfType<TextBox>());

                Assert.True(table.BeginEdit(0, 2));
                ComboBox choice = Editor<ComboBox>(table);
                Assert.Equal("Manual", choice.Text);
                // Index 2 is "Automatic", but the cell stores the index 2 and not the text.
                choice.SelectedIndex = 2;
                table.EndEdit(false);

                Assert.Equal(new object[] { "Water pump", 2 }, changed);
                // Keeps the handler reachable until the assertions on its results are done.
                GC.KeepAlive(handler);

                // A row that holds no cells is not edited.
                table.Cells.AddRow();
                Assert.False(table.BeginEdit(1, 0));

                // An edit that the editor rejects is reopened, after its message, and stays the
                // one edit when another cell is asked for.
                table.Cells[0, 0].Editor = new RejectingEditor();
                Assert.True(table.BeginEdit(0, 0));
                // After 200 ms, closes every open form but the test's own, which dismisses the
                // rejection message so the modal wait returns.
                var closer = new Timer { Interval = 200, Enabled = true };
                closer.Tick += (sender, e) => { foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form).ToArray()) open.Close(); };
                // The rejected edit is reopened, so asking for the choice cell fails and no combo
                // box appears.
                Assert.False(table.BeginEdit(0, 2));
                closer.Dispose();
                Assert.Single(table.Controls[0].Controls.OfType<TextBox>());
                Assert.Empty(table.Controls[0].Controls.OfType<ComboBox>());
            }
        }

        /// <summary>Edits in a text box and rejects every value, as a validating editor does.</summary>
        class RejectingEditor : ITableCellEditor
        {
            public bool OneClickEdit => false;
            public Control BeginEdit(TableView tableView, int nRow, int nColumn, ref bool bEditComplete) => new TextBox();
            /// <summary>
            /// Every accept throws, so an edit with this editor can never complete.
            /// </summary>
            public object AcceptEdit(TableView tableView, int nRow, int nColumn, Control control) { throw new FormatException("Not a drive"); }
        }

        [Fact]
        public void NumericCellsKeepTheEditorsRange()
        {
            Form form;
            TableView table = Show(out form);
            using (form)
            {
                // Each pair is typed text and stored value: 5000 is clamped to the maximum 3000,
                // and -5 to the minimum 0.
                foreach (var typed in new[] { Tuple.Create("1234", 1234m), Tuple.Create("5000", 3000m), Tuple.Create("-5", 0m) })
                {
                    Assert.True(table.BeginEdit(0, 1));
                    Editor<NumericUpDown>(table).Text = typed.Item1;
                    table.EndEdit(false);
                    Assert.Equal(typed.Item2, table.Cells[0, 1].Value);
                }
                // A value out of the range cannot be edited.
                table.Cells[0, 1].Value = 4000m;
                // Setting 4000 directly skips the editor; opening it then throws because a
                // NumericUpDown refuses a value above its maximum.
                Assert.Throws<ArgumentOutOfRangeException>(() => table.BeginEdit(0, 1));
            }
        }

        [Fact]
        public void ReturnInTheEditorAcceptsAndEscapeCancels()
        {
            Form form;
            TableView table = Show(out form);
            using (form)
            {
                foreach (var key in new[] { Tuple.Create(Keys.Escape, "Pump"), Tuple.Create(Keys.Return, "Fan") })
                {
                    table.BeginEdit(0, 0);
                    TextBox text = Editor<TextBox>(table);
                    text.Text = "Fan";
                    // 0x100 is the Windows key-down message; Escape must restore "Pump", while
                    // Return stores "Fan".
                    Message keyDown = Message.Create(text.Handle, 0x100, (IntPtr)key.Item1, IntPtr.Zero);
                    // True means the table handled the key itself and ended the edit.
                    Assert.True(table.PreFilterMessage(ref keyDown));
                    Assert.Empty(table.Controls[0].Controls.OfType<TextBox>());
                    Assert.Equal(key.Item2, table.Cells[0, 0].Value);
                }
            }
        }
    }
}
