using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Inserts a copy of *_Val at the end of the vector of 4-byte elements. If _Val points into the
    /// vector's own storage, its offset is saved first, because growing the buffer moves the
    /// elements and would leave _Val dangling.
    /// </summary>
    internal static unsafe void PushBackString(std.StringVector* b, ATL.CString* _Val)
    {
        var _Mysize = (uint)(*(int*)((byte*)b + 4));
        // True when _Val lies inside the vector's used range, from begin up to but not including
        // the end pointer at offset 4.
        var _S_st = (uint)_Val < _Mysize && (uint)(*(int*)b) <= (uint)_Val;
        if (_S_st)
        {
            // Element index of _Val, found by dividing the byte distance by the 4-byte element
            // size.
            var _Whereoff = (((byte*)_Val) - ((byte*)(*(int*)b))) >> 2;
            // Capacity end (offset 8) equal to the used end means the vector is full, so it grows
            // by one before the new element is built.
            if ((*(int*)((byte*)b + 8)) == _Mysize)
            {
                GrowStringVector(b, 1);
            }
            // Rebuilds the source pointer from the saved index against the begin pointer, which
            // may have changed during growth.
            var _Where = (ATL.CString*)(_Whereoff * 4 + (*(int*)b));
            var _Ptr = (ATL.CString*)(*(int*)((byte*)b + 4));
            var constructed = false;
            try
            {
                if (_Ptr != null)
                {
                    CStringCopy(_Ptr, _Where);
                }

                constructed = true;
            }
            finally
            {
                // If the copy constructor throws, the slot is released and the end pointer is not
                // moved, so the size stays the same.
                if (!constructed)
                {
                    delete(_Ptr, _Ptr);
                }
            }
            (*(int*)((byte*)b + 4)) = (*(int*)((byte*)b + 4)) + 4;
        }
        else
        {
            if ((*(int*)((byte*)b + 8)) == _Mysize)
            {
                GrowStringVector(b, 1);
            }
            var _Ptr = (ATL.CString*)(*(int*)((byte*)b + 4));
            var constructed = false;
            try
            {
                if (_Ptr != null)
                {
                    CStringCopy(_Ptr, _Val);
                }

                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(_Ptr, _Ptr);
                }
            }
            (*(int*)((byte*)b + 4)) = (*(int*)((byte*)b + 4)) + 4;
        }

    }

    /// <summary>
    /// Stores a new GCHandle with no target in the first field, so that a delegate can later be set
    /// on it through SetProxyHandle.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe DelegateProxyRoot* AllocateProxyHandle(DelegateProxyRoot* b)
    {
        var t = (IntPtr)GCHandle.Alloc(null);
        (*(int*)b) = (int)t;
        return b;
    }

    /// <summary>
    /// Frees the GCHandle and clears the field; calling this twice on the same object would free a
    /// handle that no longer exists.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeProxyHandle(DelegateProxyRoot* b)
    {
        var handle = GCHandle.FromIntPtr(new IntPtr(*(int*)b));
        handle.Free();
        (*(int*)b) = 0;
    }

    /// <summary>
    /// Points the existing handle at the delegate. The handle keeps the delegate alive while native
    /// code holds a proxy to it.
    /// </summary>
    [System.Security.SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe DelegateProxyRoot* SetProxyHandle(DelegateProxyRoot* b, Controls.CTableCtrl.delegate_proxy_type t)
    {
        var handle = GCHandle.FromIntPtr(new IntPtr(*(int*)b));
        handle.Target = t;
        return b;
    }

    [System.Security.SecuritySafeCritical]
    internal static unsafe Controls.CTableCtrl.delegate_proxy_type GetProxy(DelegateProxyRoot* b)
    {
        var handle = GCHandle.FromIntPtr(new IntPtr(*(int*)b));
        return (Controls.CTableCtrl.delegate_proxy_type)handle.Target;
    }

    [System.Security.SecuritySafeCritical]
    internal static unsafe Controls.CTableCtrl.delegate_proxy_type GetProxyTarget(DelegateProxyRoot* b)
    {
        var handle = GCHandle.FromIntPtr(new IntPtr(*(int*)b));
        return (Controls.CTableCtrl.delegate_proxy_type)handle.Target;
    }

    internal static unsafe void TidyUIntVector(std.UIntVector* b)
    {
        // An empty vector has a null begin pointer and owns no buffer, so nothing is released and
        // the three pointers are left as they are.
        if ((*(int*)b) != 0)
        {
            OrphanAll((std._Container_base0*)b);
            delete((*(int*)b));
            (*(int*)b) = 0;
            (*(int*)((byte*)b + 4)) = 0;
            (*(int*)((byte*)b + 8)) = 0;
        }

    }

    /// <summary>
    /// Destroys each element from begin to end before freeing the buffer, then clears begin, end
    /// and capacity so the vector reads as empty.
    /// </summary>
    internal static unsafe void TidyStringVector(std.StringVector* b)
    {
        if ((*(int*)b) != 0)
        {
            OrphanAll((std._Container_base0*)b);
            DestroyStrings(b, (ATL.CString*)(*(int*)b), (ATL.CString*)(*(int*)((byte*)b + 4)));
            delete((*(int*)b));
            (*(int*)b) = 0;
            (*(int*)((byte*)b + 4)) = 0;
            (*(int*)((byte*)b + 8)) = 0;
        }

    }

    /// <summary>
    /// Destroys the 4-byte elements in [_First, _Last); an empty range does nothing.
    /// </summary>
    internal static unsafe void DestroyStrings(std.StringVector* b, ATL.CString* _First, ATL.CString* _Last)
    {
        var _Ptr = _First;
        if (_Ptr != _Last)
        {
            for (; ; )
            {
                CStringDestroy(_Ptr);
                _Ptr = (ATL.CString*)((byte*)_Ptr + 4);
                if (_Ptr == _Last)
                {
                    break;
                }
            }
        }

    }

    internal static unsafe std.gf* ConstructStringIterator(std.gf* b, ATL.CString* _Parg, std._Container_base0* _Pvector)
    {
        (*(int*)b) = (int)_Parg;
        return b;
    }

    internal static unsafe DataLib.GridListCtrl GetGridListCtrl(Microsoft.VisualC.MFC.CWinFormsControl* b)
    {
        // Gets the hosted Windows Forms control from the site pointer at offset 108. It is null
        // when no control site exists, and the cast then yields null as well.
        var _Control_site = (Microsoft.VisualC.MFC.CWinFormsControlSite*)(*(int*)((byte*)b + 108));
        System.Windows.Forms.Control _Ctl = null;
        if (_Control_site != null)
        {
            _Ctl = GetSiteControl(_Control_site);
        }

        return (DataLib.GridListCtrl)_Ctl;
    }

    internal static unsafe HWND__* GetControlHandle(Microsoft.VisualC.MFC.CWinFormsControl* b)
    {
        var _Control_site = (Microsoft.VisualC.MFC.CWinFormsControlSite*)(*(int*)((byte*)b + 108));
        System.Windows.Forms.Control _Ctl = null;
        if (_Control_site != null)
        {
            _Ctl = GetSiteControl(_Control_site);
        }

        // Unlike GetGridListCtrl, this reads Handle even when no control site exists, so the site
        // must be present before it is called.
        return (HWND__*)_Ctl.Handle.ToPointer();
    }

    internal static unsafe void DestroyWString(std.wstring* b)
    {
        TidyWString(b, true, 0);
    }

    /// <summary>
    /// Sets the string length (offset 16) and writes the terminating wide null. A capacity (offset
    /// 20) of 8 or more means the text sits in a heap buffer; below 8 it is stored inline in the
    /// object.
    /// </summary>
    internal static unsafe void SetWStringSize(std.wstring* b, uint _Newsize)
    {
        (*(int*)((byte*)b + 16)) = (int)_Newsize;
        char* _Tmp;
        if (8 <= (uint)(*(int*)((byte*)b + 20)))
        {
            _Tmp = (char*)(*(int*)b);
        }
        else
        {
            _Tmp = (char*)b;
        }

        *(short*)((byte*)_Tmp + _Newsize * 2) = 0;
    }

    internal static unsafe AFX_MSGMAP* GetAppMessageMap(CGFrcApp* b)
    {
        return GetAppThisMessageMap();
    }

    internal static unsafe void bvk(uint nEvent, uint __formal)
    {
    }

    internal static unsafe void DestroyCommandLineKeysValues(CommandLineKeysValues* b)
    {
        CStringDestroy((ATL.CString*)b);
    }

    internal static unsafe void DestroyMyCommandLineInfo(CMyCommandLineInfo* b)
    {
        DestroyCommandLineInfo((CCommandLineInfo*)b);
    }

    internal static unsafe int AppLoadState(CGFrcApp* b, char* lpszSectionName, CFrameImpl* pFrameImpl)
    {
        return 1;
    }

    internal static unsafe CRuntimeClass* GetAppRuntimeClass()
    {
        return GetWinAppExClass();
    }

    internal static unsafe AFX_MSGMAP* GetLinkCtrlMessageMap(CLinkCtrlEx* b)
    {
        return GetLinkCtrlThisMessageMap();
    }

    internal static unsafe void LinkCtrlOnLButtonUp(CLinkCtrlEx* b, uint nFlags, CPoint point)
    {
        ButtonOnLButtonUp((CMFCButton*)b, nFlags, point);
    }

    internal static unsafe void AboutDlgDoDataExchange(CAboutDlg* b, CDataExchange* pDX)
    {
        DDX_Control(pDX, 1031, (CWnd*)((byte*)b + 184));
        DDX_Control(pDX, 1046, (CWnd*)((byte*)b + 2104));
        DDX_Text(pDX, 1046, (ATL.CString*)((byte*)b + 2220));
    }

    internal static unsafe AFX_MSGMAP* GetAboutDlgMessageMap(CAboutDlg* b)
    {
        return GetAboutDlgThisMessageMap();
    }

    internal static unsafe void DestroyAboutDlg(CAboutDlg* b)
    {
        DestroyDialogEx((CDialogEx*)b);
    }

    internal static unsafe void bwt(CWinAppEx* b)
    {
    }

    internal static unsafe void bwu(CWinAppEx* b)
    {
    }

    internal static unsafe void bwv(CWinAppEx* b)
    {
    }

    internal static unsafe void bww(CWinAppEx* b)
    {
    }

    internal static unsafe int bwx(CWinAppEx* b, CWnd* wndTopFrame)
    {
        return 0;
    }

    internal static unsafe uint bwy(CWinApp* b)
    {
        return 5000;
    }

    internal static unsafe void* bwz(CWinApp* b)
    {
        return null;
    }

    internal static unsafe uint bxa(CWinApp* b)
    {
        return 0;
    }

    /// <summary>
    /// The six accessors below each test one bit of the flag word at offset 172 and return the
    /// masked bit, not 0 or 1; bit 32, for example, returns 32 when set.
    /// </summary>
    internal static unsafe int bxb(CWinApp* b)
    {
        return (*(int*)((byte*)b + 172)) & 32;
    }

    internal static unsafe int bxc(CWinApp* b)
    {
        return (*(int*)((byte*)b + 172)) & 16;
    }

    internal static unsafe int bxd(CWinApp* b)
    {
        return (*(int*)((byte*)b + 172)) & 8;
    }

    internal static unsafe int bxe(CWinApp* b)
    {
        return (*(int*)((byte*)b + 172)) & 4;
    }

    internal static unsafe int bxf(CWinApp* b)
    {
        return (*(int*)((byte*)b + 172)) & 2;
    }

    internal static unsafe int bxg(CWinApp* b)
    {
        return (*(int*)((byte*)b + 172)) & 1;
    }

    internal static unsafe int MessageBox(HWND__* hWnd, char* lpText, char* lpCaption, uint uType)
    {
        return MessageBoxW(hWnd, lpText, lpCaption, uType);
    }

    /// <summary>
    /// Fills the tooltip settings with fixed defaults: a maximum width of 200 and -1 in the five
    /// colour slots.
    /// </summary>
    internal static unsafe CMFCToolTipInfo* ConstructToolTipInfo(CMFCToolTipInfo* b)
    {
        (*(int*)b) = 0;
        (*(int*)((byte*)b + 4)) = 1;
        (*(int*)((byte*)b + 8)) = 1;
        (*(int*)((byte*)b + 12)) = 0;
        (*(int*)((byte*)b + 16)) = 1;
        (*(int*)((byte*)b + 20)) = 1;
        (*(int*)((byte*)b + 24)) = 0x0;
        (*(int*)((byte*)b + 28)) = 200;
        (*(int*)((byte*)b + 32)) = -1;
        (*(int*)((byte*)b + 36)) = -1;
        (*(int*)((byte*)b + 40)) = -1;
        (*(int*)((byte*)b + 44)) = -1;
        (*(int*)((byte*)b + 48)) = -1;
        return b;
    }

    /// <summary>
    /// Creates a document for the runtime class. If the constructor throws, the raw 236-byte block
    /// is freed through DeleteBlock; if the allocation returns null, null is returned.
    /// </summary>
    internal static unsafe CObject* CreateDocument()
    {
        CGFrcDoc* _Tmp;
        var _Ptr = (CGFrcDoc*)@new(236);
        var constructed = false;
        try
        {
            if (_Ptr != null)
            {
                _Tmp = ConstructDocument(_Ptr);
            }
            else
            {
                _Tmp = null;
            }

            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&DeleteBlock), _Ptr);
            }
        }
        return (CObject*)_Tmp;
    }

    internal static unsafe CRuntimeClass* GetDocumentRuntimeClass()
    {
        return GetDocumentClass();
    }

    internal static unsafe AFX_MSGMAP* GetDocumentMessageMap(CGFrcDoc* b)
    {
        return GetDocumentThisMessageMap();
    }

    /// <summary>
    /// Resets the document through ResetDocument and always reports success, whatever the path is.
    /// </summary>
    internal static unsafe int DocumentOnOpenDocument(CGFrcDoc* b, char* lpszPathName)
    {
        ResetDocument(b);
        return 1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SaveDocumentResource(CGFrcDoc* b, ATL.CString* resFileName)
    {
        return WriteResourceToFile((*(int*)((byte*)b + 216)), resFileName);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasDocumentResource(CGFrcDoc* b)
    {
        // A resource id of zero, or a null ResourceModule, counts as success without checking the
        // resource.
        uint resId = (uint)(*(int*)((byte*)b + 216));
        if (resId == 0 || ResourceModule == null)
        {
            return true;
        }

        return ResourceExists(resId);
    }

    /// <summary>
    /// Records the save/copy flag and then calls UpdateAllViews with three zero arguments.
    /// </summary>
    internal static unsafe void SetSaveAndCopyFlag(CGFrcDoc* b, SaveAndCopyFlags flag)
    {
        (*(int*)((byte*)b + 228)) = (int)flag;
        UpdateAllViews((CDocument*)b, 0, 0, 0);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsSaveRequested(CGFrcDoc* b)
    {
        var flag = (*(int*)((byte*)b + 228));
        // Only flag values 1 and 3 count as true; every other value, including 0 after
        // ClearSaveAndCopyFlag, counts as false.
        return (flag == 1) || (flag == 3);
    }

    internal static unsafe SaveAndCopyFlags GetSaveAndCopyFlag(CGFrcDoc* b)
    {
        return (SaveAndCopyFlags)(*(int*)((byte*)b + 228));
    }

    internal static unsafe void ClearSaveAndCopyFlag(CGFrcDoc* b)
    {
        (*(int*)((byte*)b + 228)) = 0;
    }

    internal static unsafe void DestroyTree(std.Tree* b)
    {
        TidyTree(b);
    }

    /// <summary>
    /// Move constructor: takes over _Right's two fields and leaves _Right empty. A self-move leaves
    /// both fields zero.
    /// </summary>
    internal static unsafe std.SharedPtr* MoveSharedPtr(std.SharedPtr* b, std.SharedPtr* _Right)
    {
        (*(int*)b) = 0;
        (*(int*)((byte*)b + 4)) = 0;
        if (b != _Right)
        {
            (*(int*)((byte*)b + 4)) = (*(int*)((byte*)_Right + 4));
            (*(int*)((byte*)_Right + 4)) = 0;
            var _Stemp = (*(int*)b);
            (*(int*)b) = (*(int*)_Right);
            (*(int*)_Right) = _Stemp;
        }

        return b;
    }

    /// <summary>
    /// Scalar deleting destructor: DestroyNodes always runs, and bit 1 of __flags decides whether
    /// the memory is freed too. The returned pointer is no longer valid once the memory has been
    /// freed.
    /// </summary>
    internal static unsafe void* DeleteNodes(CNodes* b, uint __flags)
    {
        DestroyNodes(b);
        if ((__flags & 1) != 0)
        {
            delete(b);
        }

        return b;
    }

    internal static unsafe void bzq(std.hh* b)
    {
        var _Tmp = (CNodes*)(*(int*)((byte*)b + 12));
        if (_Tmp != null)
        {
            DestroyNodes(_Tmp);
            delete(_Tmp);
        }

    }

    internal static unsafe void caa(std.hi* b, CView** __formal0)
    {
        GraphicsFormRedraw((CGraphicsForm*)(*(int*)__formal0));
    }

    internal static unsafe void* cac(std.hi* b)
    {
        return (void*)((byte*)b + 4);
    }

    internal static unsafe void cah(std.hj* b, CView** __formal0)
    {
        UpdateTablesView((*(int*)__formal0));
    }

    internal static unsafe void* caj(std.hj* b)
    {
        return (void*)((byte*)b + 4);
    }

    internal static unsafe void cao(std.hk* b, CView** __formal0)
    {
        GraphicsFormRedraw((CGraphicsForm*)(*(int*)__formal0));
    }

    internal static unsafe void* caq(std.hk* b)
    {
        return (void*)((byte*)b + 4);
    }

    internal static unsafe void cav(CDocument* b)
    {
    }

    internal static unsafe void caw(CDocument* b)
    {
    }

    internal static unsafe void cax(CDocument* b)
    {
    }

    internal static unsafe void cay(CDocument* b)
    {
    }

    internal static unsafe void caz(CDocument* b)
    {
    }

    internal static unsafe void cbg(CDocument* b)
    {
    }

    internal static unsafe void* cbp(CDocument.CDocumentAdapter* b)
    {
        return (void*)(*(int*)((byte*)b + 8));
    }

    internal static unsafe int AddRefDocument(ATL.IDocument* b)
    {
        return InterlockedIncrement((int*)((byte*)b + 4));
    }

    internal static unsafe int IsDocumentModified(CDocument* b)
    {
        return (*(int*)((byte*)b + 72));
    }

    internal static unsafe void SetDocumentModified(CDocument* b, int bModified)
    {
        (*(int*)((byte*)b + 72)) = bModified;
    }

    /// <summary>
    /// Runtime creation of the form in a 1876-byte block, with the same unwind-on-throw rule as
    /// CreateDocument.
    /// </summary>
    internal static unsafe CObject* CreateGraphicsForm()
    {
        CGraphicsForm* _Tmp;
        var _Ptr = (CGraphicsForm*)@new(1876);
        var constructed = false;
        try
        {
            if (_Ptr != null)
            {
                _Tmp = ConstructGraphicsForm(_Ptr);
            }
            else
            {
                _Tmp = null;
            }

            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&DeleteBlock), _Ptr);
            }
        }
        return (CObject*)_Tmp;
    }

    internal static unsafe CRuntimeClass* GetGraphicsFormRuntimeClass()
    {
        return GetFormViewClass();
    }

    internal static unsafe void GraphicsFormDoDataExchange(CGraphicsForm* b, CDataExchange* pDX)
    {
        DDX_Control(pDX, 1006, (CWnd*)((byte*)b + 192));
        DDX_Control(pDX, 1009, (CWnd*)((byte*)b + 308));
    }

    internal static unsafe AFX_MSGMAP* GetGraphicsFormMessageMap(CGraphicsForm* b)
    {
        return GetGraphicsFormThisMessageMap();
    }

    internal static unsafe void GraphicsFormUpdate(CGraphicsForm* b)
    {
        // TCM_GETCURSEL (0x130B) asks the tab control whose handle is at offset 224 for its current
        // selection index. Only indices 0 to 4 map to a graphic type; -1 (no selection) becomes a
        // large value as uint and is skipped.
        var nIndex = SendMessageW((*(int*)((byte*)b + 224)), 0x130B, 0, 0);
        if ((uint)nIndex <= 4)
        {
            SetGraphicType((Controls.CGraphicCtrl*)((byte*)b + 308), (Controls.CGraphicCtrl.GraphicType)nIndex);
        }

        // Flags 0x105 invalidate and erase the graph window, and redraw it at once.
        RedrawWindow((*(int*)((byte*)b + 340)), 0, 0, 0x105);
    }

    internal static unsafe void GraphicsFormRedraw(CGraphicsForm* b)
    {
        RedrawWindow((*(int*)((byte*)b + 340)), 0, 0, 0x105);
    }

    internal static unsafe void GraphicsFormOnTabChanged(CGraphicsForm* b, tagNMHDR* pNMHDR, int* pResult)
    {
        var nIndex = SendMessageW((*(int*)((byte*)b + 224)), 0x130B, 0, 0);
        if ((uint)nIndex <= 4)
        {
            SetGraphicType((Controls.CGraphicCtrl*)((byte*)b + 308), (Controls.CGraphicCtrl.GraphicType)nIndex);
        }

        (*pResult) = 0;
    }

    internal static unsafe int FormViewAccHitTest(CFormView* b, int xLeft, int yTop, tagVARIANT* pvarChild)
    {
        return WndAccHitTest((CWnd*)b, xLeft, yTop, pvarChild);
    }

    internal static unsafe int FormViewAccLocation(CFormView* b, int* pxLeft, int* pyTop, int* pcxWidth, int* pcyHeight, tagVARIANT varChild)
    {
        return WndAccLocation((CWnd*)b, varChild, pxLeft, pyTop, pcxWidth, pcyHeight);
    }

    internal static unsafe int FormViewGetAccName(CFormView* b, tagVARIANT varChild, char** pszName)
    {
        return WndGetAccName((CWnd*)b, varChild, pszName);
    }

    internal static unsafe int FormViewGetAccChild(CFormView* b, tagVARIANT varChild, IDispatch** ppdispChild)
    {
        return WndGetAccChild((CWnd*)b, varChild, ppdispChild);
    }

    internal static unsafe int FormViewGetAccChildCount(CFormView* b, int* pcountChildren)
    {
        *pcountChildren = WndGetAccChildCount((CWnd*)b);
        return 0;
    }

    internal static unsafe CRuntimeClass* GetHelpDlgRuntimeClass()
    {
        return GetDialogExClass();
    }

    internal static unsafe void HelpDlgDoDataExchange(CHelpDlg* b, CDataExchange* pDX)
    {
    }

    internal static unsafe void DestroyPointsTooltip(Helper.CGraphicPointsTooltip* b)
    {
        TidyList((std.List*)((byte*)b + 4));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool cdj(Helper.GraphicPointDescription* b)
    {
        return (*(byte*)((byte*)b + 16)) != 0;
    }

    internal static unsafe void cdm(std.hz* b)
    {
        delete((*(int*)b));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ListIteratorsEqual(std.hy* b, std.hy* _Right)
    {
        return (*(int*)b) == (*(int*)_Right);
    }

    internal static unsafe std.hw* ConstructListIterator(std.hw* b, std.ia* _Pnode, std.ic* _Plist)
    {
        (*(int*)b) = (int)_Pnode;
        return b;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool LegendIsSelected(Helper.CLegengOfGraph* b)
    {
        return (*(byte*)((byte*)b + 20)) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool LegendIsMoving(Helper.CLegengOfGraph* b)
    {
        return (*(byte*)((byte*)b + 21)) != 0;
    }

    internal static unsafe void LegendSetSelected(Helper.CLegengOfGraph* b, [MarshalAs(UnmanagedType.U1)] bool sel)
    {
        (*(bool*)((byte*)b + 20)) = sel;
    }

    internal static unsafe void LegendSetMoving(Helper.CLegengOfGraph* b, [MarshalAs(UnmanagedType.U1)] bool move)
    {
        (*(bool*)((byte*)b + 21)) = move;
    }

    internal static unsafe tagLOGFONTW* LegendGetFont(Helper.CLegengOfGraph* b)
    {
        return (tagLOGFONTW*)((byte*)b + 32);
    }

    internal static unsafe void LegendMove(Helper.CLegengOfGraph* b, int dX, int dY)
    {
        (*(int*)((byte*)b + 24)) = (*(int*)((byte*)b + 24)) + dX;
        (*(int*)((byte*)b + 28)) = (*(int*)((byte*)b + 28)) + dY;
    }

    internal static unsafe void LegendSetRect(Helper.CLegengOfGraph* b, int left, int top, int right, int bottom)
    {
        SetRect((tagRECT*)((byte*)b + 4), left, top, right, bottom);
    }

    /// <summary>
    /// The line style word packs style in bits 0 to 3, thickness in bits 8 to 11 and marker in bits
    /// 16 to 31. This getter returns the style nibble.
    /// </summary>
    internal static unsafe uint LineGetStyle(Helper.CItemLineParam* b)
    {
        return (uint)((*(int*)((byte*)b + 4)) & 15);
    }

    internal static unsafe uint LineGetColor(Helper.CItemLineParam* b)
    {
        return (uint)(*(int*)((byte*)b + 8));
    }

    internal static unsafe uint LineGetThickness(Helper.CItemLineParam* b)
    {
        return (uint)(((*(int*)((byte*)b + 4)) >> 8) & 15);
    }

    internal static unsafe uint LineGetMarker(Helper.CItemLineParam* b)
    {
        // Marker, taken from the upper 16 bits of the style word.
        return (*(ushort*)((byte*)b + 6));
    }

    internal static unsafe uint LineGetStyles(Helper.CItemLineParam* b)
    {
        return (uint)(*(int*)((byte*)b + 4));
    }

    internal static unsafe void LineClearFlag(Helper.CItemLineParam* b)
    {
        (*(sbyte*)((byte*)b + 12)) = 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool LineGetFlag(Helper.CItemLineParam* b)
    {
        return (*(byte*)((byte*)b + 12)) != 0;
    }

    /// <summary>
    /// Clears the low byte only; a new_style wider than 8 bits would overwrite the thickness bits.
    /// </summary>
    internal static unsafe void LineSetStyle(Helper.CItemLineParam* b, uint new_style)
    {
        (*(int*)((byte*)b + 4)) = ((*(int*)((byte*)b + 4)) & unchecked((int)0xFFFFFF00)) | (int)new_style;
    }

    internal static unsafe void LineSetColor(Helper.CItemLineParam* b, uint new_color)
    {
        (*(int*)((byte*)b + 8)) = (int)new_color;
    }

    /// <summary>
    /// Places the thickness in bits 8 to 15; the getter LineGetThickness reads back only the low 4
    /// of those bits, so 15 is the highest value that round-trips.
    /// </summary>
    internal static unsafe void LineSetThickness(Helper.CItemLineParam* b, uint new_thickness)
    {
        (*(int*)((byte*)b + 4)) = ((*(int*)((byte*)b + 4)) & unchecked((int)0xFFFF00FF)) | (int)(new_thickness << 8);
    }

    /// <summary>
    /// Replaces the upper 16 bits with the marker and keeps style and thickness.
    /// </summary>
    internal static unsafe void LineSetMarker(Helper.CItemLineParam* b, uint new_marker)
    {
        (*(int*)((byte*)b + 4)) = (int)(new_marker << 16) | ((*(int*)((byte*)b + 4)) & 0xFFFF);
    }

    internal static unsafe void LineSetStyles(Helper.CItemLineParam* b, uint newStyles)
    {
        (*(int*)((byte*)b + 4)) = (int)newStyles;
    }

    internal static unsafe void LineSetFlag(Helper.CItemLineParam* b, [MarshalAs(UnmanagedType.U1)] bool flag)
    {
        (*(bool*)((byte*)b + 12)) = flag;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool cfp(Helper.CStartParameters* b)
    {
        return (*(byte*)((byte*)b + 4)) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool cfr(Helper.CStartParameters* b)
    {
        return (*(byte*)((byte*)b + 32)) != 0;
    }

    internal static unsafe void cfs(Helper.CStartParameters* b)
    {
        (*(sbyte*)((byte*)b + 32)) = 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool cft(Helper.CStartParameters* b)
    {
        return !CStringIsEmpty((ATL.CSimpleString*)((byte*)b + 24));
    }

    internal static unsafe std.il* ConstructTree(std.il* b)
    {
        (*(int*)b) = 0;
        (*(int*)((byte*)b + 4)) = 0;
        (*(int*)b) = (int)NewTreeHead((std.TreeVal*)b, 0, null);
        return b;
    }

    internal static unsafe void cfw(std.io* b)
    {
        delete((*(int*)b));
    }

    internal static unsafe CRuntimeClass* GetLineStyleDialogRuntimeClass()
    {
        return GetDialogExClass();
    }

    internal static unsafe void LineStyleDialogDoDataExchange(CLineStyleSettingDialog* b, CDataExchange* pDX)
    {
        DDX_Control(pDX, 1035, (CWnd*)((byte*)b + 152));
        DDX_Control(pDX, 1036, (CWnd*)((byte*)b + 2268));
        DDX_Control(pDX, 1037, (CWnd*)((byte*)b + 2396));
        DDX_CBIndex(pDX, 1036, (int*)((byte*)b + 2528));
        DDX_CBIndex(pDX, 1037, (int*)((byte*)b + 2532));
        DDX_Control(pDX, 1034, (CWnd*)((byte*)b + 2140));
        DDX_CBIndex(pDX, 1034, (int*)((byte*)b + 2524));
    }

    internal static unsafe AFX_MSGMAP* GetLineStyleDialogMessageMap(CLineStyleSettingDialog* b)
    {
        return GetLineStyleDialogThisMessageMap();
    }

    /// <summary>
    /// Redraw is switched off while the three combo boxes repaint and switched back on afterwards,
    /// which avoids flicker between them.
    /// </summary>
    internal static unsafe void LineStyleDialogOnColorChanged(CLineStyleSettingDialog* b)
    {
        UpdateData((CWnd*)b, 1);
        RedrawWindow((*(int*)((byte*)b + 2300)), 0, 0, 0x105);
        RedrawWindow((*(int*)((byte*)b + 2428)), 0, 0, 0x105);
        RedrawWindow((*(int*)((byte*)b + 2172)), 0, 0, 0x105);
        UpdateData((CWnd*)b, 0);
    }

    /// <summary>
    /// Copies the dialog's choices into the line parameter, then closes the dialog through
    /// DialogOnOK.
    /// </summary>
    internal static unsafe void LineStyleDialogOnOK(CLineStyleSettingDialog* b)
    {
        UpdateData((CWnd*)b, 1);
        var node = (std.NodePtr*)((byte*)b + 2536);
        var _Vec = EditLineParam((CNode*)(*(int*)node));
        LineSetColor(_Vec, (uint)(*(int*)((byte*)b + 2056)));
        var _Val16 = SendMessageW((*(int*)((byte*)b + 2172)), 0x147, 0, 0);
        // Combo index 0 means thickness 1, since 1 is added to the index. A selection of -1 (none)
        // gives 0.
        LineSetThickness(_Vec, (uint)(_Val16 + 1));
        var _Val1 = SendMessageW((*(int*)((byte*)b + 2300)), 0x147, 0, 0);
        LineSetStyle(_Vec, (uint)_Val1);
        var _Val3 = SendMessageW((*(int*)((byte*)b + 2428)), 0x147, 0, 0);
        LineSetMarker(_Vec, (uint)_Val3);
        ReleaseNodePtr(node);
        DialogOnOK((CDialog*)b);
    }

    internal static unsafe CObject* CreateMainFrame()
    {
        CMainFrame* _Tmp;
        var _Ptr = (CMainFrame*)@new(5164);
        var constructed = false;
        try
        {
            if (_Ptr != null)
            {
                _Tmp = ConstructMainFrame(_Ptr);
            }
            else
            {
                _Tmp = null;
            }

            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&DeleteBlock), _Ptr);
            }
        }
        return (CObject*)_Tmp;
    }

    internal static unsafe CRuntimeClass* GetMainFrameRuntimeClass()
    {
        return GetFrameWndExClass();
    }

    internal static unsafe AFX_MSGMAP* GetMainFrameMessageMap(CMainFrame* b)
    {
        return GetMainFrameThisMessageMap();
    }

    internal static unsafe int MainFramePreCreateWindow(CMainFrame* b, tagCREATESTRUCTW* cs)
    {
        return FrameWndExPreCreateWindow((CFrameWndEx*)b, cs) != 0 ? 1 : 0;
    }

    internal static unsafe HBITMAP__* LoadColorBitmap(char* lpszResourceName, HINSTANCE__* hInst, int* pNumcol)
    {
        if (hInst == null)
        {
            // With no instance given, the module that contains the bitmap resource (type 2,
            // RT_BITMAP) is looked up.
            hInst = AfxFindResourceHandle(lpszResourceName, 2);
        }

        HRSRC__* hRsrc;
        ushort numColors;
        tagBITMAPINFOHEADER* lpBitmap;
        void* hGlobal;
        // The name is passed whole, so both integer resource ids and string names are found.
        hRsrc = FindResourceW(hInst, lpszResourceName, 2);
        if (hRsrc != null)
        {
            hGlobal = LoadResource(hInst, hRsrc);
            if (hGlobal != null)
            {
                lpBitmap = (tagBITMAPINFOHEADER*)LockResource(hGlobal);
                if (!(lpBitmap == null))
                {
                    // biClrUsed at offset 32 gives the palette size when it is non-zero. Otherwise
                    // the size is derived from biBitCount at offset 14: 1 bit gives 2, 4 bits give
                    // 16, 8 bits give 256, and any higher depth gives 0, meaning no palette.
                    var lpBitsColor = (uint)(*(int*)((byte*)lpBitmap + 32));
                    if (lpBitsColor != 0)
                    {
                        numColors = (ushort)lpBitsColor;
                    }
                    else
                    {
                        switch (*(ushort*)((byte*)lpBitmap + 14))
                        {
                            case 1:
                                numColors = 2;
                                break;
                            case 4:
                                numColors = 16;
                                break;
                            case 8:
                                numColors = 256;
                                break;
                            default:
                                numColors = 0;
                                break;
                        }
                    }

                    if (pNumcol != null)
                    {
                        (*pNumcol) = numColors;
                    }

                    // The locked resource is only read for its colour count; the bitmap itself is
                    // loaded again by LoadBitmapW.
                    FreeResource(hGlobal);
                    return LoadBitmapW(hInst, lpszResourceName);
                }

            }

        }

        return null;
    }

    internal static unsafe int MainFrameDrawImage(CMainFrame* b, HDC__* dc, CRect* rt, int index)
    {
        // The image list handle is at offset 4628.
        if (ImageList_GetImageCount((*(int*)((byte*)b + 4628))) >= index)
        {
            var bottom = (*(int*)((byte*)rt + 12));
            var left = (*(int*)rt);
            // Centres an 18x18 image in rt: x = left + (width - 18) / 2, y = top + (height - 18) /
            // 2. For a rect 0,0,40,30 the image lands at 11,6.
            ImageList_Draw((*(int*)((byte*)b + 4628)), (index - 1), dc, ((((*(int*)((byte*)rt + 8)) - left) - 18) / 2 + left), (((bottom - (*(int*)((byte*)rt + 4))) - 18) / 2 + (*(int*)((byte*)rt + 4))), 1);
            return 1;
        }

        return 0;
    }

    internal static unsafe int MainFramePreTranslateMessage(CMainFrame* b, tagMSG* pMsg)
    {
        return FrameWndExPreTranslateMessage((CFrameWndEx*)b, pMsg);
    }

    internal static unsafe void MainFrameOnSize(CMainFrame* b, uint nType, int cx, int cy)
    {
        FrameWndExOnSize((CFrameWndEx*)b, nType, cx, cy);
        var hWnd = (uint)(*(int*)((byte*)b + 32));
        // The counter at offset 5160 goes up on every resize that has a window handle and a
        // non-zero client area; only the first such resize starts the 500 ms timer, and later ones
        // only count.
        if (hWnd != 0 && cx > 0 && cy > 0)
        {
            var count = (*(int*)((byte*)b + 5160));
            (*(int*)((byte*)b + 5160)) = count + 1;
            if (count == 0)
            {
                SetTimer(hWnd, 19770307, 500, 0);
            }

        }

    }

    internal static unsafe int chs(CFrameWndEx* b, CDockablePane* __formal0)
    {
        return 1;
    }

    internal static unsafe int cht(CFrameWndEx* b, CPaneFrameWnd* __formal0)
    {
        return 1;
    }

    internal static unsafe int chu(CFrameWndEx* b, CMFCPopupMenu* __formal0, CPane* __formal1)
    {
        return 1;
    }

    internal static unsafe void chv(CFrameWndEx* b, CDC* __formal0, CMFCPopupMenu* __formal1, CRect* __formal2)
    {
    }

    internal static unsafe int chw(CFrameWndEx* b, CMFCToolBarButton* __formal0, ATL.CString* __formal1)
    {
        return 0;
    }

    internal static unsafe int chx(CFrameWndEx* b, CMFCToolBarButton* __formal0, tagTOOLINFOW* __formal1)
    {
        return 0;
    }

    internal static unsafe int MainFrameOnShowCustomizePane(CFrameWndEx* b, CMFCPopupMenu* pMenuPane, uint uiToolbarID)
    {
        FrameImplAddDefaultButtonsToCustomizePane((CFrameImpl*)((byte*)b + 292), pMenuPane, uiToolbarID);
        return 1;
    }

    internal static unsafe uint chz(CFrameWnd* b)
    {
        return (uint)(*(int*)((byte*)b + 200));
    }

    /// <summary>
    /// Frees the BSTR and the buffer at offset 4 and zeroes both fields, so a second call does
    /// nothing.
    /// </summary>
    internal static unsafe void FreeBstrData(_bstr_t.Data_t* b)
    {
        uint _Tx;
        var _Tmp = (uint)(*(int*)b);
        if (_Tmp != 0)
        {
            SysFreeString(_Tmp);
            (*(int*)b) = 0;
        }

        _Tx = (uint)(*(int*)((byte*)b + 4));
        if (_Tx != 0)
        {
            DeleteArray(_Tx);
            (*(int*)((byte*)b + 4)) = 0;
        }

    }

    /// <summary>
    /// Drops one reference and frees the data block when the count reaches zero. The count returned
    /// is the value after the decrement.
    /// </summary>
    internal static unsafe uint ReleaseBstrData(_bstr_t.Data_t* b)
    {
        var _Tmp = (uint)InterlockedDecrement((int*)((byte*)b + 8));
        if (_Tmp == 0)
        {
            if (b != null)
            {
                FreeBstrData(b);
                delete(b);
            }

        }

        return _Tmp;
    }

    internal static unsafe void ReleaseBstr(_bstr_t* b)
    {
        var _Tmp = (uint)(*(int*)b);
        if (_Tmp != 0)
        {
            ReleaseBstrData((_bstr_t.Data_t*)_Tmp);
            (*(int*)b) = 0;
        }

    }

    internal static unsafe _bstr_t* ConstructBstr(_bstr_t* b, char* s)
    {
        _bstr_t.Data_t* _Tmp;
        // The 12-byte block holds the BSTR, a second buffer pointer and a reference count starting
        // at 1.
        var _Ptr = (_bstr_t.Data_t*)@new(12);
        var constructed = false;
        try
        {
            if (_Ptr != null)
            {
                (*(int*)((byte*)_Ptr + 4)) = 0;
                (*(int*)((byte*)_Ptr + 8)) = 1;
                var _Tmp3 = SysAllocString(s);
                (*(int*)_Ptr) = (int)_Tmp3;
                // A null result from a non-null string means the allocation failed; a null s
                // legitimately gives a null BSTR.
                if (_Tmp3 == null && s != null)
                {
                    // Raises the COM out-of-memory error, E_OUTOFMEMORY.
                    _com_issue_error(-2147024882);
                }

                _Tmp = _Ptr;
            }
            else
            {
                _Tmp = null;
            }

            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(_Ptr);
            }
        }
        (*(int*)b) = (int)_Tmp;
        if (_Tmp == null)
        {
            _com_issue_error(-2147024882);
        }

        return b;
    }

    internal static unsafe CRuntimeClass* GetNodeDialogRuntimeClass()
    {
        return GetDialogExClass();
    }
}
