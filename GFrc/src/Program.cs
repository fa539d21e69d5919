/*
 * Start builds each native object and keeps its pointer in a static field. The message loop then
 * acts on the user's lines, and Stop frees the same objects through those fields in the reverse of
 * their creation order. Stop therefore relies on a Start that returned true. Main answers 1 when
 * the frame's pre-create step returns 0, and 0 after a normal end.
 */
using System;

/// <summary>
/// The program's start: the module start-up, the document opened and reset, the main frame with
/// its first size, the four views, then the user's lines until the input ends; at the end the
/// views, frame and document go and the module unloads.
/// </summary>
internal static unsafe class Program
{
    internal static CrtImplementationDetails.LanguageSupport* Support;
    internal static CGFrcDoc* Doc;
    internal static CMainFrame* Frame;
    internal static CNodesList* NodesList;
    internal static CTablesForm* Tables;
    internal static CGraphicsForm* Graphics;
    internal static CViewResultListings* Listings;

    /// <summary>
    /// A fresh array on each read, always in the order node list, tables, graphics, listings, so
    /// Start and Stop walk the views alike.
    /// </summary>
    private static CWnd*[] Views
    {
        get
        {
            return new[] { (CWnd*)NodesList, (CWnd*)Tables, (CWnd*)Graphics, (CWnd*)Listings };
        }
    }

    [STAThread]
    internal static int Main()
    {
        if (!Start())
            return 1;
        Module1.RunMessageLoop();
        Stop();
        return 0;
    }

    internal static bool Start()
    {
        Support = (CrtImplementationDetails.LanguageSupport*)Module1.@new(4);
        Module1.ConstructLanguageSupport(Support);
        Module1.InitializeLanguageSupport(Support);
        Module1.AfxApp = Module1.ConstructApp((CGFrcApp*)Module1.@new(256));

        Doc = (CGFrcDoc*)Module1.CreateDocument();
        Module1.DocumentOnOpenDocument(Doc, null);

        Frame = (CMainFrame*)Module1.CreateMainFrame();
        var cs = (tagCREATESTRUCTW*)Module1.@new(48);
        if (Module1.MainFramePreCreateWindow(Frame, cs) == 0)
            return false;
        Module1.delete(cs);
        Module1.CreateHostWindow((CWnd*)Frame);
        Module1.AfxMainFrame = Frame;
        // Dispatch hands its last three arguments to a size handler as type, cx and cy, so the
        // frame sees a 1024 by 768 client area before any view exists.
        Module1.Dispatch(Frame, Module1.WM_SIZE, 0, 0, 0, 1024, 768);

        NodesList = (CNodesList*)Module1.CreateNodesList();
        Tables = (CTablesForm*)Module1.CreateTablesForm();
        Graphics = (CGraphicsForm*)Module1.CreateGraphicsForm();
        Listings = Module1.ConstructResultListings((CViewResultListings*)Module1.@new(428));
        foreach (var view in Views)
        {
            Module1.CreateHostWindow(view);
            Module1.AddView((CDocument*)Doc, (CView*)view);
            // A 0 argument loads each view's values into its controls.
            Module1.UpdateData(view, 0);
        }
        // The computed texts come from the program's native half, which is not here.
        var texts = (ATL.CString*)Module1.@new(12);
        string[] placeholders = { "Results", "Listing", "Plot" };
        // The 12-byte block holds three 4-byte CStrings. Each is set from its pinned placeholder
        // and destroyed after ResultListingsSetTexts returns.
        for (int i = 0; i < 3; i++)
            fixed (char* chars = placeholders[i])
                Module1.SetCString(texts + i, chars);
        Module1.ResultListingsSetTexts(Listings, texts, texts + 1, texts + 2);
        for (int i = 0; i < 3; i++)
            Module1.CStringDestroy(texts + i);
        Module1.delete(texts);

        Module1.NodesListRefresh(NodesList);
        Module1.TablesFormUpdateCurrentTable(Tables);
        Module1.GraphicsFormUpdate(Graphics);
        Module1.ResultListingsShowSelected(Listings);
        // Set last, so that commands routed after start-up reach the node list and, through the
        // document pointer AddView stored in it, the document.
        Module1.ActiveView = NodesList;
        return true;
    }

    internal static void Stop()
    {
        // Runs before any view or the document is torn down, while the document's modified flag
        // can still be read.
        Module1.SaveModified((CDocument*)Doc);
        foreach (var view in Views)
            Module1.DestroyHostWindow(view);
        Module1.DestroyTableCtrls(Tables);
        Module1.DestroyResultListings(Listings);
        foreach (var view in Views)
            Module1.delete(view);
        Module1.DestroyHostWindow((CWnd*)Frame);
        Module1.delete(Frame);
        Module1.DestroyDocument(Doc);
        Module1.delete(Doc);
        Module1.delete(Module1.AfxApp);
        CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.Uninitialize();
        Module1.DestroyLanguageSupport(Support);
        Module1.delete(Support);
    }
}
