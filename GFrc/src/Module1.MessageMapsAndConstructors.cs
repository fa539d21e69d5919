/*
 * Creates and wires the application's native objects. Most Construct methods write a class record
 * from AfxClass.Of into the first word of an already allocated block and return it; the record
 * links a data-exchange routine (or null) and a message-map getter. Each Get…ThisMessageMap builds
 * its map on the first call and caches it in a static, so later calls get the same pointer. To
 * edit a node, SelectedNode finds the row, NodeToDialog fills CNodeParametersDialog, DoModal runs
 * it (OK first passes NodeDialogCheck), and DialogToNode writes the node back before the list is
 * refilled. Registrator, ResourceModule and ObserverTable are statics that every caller shares.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// The command ID that the nodes list's map sends to NodesListOnLineStyle.
    /// </summary>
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

    /// <summary>
    /// The module whose resources WriteResourceToFile and ResourceExists search.
    /// </summary>
    internal static unsafe HINSTANCE__* ResourceModule;
    /// <summary>
    /// ConstructGlobals creates it; DestroyRegistratorAtExit destroys and nulls it.
    /// </summary>
    internal static unsafe CRegistrator* Registrator;
    /// <summary>
    /// One 8-byte block shared by every CNodesList. It is created on the first construction, and
    /// its first slot points at NodesListOnListAction.
    /// </summary>
    private static unsafe void* ObserverTable;
    /// <summary>
    /// Each cache is null until its getter first builds the map, and the getter returns it from
    /// then on.
    /// </summary>
    private static unsafe AFX_MSGMAP* s_appMessageMap, s_linkCtrlMessageMap, s_aboutDlgMessageMap, s_documentMessageMap, s_graphicsFormMessageMap, s_lineStyleDialogMessageMap, s_mainFrameMessageMap, s_nodeDialogMessageMap, s_nodesListMessageMap, s_tablesFormMessageMap, s_resultListingsMessageMap, s_listExt;

    // The module's globals and their clean-up.
    internal static unsafe void ConstructGlobals()
    {
        // The registrator is built in a new 4-byte block before exit clean-up is registered.
        Registrator = ConstructRegistrator((CRegistrator*)@new(4));
        RegisterExitCleanup();
    }

    internal static unsafe void DestroyRegistratorAtExit()
    {
        // Destruction, then freeing, then nulling, so a later read finds null and not freed
        // memory.
        DestroyRegistrator(Registrator);
        delete(Registrator);
        Registrator = null;
    }

    // Message maps.
    internal static unsafe AFX_MSGMAP* GetAppThisMessageMap()
    {
        // The first call builds a map whose one entry sends the ID_APP_ABOUT click to OnAppAbout.
        return s_appMessageMap != null ? s_appMessageMap : s_appMessageMap = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnCommand<CGFrcApp>(BN_CLICKED, ID_APP_ABOUT, &OnAppAbout));
    }

    internal static unsafe AFX_MSGMAP* GetLinkCtrlThisMessageMap()
    {
        return s_linkCtrlMessageMap != null ? s_linkCtrlMessageMap : s_linkCtrlMessageMap = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnLButtonUp<CLinkCtrlEx>(&LinkCtrlOnLButtonUp));
    }

    internal static unsafe AFX_MSGMAP* GetAboutDlgThisMessageMap()
    {
        // The About box and document maps have no entries of their own.
        return s_aboutDlgMessageMap != null ? s_aboutDlgMessageMap : s_aboutDlgMessageMap = AFX_MSGMAP.Make();
    }

    internal static unsafe AFX_MSGMAP* GetDocumentThisMessageMap()
    {
        return s_documentMessageMap != null ? s_documentMessageMap : s_documentMessageMap = AFX_MSGMAP.Make();
    }

    internal static unsafe AFX_MSGMAP* GetGraphicsFormThisMessageMap()
    {
        // 1006 is the tab control that DialogTemplates lists for CGraphicsForm, with five items.
        return s_graphicsFormMessageMap != null ? s_graphicsFormMessageMap : s_graphicsFormMessageMap = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnNotify<CGraphicsForm>(TCN_SELCHANGE, 1006, &GraphicsFormOnTabChanged));
    }

    internal static unsafe AFX_MSGMAP* GetLineStyleDialogThisMessageMap()
    {
        // 1035 is the colour control that DialogTemplates lists for this dialog. Its click and OK
        // get separate handlers.
        return s_lineStyleDialogMessageMap != null ? s_lineStyleDialogMessageMap : s_lineStyleDialogMessageMap = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnCommand<CLineStyleSettingDialog>(BN_CLICKED, 1035, &LineStyleDialogOnColorChanged),
            AFX_MSGMAP.OnCommand<CLineStyleSettingDialog>(BN_CLICKED, IDOK, &LineStyleDialogOnOK));
    }

    internal static unsafe AFX_MSGMAP* GetMainFrameThisMessageMap()
    {
        return s_mainFrameMessageMap != null ? s_mainFrameMessageMap : s_mainFrameMessageMap = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnSize<CMainFrame>(&MainFrameOnSize));
    }

    internal static unsafe AFX_MSGMAP* GetNodeDialogThisMessageMap()
    {
        // Combos 1018 and 1019 share one handler. Edits 1011 and 1012 each lead to a break-area
        // recompute. The Help button and help-info requests both open the same help topic.
        return s_nodeDialogMessageMap != null ? s_nodeDialogMessageMap : s_nodeDialogMessageMap = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnCommand<CNodeParametersDialog>(CBN_SELCHANGE, 1015, &NodeDialogOnPhaseChanged),
            AFX_MSGMAP.OnCommand<CNodeParametersDialog>(CBN_SELCHANGE, 1018, &NodeDialogOnRuptureTypeOrLimiterChanged),
            AFX_MSGMAP.OnCommand<CNodeParametersDialog>(CBN_SELCHANGE, 1019, &NodeDialogOnRuptureTypeOrLimiterChanged),
            AFX_MSGMAP.OnCommand<CNodeParametersDialog>(BN_CLICKED, IDOK, &NodeDialogOnOK),
            AFX_MSGMAP.OnCommand<CNodeParametersDialog>(BN_CLICKED, 1033, &NodeDialogOnAutoAreaClicked),
            AFX_MSGMAP.OnCommand<CNodeParametersDialog>(EN_CHANGE, 1011, &NodeDialogOnDiameterChanged),
            AFX_MSGMAP.OnCommand<CNodeParametersDialog>(EN_CHANGE, 1012, &NodeDialogOnThicknessChanged),
            AFX_MSGMAP.OnCommand<CNodeParametersDialog>(BN_CLICKED, IDHELP, &NodeDialogOnHelp),
            AFX_MSGMAP.OnHelpInfo<CNodeParametersDialog>(&NodeDialogOnHelpInfo));
    }

    internal static unsafe AFX_MSGMAP* GetNodesListThisMessageMap()
    {
        // Key presses and the ID_LINE_STYLE command reach the list through this map.
        return s_nodesListMessageMap != null ? s_nodesListMessageMap : s_nodesListMessageMap = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnKeyDown<CNodesList>(&NodesListOnKeyDown),
            AFX_MSGMAP.OnCommand<CNodesList>(BN_CLICKED, ID_LINE_STYLE, &NodesListOnLineStyle));
    }

    internal static unsafe AFX_MSGMAP* GetTablesFormThisMessageMap()
    {
        // Tab changes, sizing and background erasing are handled. The tab control has the three
        // tabs that DialogTemplates gives.
        return s_tablesFormMessageMap != null ? s_tablesFormMessageMap : s_tablesFormMessageMap = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnNotify<CTablesForm>(TCN_SELCHANGE, 1006, &TablesFormOnTabChanged),
            AFX_MSGMAP.OnSizing<CTablesForm>(&TablesFormOnSizing),
            AFX_MSGMAP.OnEraseBkgnd<CTablesForm>(&TablesFormOnEraseBackground));
    }

    internal static unsafe AFX_MSGMAP* GetResultListingsThisMessageMap()
    {
        return s_resultListingsMessageMap != null ? s_resultListingsMessageMap : s_resultListingsMessageMap = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnNotify<CViewResultListings>(TCN_SELCHANGE, 1006, &ResultListingsOnTabChanged));
    }

    private static unsafe AFX_MSGMAP* ListCtrlExtMessageMap(CListCtrl* list)
    {
        // The list argument is not used. One map serves every CListCtrlExt, and a reflected
        // double-click goes to ListCtrlExtOnDblClk.
        return s_listExt != null ? s_listExt : s_listExt = AFX_MSGMAP.Make(
            AFX_MSGMAP.OnNotifyReflect<CListCtrl>(NM_DBLCLK, &ListCtrlExtOnDblClk));
    }

    // The application.
    internal static unsafe CGFrcApp* ConstructApp(CGFrcApp* app)
    {
        *(int*)app = (int)AfxClass.Of<CGFrcApp>("CGFrcApp", null, &GetAppMessageMap);
        // The application's class record has no data-exchange routine.
        return app;
    }

    /// <summary>ID_APP_ABOUT: the About box, modal.</summary>
    internal static unsafe void OnAppAbout(CGFrcApp* app)
    {
        // A 2224-byte block gets the dialog's class record in its first word. The word at +184
        // gets the link control's record, so that control's clicks use the link-control map.
        var dlg = (CAboutDlg*)@new(2224);
        *(int*)dlg = (int)AfxClass.Of<CAboutDlg>("CAboutDlg", &AboutDlgDoDataExchange, &GetAboutDlgMessageMap);
        *(int*)((byte*)dlg + 184) = (int)AfxClass.Of<CLinkCtrlEx>("CLinkCtrlEx", null, &GetLinkCtrlMessageMap);
        // After the modal loop returns, the dialog is destroyed, then its string at +2220, and
        // only then is the block freed.
        DoModal((CDialog*)dlg);
        DestroyAboutDlg(dlg);
        CStringDestroy((ATL.CString*)((byte*)dlg + 2220));
        delete(dlg);
    }

    // The document.
    internal static unsafe CGFrcDoc* ConstructDocument(CGFrcDoc* doc)
    {
        *(int*)doc = (int)AfxClass.Of<CGFrcDoc>("CGFrcDoc", null, &GetDocumentMessageMap);
        *(int*)((byte*)doc + 220) = (int)@new(32);
        // The word at +220 holds a new 32-byte block that serves as the document's CNodes.
        // ViewNodes and DestroyDocument read the same word.
        return doc;
    }

    internal static unsafe void DestroyDocument(CGFrcDoc* doc)
    {
        // The nodes are deleted with flag 1 and the word is zeroed, so the document holds no freed
        // pointer.
        DeleteNodes((CNodes*)*(int*)((byte*)doc + 220), 1);
        *(int*)((byte*)doc + 220) = 0;
    }

    /// <summary>Empties the nodes, clears the save/copy and modified flags, and adds one default node.</summary>
    internal static unsafe void ResetDocument(CGFrcDoc* doc)
    {
        // The nodes are reached through the document's word at +220.
        var nodes = (CNodes*)*(int*)((byte*)doc + 220);
        // Each node reference is released first. Only then is the vector emptied by moving its end
        // back to its begin.
        ReleaseNodes(nodes);
        ClearGraphicVector((std.GraphicVector*)((byte*)nodes + 12));
        ClearSaveAndCopyFlag(doc);
        SetDocumentModified((CDocument*)doc, 0);

        // A 308-byte default node is set up with diameter 630, thickness 25, pressure 7000, phase
        // 1, temperature 285, roughness 0.05 and rupture type 1. The area is the bore 580, squared
        // to 336400, times pi/4, about 264207.942 after truncation, which keeps it at or just
        // under the bore limit of ValidateNode.
        var node = (CNode*)@new(308);
        *(int*)node = (int)AfxClass.Of<CNode>("CNode", null, null, &DestroyNode);
        fixed (char* name = "Node1")
            SetCString((ATL.CString*)((byte*)node + 4), name);
        *(double*)((byte*)node + 8) = 630.0;
        *(double*)((byte*)node + 16) = 25.0;
        *(double*)((byte*)node + 24) = 7000.0;
        *(int*)((byte*)node + 36) = 1;
        *(double*)((byte*)node + 40) = 1.0;
        *(double*)((byte*)node + 48) = 285.0;
        *(double*)((byte*)node + 64) = 0.05;
        *(int*)((byte*)node + 72) = 1;
        // The full bore, as the automatic area gives it.
        *(double*)((byte*)node + 80) = (double)(ulong)(IntegerPower(630.0 - 50.0, 2) * 0.7853981633974483 * 1000.0) / 1000.0;
        *(int*)((byte*)node + 112) = 1;
        // The checked flag is what NodeToDialog copies into the automatic-area check box.
        SetNodeChecked(node, true);
        LineSetThickness(GetLineParam(node), 1);

        // A node pointer plus a 16-byte count block, with counts 1 and 1, forms the owner pair.
        var owner = (std.NodePtr*)@new(8);
        var count = (int*)@new(16);
        count[1] = count[2] = 1;
        *(int*)owner = (int)node;
        *(int*)((byte*)owner + 4) = (int)count;
        // PushBackNodePtr copies the pair into the vector. The local reference is then released
        // and its 8-byte holder freed, so only the vector's copy remains.
        PushBackNodePtr((std.NodePtrVector*)((byte*)nodes + 12), owner);
        ReleaseNodePtr(owner);
        delete(owner);
    }

    internal static unsafe void DestroyNode(CNode* node)
    {
        // Five graphic descriptions, 12 bytes apart from +232, are torn down after the name.
        CStringDestroy((ATL.CString*)((byte*)node + 4));
        for (int i = 0; i < 5; i++)
            DestroyGraphicDescription(GetGraphicDescription(node, i));
    }

    internal static unsafe CNode* GetNode(CNodes* nodes, int index)
    {
        // The vector's begin sits at +12. Each 8-byte entry starts with its node pointer, and
        // index is not range-checked here.
        return (CNode*)*(int*)(*(int*)((byte*)nodes + 12) + index * 8);
    }

    private static unsafe void ReleaseNodes(CNodes* nodes)
    {
        // Only the references are released; the vector keeps its size. ResetDocument then clears
        // it and DestroyNodes then tidies it.
        for (int i = 0; i < GetNodeCount(nodes); i++)
            ReleaseNodePtr((std.NodePtr*)(*(int*)((byte*)nodes + 12) + i * 8));
    }

    /// <summary>CNodes' destructor: its nodes' references, their vector and its three strings.</summary>
    internal static unsafe void DestroyNodes(CNodes* nodes)
    {
        // References go first, then the vector's storage, then the three strings at +0, +4 and +8.
        ReleaseNodes(nodes);
        TidyGraphicVector((std.GraphicVector*)((byte*)nodes + 12));
        for (int i = 0; i < 3; i++)
            CStringDestroy((ATL.CString*)((byte*)nodes + i * 4));
    }

    /// <summary>Writes the resource to the file; false when the module has no such resource.</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WriteResourceToFile(int resId, ATL.CString* fileName)
    {
        // Only the low 16 bits of resId are used as the resource ID.
        var resource = FindResourceW(ResourceModule, (ushort)resId, 10);
        if (resource == null)
            return false;
        var data = LoadResource(ResourceModule, resource);
        // When the resource cannot be locked, the call reports false just as when it is not found.
        var bytes = (byte*)LockResource(data);
        if (bytes == null)
            return false;
        // The managed copy is exactly SizeofResource bytes. File.WriteAllBytes replaces any file
        // that already exists at that name.
        var copy = new byte[SizeofResource(ResourceModule, resource)];
        Marshal.Copy((IntPtr)bytes, copy, 0, copy.Length);
        File.WriteAllBytes(ManagedString(fileName), copy);
        FreeResource(data);
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ResourceExists(uint resId)
    {
        // Uses the same lookup as WriteResourceToFile but loads nothing.
        return FindResourceW(ResourceModule, (ushort)resId, 10) != null;
    }

    // The main frame.
    internal static unsafe CMainFrame* ConstructMainFrame(CMainFrame* frame)
    {
        *(int*)frame = (int)AfxClass.Of<CMainFrame>("CMainFrame", null, &GetMainFrameMessageMap);
        return frame;
    }

    // The nodes list.
    internal static unsafe CNodesList* ConstructNodesList(CNodesList* list)
    {
        *(int*)list = (int)AfxClass.Of<CNodesList>("CNodesList", &NodesListDoDataExchange, &GetNodesListMessageMap);
        // Only the first list built allocates the table. Every later list points at the same
        // block.
        if (ObserverTable == null)
        {
            // The block's first slot is the function that the observer calls dispatch through.
            ObserverTable = @new(8);
            *(delegate*<CNodesList*, IListCtrlExtObserver.ActionsType, void>*)ObserverTable = &NodesListOnListAction;
        }
        *(int*)((byte*)list + 192) = (int)ObserverTable;
        *(int*)((byte*)list + 208) = (int)AfxClass.Of<CListCtrl>("CListCtrlExt", null, &ListCtrlExtMessageMap);
        *(int*)((byte*)list + 208 + 84) = (int)((byte*)list + 192);
        // Because +192 points at the table, list+192 works as an observer object. The list
        // control's word at +84 (list+292) points back to it, and ListCtrlExtOnDblClk reads that
        // word.
        return list;
    }

    /// <summary>The list's double-click, told to its observer.</summary>
    private static unsafe void ListCtrlExtOnDblClk(CListCtrl* list, tagNMHDR* pNMHDR, int* pResult)
    {
        // When an observer is set, its first table slot is called with DoubleClick. The
        // notification result is always 0.
        var observer = (IListCtrlExtObserver*)*(int*)((byte*)list + 84);
        if (observer != null)
            (*(delegate*<IListCtrlExtObserver*, IListCtrlExtObserver.ActionsType, void>*)*(int*)observer)(observer, IListCtrlExtObserver.ActionsType.DoubleClick);
        *pResult = 0;
    }

    private static unsafe CNodes* ViewNodes(void* view)
    {
        // The view's word at +64 holds the document, and the document's word at +220 holds the
        // CNodes.
        return (CNodes*)*(int*)(*(int*)((byte*)view + 64) + 220);
    }

    /// <summary>The selected row of the list, or -1.</summary>
    private static unsafe int SelectedNode(CNodesList* list)
    {
        // The message result is shifted by one into a position. A result of -1 becomes null and
        // gives -1; a result of 3 gives position 4, which GetNextSelectedItem turns back into row
        // 3.
        var pos = (__POSITION*)(SendMessageW(*(int*)((byte*)list + 240), 4108, uint.MaxValue, 2) + 1);
        return pos == null ? -1 : GetNextSelectedItem((CListCtrl*)((byte*)list + 208), &pos);
    }

    /// <summary>One row per node of the document, by name.</summary>
    internal static unsafe void FillNodesList(CNodesList* list)
    {
        // A message with no arguments is sent first. The rows are then added one per node in node
        // order.
        int listCtrl = *(int*)((byte*)list + 240);
        SendMessageW(listCtrl, 4105, 0, 0);
        var nodes = ViewNodes(list);
        // One 52-byte item buffer is reused for every row and freed after the loop.
        var item = (int*)@new(52);
        for (int i = 0; i < GetNodeCount(nodes); i++)
        {
            // Word 0 is set to 1, word 1 to the row index, and word 5 to the node's name text.
            item[0] = 1;
            item[1] = i;
            item[5] = (int)CStringGetString((ATL.CSimpleString*)((byte*)GetNode(nodes, i) + 4));
            SendMessageW(listCtrl, 4173, 0, (int)item);
        }
        delete(item);
    }

    // The node dialog's doubles, from +3272, and CNode's, in CNode's order.
    private static readonly int[,] NodeDoubles =
    {
        { 3272, 8 }, { 3280, 16 }, { 3288, 24 }, { 3304, 40 }, { 3312, 48 }, { 3320, 56 }, { 3384, 64 },
        { 3336, 80 }, { 3352, 96 }, { 3360, 104 }, { 3376, 120 },
    };

    /// <summary>
    /// Copies the name, the eleven paired doubles and the count at +32. The four enums are
    /// converted to combo indexes, and the checked flag drives the automatic-area check at +3624.
    /// The break area at +80 lands in +3336, the field that NodeDialogComputeBreakArea writes.
    /// </summary>
    private static unsafe void NodeToDialog(CNode* node, CNodeParametersDialog* dialog)
    {
        CStringAssign((ATL.CString*)((byte*)dialog + 3268), (ATL.CString*)((byte*)node + 4));
        for (int i = 0; i < NodeDoubles.GetLength(0); i++)
            *(double*)((byte*)dialog + NodeDoubles[i, 0]) = *(double*)((byte*)node + NodeDoubles[i, 1]);
        *(int*)((byte*)dialog + 3296) = *(int*)((byte*)node + 32);
        *(int*)((byte*)dialog + 3300) = GetPhaseIndex(node);
        *(int*)((byte*)dialog + 3328) = GetRuptureTypeIndex(node);
        *(int*)((byte*)dialog + 3344) = GetFlowLimiterIndex(node);
        *(int*)((byte*)dialog + 3368) = GetJetBleedIndex(node);
        *(int*)((byte*)dialog + 3624) = IsNodeChecked(node) ? 1 : 0;
    }

    /// <summary>
    /// The reverse of NodeToDialog. The combo indexes go back through SetNodeIndexes.
    /// </summary>
    private static unsafe void DialogToNode(CNodeParametersDialog* dialog, CNode* node)
    {
        CStringAssign((ATL.CString*)((byte*)node + 4), (ATL.CString*)((byte*)dialog + 3268));
        for (int i = 0; i < NodeDoubles.GetLength(0); i++)
            *(double*)((byte*)node + NodeDoubles[i, 1]) = *(double*)((byte*)dialog + NodeDoubles[i, 0]);
        *(int*)((byte*)node + 32) = *(int*)((byte*)dialog + 3296);
        SetNodeIndexes(node, *(int*)((byte*)dialog + 3300), *(int*)((byte*)dialog + 3328), *(int*)((byte*)dialog + 3344), *(int*)((byte*)dialog + 3368));
        SetNodeChecked(node, *(int*)((byte*)dialog + 3624) != 0);
    }

    /// <summary>The node dialog's check on OK: the fields into a node, validated by ValidateNode.</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NodeDialogCheck(CNodeParametersDialog* dialog)
    {
        // UpdateData runs the dialog's own DDV checks. If they fail, false is returned here
        // without this method's message.
        if (UpdateData((CWnd*)dialog, 1) == 0)
            return false;
        // The scratch node is filled only by DialogToNode, so the stored node stays unchanged
        // until validation passes.
        var node = (CNode*)@new(308);
        DialogToNode(dialog, node);
        bool valid = ValidateNode(node);
        CStringDestroy((ATL.CString*)((byte*)node + 4));
        delete(node);
        if (!valid)
            fixed (char* text = "The node's parameters are out of range.")
                MessageBox((HWND__*)*(int*)((byte*)dialog + 32), text, null, 0x30);
        return valid;
    }

    internal static unsafe CNodeParametersDialog* ConstructNodeParametersDialog(CNodeParametersDialog* dialog)
    {
        *(int*)dialog = (int)AfxClass.Of<CNodeParametersDialog>("CNodeParametersDialog", &NodeDialogDoDataExchange, &GetNodeDialogMessageMap);
        return dialog;
    }

    /// <summary>The list's action: the selected node edited in CNodeParametersDialog; OK stores it and marks the document.</summary>
    internal static unsafe void NodesListEditSelected(CNodesList* list)
    {
        // Without a selected row nothing is opened.
        int index = SelectedNode(list);
        if (index < 0)
            return;
        var node = GetNode(ViewNodes(list), index);
        // A 5652-byte dialog; NodeDialogSetListener writes its last word, at +5648.
        var dlg = ConstructNodeParametersDialog((CNodeParametersDialog*)@new(5652));
        NodeToDialog(node, dlg);
        // Cancel leaves the node untouched. OK writes it back, marks the document held at list+64,
        // and refills the list so a renamed node shows.
        if (DoModal((CDialog*)dlg) == IDOK)
        {
            DialogToNode(dlg, node);
            SetDocumentModified((CDocument*)*(int*)((byte*)list + 64), 1);
            FillNodesList(list);
        }
        // The dialog's name string is the only member destroyed before the block is freed.
        CStringDestroy((ATL.CString*)((byte*)dlg + 3268));
        delete(dlg);
    }

    /// <summary>ID_LINE_STYLE: the selected node's line style in CLineStyleSettingDialog.</summary>
    internal static unsafe void NodesListOnLineStyle(CNodesList* list)
    {
        int index = SelectedNode(list);
        if (index < 0)
            return;
        // The vector entry itself is the owner. CopyPtr gives the dialog its own reference at
        // +2536.
        var owner = (std.PtrBase*)(*(int*)((byte*)ViewNodes(list) + 12) + index * 8);
        var line = GetLineParam((CNode*)*(int*)owner);
        var dlg = (CLineStyleSettingDialog*)@new(2544);
        *(int*)dlg = (int)AfxClass.Of<CLineStyleSettingDialog>("CLineStyleSettingDialog", &LineStyleDialogDoDataExchange, &GetLineStyleDialogMessageMap);
        CopyPtr((std.PtrBase*)((byte*)dlg + 2536), owner);
        *(int*)((byte*)dlg + 2056) = (int)LineGetColor(line);
        *(int*)((byte*)dlg + 2524) = (int)LineGetThickness(line) - 1;
        *(int*)((byte*)dlg + 2528) = (int)LineGetStyle(line);
        *(int*)((byte*)dlg + 2532) = (int)LineGetMarker(line);
        // The thickness is stored as a zero-based combo index, so thickness 1 becomes index 0. The
        // DoModal result is not checked here.
        DoModal((CDialog*)dlg);
        // Cancelled, the dialog still holds its reference.
        ReleaseNodePtr((std.NodePtr*)((byte*)dlg + 2536));
        delete(dlg);
    }

    // The tables form and its tables.
    internal static unsafe CTablesForm* ConstructTablesForm(CTablesForm* form)
    {
        *(int*)form = (int)AfxClass.Of<CTablesForm>("CTablesForm", &TablesFormDoDataExchange, &GetTablesFormMessageMap);
        // Three GridListCtrl tables are placed 312 bytes apart from +192, with control IDs 1001,
        // 1002 and 1003.
        for (int i = 0; i < 3; i++)
        {
            var table = (Controls.CTableCtrl*)((byte*)form + 192 + i * 312);
            CreateManagedControl((Microsoft.VisualC.MFC.CWinFormsControl*)table, new DataLib.GridListCtrl(), (CWnd*)form, 1001 + i);
            // Each table's proxy at +308 gets a handle that wraps the table. DestroyTable frees
            // that handle.
            var proxy = (DelegateProxyRoot*)((byte*)table + 308);
            AllocateProxyHandle(proxy);
            SetProxyHandle(proxy, new Controls.CTableCtrl.delegate_proxy_type(table));
        }
        return form;
    }

    /// <summary>The table's GridListCtrl sizes its columns to their contents.</summary>
    internal static unsafe void UpdateTable(Controls.CTableCtrl* table)
    {
        // When the table has no GridListCtrl, the call does nothing.
        GetGridListCtrl((Microsoft.VisualC.MFC.CWinFormsControl*)table)?.AutoResizeColumns(System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells);
    }

    internal static unsafe void DestroyTable(Controls.CTableCtrl* table)
    {
        // The proxy handle is freed before the managed control is destroyed.
        FreeProxyHandle((DelegateProxyRoot*)((byte*)table + 308));
        DestroyManagedControl((Microsoft.VisualC.MFC.CWinFormsControl*)table);
    }

    internal static unsafe void* DeleteTable(Controls.CTableCtrl* table, uint __flags)
    {
        DestroyTable(table);
        // Bit 1 of the flags also frees the memory. The pointer is returned in either case.
        if ((__flags & 1) != 0)
        {
            delete(table);
        }

        return table;
    }

    internal static unsafe void UpdateTablesView(int view)
    {
        // The view arrives as an int and is used as the tables form.
        TablesFormUpdateCurrentTable((CTablesForm*)view);
    }

    // The graphics form.
    internal static unsafe CGraphicsForm* ConstructGraphicsForm(CGraphicsForm* form)
    {
        *(int*)form = (int)AfxClass.Of<CGraphicsForm>("CGraphicsForm", &GraphicsFormDoDataExchange, &GetGraphicsFormMessageMap);
        return form;
    }

    internal static unsafe void SetGraphicType(Controls.CGraphicCtrl* graph, Controls.CGraphicCtrl.GraphicType type)
    {
        *(int*)((byte*)graph + 84) = (int)type;
    }

    // The result listings.
    internal static unsafe CViewResultListings* ConstructResultListings(CViewResultListings* view)
    {
        *(int*)view = (int)AfxClass.Of<CViewResultListings>("CViewResultListings", &ResultListingsDoDataExchange, &GetResultListingsMessageMap);
        return view;
    }

    internal static unsafe void DestroyResultListings(CViewResultListings* view)
    {
        // Three strings at +416, +420 and +424 are destroyed.
        for (int i = 0; i < 3; i++)
            CStringDestroy((ATL.CString*)((byte*)view + 416 + i * 4));
    }
}
