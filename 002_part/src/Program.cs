using System;

/// <summary>
/// The program's start: the module start-up, the document opened and reset, the main frame with
/// its first size, the four views, then the user's lines until the input ends; at the end the
/// views, frame and document go and the module unloads.
/// </summary>
internal static unsafe class Program
{
    [STAThread]
    internal static int Main()
    {
        var support = (c.LanguageSupport*)Module1.@new(4);
        Module1.ConstructLanguageSupport(support);
        Module1.InitializeLanguageSupport(support);
        Module1.AfxApp = Module1.ConstructApp((CGFrcApp*)Module1.@new(256));

        var doc = (CGFrcDoc*)Module1.bxi();
        Module1.bxv(doc, null);

        var frame = (CMainFrame*)Module1.cgo();
        var cs = (tagCREATESTRUCTW*)Module1.@new(48);
        if (Module1.cgz(frame, cs) == 0)
            return 1;
        Module1.delete(cs);
        Module1.CreateHostWindow((CWnd*)frame);
        Module1.AfxMainFrame = frame;
        Module1.Dispatch(frame, Module1.WM_SIZE, 0, 0, 0, 1024, 768);

        var nodesList = (CNodesList*)Module1.CreateNodesList();
        var tables = (CTablesForm*)Module1.CreateTablesForm();
        var graphics = (CGraphicsForm*)Module1.cbu();
        var listings = Module1.ConstructResultListings((CViewResultListings*)Module1.@new(428));
        var views = new[] { (CWnd*)nodesList, (CWnd*)tables, (CWnd*)graphics, (CWnd*)listings };
        foreach (var view in views)
        {
            Module1.CreateHostWindow(view);
            Module1.AddView((CDocument*)doc, (CView*)view);
            Module1.cxd(view, 0);
        }
        // The computed texts come from the program's native half, which is not here.
        var texts = (ATL.ah*)Module1.@new(12);
        foreach (var (index, text) in new[] { (0, "Results"), (1, "Listing"), (2, "Plot") })
            fixed (char* chars = text)
                Module1.SetCString(texts + index, chars);
        Module1.ResultListingsSetTexts(listings, texts, texts + 1, texts + 2);
        for (int i = 0; i < 3; i++)
            Module1.cxj(texts + i);
        Module1.delete(texts);

        Module1.NodesListRefresh(nodesList);
        Module1.TablesFormUpdateCurrentTable(tables);
        Module1.ccg(graphics);
        Module1.ResultListingsShowSelected(listings);
        Module1.ActiveView = nodesList;

        Module1.RunMessageLoop();

        Module1.SaveModified((CDocument*)doc);
        foreach (var view in views)
            Module1.DestroyHostWindow(view);
        Module1.DestroyTableCtrls(tables);
        Module1.DestroyResultListings(listings);
        foreach (var view in views)
            Module1.delete(view);
        Module1.DestroyHostWindow((CWnd*)frame);
        Module1.delete(frame);
        Module1.DestroyDocument(doc);
        Module1.delete(doc);
        Module1.delete(Module1.AfxApp);
        c.ModuleUninitializer._ModuleUninitializer.Uninitialize();
        Module1.DestroyLanguageSupport(support);
        Module1.delete(support);
        return 0;
    }
}
