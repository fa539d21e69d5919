/*
 * Drives the started program through its message loop with scripted input lines, then checks what
 * it prints and what it stores in native memory. Each test instance sends output to a StringWriter
 * through Module1.Output, starts the program in its constructor and stops it in Dispose. xUnit
 * makes a new instance per test, so every test begins from a fresh start. Run hands a Script to
 * Module1.Input, runs the loop and returns only the lines printed during that call. The static
 * pointer helpers read the document's first node and its modified flag at fixed byte offsets from
 * Program.Doc.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The user's lines, with checks run when the program reads the line after them.</summary>
    sealed class Script : TextReader
    {
        readonly Queue<object> _items;

        public Script(params object[] items) => _items = new Queue<object>(items);

        /// <summary>
        /// Runs every check it reaches and returns the first string after them. Once the queue is
        /// empty it returns null, the TextReader end-of-input value.
        /// </summary>
        public override string ReadLine()
        {
            while (_items.Count > 0)
            {
                var item = _items.Dequeue();
                if (item is Action check)
                    check();
                else
                    return (string)item;
            }
            return null;
        }
    }

    /// <summary>Each job run from the program's start, on typed lines, as a user would.</summary>
    public unsafe class GFrcJobTests : IDisposable
    {
        /// <summary>
        /// Collects all program output for the whole test; Run slices it by its length before each
        /// run.
        /// </summary>
        readonly StringWriter _output = new StringWriter();
        readonly string[] _started;
        /// <summary>
        /// Set by the test that stops the program itself, so Dispose does not stop it a second
        /// time.
        /// </summary>
        bool _stopped;

        public GFrcJobTests()
        {
            // Output is set before Start so that the startup lines land in _started.
            Module1.Output = _output;
            Assert.True(Program.Start());
            _started = Printed(0);
        }

        public void Dispose()
        {
            if (!_stopped)
                Program.Stop();
        }

        /// <summary>
        /// Takes the text from character from onward and drops empty lines, so a trailing newline
        /// yields no blank last entry.
        /// </summary>
        string[] Printed(int from) => _output.ToString().Substring(from).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

        string[] Run(params object[] items)
        {
            // Output length before the run; only the text printed after it is returned.
            int from = _output.ToString().Length;
            Module1.Input = new Script(items);
            Module1.RunMessageLoop();
            return Printed(from);
        }

        /// <summary>
        /// The int at byte 220 of the document is read as the node list's address.
        /// </summary>
        static CNodes* Nodes => (CNodes*)*(int*)((byte*)Program.Doc + 220);
        static CNode* Node => Module1.GetNode(Nodes, 0);
        static double Field(int offset) => *(double*)((byte*)Node + offset);
        static int IntField(int offset) => *(int*)((byte*)Node + offset);
        /// <summary>
        /// This document int reads 0 after a reset and 1 after edits stored with OK.
        /// </summary>
        static int Modified => *(int*)((byte*)Program.Doc + 72);

        [Fact]
        public void EditNodeChecksItsValuesAndStoresThemOnOk()
        {
            // The combo picks (phase index 1, rupture index 1 and later limiter index 0) are
            // stored as 2, 2 and 1, following the index mapping in GFrcRuleTests. Both OK clicks
            // in the middle are refused: first for the nine-character name, then for wall 350,
            // which is above the 315 limit.
            var printed = Run("CNodesList select 1000 0", "CNodesList key 32",
                "CNodeParametersDialog select 1015 1",
                "CNodeParametersDialog select 1018 1",
                "CNodeParametersDialog text 1011 700",
                "CNodeParametersDialog text 1010 NineChars", "CNodeParametersDialog click 1",
                "CNodeParametersDialog text 1010 N2",
                "CNodeParametersDialog text 1012 350", "CNodeParametersDialog click 1",
                "CNodeParametersDialog text 1012 25",
                "CNodeParametersDialog select 1019 0",
                "CNodeParametersDialog text 1006 1000",
                "CNodeParametersDialog text 1007 100",
                "CNodeParametersDialog help", "CNodeParametersDialog click 9",
                "CNodeParametersDialog click 1");
            Assert.Contains("CNodeParametersDialog 1010 text \"Node1\"", printed);
            Assert.Contains("CNodeParametersDialog 1015 selection 0", printed);
            Assert.Contains("CNodeParametersDialog 1005 disabled", printed);
            // With D 700 and the default t 25 the bore is 650, and pi/4·650² = 331830.724...,
            // which 1017 shows after D is typed.
            Assert.Contains("CNodeParametersDialog 1017 text \"331830.724\"", printed);
            Assert.Contains("message box \"Enter no more than 8 characters.\"", printed);
            Assert.Contains("message box \"The node's parameters are out of range.\"", printed);
            Assert.Contains("CNodeParametersDialog 1006 enabled", printed);
            // Both the help line and the click on button 9 show topic 319.
            Assert.Equal(2, printed.Count(l => l == "help topic 319"));
            // Two more lines follow the end of the dialog, and the last of them is the list row
            // with the new name.
            Assert.Equal("CNodeParametersDialog ended IDOK", printed[printed.Length - 3]);
            Assert.Equal("CNodesList 1000 row 0 \"N2\"", printed.Last());

            Assert.Equal("N2", Module1.ManagedString((ATL.CString*)((byte*)Node + 4)));
            Assert.Equal(new[] { 700.0, 25, 1000, 100 }, new[] { Field(8), Field(16), Field(96), Field(104) });
            Assert.Equal(new[] { 2, 2, 1 }, new[] { IntField(36), IntField(72), IntField(88) });
            // The flag is 1 only because OK stored the edits.
            Assert.Equal(1, Modified);
        }

        [Fact]
        public void DoubleClickOpensTheNodeAndCancelKeepsIt()
        {
            // Double-clicking opens the dialog; D 800 is typed and then Cancel is clicked.
            var printed = Run("CNodesList select 1000 0", "CNodesList dblclick 1000",
                "CNodeParametersDialog text 1011 800", "CNodeParametersDialog click 2");
            Assert.Equal("CNodeParametersDialog ended IDCANCEL", printed.Last());
            // The node keeps its default D of 630.
            Assert.Equal(630, Field(8));
            Assert.Equal(0, Modified);
        }

        [Fact]
        public void LineStyleIsStoredInTheNodeAndItsReferenceReleased()
        {
            // Follows the pointers from the node list at 12 and then at 4 to an int array whose
            // second entry reads 2 while the dialog is open and must drop back to 1 after OK.
            var count = (int*)*(int*)(*(int*)((byte*)Nodes + 12) + 4);
            var printed = Run("CNodesList select 1000 0", "command 32771",
                (Action)(() => Assert.Equal(2, count[1])),
                "CLineStyleSettingDialog select 1035 255",
                "CLineStyleSettingDialog select 1034 2", "CLineStyleSettingDialog select 1036 1", "CLineStyleSettingDialog select 1037 3",
                "CLineStyleSettingDialog click 1");
            // The redraws come in the order 1036, 1037, 1034, which is not the order in which the
            // lines selected these controls.
            Assert.Equal(new[] { "1036", "1037", "1034" }, printed.Where(l => l.EndsWith("redrawn")).Select(l => l.Split(' ')[1]));
            var line = Module1.GetLineParam(Node);
            Assert.Equal(new uint[] { 255, 3, 1, 3 }, new[] { Module1.LineGetColor(line), Module1.LineGetThickness(line), Module1.LineGetStyle(line), Module1.LineGetMarker(line) });
            Assert.Equal(1, count[1]);
        }

        [Fact]
        public void GraphTabSetsTheGraphType()
        {
            Assert.Contains("CGraphicsForm 1009 redrawn", _started);
            Run("CGraphicsForm select 1006 3");
            // The graph type lands at byte 84 of the block at 308 in the graphics form.
            Assert.Equal(3, *(int*)((byte*)Program.Graphics + 308 + 84));
        }

        [Fact]
        public void TablesTabShowsOneTableAndTheCurrentOneFitsItsColumns()
        {
            var printed = Run("CTablesForm select 1006 1");
            Assert.Equal(new[] { "CTablesForm 1001 hidden", "CTablesForm 1003 hidden", "CTablesForm 1002 focused" }, printed);
            // The three grid controls sit 312 bytes apart, starting at byte 192 of the tables
            // form.
            var grids = Enumerable.Range(0, 3).Select(i => Module1.GetGridListCtrl((Microsoft.VisualC.MFC.CWinFormsControl*)((byte*)Program.Tables + 192 + i * 312))).ToArray();
            Assert.All(grids, g => Assert.IsType<DataLib.GridListCtrl>(g));
            grids[1].AddColumn("Name", typeof(string));
            // A 60-character text of W letters is wider than the new column, so fitting the
            // current table must widen it.
            grids[1].SetItem(grids[1].AddItem(null), 0, new string('W', 60));
            var column = ((DataLib.DataGridView)grids[1].Controls[0]).Columns[0];
            int before = column.Width;
            Module1.TablesFormUpdateCurrentTable(Program.Tables);
            Assert.True(column.Width > before);
        }

        [Fact]
        public void ResultTabsShowTheirTexts()
        {
            Assert.Contains("CViewResultListings 1038 text \"Results\"", _started);
            // Selecting tab 2 and then tab 1 sets 1038's text once each, and nothing else is
            // printed.
            Assert.Equal(new[] { "CViewResultListings 1038 text \"Plot\"", "CViewResultListings 1038 text \"Listing\"" },
                Run("CViewResultListings select 1006 2", "CViewResultListings select 1006 1"));
        }

        [Fact]
        public void FrameStartsItsTimerOnTheFirstSizeOnly()
        {
            Assert.Single(_started, l => l == "CMainFrame timer 19770307 every 500 ms");
            // Later sizes, including a zero size, start no timer and print nothing.
            Assert.Empty(Run("CMainFrame size 800 600", "CMainFrame size 0 0"));
            // The int at byte 5160 of the frame reads 2 after the two sizes.
            Assert.Equal(2, *(int*)((byte*)Program.Frame + 5160));
        }

        [Fact]
        public void AboutBoxOpensWithItsLinkBoundAndOkClosesIt()
        {
            // The check runs after the about command has opened the dialog and before OK, while
            // the link window is still registered.
            var printed = Run("command 57664",
                (Action)(() => Assert.Equal("CLinkCtrlEx", Module1.ClassName(Module1.Windows.Values.Single(w => w.Name == "CAboutDlg 1031").Object))),
                "CAboutDlg click 1");
            Assert.Equal(new[] { "CAboutDlg opened", "CAboutDlg ended IDOK" }, printed);
        }

        [Fact]
        public void DocumentOpensResetAndTheEndDestroysAllAndUnloadsOnce()
        {
            Assert.Equal(1, Module1.GetNodeCount(Nodes));
            Assert.Equal(0, Modified);
            *(int*)((byte*)Program.Doc + 72) = 1;
            // The domain flags are reset and the count is set to 1, so the unload handler below
            // takes the count from 1 to 0.
            Module1.ResetDomainUninitialized();
            Module1.DomainCount = 1;
            Program.Stop();
            _stopped = true;
            Module1.OnDomainUnload(null, EventArgs.Empty);
            Assert.Equal(0, Module1.DomainCount);
            // Printed(0) rereads all the output; the save prompt is its last line.
            Assert.Equal("message box \"Save changes to Untitled?\"", Printed(0).Last());
            Assert.Empty(Module1.Windows);
            Assert.True(Module1.Registrator == null && Module1.DomainUninitialized == 1);
        }
    }
}
