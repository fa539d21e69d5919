/*
 * Works on native MFC and C++ library objects through raw 32-bit layouts, reading and writing
 * fields at fixed byte offsets instead of through members. Container helpers treat a vector as
 * first, end and capacity-end pointers at offsets 0, 4 and 8 over 4-byte elements, growing it
 * before an append and destroying elements before freeing storage. Runtime-creation helpers
 * allocate a fixed-size block, construct into it and hand the block to DeleteBlock if the
 * constructor throws. Delegate proxies keep a GCHandle in their first field and must go through
 * AllocateProxyHandle before SetProxyHandle or the getters, with FreeProxyHandle last; _bstr_t
 * data blocks are built by ConstructBstr and freed when ReleaseBstrData drops their count to zero.
 * The remaining methods forward UI events, dialog data exchange and accessibility calls to MFC or
 * Win32, or pack and unpack graph line and legend settings.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Appends a copy of *_Val to a vector of 4-byte CString elements whose fields at offsets 0, 4
    /// and 8 hold the first, end and capacity-end pointers. The branch depends on whether _Val
    /// points into the vector's own storage, because growing may move that storage.
    /// </summary>
    internal static unsafe void PushBackString(std.StringVector* vector, ATL.CString* _Val)
    {
        // _Mysize holds the end pointer read as a number, not an element count; the test on the
        // next line checks that _Val lies in the range from first up to, but not including, end.
        var _Mysize = (uint)(*(int*)((byte*)vector + 4));
        var _S_st = (uint)_Val < _Mysize && (uint)(*(int*)vector) <= (uint)_Val;
        if (_S_st)
        {
            // Keeps the element index rather than the address: with first at 0x1000 and _Val at
            // 0x1008, the byte difference 8 shifted right by 2 gives index 2, which stays valid
            // after a reallocation.
            var _Whereoff = (((byte*)_Val) - ((byte*)(*(int*)vector))) >> 2;
            // Storage is full when the end pointer equals the capacity-end pointer, so
            // GrowStringVector is asked for room for one more element.
            if ((*(int*)((byte*)vector + 8)) == _Mysize)
            {
                GrowStringVector(vector, 1);
            }
            // Rebuilds the source address from the possibly new first pointer, because after
            // growth _Val may point into storage that is no longer the vector's.
            var _Where = (ATL.CString*)(_Whereoff * 4 + (*(int*)vector));
            // The new element is built in place at the current end pointer.
            var _Ptr = (ATL.CString*)(*(int*)((byte*)vector + 4));
            var constructed = false;
            try
            {
                if (_Ptr != null)
                {
                    CStringCopy(_Ptr, _Where);
                }

                // Set only after the copy returns, so the finally block acts only when CStringCopy
                // threw; in that case the end pointer is not advanced and the vector keeps its old
                // size.
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(_Ptr, _Ptr);
                }
            }
            (*(int*)((byte*)vector + 4)) = (*(int*)((byte*)vector + 4)) + 4;
        }
        else
        {
            // _Val is outside the vector, so its address stays valid across growth and is copied
            // directly.
            if ((*(int*)((byte*)vector + 8)) == _Mysize)
            {
                GrowStringVector(vector, 1);
            }
            var _Ptr = (ATL.CString*)(*(int*)((byte*)vector + 4));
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
            (*(int*)((byte*)vector + 4)) = (*(int*)((byte*)vector + 4)) + 4;
        }

    }

    /// <summary>
    /// Stores a new GCHandle with no target in the first field, so that a delegate can later be set
    /// on it through SetProxyHandle.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe DelegateProxyRoot* AllocateProxyHandle(DelegateProxyRoot* root)
    {
        // The handle value is kept in the root's first field as a 32-bit int, the width of every
        // pointer field read in this file; the other proxy helpers rebuild the GCHandle from it.
        var t = (IntPtr)GCHandle.Alloc(null);
        (*(int*)root) = (int)t;
        return root;
    }

    /// <summary>
    /// Frees the handle and zeroes the field, so the root must not be passed to the other proxy
    /// helpers afterwards, since GCHandle.FromIntPtr throws for a zero value.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeProxyHandle(DelegateProxyRoot* root)
    {
        var handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
        handle.Free();
        (*(int*)root) = 0;
    }

    /// <summary>
    /// Replaces the target of the existing handle in place, so the root keeps the same handle
    /// value; AllocateProxyHandle must have run first.
    /// </summary>
    [System.Security.SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe DelegateProxyRoot* SetProxyHandle(DelegateProxyRoot* root, Controls.CTableCtrl.delegate_proxy_type t)
    {
        var handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
        handle.Target = t;
        return root;
    }

    /// <summary>
    /// Returns the delegate last set by SetProxyHandle, or null if none was set, because the handle
    /// was allocated with a null target.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe Controls.CTableCtrl.delegate_proxy_type GetProxy(DelegateProxyRoot* root)
    {
        var handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
        return (Controls.CTableCtrl.delegate_proxy_type)handle.Target;
    }

    /// <summary>
    /// Same body as GetProxy: both read the handle target and cast it to the delegate type.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe Controls.CTableCtrl.delegate_proxy_type GetProxyTarget(DelegateProxyRoot* root)
    {
        var handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
        return (Controls.CTableCtrl.delegate_proxy_type)handle.Target;
    }

    /// <summary>
    /// Releases the storage of a vector of 4-byte elements. A vector whose first pointer is zero is
    /// left untouched, so a second call does nothing.
    /// </summary>
    internal static unsafe void TidyUIntVector(std.UIntVector* vector)
    {
        if ((*(int*)vector) != 0)
        {
            // Iterators are orphaned before the buffer is freed, and all three pointers are zeroed
            // after it so the vector reads as empty.
            OrphanAll((std._Container_base0*)vector);
            delete((*(int*)vector));
            (*(int*)vector) = 0;
            (*(int*)((byte*)vector + 4)) = 0;
            (*(int*)((byte*)vector + 8)) = 0;
        }

    }

    /// <summary>
    /// Same as TidyUIntVector, except each CString from first up to end is destroyed before the
    /// buffer holding them is freed; in the other order the strings would be destroyed inside freed
    /// memory.
    /// </summary>
    internal static unsafe void TidyStringVector(std.StringVector* vector)
    {
        if ((*(int*)vector) != 0)
        {
            OrphanAll((std._Container_base0*)vector);
            DestroyStrings(vector, (ATL.CString*)(*(int*)vector), (ATL.CString*)(*(int*)((byte*)vector + 4)));
            delete((*(int*)vector));
            (*(int*)vector) = 0;
            (*(int*)((byte*)vector + 4)) = 0;
            (*(int*)((byte*)vector + 8)) = 0;
        }

    }

    /// <summary>
    /// Destroys each 4-byte CString in the half-open range; with _First at 0x1000 and _Last at
    /// 0x100C it destroys the strings at 0x1000, 0x1004 and 0x1008. An empty range destroys
    /// nothing, and the vector argument is not read.
    /// </summary>
    internal static unsafe void DestroyStrings(std.StringVector* vector, ATL.CString* _First, ATL.CString* _Last)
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

    /// <summary>
    /// Builds an iterator that stores only the element pointer; the container argument is ignored,
    /// so no link to the vector is kept.
    /// </summary>
    internal static unsafe std.gf* ConstructStringIterator(std.gf* iterator, ATL.CString* _Parg, std._Container_base0* _Pvector)
    {
        (*(int*)iterator) = (int)_Parg;
        return iterator;
    }

    /// <summary>
    /// The control site pointer sits at offset 108 of the MFC wrapper. With no site the result is
    /// null, because casting a null Control succeeds; a hosted control of another type makes the
    /// cast throw InvalidCastException.
    /// </summary>
    internal static unsafe DataLib.GridListCtrl GetGridListCtrl(Microsoft.VisualC.MFC.CWinFormsControl* control)
    {
        var _Control_site = (Microsoft.VisualC.MFC.CWinFormsControlSite*)(*(int*)((byte*)control + 108));
        System.Windows.Forms.Control _Ctl = null;
        if (_Control_site != null)
        {
            _Ctl = GetSiteControl(_Control_site);
        }

        return (DataLib.GridListCtrl)_Ctl;
    }

    internal static unsafe HWND__* GetControlHandle(Microsoft.VisualC.MFC.CWinFormsControl* control)
    {
        var _Control_site = (Microsoft.VisualC.MFC.CWinFormsControlSite*)(*(int*)((byte*)control + 108));
        System.Windows.Forms.Control _Ctl = null;
        if (_Control_site != null)
        {
            _Ctl = GetSiteControl(_Control_site);
        }

        // Unlike GetGridListCtrl, this reads Handle even when no control site exists, so the site
        // must be present before it is called.
        return (HWND__*)_Ctl.Handle.ToPointer();
    }

    /// <summary>
    /// Frees the string's storage through TidyWString, passing true and 0 as the further arguments.
    /// </summary>
    internal static unsafe void DestroyWString(std.wstring* text)
    {
        TidyWString(text, true, 0);
    }

    /// <summary>
    /// Sets the length at offset 16 and writes a zero character after the last one. With a capacity
    /// (offset 20) of 8 or more, the characters are in a heap buffer pointed to by offset 0; below
    /// 8 they sit inline from offset 0. For _Newsize 5 and capacity 7 the zero goes at byte 10 of
    /// the object itself, and _Newsize must stay within the capacity because no check is made.
    /// </summary>
    internal static unsafe void SetWStringSize(std.wstring* text, uint _Newsize)
    {
        (*(int*)((byte*)text + 16)) = (int)_Newsize;
        char* chars;
        if (8 <= (uint)(*(int*)((byte*)text + 20)))
        {
            chars = (char*)(*(int*)text);
        }
        else
        {
            chars = (char*)text;
        }

        *(short*)((byte*)chars + _Newsize * 2) = 0;
    }

    /// <summary>
    /// The app argument is not read; the class-wide message map is returned, as in the other
    /// message-map and runtime-class accessors here.
    /// </summary>
    internal static unsafe AFX_MSGMAP* GetAppMessageMap(CGFrcApp* app)
    {
        return GetAppThisMessageMap();
    }

    /// <summary>
    /// Has an empty body and ignores both arguments.
    /// </summary>
    internal static unsafe void bvk(uint nEvent, uint __formal)
    {
    }

    /// <summary>
    /// The structure is destroyed by treating its start as a CString, so the only string released
    /// here is that first one.
    /// </summary>
    internal static unsafe void DestroyCommandLineKeysValues(CommandLineKeysValues* values)
    {
        CStringDestroy((ATL.CString*)values);
    }

    /// <summary>
    /// Destruction is forwarded to the base CCommandLineInfo destructor on the same pointer.
    /// </summary>
    internal static unsafe void DestroyMyCommandLineInfo(CMyCommandLineInfo* info)
    {
        DestroyCommandLineInfo((CCommandLineInfo*)info);
    }

    /// <summary>
    /// Reports success without reading any argument, so no saved state is loaded here.
    /// </summary>
    internal static unsafe int AppLoadState(CGFrcApp* app, char* lpszSectionName, CFrameImpl* pFrameImpl)
    {
        return 1;
    }

    internal static unsafe CRuntimeClass* GetAppRuntimeClass()
    {
        return GetWinAppExClass();
    }

    internal static unsafe AFX_MSGMAP* GetLinkCtrlMessageMap(CLinkCtrlEx* link)
    {
        return GetLinkCtrlThisMessageMap();
    }

    /// <summary>
    /// Mouse-up handling is passed unchanged to the MFC button base.
    /// </summary>
    internal static unsafe void LinkCtrlOnLButtonUp(CLinkCtrlEx* link, uint nFlags, CPoint point)
    {
        ButtonOnLButtonUp((CMFCButton*)link, nFlags, point);
    }

    /// <summary>
    /// Binds control 1031 to the member at offset 184 and control 1046 to the member at offset
    /// 2104; DDX_Text then moves text for the same control 1046 to or from the CString at offset
    /// 2220, after that control has been bound.
    /// </summary>
    internal static unsafe void AboutDlgDoDataExchange(CAboutDlg* dialog, CDataExchange* pDX)
    {
        DDX_Control(pDX, 1031, (CWnd*)((byte*)dialog + 184));
        DDX_Control(pDX, 1046, (CWnd*)((byte*)dialog + 2104));
        DDX_Text(pDX, 1046, (ATL.CString*)((byte*)dialog + 2220));
    }

    internal static unsafe AFX_MSGMAP* GetAboutDlgMessageMap(CAboutDlg* dialog)
    {
        return GetAboutDlgThisMessageMap();
    }

    internal static unsafe void DestroyAboutDlg(CAboutDlg* dialog)
    {
        DestroyDialogEx((CDialogEx*)dialog);
    }

    /// <summary>
    /// bwt, bwu, bwv and bww have empty bodies, and bwx, bwy, bwz and bxa return fixed values (0,
    /// 5000, null, 0) without reading the app.
    /// </summary>
    internal static unsafe void bwt(CWinAppEx* app)
    {
    }

    internal static unsafe void bwu(CWinAppEx* app)
    {
    }

    internal static unsafe void bwv(CWinAppEx* app)
    {
    }

    internal static unsafe void bww(CWinAppEx* app)
    {
    }

    internal static unsafe int bwx(CWinAppEx* app, CWnd* wndTopFrame)
    {
        return 0;
    }

    internal static unsafe uint bwy(CWinApp* app)
    {
        return 5000;
    }

    internal static unsafe void* bwz(CWinApp* app)
    {
        return null;
    }

    internal static unsafe uint bxa(CWinApp* app)
    {
        return 0;
    }

    /// <summary>
    /// bxb to bxg each test one bit of the int at offset 172 and return the masked value, not 0 or
    /// 1: with the field equal to 0x24, bxb returns 32, bxe returns 4 and the rest return 0.
    /// Callers must test for nonzero rather than compare with 1.
    /// </summary>
    internal static unsafe int bxb(CWinApp* app)
    {
        return (*(int*)((byte*)app + 172)) & 32;
    }

    internal static unsafe int bxc(CWinApp* app)
    {
        return (*(int*)((byte*)app + 172)) & 16;
    }

    internal static unsafe int bxd(CWinApp* app)
    {
        return (*(int*)((byte*)app + 172)) & 8;
    }

    internal static unsafe int bxe(CWinApp* app)
    {
        return (*(int*)((byte*)app + 172)) & 4;
    }

    internal static unsafe int bxf(CWinApp* app)
    {
        return (*(int*)((byte*)app + 172)) & 2;
    }

    internal static unsafe int bxg(CWinApp* app)
    {
        return (*(int*)((byte*)app + 172)) & 1;
    }

    /// <summary>
    /// Passes all four arguments to MessageBoxW and returns its result.
    /// </summary>
    internal static unsafe int MessageBox(HWND__* hWnd, char* lpText, char* lpCaption, uint uType)
    {
        return MessageBoxW(hWnd, lpText, lpCaption, uType);
    }

    /// <summary>
    /// Fills thirteen consecutive int fields (52 bytes) with fixed starting values and returns the
    /// same pointer, so the call can stand where a constructed object is expected.
    /// </summary>
    internal static unsafe CMFCToolTipInfo* ConstructToolTipInfo(CMFCToolTipInfo* info)
    {
        (*(int*)info) = 0;
        (*(int*)((byte*)info + 4)) = 1;
        (*(int*)((byte*)info + 8)) = 1;
        (*(int*)((byte*)info + 12)) = 0;
        (*(int*)((byte*)info + 16)) = 1;
        (*(int*)((byte*)info + 20)) = 1;
        (*(int*)((byte*)info + 24)) = 0x0;
        (*(int*)((byte*)info + 28)) = 200;
        (*(int*)((byte*)info + 32)) = -1;
        (*(int*)((byte*)info + 36)) = -1;
        (*(int*)((byte*)info + 40)) = -1;
        (*(int*)((byte*)info + 44)) = -1;
        (*(int*)((byte*)info + 48)) = -1;
        return info;
    }

    /// <summary>
    /// Creates a document for the runtime class. If the constructor throws, the raw 236-byte block
    /// is freed through DeleteBlock; if the allocation returns null, null is returned.
    /// </summary>
    internal static unsafe CObject* CreateDocument()
    {
        CGFrcDoc* doc;
        var memory = (CGFrcDoc*)@new(236);
        var constructed = false;
        try
        {
            if (memory != null)
            {
                doc = ConstructDocument(memory);
            }
            else
            {
                doc = null;
            }

            // Reached only when ConstructDocument returned normally, which keeps DeleteBlock from
            // freeing a document that was fully built.
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&DeleteBlock), memory);
            }
        }
        return (CObject*)doc;
    }

    internal static unsafe CRuntimeClass* GetDocumentRuntimeClass()
    {
        return GetDocumentClass();
    }

    internal static unsafe AFX_MSGMAP* GetDocumentMessageMap(CGFrcDoc* doc)
    {
        return GetDocumentThisMessageMap();
    }

    /// <summary>
    /// Resets the document through ResetDocument and always reports success, whatever the path is.
    /// </summary>
    internal static unsafe int DocumentOnOpenDocument(CGFrcDoc* doc, char* lpszPathName)
    {
        ResetDocument(doc);
        return 1;
    }

    /// <summary>
    /// Passes the resource id stored at offset 216 and the target file name to WriteResourceToFile
    /// and returns its result unchanged.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SaveDocumentResource(CGFrcDoc* doc, ATL.CString* resFileName)
    {
        return WriteResourceToFile((*(int*)((byte*)doc + 216)), resFileName);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasDocumentResource(CGFrcDoc* doc)
    {
        // A resource id of zero, or a null ResourceModule, counts as success without checking the
        // resource.
        uint resId = (uint)(*(int*)((byte*)doc + 216));
        if (resId == 0 || ResourceModule == null)
        {
            return true;
        }

        return ResourceExists(resId);
    }

    /// <summary>
    /// Records the save/copy flag and then calls UpdateAllViews with three zero arguments.
    /// </summary>
    internal static unsafe void SetSaveAndCopyFlag(CGFrcDoc* doc, SaveAndCopyFlags flag)
    {
        (*(int*)((byte*)doc + 228)) = (int)flag;
        UpdateAllViews((CDocument*)doc, 0, 0, 0);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsSaveRequested(CGFrcDoc* doc)
    {
        var flag = (*(int*)((byte*)doc + 228));
        // Only flag values 1 and 3 count as true; every other value, including 0 after
        // ClearSaveAndCopyFlag, counts as false.
        return (flag == 1) || (flag == 3);
    }

    /// <summary>
    /// Returns the raw int at offset 228 cast to the enum, so a stored value with no named member
    /// comes back unchanged.
    /// </summary>
    internal static unsafe SaveAndCopyFlags GetSaveAndCopyFlag(CGFrcDoc* doc)
    {
        return (SaveAndCopyFlags)(*(int*)((byte*)doc + 228));
    }

    /// <summary>
    /// Unlike SetSaveAndCopyFlag, this writes 0 without calling UpdateAllViews, so views are not
    /// notified of the change.
    /// </summary>
    internal static unsafe void ClearSaveAndCopyFlag(CGFrcDoc* doc)
    {
        (*(int*)((byte*)doc + 228)) = 0;
    }

    internal static unsafe void DestroyTree(std.Tree* tree)
    {
        TidyTree(tree);
    }

    /// <summary>
    /// Moves _Right into ptr: both of ptr's fields are zeroed, the count pointer at offset 4 is
    /// taken and _Right's is zeroed, and the object pointers at offset 0 are swapped, leaving
    /// _Right's as the zero just written. When both arguments are the same object only the zeroing
    /// runs, so that object ends up holding zeros.
    /// </summary>
    internal static unsafe std.SharedPtr* MoveSharedPtr(std.SharedPtr* ptr, std.SharedPtr* _Right)
    {
        (*(int*)ptr) = 0;
        (*(int*)((byte*)ptr + 4)) = 0;
        if (ptr != _Right)
        {
            (*(int*)((byte*)ptr + 4)) = (*(int*)((byte*)_Right + 4));
            (*(int*)((byte*)_Right + 4)) = 0;
            var _Stemp = (*(int*)ptr);
            (*(int*)ptr) = (*(int*)_Right);
            (*(int*)_Right) = _Stemp;
        }

        return ptr;
    }

    /// <summary>
    /// Scalar deleting destructor: DestroyNodes always runs, and bit 1 of __flags decides whether
    /// the memory is freed too. The returned pointer is no longer valid once the memory has been
    /// freed.
    /// </summary>
    internal static unsafe void* DeleteNodes(CNodes* nodes, uint __flags)
    {
        DestroyNodes(nodes);
        if ((__flags & 1) != 0)
        {
            delete(nodes);
        }

        return nodes;
    }

    /// <summary>
    /// The CNodes pointer lives at offset 12 of the count block; it is torn down with DestroyNodes
    /// and then freed, and a null pointer skips both.
    /// </summary>
    internal static unsafe void DestroyCountedNodes(std.NodesRefCount* count)
    {
        var nodes = (CNodes*)(*(int*)((byte*)count + 12));
        if (nodes != null)
        {
            DestroyNodes(nodes);
            delete(nodes);
        }

    }

    /// <summary>
    /// caa and cao read the view pointer stored in *view and repaint it as a CGraphicsForm through
    /// GraphicsFormRedraw, while cah passes that pointer value to UpdateTablesView; none reads the
    /// function object.
    /// </summary>
    internal static unsafe void caa(std.hi* function, CView** view)
    {
        GraphicsFormRedraw((CGraphicsForm*)(*(int*)view));
    }

    /// <summary>
    /// cac, caj and caq return the address 4 bytes into their function object without reading it.
    /// </summary>
    internal static unsafe void* cac(std.hi* function)
    {
        return (void*)((byte*)function + 4);
    }

    internal static unsafe void cah(std.hj* function, CView** view)
    {
        UpdateTablesView((*(int*)view));
    }

    internal static unsafe void* caj(std.hj* function)
    {
        return (void*)((byte*)function + 4);
    }

    internal static unsafe void cao(std.hk* function, CView** view)
    {
        GraphicsFormRedraw((CGraphicsForm*)(*(int*)view));
    }

    internal static unsafe void* caq(std.hk* function)
    {
        return (void*)((byte*)function + 4);
    }

    /// <summary>
    /// cav through cbg have empty bodies and ignore the document.
    /// </summary>
    internal static unsafe void cav(CDocument* doc)
    {
    }

    internal static unsafe void caw(CDocument* doc)
    {
    }

    internal static unsafe void cax(CDocument* doc)
    {
    }

    internal static unsafe void cay(CDocument* doc)
    {
    }

    internal static unsafe void caz(CDocument* doc)
    {
    }

    internal static unsafe void cbg(CDocument* doc)
    {
    }

    /// <summary>
    /// Returns the pointer-sized value stored at offset 8 of the adapter.
    /// </summary>
    internal static unsafe void* cbp(CDocument.CDocumentAdapter* adapter)
    {
        return (void*)(*(int*)((byte*)adapter + 8));
    }

    /// <summary>
    /// Atomically increments the count at offset 4 and returns the new count, so concurrent callers
    /// each see a distinct value.
    /// </summary>
    internal static unsafe int AddRefDocument(ATL.IDocument* doc)
    {
        return InterlockedIncrement((int*)((byte*)doc + 4));
    }

    /// <summary>
    /// The modified flag is the int at offset 72; SetDocumentModified stores bModified as given,
    /// without turning it into 0 or 1.
    /// </summary>
    internal static unsafe int IsDocumentModified(CDocument* doc)
    {
        return (*(int*)((byte*)doc + 72));
    }

    internal static unsafe void SetDocumentModified(CDocument* doc, int bModified)
    {
        (*(int*)((byte*)doc + 72)) = bModified;
    }

    /// <summary>
    /// Runtime creation of the form in a 1876-byte block, with the same unwind-on-throw rule as
    /// CreateDocument.
    /// </summary>
    internal static unsafe CObject* CreateGraphicsForm()
    {
        CGraphicsForm* form;
        var memory = (CGraphicsForm*)@new(1876);
        var constructed = false;
        try
        {
            if (memory != null)
            {
                form = ConstructGraphicsForm(memory);
            }
            else
            {
                form = null;
            }

            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&DeleteBlock), memory);
            }
        }
        return (CObject*)form;
    }

    internal static unsafe CRuntimeClass* GetGraphicsFormRuntimeClass()
    {
        return GetFormViewClass();
    }

    /// <summary>
    /// Binds control 1006 to the member at offset 192 and control 1009 to the member at offset 308;
    /// the window handles read at offsets 224 and 340 lie 32 bytes into these members, the same
    /// window-handle offset MainFrameOnSize reads from its own object.
    /// </summary>
    internal static unsafe void GraphicsFormDoDataExchange(CGraphicsForm* form, CDataExchange* pDX)
    {
        DDX_Control(pDX, 1006, (CWnd*)((byte*)form + 192));
        DDX_Control(pDX, 1009, (CWnd*)((byte*)form + 308));
    }

    internal static unsafe AFX_MSGMAP* GetGraphicsFormMessageMap(CGraphicsForm* form)
    {
        return GetGraphicsFormThisMessageMap();
    }

    internal static unsafe void GraphicsFormUpdate(CGraphicsForm* form)
    {
        // TCM_GETCURSEL (0x130B) asks the tab control whose handle is at offset 224 for its current
        // selection index. Only indices 0 to 4 map to a graphic type; -1 (no selection) becomes a
        // large value as uint and is skipped.
        var nIndex = SendMessageW((*(int*)((byte*)form + 224)), 0x130B, 0, 0);
        if ((uint)nIndex <= 4)
        {
            SetGraphicType((Controls.CGraphicCtrl*)((byte*)form + 308), (Controls.CGraphicCtrl.GraphicType)nIndex);
        }

        // 0x105 combines RDW_INVALIDATE, RDW_ERASE and RDW_UPDATENOW, so the graphic control's
        // window is erased and repainted before the call returns rather than at the next paint
        // message.
        RedrawWindow((*(int*)((byte*)form + 340)), 0, 0, 0x105);
    }

    /// <summary>
    /// Repaints the graphic control immediately without changing its graphic type.
    /// </summary>
    internal static unsafe void GraphicsFormRedraw(CGraphicsForm* form)
    {
        RedrawWindow((*(int*)((byte*)form + 340)), 0, 0, 0x105);
    }

    /// <summary>
    /// Maps the tab selection to a graphic type as GraphicsFormUpdate does, but without the
    /// repaint; *pResult is set to 0 for the notification sender.
    /// </summary>
    internal static unsafe void GraphicsFormOnTabChanged(CGraphicsForm* form, tagNMHDR* pNMHDR, int* pResult)
    {
        var nIndex = SendMessageW((*(int*)((byte*)form + 224)), 0x130B, 0, 0);
        if ((uint)nIndex <= 4)
        {
            SetGraphicType((Controls.CGraphicCtrl*)((byte*)form + 308), (Controls.CGraphicCtrl.GraphicType)nIndex);
        }

        (*pResult) = 0;
    }

    /// <summary>
    /// The accessibility handlers forward to the CWnd versions; FormViewAccLocation moves varChild
    /// from last to second position to match WndAccLocation's parameter order.
    /// </summary>
    internal static unsafe int FormViewAccHitTest(CFormView* view, int xLeft, int yTop, tagVARIANT* pvarChild)
    {
        return WndAccHitTest((CWnd*)view, xLeft, yTop, pvarChild);
    }

    internal static unsafe int FormViewAccLocation(CFormView* view, int* pxLeft, int* pyTop, int* pcxWidth, int* pcyHeight, tagVARIANT varChild)
    {
        return WndAccLocation((CWnd*)view, varChild, pxLeft, pyTop, pcxWidth, pcyHeight);
    }

    internal static unsafe int FormViewGetAccName(CFormView* view, tagVARIANT varChild, char** pszName)
    {
        return WndGetAccName((CWnd*)view, varChild, pszName);
    }

    internal static unsafe int FormViewGetAccChild(CFormView* view, tagVARIANT varChild, IDispatch** ppdispChild)
    {
        return WndGetAccChild((CWnd*)view, varChild, ppdispChild);
    }

    /// <summary>
    /// Writes the child count through the out pointer and returns 0, the COM success code, whatever
    /// count WndGetAccChildCount produced.
    /// </summary>
    internal static unsafe int FormViewGetAccChildCount(CFormView* view, int* pcountChildren)
    {
        *pcountChildren = WndGetAccChildCount((CWnd*)view);
        return 0;
    }

    /// <summary>
    /// Uses the CDialogEx runtime class; the data exchange that follows moves no data.
    /// </summary>
    internal static unsafe CRuntimeClass* GetHelpDlgRuntimeClass()
    {
        return GetDialogExClass();
    }

    internal static unsafe void HelpDlgDoDataExchange(CHelpDlg* dialog, CDataExchange* pDX)
    {
    }

    /// <summary>
    /// Tidies only the list embedded at offset 4 of the tooltip.
    /// </summary>
    internal static unsafe void DestroyPointsTooltip(Helper.CGraphicPointsTooltip* tooltip)
    {
        TidyList((std.List*)((byte*)tooltip + 4));
    }

    /// <summary>
    /// cdj reports whether the byte at offset 16 of the point description is nonzero.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool cdj(Helper.GraphicPointDescription* point)
    {
        return (*(byte*)((byte*)point + 16)) != 0;
    }

    /// <summary>
    /// cdm and cfw free the block whose pointer is stored in the first field and leave that field
    /// as it was.
    /// </summary>
    internal static unsafe void cdm(std.hz* storage)
    {
        delete((*(int*)storage));
    }

    /// <summary>
    /// Iterators are equal when their stored node pointers match; the owning list is not compared.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ListIteratorsEqual(std.hy* iterator, std.hy* _Right)
    {
        return (*(int*)iterator) == (*(int*)_Right);
    }

    /// <summary>
    /// Stores only the node pointer; the list argument is not kept.
    /// </summary>
    internal static unsafe std.hw* ConstructListIterator(std.hw* iterator, std.ia* _Pnode, std.ic* _Plist)
    {
        (*(int*)iterator) = (int)_Pnode;
        return iterator;
    }

    /// <summary>
    /// Legend layout used below: rectangle at offset 4 set by LegendSetRect, selected flag byte at
    /// 20, moving flag byte at 21, position offsets as ints at 24 and 28, and a LOGFONTW at 32.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool LegendIsSelected(Helper.CLegengOfGraph* legend)
    {
        return (*(byte*)((byte*)legend + 20)) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool LegendIsMoving(Helper.CLegengOfGraph* legend)
    {
        return (*(byte*)((byte*)legend + 21)) != 0;
    }

    /// <summary>
    /// Writes the bool into the single byte at offset 20, which LegendIsSelected reads back as
    /// nonzero.
    /// </summary>
    internal static unsafe void LegendSetSelected(Helper.CLegengOfGraph* legend, [MarshalAs(UnmanagedType.U1)] bool sel)
    {
        (*(bool*)((byte*)legend + 20)) = sel;
    }

    internal static unsafe void LegendSetMoving(Helper.CLegengOfGraph* legend, [MarshalAs(UnmanagedType.U1)] bool move)
    {
        (*(bool*)((byte*)legend + 21)) = move;
    }

    /// <summary>
    /// Returns a pointer into the legend rather than a copy, so writes through it change the
    /// legend's stored font.
    /// </summary>
    internal static unsafe tagLOGFONTW* LegendGetFont(Helper.CLegengOfGraph* legend)
    {
        return (tagLOGFONTW*)((byte*)legend + 32);
    }

    /// <summary>
    /// Shifts both stored offsets by the deltas, with no bounds applied; a dX of -5 on a stored 20
    /// gives 15.
    /// </summary>
    internal static unsafe void LegendMove(Helper.CLegengOfGraph* legend, int dX, int dY)
    {
        (*(int*)((byte*)legend + 24)) = (*(int*)((byte*)legend + 24)) + dX;
        (*(int*)((byte*)legend + 28)) = (*(int*)((byte*)legend + 28)) + dY;
    }

    internal static unsafe void LegendSetRect(Helper.CLegengOfGraph* legend, int left, int top, int right, int bottom)
    {
        SetRect((tagRECT*)((byte*)legend + 4), left, top, right, bottom);
    }

    /// <summary>
    /// The int at offset 4 packs three fields: style in the low byte, thickness in bits 8 to 15 and
    /// marker in bits 16 to 31. For 0x00030205, LineGetStyle gives 5, LineGetThickness gives 2 and
    /// LineGetMarker gives 3; the style getter keeps only bits 0 to 3.
    /// </summary>
    internal static unsafe uint LineGetStyle(Helper.CItemLineParam* line)
    {
        return (uint)((*(int*)((byte*)line + 4)) & 15);
    }

    internal static unsafe uint LineGetColor(Helper.CItemLineParam* line)
    {
        return (uint)(*(int*)((byte*)line + 8));
    }

    internal static unsafe uint LineGetThickness(Helper.CItemLineParam* line)
    {
        return (uint)(((*(int*)((byte*)line + 4)) >> 8) & 15);
    }

    internal static unsafe uint LineGetMarker(Helper.CItemLineParam* line)
    {
        // The 16-bit value at offset 6 is bits 16 to 31 of the int at offset 4 in little-endian
        // layout, which is where LineSetMarker puts the marker.
        return (*(ushort*)((byte*)line + 6));
    }

    /// <summary>
    /// Returns all packed bits at once; LineSetStyles writes them back in one store.
    /// </summary>
    internal static unsafe uint LineGetStyles(Helper.CItemLineParam* line)
    {
        return (uint)(*(int*)((byte*)line + 4));
    }

    /// <summary>
    /// The flag is the byte at offset 12, shared with LineGetFlag and LineSetFlag.
    /// </summary>
    internal static unsafe void LineClearFlag(Helper.CItemLineParam* line)
    {
        (*(sbyte*)((byte*)line + 12)) = 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool LineGetFlag(Helper.CItemLineParam* line)
    {
        return (*(byte*)((byte*)line + 12)) != 0;
    }

    /// <summary>
    /// Clears bits 0 to 7 and ORs in new_style without masking it, so new_style must stay below 256
    /// or it also sets thickness or marker bits; LineGetStyle reads back only bits 0 to 3.
    /// </summary>
    internal static unsafe void LineSetStyle(Helper.CItemLineParam* line, uint new_style)
    {
        (*(int*)((byte*)line + 4)) = ((*(int*)((byte*)line + 4)) & unchecked((int)0xFFFFFF00)) | (int)new_style;
    }

    internal static unsafe void LineSetColor(Helper.CItemLineParam* line, uint new_color)
    {
        (*(int*)((byte*)line + 8)) = (int)new_color;
    }

    /// <summary>
    /// Places the thickness in bits 8 to 15; the getter LineGetThickness reads back only the low 4
    /// of those bits, so 15 is the highest value that round-trips.
    /// </summary>
    internal static unsafe void LineSetThickness(Helper.CItemLineParam* line, uint new_thickness)
    {
        (*(int*)((byte*)line + 4)) = ((*(int*)((byte*)line + 4)) & unchecked((int)0xFFFF00FF)) | (int)(new_thickness << 8);
    }

    /// <summary>
    /// Shifts new_marker into bits 16 to 31 and keeps bits 0 to 15; marker bits above 15 are lost
    /// in the shift, so 0x12345 is stored and read back as 0x2345.
    /// </summary>
    internal static unsafe void LineSetMarker(Helper.CItemLineParam* line, uint new_marker)
    {
        (*(int*)((byte*)line + 4)) = (int)(new_marker << 16) | ((*(int*)((byte*)line + 4)) & 0xFFFF);
    }

    internal static unsafe void LineSetStyles(Helper.CItemLineParam* line, uint newStyles)
    {
        (*(int*)((byte*)line + 4)) = (int)newStyles;
    }

    internal static unsafe void LineSetFlag(Helper.CItemLineParam* line, [MarshalAs(UnmanagedType.U1)] bool flag)
    {
        (*(bool*)((byte*)line + 12)) = flag;
    }

    /// <summary>
    /// cfp and cfr read flag bytes at offsets 4 and 32, cfs clears the byte at 32, and cft reports
    /// whether the CString at offset 24 is non-empty.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool cfp(Helper.CStartParameters* parameters)
    {
        return (*(byte*)((byte*)parameters + 4)) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool cfr(Helper.CStartParameters* parameters)
    {
        return (*(byte*)((byte*)parameters + 32)) != 0;
    }

    internal static unsafe void cfs(Helper.CStartParameters* parameters)
    {
        (*(sbyte*)((byte*)parameters + 32)) = 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool cft(Helper.CStartParameters* parameters)
    {
        return !CStringIsEmpty((ATL.CSimpleString*)((byte*)parameters + 24));
    }

    /// <summary>
    /// Both fields are zeroed before NewTreeHead runs, so the tree holds defined empty values if
    /// that allocation throws; the returned head node is stored in the first field and the size at
    /// offset 4 stays 0.
    /// </summary>
    internal static unsafe std.il* ConstructTree(std.il* tree)
    {
        (*(int*)tree) = 0;
        (*(int*)((byte*)tree + 4)) = 0;
        (*(int*)tree) = (int)NewTreeHead((std.TreeVal*)tree, 0, null);
        return tree;
    }

    internal static unsafe void cfw(std.io* storage)
    {
        delete((*(int*)storage));
    }

    /// <summary>
    /// Uses the CDialogEx runtime class.
    /// </summary>
    internal static unsafe CRuntimeClass* GetLineStyleDialogRuntimeClass()
    {
        return GetDialogExClass();
    }

    /// <summary>
    /// Binds combos 1036 and 1037 at offsets 2268 and 2396, control 1035 at 152 and combo 1034 at
    /// 2140, and pairs each combo with an int selection index at 2528, 2532 and 2524; each combo is
    /// bound before its index is exchanged.
    /// </summary>
    internal static unsafe void LineStyleDialogDoDataExchange(CLineStyleSettingDialog* dialog, CDataExchange* pDX)
    {
        DDX_Control(pDX, 1035, (CWnd*)((byte*)dialog + 152));
        DDX_Control(pDX, 1036, (CWnd*)((byte*)dialog + 2268));
        DDX_Control(pDX, 1037, (CWnd*)((byte*)dialog + 2396));
        DDX_CBIndex(pDX, 1036, (int*)((byte*)dialog + 2528));
        DDX_CBIndex(pDX, 1037, (int*)((byte*)dialog + 2532));
        DDX_Control(pDX, 1034, (CWnd*)((byte*)dialog + 2140));
        DDX_CBIndex(pDX, 1034, (int*)((byte*)dialog + 2524));
    }

    internal static unsafe AFX_MSGMAP* GetLineStyleDialogMessageMap(CLineStyleSettingDialog* dialog)
    {
        return GetLineStyleDialogThisMessageMap();
    }

    /// <summary>
    /// UpdateData(1) first pulls control values into members, then the three combo windows, whose
    /// handles sit 32 bytes into each combo member, are repainted at once, and UpdateData(0) pushes
    /// the members back to the controls.
    /// </summary>
    internal static unsafe void LineStyleDialogOnColorChanged(CLineStyleSettingDialog* dialog)
    {
        UpdateData((CWnd*)dialog, 1);
        RedrawWindow((*(int*)((byte*)dialog + 2300)), 0, 0, 0x105);
        RedrawWindow((*(int*)((byte*)dialog + 2428)), 0, 0, 0x105);
        RedrawWindow((*(int*)((byte*)dialog + 2172)), 0, 0, 0x105);
        UpdateData((CWnd*)dialog, 0);
    }

    /// <summary>
    /// Copies the dialog's choices into the line parameter, then closes the dialog through
    /// DialogOnOK.
    /// </summary>
    internal static unsafe void LineStyleDialogOnOK(CLineStyleSettingDialog* dialog)
    {
        UpdateData((CWnd*)dialog, 1);
        var node = (std.NodePtr*)((byte*)dialog + 2536);
        var _Vec = EditLineParam((CNode*)(*(int*)node));
        LineSetColor(_Vec, (uint)(*(int*)((byte*)dialog + 2056)));
        // 0x147 is CB_GETCURSEL, sent to combo 1034's window. The thickness stored is the index
        // plus one: index 0 gives 1, index 2 gives 3.
        var _Val16 = SendMessageW((*(int*)((byte*)dialog + 2172)), 0x147, 0, 0);
        LineSetThickness(_Vec, (uint)(_Val16 + 1));
        // Style and marker are the raw selection indices of combos 1036 and 1037, stored without
        // adding one.
        var _Val1 = SendMessageW((*(int*)((byte*)dialog + 2300)), 0x147, 0, 0);
        LineSetStyle(_Vec, (uint)_Val1);
        var _Val3 = SendMessageW((*(int*)((byte*)dialog + 2428)), 0x147, 0, 0);
        LineSetMarker(_Vec, (uint)_Val3);
        // All edits are made before the node reference at offset 2536 is passed to ReleaseNodePtr
        // and before the dialog closes.
        ReleaseNodePtr(node);
        DialogOnOK((CDialog*)dialog);
    }

    /// <summary>
    /// Runtime creation in a 5164-byte block, with the same unwind-on-throw rule as CreateDocument.
    /// </summary>
    internal static unsafe CObject* CreateMainFrame()
    {
        CMainFrame* frame;
        var memory = (CMainFrame*)@new(5164);
        var constructed = false;
        try
        {
            if (memory != null)
            {
                frame = ConstructMainFrame(memory);
            }
            else
            {
                frame = null;
            }

            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&DeleteBlock), memory);
            }
        }
        return (CObject*)frame;
    }

    internal static unsafe CRuntimeClass* GetMainFrameRuntimeClass()
    {
        return GetFrameWndExClass();
    }

    internal static unsafe AFX_MSGMAP* GetMainFrameMessageMap(CMainFrame* frame)
    {
        return GetMainFrameThisMessageMap();
    }

    /// <summary>
    /// Turns any nonzero base result into exactly 1.
    /// </summary>
    internal static unsafe int MainFramePreCreateWindow(CMainFrame* frame, tagCREATESTRUCTW* cs)
    {
        return FrameWndExPreCreateWindow((CFrameWndEx*)frame, cs) != 0 ? 1 : 0;
    }

    /// <summary>
    /// Loads a bitmap resource of type 2 (RT_BITMAP) and reports its color count through pNumcol. A
    /// null hInst is replaced by the module AfxFindResourceHandle finds for the name; null is
    /// returned and pNumcol left unchanged when finding, loading or locking the resource fails.
    /// </summary>
    internal static unsafe HBITMAP__* LoadColorBitmap(char* lpszResourceName, HINSTANCE__* hInst, int* pNumcol)
    {
        if (hInst == null)
        {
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
                    // Offset 32 of BITMAPINFOHEADER is biClrUsed; a nonzero value is used as
                    // given, cut to 16 bits.
                    var lpBitsColor = (uint)(*(int*)((byte*)lpBitmap + 32));
                    if (lpBitsColor != 0)
                    {
                        numColors = (ushort)lpBitsColor;
                    }
                    else
                    {
                        // With biClrUsed zero, the count follows from biBitCount at offset 14: 1
                        // bit gives 2 colors, 4 gives 16, 8 gives 256, and any other depth, such
                        // as 24, gives 0.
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

                    // The locked header serves only for counting; the resource is released and the
                    // bitmap itself is loaded again by name through LoadBitmapW.
                    FreeResource(hGlobal);
                    return LoadBitmapW(hInst, lpszResourceName);
                }

            }

        }

        return null;
    }

    /// <summary>
    /// Draws entry index - 1 of the image list at offset 4628, so index is 1-based and is rejected
    /// only when it exceeds the image count. The 18-pixel image is centered: for a rect from left
    /// 10 to right 50, x is (40 - 18) / 2 + 10 = 21, and y comes the same way from top and bottom.
    /// The final 1 is ILD_TRANSPARENT.
    /// </summary>
    internal static unsafe int MainFrameDrawImage(CMainFrame* frame, HDC__* dc, CRect* rt, int index)
    {
        if (ImageList_GetImageCount((*(int*)((byte*)frame + 4628))) >= index)
        {
            var bottom = (*(int*)((byte*)rt + 12));
            var left = (*(int*)rt);
            ImageList_Draw((*(int*)((byte*)frame + 4628)), (index - 1), dc, ((((*(int*)((byte*)rt + 8)) - left) - 18) / 2 + left), (((bottom - (*(int*)((byte*)rt + 4))) - 18) / 2 + (*(int*)((byte*)rt + 4))), 1);
            return 1;
        }

        return 0;
    }

    internal static unsafe int MainFramePreTranslateMessage(CMainFrame* frame, tagMSG* pMsg)
    {
        return FrameWndExPreTranslateMessage((CFrameWndEx*)frame, pMsg);
    }

    /// <summary>
    /// After the base handler, a frame whose handle at offset 32 is set and whose size is positive
    /// increments the counter at offset 5160; only the first such call, when the counter was 0,
    /// starts a 500 ms timer with no callback, so WM_TIMER messages go to the frame window. Later
    /// sizes only count.
    /// </summary>
    internal static unsafe void MainFrameOnSize(CMainFrame* frame, uint nType, int cx, int cy)
    {
        FrameWndExOnSize((CFrameWndEx*)frame, nType, cx, cy);
        var hWnd = (uint)(*(int*)((byte*)frame + 32));
        if (hWnd != 0 && cx > 0 && cy > 0)
        {
            var count = (*(int*)((byte*)frame + 5160));
            (*(int*)((byte*)frame + 5160)) = count + 1;
            if (count == 0)
            {
                SetTimer(hWnd, 19770307, 500, 0);
            }

        }

    }

    /// <summary>
    /// chs, cht and chu return 1, chv does nothing, and chw and chx return 0; none reads its
    /// arguments.
    /// </summary>
    internal static unsafe int chs(CFrameWndEx* frame, CDockablePane* pane)
    {
        return 1;
    }

    internal static unsafe int cht(CFrameWndEx* frame, CPaneFrameWnd* paneFrame)
    {
        return 1;
    }

    internal static unsafe int chu(CFrameWndEx* frame, CMFCPopupMenu* menu, CPane* pane)
    {
        return 1;
    }

    internal static unsafe void chv(CFrameWndEx* frame, CDC* dc, CMFCPopupMenu* menu, CRect* rect)
    {
    }

    internal static unsafe int chw(CFrameWndEx* frame, CMFCToolBarButton* button, ATL.CString* text)
    {
        return 0;
    }

    internal static unsafe int chx(CFrameWndEx* frame, CMFCToolBarButton* button, tagTOOLINFOW* toolInfo)
    {
        return 0;
    }

    /// <summary>
    /// The frame implementation object sits at offset 292 of the frame; it adds the default buttons
    /// to the pane and the handler reports 1.
    /// </summary>
    internal static unsafe int MainFrameOnShowCustomizePane(CFrameWndEx* frame, CMFCPopupMenu* pMenuPane, uint uiToolbarID)
    {
        FrameImplAddDefaultButtonsToCustomizePane((CFrameImpl*)((byte*)frame + 292), pMenuPane, uiToolbarID);
        return 1;
    }

    /// <summary>
    /// Returns the int at offset 200 of the frame as unsigned.
    /// </summary>
    internal static unsafe uint chz(CFrameWnd* frame)
    {
        return (uint)(*(int*)((byte*)frame + 200));
    }

    /// <summary>
    /// Frees the two buffers of a _bstr_t data block: the BSTR at offset 0 with SysFreeString and
    /// the char buffer at offset 4 with DeleteArray. Each is zeroed after freeing and skipped when
    /// already zero, so a second call frees nothing.
    /// </summary>
    internal static unsafe void FreeBstrData(_bstr_t.Data_t* data)
    {
        uint buffer;
        var str = (uint)(*(int*)data);
        if (str != 0)
        {
            SysFreeString(str);
            (*(int*)data) = 0;
        }

        buffer = (uint)(*(int*)((byte*)data + 4));
        if (buffer != 0)
        {
            DeleteArray(buffer);
            (*(int*)((byte*)data + 4)) = 0;
        }

    }

    /// <summary>
    /// Atomically decrements the reference count at offset 8; only the caller that brings it to 0
    /// frees both buffers and the block itself. The new count is returned, so 0 means the block is
    /// gone.
    /// </summary>
    internal static unsafe uint ReleaseBstrData(_bstr_t.Data_t* data)
    {
        var count = (uint)InterlockedDecrement((int*)((byte*)data + 8));
        if (count == 0)
        {
            if (data != null)
            {
                FreeBstrData(data);
                delete(data);
            }

        }

        return count;
    }

    /// <summary>
    /// Drops one reference and clears the pointer held by the _bstr_t, so a later call on the same
    /// object does nothing.
    /// </summary>
    internal static unsafe void ReleaseBstr(_bstr_t* bstr)
    {
        var data = (uint)(*(int*)bstr);
        if (data != 0)
        {
            ReleaseBstrData((_bstr_t.Data_t*)data);
            (*(int*)bstr) = 0;
        }

    }

    /// <summary>
    /// Builds a 12-byte data block: BSTR at offset 0, char buffer at 4 set to 0, reference count at
    /// 8 starting at 1. A null s yields a null BSTR without error; a non-null s whose copy fails
    /// raises -2147024882 (E_OUTOFMEMORY) through _com_issue_error.
    /// </summary>
    internal static unsafe _bstr_t* ConstructBstr(_bstr_t* bstr, char* s)
    {
        _bstr_t.Data_t* data;
        var memory = (_bstr_t.Data_t*)@new(12);
        var constructed = false;
        try
        {
            if (memory != null)
            {
                (*(int*)((byte*)memory + 4)) = 0;
                (*(int*)((byte*)memory + 8)) = 1;
                var str = SysAllocString(s);
                (*(int*)memory) = (int)str;
                if (str == null && s != null)
                {
                    _com_issue_error(-2147024882);
                }

                data = memory;
            }
            else
            {
                data = null;
            }

            // If _com_issue_error throws inside the try, constructed stays false and the finally
            // block deletes the half-built block before the exception leaves.
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(memory);
            }
        }
        (*(int*)bstr) = (int)data;
        // A null block from @new is stored as 0 in the _bstr_t and then reported as out of memory.
        if (data == null)
        {
            _com_issue_error(-2147024882);
        }

        return bstr;
    }

    /// <summary>
    /// Uses the CDialogEx runtime class, like the help and line-style dialogs.
    /// </summary>
    internal static unsafe CRuntimeClass* GetNodeDialogRuntimeClass()
    {
        return GetDialogExClass();
    }
}
