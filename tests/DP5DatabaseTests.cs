/*
 * Tests DP5Database against a temporary SQLite file built from the sample SQL script, or from SQL
 * a test passes in. The tests cover full and read-only opening, the query, fill and lookup
 * helpers, and saves that must survive a close and reopen. Each test builds its own file under a
 * new GUID name, so no test sees another's edits.
 */
using System;
using System.Data;
using System.IO;
using DataLib;
using Mono.Data.Sqlite;
using Xunit;

namespace Tests
{
    public class DP5DatabaseTests
    {
        /// <summary>A fresh file made by stubs/jet/sample.sql, or by the SQL given.</summary>
        static string MakeDatabase(string sql = null)
        {
            // A GUID name gives every call a distinct file, even when several databases are made
            // in one test.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mdb");
            // With no SQL given, the script is read from a path relative to the test binaries'
            // base directory.
            sql = sql ?? File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/jet/sample.sql"));
            using (var connection = new SqliteConnection("Data Source=" + path))
            {
                connection.Open();
                // The whole script runs as one command, and disposing the connection closes it
                // before DP5Database opens the same file.
                new SqliteCommand(sql, connection).ExecuteNonQuery();
            }
            return path;
        }

        [Fact]
        public void OpenLoadsSchemasDataRelationsAndDescriptions()
        {
            var db = new DP5Database();
            // The second argument is the read-only flag; false here loads rows and relations as
            // well as schemas.
            Assert.True(db.Open(MakeDatabase(), false));
            Assert.True(db.IsOpen);
            Assert.Equal("Sample pipe data", db.DatabaseName);
            // The system relationships table is expected to be absent from the tables, yet a
            // relation still appears below.
            Assert.Null(db.GetTable("MSysRelationships"));
            Assert.Equal("Pipe Name", db.GetTable("Pipes").PrimaryKey[0].ColumnName);
            Assert.Equal(3, db.GetTable("Pipes").Rows.Count);
            Assert.Equal(2, db.GetTable("Materials").Rows.Count);
            // In the sample data, the relation runs from Materials to the Material column of its
            // child table.
            var relation = db.dataSet.Relations[0];
            Assert.Equal("Materials", relation.ParentTable.TableName);
            Assert.Equal("Material", relation.ChildColumns[0].ColumnName);
            // The description table is reached from a data table through the DescTable extended
            // property.
            Assert.Same(db.GetTable("Descriptions"), db.GetTable("Pipes").ExtendedProperties["DescTable"]);
            Assert.True(db.IsDescriptionTable("Descriptions"));
            Assert.False(db.IsDescriptionTable("Pipes"));
            Assert.True(db.IsTreeNodeTable("Pipes"));
            Assert.False(db.IsTreeNodeTable("DBaseInfo"));
            db.Close();
            Assert.False(db.IsOpen);
        }

        [Fact]
        public void ReadOnlyOpenLoadsSchemasAloneAndAFileWithoutMarkersIsRefused()
        {
            var db = new DP5Database();
            Assert.True(db.Open(MakeDatabase(), true));
            // Read-only opening gives empty tables with no relations, but primary keys are still
            // set.
            Assert.Equal(0, db.GetTable("Pipes").Rows.Count);
            Assert.Equal(0, db.GetTable("Tree").Rows.Count);
            Assert.Empty(db.dataSet.Relations);
            Assert.Single(db.GetTable("Pipes").PrimaryKey);

            // A file holding only DBaseInfo is refused, and the database that was open before is
            // closed as well.
            Assert.False(db.Open(MakeDatabase("CREATE TABLE DBaseInfo (ID INT);"), false));
            Assert.False(db.IsOpen);
        }

        [Fact]
        public void SelectFillAndLookup()
        {
            var db = new DP5Database();
            db.Open(MakeDatabase(), true);
            // Two of the three sample pipes have a diameter above 100.
            var pipes = db.Select("SELECT [Pipe Name] FROM [Pipes] WHERE [Diameter] > 100");
            Assert.Equal(2, pipes.Rows.Count);
            // The two-argument form takes a column list and a table name; an unknown table gives
            // null.
            var columns = db.Select("[Pipe Name], [Thickness]", "Pipes");
            Assert.Equal(2, columns.Columns.Count);
            Assert.Equal(3, columns.Rows.Count);
            Assert.Null(db.Select("*", "Valves"));

            // Fill returns the number of rows read, whether given the table itself or its name.
            Assert.Equal(2, db.Fill(db.GetTable("Materials")));
            Assert.Equal(3, db.Fill("Pipes"));
            // An empty table is filled before the key is looked up.
            Assert.True(db.Lookup("Tree", "Pipes"));
            // A missing key and a missing table both give false.
            Assert.False(db.Lookup("Tree", "Valves"));
            Assert.False(db.Lookup("Valves", "P1"));
        }

        [Fact]
        public void SavesReachTheFile()
        {
            string path = MakeDatabase();
            var db = new DP5Database();
            db.Open(path, false);
            var pipes = db.GetTable("Pipes");
            // Three changes are made here: one edit, one delete and one insert, so Save reports 3.
            // The insert's values follow the column order Pipe Name, Material, Diameter,
            // Thickness.
            pipes.Rows.Find("P1")["Diameter"] = 700.0;
            pipes.Rows.Find("P3").Delete();
            pipes.Rows.Add("P4", "Copper", 28.0, 1.0);
            Assert.Equal(3, db.Save("Pipes"));
            db.GetTable("Materials").Rows.Add("Brass", 8500.0);
            Assert.Equal(1, db.Save(db.GetTable("Materials")));
            db.GetTable("Tree").Rows.Find("Pipes")["Label"] = "Pipe sizes";
            // SaveAll writes the Tree edit, which no single-table Save has covered.
            db.SaveAll();
            db.Close();

            // A fresh instance reopens the file, so every check below reads what reached the disk.
            db = new DP5Database();
            db.Open(path, false);
            pipes = db.GetTable("Pipes");
            Assert.Equal(700.0, pipes.Rows.Find("P1")["Diameter"]);
            Assert.Null(pipes.Rows.Find("P3"));
            Assert.Equal("Copper", pipes.Rows.Find("P4")["Material"]);
            Assert.True(db.Lookup("Materials", "Brass"));
            Assert.Equal("Pipe sizes", db.GetTable("Tree").Rows.Find("Pipes")["Label"]);
        }
    }
}
