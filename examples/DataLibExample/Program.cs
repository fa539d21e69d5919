// A window with a DataLib.GridListCtrl list and a DataLib.DataGridView on a DataTable, so the
// header menus and filter dialogs can be tried by hand.
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main()
    {
        var form = new Form { Text = "DataLib example", ClientSize = new Size(640, 420) };

        var list = new DataLib.GridListCtrl { Dock = DockStyle.Top, Height = 160 };
        var grid = new DataLib.DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = true };
        form.Controls.Add(grid);
        form.Controls.Add(list);
        // Mono's grids generate their columns again when first shown, so the data comes after.
        form.Shown += (s, e) => Fill(list, grid);
        Application.Run(form);
    }

    static void Fill(DataLib.GridListCtrl list, DataLib.DataGridView grid)
    {
        list.AddColumn("Key", typeof(int));
        list.AddColumn("Name", typeof(string));
        list.AddColumn("Size", typeof(double));
        list.SetPrimaryKeyColumn(0);
        object[,] rows = { { "Alpha", 1.5 }, { "Beta", 22.0 }, { "Gamma", null }, { "Delta", 4.25 } };
        for (int i = 0; i < rows.GetLength(0); i++)
        {
            int item = list.AddItem(i);
            list.SetItem(item, 1, rows[i, 0]);
            list.SetItem(item, 2, rows[i, 1] ?? DBNull.Value);
        }

        var table = new DataTable("Parts");
        table.Columns.Add("Part", typeof(string));
        table.Columns.Add("Count", typeof(int));
        table.Rows.Add("Bolt", 12);
        table.Rows.Add("Nut", 30);
        table.Rows.Add("Washer", 12);
        table.Rows.Add(null, 7);
        grid.Table = table;
    }
}
