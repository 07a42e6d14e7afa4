// The example's table grid tab: string, numeric, choice, file name and toggle cells, each editable.
using System.Windows.Forms;
using ZalteVo;

namespace ZalteVoExample
{
    internal static class TableGridTab
    {
        /// <summary>
        /// Mode labels, indexed by the int held in each Mode cell (index 2 gives "Automatic"); the
        /// renderer, the editor and the status line in OnCellValueChanged all read this one array.
        /// </summary>
        private static readonly string[] s_modes = { "Off", "Manual", "Automatic" };

        public static TabPage Create()
        {
            TabPage page = new TabPage("Table grid");
            TableView table = new TableView { Name = "tableView", Dock = DockStyle.Fill, GridLines = true };
            table.Columns.Add(new TableColumnHeader { Text = "Drive", Width = 140 });
            table.Columns.Add(new TableColumnHeader { Text = "Speed", Width = 90, TextAlign = HorizontalAlignment.Right,
                Renderer = new NumericTableCellRenderer("0", HorizontalAlignment.Right), Editor = new NumericTableCellEditor(0, 3000, 10, 0, false) });
            table.Columns.Add(new TableColumnHeader { Text = "Mode", Width = 110,
                Renderer = new FixedChoiceTableCellRenderer(s_modes, HorizontalAlignment.Left), Editor = new FixedChoiceTableCellEditor(s_modes) });
            // No Editor is set for Enabled, so its bool cells change only through
            // OnBeforeCellEdit.
            table.Columns.Add(new TableColumnHeader { Text = "Enabled", Width = 70, Renderer = new ToggleTableCellRenderer(HorizontalAlignment.Center) });
            // The file name's editor is a text box whose "..." button opens a file dialog.
            table.Columns.Add(new TableColumnHeader { Text = "Log file", Width = 160, Editor = new FileDialogTableCellEditor(new OpenFileDialog { CheckFileExists = false }) });
            // Values go to the columns in order, so each row must give a string, a decimal, an int
            // index into s_modes, a bool and a file name; OnCellValueChanged casts columns 2 and 3
            // to int and bool and would throw on other types.
            AddRow(table, "Conveyor", 1450m, 2, true, "conveyor.log");
            AddRow(table, "Pump", 900m, 1, false, "pump.log");
            AddRow(table, "Fan", 2200m, 0, true, "fan.log");
            // A toggle cell flips when its edit begins (F2, space or a click on the focused cell).
            table.BeforeCellEdit += OnBeforeCellEdit;
            table.CellValueChanged += OnCellValueChanged;
            page.Controls.Add(table);
            page.Controls.Add(new Label { Name = "tableState", Dock = DockStyle.Bottom, Height = 24, Text = "Edit a cell: F2, space or a click on the focused cell; Return accepts, Escape cancels." });
            return page;
        }

        /// <summary>
        /// Adds one row and puts a new TableCell for values[i] into column i; columns beyond the
        /// values given get no cell from here.
        /// </summary>
        private static void AddRow(TableView table, params object[] values)
        {
            int nRow = table.Cells.AddRow();
            for (int i = 0; i < values.Length; i++)
                table.Cells[nRow, i] = new TableCell { Value = values[i] };
        }

        private static void OnBeforeCellEdit(object sender, CellEditEventArgs e)
        {
            // Any bool cell is flipped here, not only the Enabled column: the value is negated,
            // Invalidate repaints the cell, and CancelEdit is set so the edit that was starting
            // goes no further.
            if (e.Cell.Value is bool)
            {
                e.Cell.Value = !(bool)e.Cell.Value;
                e.Cell.Invalidate();
                e.CancelEdit = true;
            }
        }

        /// <summary>Shows the row of the changed cell (the toggle's images are blank placeholders).</summary>
        private static void OnCellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            TableView table = (TableView)sender;
            int nRow = e.Cell.Row;
            // The label is found by the Name given in Create, through the table's parent page; for
            // the Pump row the text reads "Pump: 900 rpm, Manual, disabled, log pump.log".
            table.Parent.Controls["tableState"].Text = string.Format("{0}: {1} rpm, {2}, {3}, log {4}", table.Cells[nRow, 0].Value, table.Cells[nRow, 1].Value,
                s_modes[(int)table.Cells[nRow, 2].Value], (bool)table.Cells[nRow, 3].Value ? "enabled" : "disabled", table.Cells[nRow, 4].Value);
        }
    }
}
