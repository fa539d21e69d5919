// A window with a DataLib.GridListCtrl list and a DataLib.DataGridView on a DataTable, so the
// header menus and filter dialogs can be tried by hand. Argument: the DP5 database file.
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var form = new Form { Text = "DataLib example", ClientSize = new Size(640, 420) };

        var list = new DataLib.GridListCtrl { Dock = DockStyle.Top, Height = 160 };
        var grid = new DataLib.DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = true };
        form.Controls.Add(grid);
        form.Controls.Add(list);
        // Mono's grids generate their columns again when first shown, so the data comes after.
        form.Shown += (s, e) => Fill(list, grid, args);
        Application.Run(form);
    }

    static void Fill(DataLib.GridListCtrl list, DataLib.DataGridView grid, string[] args)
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

        // The grid shows the Pipes table of a DP5 database (made from stubs/jet/sample.sql).
        var db = new DataLib.DP5Database();
        if (!db.Open(Path.GetFullPath(args.Length > 0 ? args[0] : "sample.mdb"), false))
            throw new InvalidDataException("Not a DP5 database");
        var table = db.GetTable("Pipes");
        grid.Table = table;
    }
}
