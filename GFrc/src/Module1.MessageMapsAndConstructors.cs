using System;
using System.IO;
using System.Runtime.InteropServices;

internal partial class Module1
{
    internal const uint ID_LINE_STYLE = 32771;

    /// <summary>
    /// The controls of each window that are not edits or buttons, as the dialog templates give
    /// them: kind and, for combos and tabs, the number of items.
    /// </summary>
    internal static readonly string[] DialogTemplates =
    {
        "CNodesList 1000 list",
        "CGraphicsForm 1006 tab 5",
        "CTablesForm 1006 tab 3",
        "CViewResultListings 1006 tab 3",
        "CNodeParametersDialog 1015 combo 2, 1018 combo 4, 1019 combo 2, 1022 combo 2, 1033 check",
        "CLineStyleSettingDialog 1035 colour, 1034 combo 5, 1036 combo 5, 1037 combo 8",
    };

    internal static unsafe HINSTANCE__* uo;
    internal static unsafe CRegistrator* Registrator;
    private static unsafe void* ObserverTable;
    private static unsafe AFX_MSGMAP* s_bvf, s_bwd, s_bwk, s_bxn, s_ccd, s_cgi, s_cgt, s_cim, s_cqc, s_ctv, s_cum, s_listExt;

    // The module's globals and their clean-up.
    internal static unsafe void ConstructGlobals()
    {
        Registrator = ConstructRegistrator((CRegistrator*)@new(4));
        RegisterExitCleanup();
    }

    internal static unsafe void ctg()
    {
        DestroyRegistrator(Registrator);
        delete(Registrator);
        Registrator = null;
    }

    // Message maps.
    internal static unsafe AFX_MSGMAP* bvf()
    {
        return s_bvf != null ? s_bvf : s_bvf = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnCommand<CGFrcApp>(BN_CLICKED, ID_APP_ABOUT, &OnAppAbout));
    }

    internal static unsafe AFX_MSGMAP* bwd()
    {
        return s_bwd != null ? s_bwd : s_bwd = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnLButtonUp<CLinkCtrlEx>(&bwe));
    }

    internal static unsafe AFX_MSGMAP* bwk()
    {
        return s_bwk != null ? s_bwk : s_bwk = AFX_MSGMAP.Make();
    }

    internal static unsafe AFX_MSGMAP* bxn()
    {
        return s_bxn != null ? s_bxn : s_bxn = AFX_MSGMAP.Make();
    }

    internal static unsafe AFX_MSGMAP* ccd()
    {
        return s_ccd != null ? s_ccd : s_ccd = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnNotify<CGraphicsForm>(TCN_SELCHANGE, 1006, &ccj));
    }

    internal static unsafe AFX_MSGMAP* cgi()
    {
        return s_cgi != null ? s_cgi : s_cgi = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnCommand<CLineStyleSettingDialog>(BN_CLICKED, 1035, &cgl),
            AFX_MSGMAP.OnCommand<CLineStyleSettingDialog>(BN_CLICKED, IDOK, &cgm));
    }

    internal static unsafe AFX_MSGMAP* cgt()
    {
        return s_cgt != null ? s_cgt : s_cgt = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnSize<CMainFrame>(&chq));
    }

    internal static unsafe AFX_MSGMAP* cim()
    {
        return s_cim != null ? s_cim : s_cim = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnCommand<CNodeParametersDialog>(CBN_SELCHANGE, 1015, &ciq),
            AFX_MSGMAP.OnCommand<CNodeParametersDialog>(CBN_SELCHANGE, 1018, &cir),
            AFX_MSGMAP.OnCommand<CNodeParametersDialog>(CBN_SELCHANGE, 1019, &cir),
            AFX_MSGMAP.OnCommand<CNodeParametersDialog>(BN_CLICKED, IDOK, &ciw),
            AFX_MSGMAP.OnCommand<CNodeParametersDialog>(BN_CLICKED, 1033, &ciz),
            AFX_MSGMAP.OnCommand<CNodeParametersDialog>(EN_CHANGE, 1011, &cja),
            AFX_MSGMAP.OnCommand<CNodeParametersDialog>(EN_CHANGE, 1012, &cjb),
            AFX_MSGMAP.OnCommand<CNodeParametersDialog>(BN_CLICKED, IDHELP, &cjf),
            AFX_MSGMAP.OnHelpInfo<CNodeParametersDialog>(&cjg));
    }

    internal static unsafe AFX_MSGMAP* cqc()
    {
        return s_cqc != null ? s_cqc : s_cqc = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnKeyDown<CNodesList>(&NodesListOnKeyDown),
            AFX_MSGMAP.OnCommand<CNodesList>(BN_CLICKED, ID_LINE_STYLE, &NodesListOnLineStyle));
    }

    internal static unsafe AFX_MSGMAP* ctv()
    {
        return s_ctv != null ? s_ctv : s_ctv = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnNotify<CTablesForm>(TCN_SELCHANGE, 1006, &TablesFormOnTabChanged),
            AFX_MSGMAP.OnSizing<CTablesForm>(&TablesFormOnSizing),
            AFX_MSGMAP.OnEraseBkgnd<CTablesForm>(&TablesFormOnEraseBackground));
    }

    internal static unsafe AFX_MSGMAP* cum()
    {
        return s_cum != null ? s_cum : s_cum = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnNotify<CViewResultListings>(TCN_SELCHANGE, 1006, &ResultListingsOnTabChanged));
    }

    private static unsafe AFX_MSGMAP* ListCtrlExtMessageMap(CListCtrl* list)
    {
        return s_listExt != null ? s_listExt : s_listExt = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnNotifyReflect<CListCtrl>(NM_DBLCLK, &ListCtrlExtOnDblClk));
    }

    // The application.
    internal static unsafe CGFrcApp* ConstructApp(CGFrcApp* b)
    {
        *(int*)b = (int)AfxClass.Of<CGFrcApp>("CGFrcApp", null, &bve);
        return b;
    }

    /// <summary>ID_APP_ABOUT: the About box, modal.</summary>
    internal static unsafe void OnAppAbout(CGFrcApp* app)
    {
        var dlg = (CAboutDlg*)@new(2224);
        *(int*)dlg = (int)AfxClass.Of<CAboutDlg>("CAboutDlg", &bwi, &bwj);
        *(int*)((byte*)dlg + 184) = (int)AfxClass.Of<CLinkCtrlEx>("CLinkCtrlEx", null, &bwc);
        DoModal((CDialog*)dlg);
        bwl(dlg);
        cxj((ATL.ah*)((byte*)dlg + 2220));
        delete(dlg);
    }

    // The document.
    internal static unsafe CGFrcDoc* bxo(CGFrcDoc* b)
    {
        *(int*)b = (int)AfxClass.Of<CGFrcDoc>("CGFrcDoc", null, &bxm);
        *(int*)((byte*)b + 220) = (int)@new(32);
        return b;
    }

    internal static unsafe void DestroyDocument(CGFrcDoc* b)
    {
        bzp((CNodes*)*(int*)((byte*)b + 220), 1);
        *(int*)((byte*)b + 220) = 0;
    }

    /// <summary>Empties the nodes, clears the save/copy and modified flags, and adds one default node.</summary>
    internal static unsafe void bym(CGFrcDoc* b)
    {
        var nodes = (CNodes*)*(int*)((byte*)b + 220);
        ReleaseNodes(nodes);
        cno((std.dx*)((byte*)nodes + 12));
        bza(b);
        cbt((CDocument*)b, 0);

        var node = (CNode*)@new(308);
        *(int*)node = (int)AfxClass.Of<CNode>("CNode", null, null, &DestroyNode);
        fixed (char* name = "Node1")
            SetCString((ATL.ah*)((byte*)node + 4), name);
        *(double*)((byte*)node + 8) = 630.0;
        *(double*)((byte*)node + 16) = 25.0;
        *(double*)((byte*)node + 24) = 7000.0;
        *(int*)((byte*)node + 36) = 1;
        *(double*)((byte*)node + 40) = 1.0;
        *(double*)((byte*)node + 48) = 285.0;
        *(double*)((byte*)node + 64) = 0.05;
        *(int*)((byte*)node + 72) = 1;
        // The full bore, as the automatic area gives it.
        *(double*)((byte*)node + 80) = (double)(ulong)(cjk(630.0 - 50.0, 2) * 0.7853981633974483 * 1000.0) / 1000.0;
        *(int*)((byte*)node + 112) = 1;
        cmo(node, true);
        cfc(cmt(node), 1);

        var owner = (std.du*)@new(8);
        var count = (int*)@new(16);
        count[1] = count[2] = 1;
        *(int*)owner = (int)node;
        *(int*)((byte*)owner + 4) = (int)count;
        cnq((std.dt*)((byte*)nodes + 12), owner);
        cgn(owner);
        delete(owner);
    }

    internal static unsafe void DestroyNode(CNode* b)
    {
        cxj((ATL.ah*)((byte*)b + 4));
        for (int i = 0; i < 5; i++)
            cma(cms(b, i));
    }

    internal static unsafe CNode* GetNode(CNodes* nodes, int index)
    {
        return (CNode*)*(int*)(*(int*)((byte*)nodes + 12) + index * 8);
    }

    private static unsafe void ReleaseNodes(CNodes* b)
    {
        for (int i = 0; i < clb(b); i++)
            cgn((std.du*)(*(int*)((byte*)b + 12) + i * 8));
    }

    /// <summary>CNodes' destructor: its nodes' references, their vector and its three strings.</summary>
    internal static unsafe void cla(CNodes* b)
    {
        ReleaseNodes(b);
        cof((std.dx*)((byte*)b + 12));
        for (int i = 0; i < 3; i++)
            cxj((ATL.ah*)((byte*)b + i * 4));
    }

    /// <summary>Writes the resource to the file; false when the module has no such resource.</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool clf(int resId, ATL.ah* fileName)
    {
        var resource = FindResourceW(uo, (ushort)resId, 10);
        if (resource == null)
            return false;
        var data = LoadResource(uo, resource);
        var bytes = (byte*)LockResource(data);
        if (bytes == null)
            return false;
        var copy = new byte[SizeofResource(uo, resource)];
        Marshal.Copy((IntPtr)bytes, copy, 0, copy.Length);
        File.WriteAllBytes(ManagedString(fileName), copy);
        FreeResource(data);
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool clx(uint resId)
    {
        return FindResourceW(uo, (ushort)resId, 10) != null;
    }

    // The main frame.
    internal static unsafe CMainFrame* cgu(CMainFrame* b)
    {
        *(int*)b = (int)AfxClass.Of<CMainFrame>("CMainFrame", null, &cgs);
        return b;
    }

    // The nodes list.
    internal static unsafe CNodesList* cpx(CNodesList* b)
    {
        *(int*)b = (int)AfxClass.Of<CNodesList>("CNodesList", &NodesListDoDataExchange, &GetNodesListMessageMap);
        if (ObserverTable == null)
        {
            ObserverTable = @new(8);
            *(delegate*<CNodesList*, IListCtrlExtObserver.ActionsType, void>*)ObserverTable = &NodesListOnListAction;
        }
        *(int*)((byte*)b + 192) = (int)ObserverTable;
        *(int*)((byte*)b + 208) = (int)AfxClass.Of<CListCtrl>("CListCtrlExt", null, &ListCtrlExtMessageMap);
        *(int*)((byte*)b + 208 + 84) = (int)((byte*)b + 192);
        return b;
    }

    /// <summary>The list's double-click, told to its observer.</summary>
    private static unsafe void ListCtrlExtOnDblClk(CListCtrl* list, tagNMHDR* pNMHDR, int* pResult)
    {
        var observer = (IListCtrlExtObserver*)*(int*)((byte*)list + 84);
        if (observer != null)
            (*(delegate*<IListCtrlExtObserver*, IListCtrlExtObserver.ActionsType, void>*)*(int*)observer)(observer, IListCtrlExtObserver.ActionsType.DoubleClick);
        *pResult = 0;
    }

    private static unsafe CNodes* ViewNodes(void* view)
    {
        return (CNodes*)*(int*)(*(int*)((byte*)view + 64) + 220);
    }

    /// <summary>The selected row of the list, or -1.</summary>
    private static unsafe int SelectedNode(CNodesList* b)
    {
        var pos = (__POSITION*)(SendMessageW(*(int*)((byte*)b + 240), 4108, uint.MaxValue, 2) + 1);
        return pos == null ? -1 : GetNextSelectedItem((CListCtrl*)((byte*)b + 208), &pos);
    }

    /// <summary>One row per node of the document, by name.</summary>
    internal static unsafe void cql(CNodesList* b)
    {
        int list = *(int*)((byte*)b + 240);
        SendMessageW(list, 4105, 0, 0);
        var nodes = ViewNodes(b);
        var item = (int*)@new(52);
        for (int i = 0; i < clb(nodes); i++)
        {
            item[0] = 1;
            item[1] = i;
            item[5] = (int)cxt((ATL.ct*)((byte*)GetNode(nodes, i) + 4));
            SendMessageW(list, 4173, 0, (int)item);
        }
        delete(item);
    }

    // The node dialog's doubles, from +3272, and CNode's, in CNode's order.
    private static readonly int[,] NodeDoubles =
    {
        { 3272, 8 }, { 3280, 16 }, { 3288, 24 }, { 3304, 40 }, { 3312, 48 }, { 3320, 56 }, { 3384, 64 },
        { 3336, 80 }, { 3352, 96 }, { 3360, 104 }, { 3376, 120 },
    };

    private static unsafe void NodeToDialog(CNode* node, CNodeParametersDialog* b)
    {
        cxe((ATL.ah*)((byte*)b + 3268), (ATL.ah*)((byte*)node + 4));
        for (int i = 0; i < NodeDoubles.GetLength(0); i++)
            *(double*)((byte*)b + NodeDoubles[i, 0]) = *(double*)((byte*)node + NodeDoubles[i, 1]);
        *(int*)((byte*)b + 3296) = *(int*)((byte*)node + 32);
        *(int*)((byte*)b + 3300) = cmj(node);
        *(int*)((byte*)b + 3328) = cmk(node);
        *(int*)((byte*)b + 3344) = cml(node);
        *(int*)((byte*)b + 3368) = cmm(node);
        *(int*)((byte*)b + 3624) = cmp(node) ? 1 : 0;
    }

    private static unsafe void DialogToNode(CNodeParametersDialog* b, CNode* node)
    {
        cxe((ATL.ah*)((byte*)node + 4), (ATL.ah*)((byte*)b + 3268));
        for (int i = 0; i < NodeDoubles.GetLength(0); i++)
            *(double*)((byte*)node + NodeDoubles[i, 1]) = *(double*)((byte*)b + NodeDoubles[i, 0]);
        *(int*)((byte*)node + 32) = *(int*)((byte*)b + 3296);
        cmn(node, *(int*)((byte*)b + 3300), *(int*)((byte*)b + 3328), *(int*)((byte*)b + 3344), *(int*)((byte*)b + 3368));
        cmo(node, *(int*)((byte*)b + 3624) != 0);
    }

    /// <summary>The node dialog's check on OK: the fields into a node, validated by cmc.</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool civ(CNodeParametersDialog* b)
    {
        if (cxd((CWnd*)b, 1) == 0)
            return false;
        var node = (CNode*)@new(308);
        DialogToNode(b, node);
        bool valid = cmc(node);
        cxj((ATL.ah*)((byte*)node + 4));
        delete(node);
        if (!valid)
            fixed (char* text = "The node's parameters are out of range.")
                MessageBox((HWND__*)*(int*)((byte*)b + 32), text, null, 0x30);
        return valid;
    }

    internal static unsafe CNodeParametersDialog* ConstructNodeParametersDialog(CNodeParametersDialog* b)
    {
        *(int*)b = (int)AfxClass.Of<CNodeParametersDialog>("CNodeParametersDialog", &cik, &cil);
        return b;
    }

    /// <summary>The list's action: the selected node edited in CNodeParametersDialog; OK stores it and marks the document.</summary>
    internal static unsafe void cqt(CNodesList* b)
    {
        int index = SelectedNode(b);
        if (index < 0)
            return;
        var node = GetNode(ViewNodes(b), index);
        var dlg = ConstructNodeParametersDialog((CNodeParametersDialog*)@new(5652));
        NodeToDialog(node, dlg);
        if (DoModal((CDialog*)dlg) == IDOK)
        {
            DialogToNode(dlg, node);
            cbt((CDocument*)*(int*)((byte*)b + 64), 1);
            cql(b);
        }
        cxj((ATL.ah*)((byte*)dlg + 3268));
        delete(dlg);
    }

    /// <summary>ID_LINE_STYLE: the selected node's line style in CLineStyleSettingDialog.</summary>
    internal static unsafe void NodesListOnLineStyle(CNodesList* b)
    {
        int index = SelectedNode(b);
        if (index < 0)
            return;
        var owner = (std.ef*)(*(int*)((byte*)ViewNodes(b) + 12) + index * 8);
        var line = cmt((CNode*)*(int*)owner);
        var dlg = (CLineStyleSettingDialog*)@new(2544);
        *(int*)dlg = (int)AfxClass.Of<CLineStyleSettingDialog>("CLineStyleSettingDialog", &cgg, &cgh);
        bod((std.ef*)((byte*)dlg + 2536), owner);
        *(int*)((byte*)dlg + 2056) = (int)ceu(line);
        *(int*)((byte*)dlg + 2524) = (int)cev(line) - 1;
        *(int*)((byte*)dlg + 2528) = (int)cet(line);
        *(int*)((byte*)dlg + 2532) = (int)cew(line);
        DoModal((CDialog*)dlg);
        // Cancelled, the dialog still holds its reference.
        cgn((std.du*)((byte*)dlg + 2536));
        delete(dlg);
    }

    // The tables form and its tables.
    internal static unsafe CTablesForm* ctp(CTablesForm* b)
    {
        *(int*)b = (int)AfxClass.Of<CTablesForm>("CTablesForm", &TablesFormDoDataExchange, &GetTablesFormMessageMap);
        for (int i = 0; i < 3; i++)
        {
            var table = (Controls.CTableCtrl*)((byte*)b + 192 + i * 312);
            CreateManagedControl((Microsoft.VisualC.MFC.fy*)table, new DataLib.GridListCtrl(), (CWnd*)b, 1001 + i);
            var proxy = (gg*)((byte*)table + 308);
            buc(proxy);
            bue(proxy, new Controls.CTableCtrl.delegate_proxy_type(table));
        }
        return b;
    }

    /// <summary>The table's GridListCtrl sizes its columns to their contents.</summary>
    internal static unsafe void btl(Controls.CTableCtrl* b)
    {
        bup((Microsoft.VisualC.MFC.fy*)b)?.AutoResizeColumns(System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells);
    }

    internal static unsafe void btm(Controls.CTableCtrl* b)
    {
        bud((gg*)((byte*)b + 308));
        DestroyManagedControl((Microsoft.VisualC.MFC.fy*)b);
    }

    internal static unsafe void* bsu(Controls.CTableCtrl* b, uint __flags)
    {
        btm(b);
        if ((__flags & 1) != 0)
        {
            delete(b);
        }

        return b;
    }

    internal static unsafe void cua(int view)
    {
        TablesFormUpdateCurrentTable((CTablesForm*)view);
    }

    // The graphics form.
    internal static unsafe CGraphicsForm* cby(CGraphicsForm* b)
    {
        *(int*)b = (int)AfxClass.Of<CGraphicsForm>("CGraphicsForm", &ccb, &ccc);
        return b;
    }

    internal static unsafe void bmh(Controls.CGraphicCtrl* b, Controls.CGraphicCtrl.GraphicType type)
    {
        *(int*)((byte*)b + 84) = (int)type;
    }

    // The result listings.
    internal static unsafe CViewResultListings* ConstructResultListings(CViewResultListings* b)
    {
        *(int*)b = (int)AfxClass.Of<CViewResultListings>("CViewResultListings", &ResultListingsDoDataExchange, &GetResultListingsMessageMap);
        return b;
    }

    internal static unsafe void DestroyResultListings(CViewResultListings* b)
    {
        for (int i = 0; i < 3; i++)
            cxj((ATL.ah*)((byte*)b + 416 + i * 4));
    }
}
