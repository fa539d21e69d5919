/*
 * Stand-in for Win32 and MFC under the program's managed half. Windows are host records (an
 * HWND is a small number) holding what a user would see: text, selection, enabled, shown.
 * Objects carry their AfxClass at +0 (name, DoDataExchange, GetMessageMap, destructor), which
 * UpdateData and message dispatch use; CWnd keeps m_hWnd at +32, CDocument m_bModified at +72,
 * a view its document at +64. Each visible effect is printed on one line. Compiled into GFrc.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal partial class Module1
{
    internal const uint WM_SIZE = 0x5, WM_ERASEBKGND = 0x14, WM_NOTIFY = 0x4E, WM_HELPINFO = 0x53, WM_KEYDOWN = 0x100,
        WM_COMMAND = 0x111, WM_LBUTTONUP = 0x202, WM_SIZING = 0x214, WM_REFLECT_NOTIFY = 0xBC4E;
    internal const uint BN_CLICKED = 0, CBN_SELCHANGE = 1, EN_CHANGE = 0x300, NM_DBLCLK = unchecked((uint)-3), TCN_SELCHANGE = unchecked((uint)-551);
    internal const int IDOK = 1, IDCANCEL = 2, IDHELP = 9, ID_APP_ABOUT = 0xE140;

    /// <summary>A window as the host keeps it.</summary>
    internal sealed unsafe class Wnd
    {
        internal int Handle, Id, Count, Sel = -1, SelStart, SelEnd;
        internal string Name, Kind = "edit", Text = "";
        internal bool Enabled = true, Visible = true;
        internal void* Object;
        internal Wnd Parent;
        internal int? ModalResult;
        internal readonly List<string> Rows = new List<string>();
        internal readonly Dictionary<int, Wnd> Children = new Dictionary<int, Wnd>();
    }

    internal static readonly Dictionary<int, Wnd> Windows = new Dictionary<int, Wnd>();
    private static int _nextHandle = 0x100;
    internal static TextReader Input = Console.In;
    internal static TextWriter Output = Console.Out;
    internal static unsafe void* AfxApp, AfxMainFrame, ActiveView;
    private static readonly Dictionary<long, List<long>> DocumentViews = new Dictionary<long, List<long>>();

    private static void Print(string line) => Output.WriteLine(line);

    internal static Wnd WndOf(int hWnd) => Windows.TryGetValue(hWnd, out var w) ? w : null;
    internal static unsafe Wnd WndOf(CWnd* wnd) => wnd == null ? null : WndOf(*(int*)((byte*)wnd + 32));

    private static Wnd NewWnd(string name, Wnd parent, int id, string kind = "edit", int count = 0)
    {
        var w = new Wnd { Handle = _nextHandle++, Name = name, Parent = parent, Id = id, Kind = kind, Count = count, Sel = kind == "tab" && count > 0 ? 0 : -1 };
        Windows[w.Handle] = w;
        if (parent != null)
            parent.Children[id] = w;
        return w;
    }

    /// <summary>A control of a window, made from the window's template or, not listed there, as an edit.</summary>
    private static Wnd Child(Wnd parent, int id) => parent.Children.TryGetValue(id, out var w) ? w : NewWnd(parent.Name + " " + id, parent, id);

    /// <summary>CWnd::Create: the object's window, with the controls its dialog template lists.</summary>
    internal static unsafe Wnd CreateHostWindow(CWnd* obj)
    {
        string name = ClassName(obj);
        var w = NewWnd(name, null, 0);
        w.Object = obj;
        *(int*)((byte*)obj + 32) = w.Handle;
        string template = DialogTemplates.FirstOrDefault(t => t.StartsWith(name + " "));
        if (template != null)
            foreach (var control in template.Substring(name.Length + 1).Split(','))
            {
                var parts = control.Trim().Split(' ');
                NewWnd(name + " " + parts[0], w, int.Parse(parts[0]), parts[1], parts.Length > 2 ? int.Parse(parts[2]) : 0);
            }
        return w;
    }

    internal static unsafe void DestroyHostWindow(CWnd* obj)
    {
        var w = WndOf(obj);
        if (w == null)
            return;
        foreach (var child in w.Children.Values)
            Windows.Remove(child.Handle);
        Windows.Remove(w.Handle);
        *(int*)((byte*)obj + 32) = 0;
    }

    private static void SetText(Wnd w, string text)
    {
        if (w.Text == text)
            return;
        w.Text = text;
        w.SelStart = w.SelEnd = text.Length;
        Print($"{w.Name} text \"{text}\"");
    }

    /// <summary>Combo, tab, list or check state; an index past a combo's or tab's items selects nothing, as Windows does.</summary>
    private static void SetSel(Wnd w, int index)
    {
        if (w.Count > 0 && (index < -1 || index >= w.Count))
            index = -1;
        if (w.Sel == index)
            return;
        w.Sel = index;
        Print(w.Kind == "check" ? $"{w.Name} {(index == 1 ? "checked" : "unchecked")}" : $"{w.Name} selection {index}");
    }

    // Win32
    internal static unsafe int SendMessageW(HWND__* hWnd, uint msg, uint wParam, int lParam) => SendMessageW((int)hWnd, msg, wParam, lParam);

    internal static unsafe int SendMessageW(int hWnd, uint msg, uint wParam, int lParam)
    {
        var w = WndOf(hWnd);
        if (w == null)
            return 0;
        switch (msg)
        {
            case 0x147: // CB_GETCURSEL
            case 0x130B: // TCM_GETCURSEL
                return w.Sel;
            case 4108: // LVM_GETNEXTITEM: the one selected row after wParam
                // Only the LVNI_SELECTED flag (2) is answered, from the one selected row: with Sel
                // 3 of 5 rows, wParam -1 gives 3 and wParam 3 gives -1. With other flags Windows
                // returns the next item by index, which this stub never does.
                return (lParam & 2) != 0 && w.Sel > (int)wParam && w.Sel < w.Rows.Count ? w.Sel : -1;
            case 4105: // LVM_DELETEALLITEMS
                w.Rows.Clear();
                w.Sel = -1;
                Print($"{w.Name} emptied");
                return 1;
            case 4173: // LVM_INSERTITEMW: LVITEMW iItem +4, pszText +20
            {
                int index = Math.Min(Math.Max(*(int*)(lParam + 4), 0), w.Rows.Count);
                string text = new string((char*)*(int*)(lParam + 20));
                w.Rows.Insert(index, text);
                Print($"{w.Name} row {index} \"{text}\"");
                return index;
            }
            case 177: // EM_SETSEL
                w.SelStart = Math.Min((int)wParam, w.Text.Length);
                w.SelEnd = lParam < 0 ? w.Text.Length : Math.Min(lParam, w.Text.Length);
                return 0;
            case 183: // EM_SCROLLCARET
                return 1;
            case 194: // EM_REPLACESEL
                SetText(w, w.Text.Substring(0, w.SelStart) + (lParam == 0 ? "" : new string((char*)lParam)) + w.Text.Substring(w.SelEnd));
                return 0;
            default: // as Windows, an unknown message answers 0
                return 0;
        }
    }

    internal static int RedrawWindow(int hWnd, int rect, int region, uint flags)
    {
        var w = WndOf(hWnd);
        if (w != null)
            Print($"{w.Name} redrawn");
        return w != null ? 1 : 0;
    }

    internal static uint SetTimer(uint hWnd, uint id, uint elapse, int timerProc)
    {
        // No WM_TIMER is ever sent here, where Windows would post one every elapse milliseconds.
        Print($"{WndOf((int)hWnd)?.Name} timer {id} every {elapse} ms");
        return id;
    }

    internal static unsafe int MessageBoxW(HWND__* hWnd, char* text, char* caption, uint type)
    {
        Print($"message box \"{new string(text)}\"");
        // Answers IDOK at once without reading input, where Windows waits and returns the button
        // the user pressed.
        return IDOK;
    }

    internal static unsafe int SetRect(tagRECT* rect, int left, int top, int right, int bottom)
    {
        int* r = (int*)rect;
        r[0] = left; r[1] = top; r[2] = right; r[3] = bottom;
        return 1;
    }

    // No resources are present in this build.
    internal static unsafe HINSTANCE__* AfxFindResourceHandle(char* name, int type) => null;
    internal static unsafe HRSRC__* FindResourceW(HINSTANCE__* module, ushort name, int type) => null;
    internal static unsafe HRSRC__* FindResourceW(HINSTANCE__* module, char* name, int type) => null;
    internal static unsafe void* LoadResource(HINSTANCE__* module, HRSRC__* resource) => null;
    internal static unsafe uint SizeofResource(HINSTANCE__* module, HRSRC__* resource) => 0;
    internal static unsafe void* LockResource(void* resource) => resource;
    internal static unsafe int FreeResource(void* resource) => 0;
    internal static unsafe HBITMAP__* LoadBitmapW(HINSTANCE__* module, char* name) => null;
    internal static int ImageList_GetImageCount(int imageList) => 0;
    internal static unsafe int ImageList_Draw(int imageList, int index, HDC__* dc, int x, int y, uint style) => 0;

    // MFC windows
    internal static unsafe int EnableWindow(CWnd* wnd, int enable)
    {
        var w = WndOf(wnd);
        // Returns 1 whenever the state changes, where Win32 EnableWindow returns nonzero only if
        // the window was disabled before the call: disabling an enabled window gives 1 here and 0
        // in Win32.
        if (w == null || w.Enabled == (enable != 0))
            return 0;
        w.Enabled = enable != 0;
        Print($"{w.Name} {(w.Enabled ? "enabled" : "disabled")}");
        return 1;
    }

    internal static unsafe int ShowWindow(CWnd* wnd, int show)
    {
        var w = WndOf(wnd);
        // Any nonzero show code counts as shown, and 1 means the state changed. Win32 ShowWindow
        // acts on the SW_ code and returns nonzero when the window was visible before the call.
        if (w == null || w.Visible == (show != 0))
            return 0;
        w.Visible = show != 0;
        Print($"{w.Name} {(w.Visible ? "shown" : "hidden")}");
        return 1;
    }

    internal static unsafe void SetFocus(CWnd* wnd)
    {
        var w = WndOf(wnd);
        if (w != null)
            Print($"{w.Name} focused");
    }

    /// <summary>
    /// Gives 0 without running any default window procedure, which MFC's CWnd::Default calls for
    /// the current message.
    /// </summary>
    internal static unsafe int WndDefault(CWnd* wnd) => 0;
    internal static unsafe int WndOnHelpInfo(CWnd* wnd, tagHELPINFO* help) => 1;
    internal static unsafe void DDEHtmlHelp(CWnd* wnd, uint topic) => Print($"help topic {topic}");

    // Runtime classes of the base classes.
    private static readonly Dictionary<string, IntPtr> RuntimeClasses = new Dictionary<string, IntPtr>();

    private static unsafe CRuntimeClass* RuntimeClass(string name)
    {
        if (!RuntimeClasses.TryGetValue(name, out var p))
        {
            p = (IntPtr)@new(24);
            *(int*)p = (int)ArenaString(name);
            RuntimeClasses[name] = p;
        }
        return (CRuntimeClass*)p;
    }

    internal static unsafe CRuntimeClass* GetFormViewClass() => RuntimeClass("CFormView");
    internal static unsafe CRuntimeClass* GetDialogExClass() => RuntimeClass("CDialogEx");
    internal static unsafe CRuntimeClass* GetViewClass() => RuntimeClass("CView");
    internal static unsafe CRuntimeClass* GetWinAppExClass() => RuntimeClass("CWinAppEx");
    internal static unsafe CRuntimeClass* GetDocumentClass() => RuntimeClass("CDocument");
    internal static unsafe CRuntimeClass* GetFrameWndExClass() => RuntimeClass("CFrameWndEx");

    // Base-class members the program's classes call.
    internal static unsafe void DestroyDialogEx(CDialogEx* dialog) => DestroyHostWindow((CWnd*)dialog);
    internal static unsafe void ButtonOnLButtonUp(CMFCButton* button, uint flags, CPoint point) { }
    internal static unsafe void DestroyCommandLineInfo(CCommandLineInfo* info) { }
    private const int E_NOTIMPL = unchecked((int)0x80004001);
    /// <summary>
    /// These accessibility members answer E_NOTIMPL and no children, where MFC's CWnd answers
    /// through the window's standard accessible object.
    /// </summary>
    internal static unsafe int WndAccHitTest(CWnd* wnd, int x, int y, tagVARIANT* child) => E_NOTIMPL;
    internal static unsafe int WndAccLocation(CWnd* wnd, tagVARIANT child, int* x, int* y, int* cx, int* cy) => E_NOTIMPL;
    internal static unsafe int WndGetAccName(CWnd* wnd, tagVARIANT child, char** name) => E_NOTIMPL;
    internal static unsafe int WndGetAccChild(CWnd* wnd, tagVARIANT child, IDispatch** dispatch) => E_NOTIMPL;
    internal static unsafe int WndGetAccChildCount(CWnd* wnd) => 0;
    internal static unsafe int FrameWndExPreCreateWindow(CFrameWndEx* frame, tagCREATESTRUCTW* cs) => 1;
    internal static unsafe int FrameWndExPreTranslateMessage(CFrameWndEx* frame, tagMSG* msg) => 0;
    internal static unsafe void FrameWndExOnSize(CFrameWndEx* frame, uint type, int cx, int cy) { }
    internal static unsafe void FrameImplAddDefaultButtonsToCustomizePane(CFrameImpl* impl, CMFCPopupMenu* menu, uint toolbarId) { }

    // Documents and views.
    internal static unsafe void AddView(CDocument* doc, CView* view)
    {
        *(int*)((byte*)view + 64) = (int)doc;
        if (!DocumentViews.TryGetValue((long)doc, out var views))
            DocumentViews[(long)doc] = views = new List<long>();
        views.Add((long)view);
    }

    /// <summary>UpdateAllViews: each other view's OnUpdate, which redraws it.</summary>
    internal static unsafe void UpdateAllViews(CDocument* doc, int sender, int hint, int hintObject)
    {
        // The hint arguments are ignored and no view's OnUpdate runs, where MFC calls each view's
        // OnUpdate with them. RedrawWindow here ignores the flags it is given.
        if (DocumentViews.TryGetValue((long)doc, out var views))
            foreach (var view in views.Where(v => v != sender))
                RedrawWindow(*(int*)(view + 32), 0, 0, 0x105);
    }

    /// <summary>CDocument::SaveModified at close: a modified document asks to be saved (the input has ended: not saved).</summary>
    internal static unsafe void SaveModified(CDocument* doc)
    {
        // The prompt always names Untitled, where MFC names the document by its title or path.
        if (*(int*)((byte*)doc + 72) != 0)
            Print("message box \"Save changes to Untitled?\"");
    }

    // Objects' classes.
    internal static readonly HashSet<long> Classes = new HashSet<long>();

    internal static unsafe AfxClass* ClassOf(void* obj) => obj != null && Classes.Contains(*(int*)obj) ? (AfxClass*)*(int*)obj : null;
    internal static unsafe string ClassName(void* obj) => ClassOf(obj) == null ? "window" : new string(ClassOf(obj)->Name);

    /// <summary>The object's destructor, if its class has one, then its block.</summary>
    internal static unsafe void DestroyObject(void* obj)
    {
        var cls = ClassOf(obj);
        if (cls != null && cls->Destroy != null)
            ((delegate*<void*, void>)cls->Destroy)(obj);
        delete(obj);
    }

    // Data exchange: +0 save and validate, +4 the window, +8 the last control.
    private sealed class ExchangeFailed : Exception { }

    /// <summary>UpdateData: the object's DoDataExchange; false when a value did not pass.</summary>
    internal static unsafe int UpdateData(CWnd* wnd, int save)
    {
        var cls = ClassOf(wnd);
        if (cls == null || cls->DoDataExchange == null)
            return 1;
        var dx = (int*)@new(16);
        dx[0] = save;
        dx[1] = (int)wnd;
        try
        {
            ((delegate*<void*, CDataExchange*, void>)cls->DoDataExchange)(wnd, (CDataExchange*)dx);
            return 1;
        }
        catch (ExchangeFailed)
        {
            return 0;
        }
        finally
        {
            delete(dx);
        }
    }

    private static unsafe bool Saving(CDataExchange* dx) => *(int*)dx != 0;

    private static unsafe Wnd Exchanged(CDataExchange* dx, int id)
    {
        *(int*)((byte*)dx + 8) = id;
        return Child(WndOf((CWnd*)*(int*)((byte*)dx + 4)), id);
    }

    /// <summary>MFC's failure: the message, the focus back on the control, and the exchange stops.</summary>
    private static unsafe void Fail(CDataExchange* dx, string message)
    {
        Print($"message box \"{message}\"");
        Print($"{Exchanged(dx, *(int*)((byte*)dx + 8)).Name} focused");
        throw new ExchangeFailed();
    }

    internal static unsafe void DDX_Control(CDataExchange* dx, int id, CWnd* wnd)
    {
        var w = Exchanged(dx, id);
        w.Object = wnd;
        *(int*)((byte*)wnd + 32) = w.Handle;
    }

    internal static unsafe void DDX_Text(CDataExchange* dx, int id, ATL.CString* value)
    {
        var w = Exchanged(dx, id);
        if (Saving(dx))
            fixed (char* text = w.Text)
                SetCString(value, text);
        else
            SetText(w, ManagedString(value));
    }

    internal static unsafe void DDX_TextI(CDataExchange* dx, int id, int* value)
    {
        var w = Exchanged(dx, id);
        if (!Saving(dx))
            SetText(w, (*value).ToString(CultureInfo.InvariantCulture));
        else if (!int.TryParse(w.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out *value))
            Fail(dx, "Enter an integer.");
    }

    internal static unsafe void AfxTextFloatFormat(CDataExchange* dx, int id, void* data, double value, int digits, int sizeType)
    {
        var w = Exchanged(dx, id);
        if (!Saving(dx))
            SetText(w, value.ToString("G" + digits, CultureInfo.InvariantCulture));
        else if (!double.TryParse(w.Text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out *(double*)data))
            Fail(dx, "Enter a number.");
    }

    internal static unsafe void DDX_CBIndex(CDataExchange* dx, int id, int* index)
    {
        var w = Exchanged(dx, id);
        if (Saving(dx))
            *index = w.Sel;
        else
            SetSel(w, *index);
    }

    internal static unsafe void DDX_Check(CDataExchange* dx, int id, int* value)
    {
        var w = Exchanged(dx, id);
        if (Saving(dx))
            *value = Math.Max(w.Sel, 0);
        else
            SetSel(w, *value);
    }

    internal static unsafe void DDV_MaxChars(CDataExchange* dx, ATL.CString* value, int count)
    {
        // When loading, MFC's DDV_MaxChars limits the edit control to count characters. This stub
        // checks only when saving, so longer input is caught only then.
        if (Saving(dx) && CStringGetLength((ATL.CSimpleString*)value) > count)
            Fail(dx, $"Enter no more than {count} characters.");
    }

    internal static unsafe void DDV_MinMaxUInt(CDataExchange* dx, uint value, uint min, uint max)
    {
        if (Saving(dx) && (value < min || value > max))
            Fail(dx, $"Enter an integer between {min} and {max}.");
    }

    // Dialogs.
    /// <summary>DoModal: the dialog's window, UpdateData(FALSE), then the user's lines until it ends.</summary>
    internal static unsafe int DoModal(CDialog* dlg)
    {
        // The dialog's own OnInitDialog never runs here, only the UpdateData(FALSE) that MFC's
        // base OnInitDialog would call. If the input ends first, the result is IDCANCEL, where
        // MFC's DoModal waits for the user.
        var w = CreateHostWindow((CWnd*)dlg);
        Print($"{w.Name} opened");
        Modal.Push(w);
        UpdateData((CWnd*)dlg, 0);
        RunMessageLoop(() => w.ModalResult.HasValue);
        Modal.Pop();
        int result = w.ModalResult ?? IDCANCEL;
        Print($"{w.Name} ended {(result == IDOK ? "IDOK" : result == IDCANCEL ? "IDCANCEL" : result.ToString())}");
        DestroyHostWindow((CWnd*)dlg);
        return result;
    }

    internal static unsafe void EndDialog(CDialog* dlg, int result)
    {
        var w = WndOf((CWnd*)dlg);
        if (w != null)
            w.ModalResult = result;
    }

    /// <summary>CDialog::OnOK: UpdateData(TRUE), then EndDialog(IDOK).</summary>
    internal static unsafe void DialogOnOK(CDialog* dlg)
    {
        if (UpdateData((CWnd*)dlg, 1) != 0)
            EndDialog(dlg, IDOK);
    }

    // Hosted Windows Forms controls.
    internal static unsafe System.Windows.Forms.Control GetSiteControl(Microsoft.VisualC.MFC.CWinFormsControlSite* site) =>
        (System.Windows.Forms.Control)GCHandle.FromIntPtr(new IntPtr(*(int*)site)).Target;

    /// <summary>CWinFormsControl::CreateManagedControl: the control behind a site at +108, its window at +32.</summary>
    internal static unsafe void CreateManagedControl(Microsoft.VisualC.MFC.CWinFormsControl* ctrl, System.Windows.Forms.Control control, CWnd* parent, int id)
    {
        var site = (int*)@new(8);
        // The site contains the control as a form would, so that it binds its data.
        new Form().Controls.Add(control);
        site[0] = (int)GCHandle.ToIntPtr(GCHandle.Alloc(control));
        *(int*)((byte*)ctrl + 108) = (int)site;
        var w = NewWnd(ClassName(parent) + " " + id, null, id, control.GetType().Name);
        w.Object = ctrl;
        *(int*)((byte*)ctrl + 32) = w.Handle;
    }

    internal static unsafe void DestroyManagedControl(Microsoft.VisualC.MFC.CWinFormsControl* ctrl)
    {
        var site = (int*)*(int*)((byte*)ctrl + 108);
        if (site == null)
            return;
        var handle = GCHandle.FromIntPtr(new IntPtr(site[0]));
        ((System.Windows.Forms.Control)handle.Target).Parent.Dispose();
        handle.Free();
        delete(site);
        Windows.Remove(*(int*)((byte*)ctrl + 32));
        *(int*)((byte*)ctrl + 108) = *(int*)((byte*)ctrl + 32) = 0;
    }

    // Message maps and their dispatch.
    private static unsafe AFX_MSGMAP_ENTRY* FindEntry(void* obj, uint message, uint code, uint id)
    {
        var cls = ClassOf(obj);
        if (cls == null || cls->GetMessageMap == null)
            return null;
        var map = ((delegate*<void*, AFX_MSGMAP*>)cls->GetMessageMap)(obj);
        for (int i = 0; i < map->Count; i++)
        {
            var e = map->Entries + i;
            // Only the object's own map is searched, taking the first match in order. MFC also
            // follows each map's base map, so handlers of CDialog, CView and the like are not
            // found here.
            if (e->nMessage == message && e->nCode == code && e->nID <= id && id <= e->nLastID)
                return e;
        }
        return null;
    }

    /// <summary>Calls the object's handler for the message; false when its map has none.</summary>
    internal static unsafe bool Dispatch(void* obj, uint message, uint code = 0, uint id = 0, int a = 0, int b = 0, int c = 0)
    {
        var e = FindEntry(obj, message, code, id);
        if (e == null)
            return false;
        var fn = e->pfn;
        switch (e->nSig)
        {
            case AfxSig.Cmd:
                ((delegate*<void*, void>)fn)(obj);
                break;
            case AfxSig.Notify:
                // The NMHDR gets only idFrom and code, at +4 and +8, and the handler's *pResult is
                // dropped. Windows fills hwndFrom and returns the result as the message's answer.
                var nm = (int*)@new(12);
                nm[1] = (int)id;
                nm[2] = (int)code;
                int result = 0;
                ((delegate*<void*, tagNMHDR*, int*, void>)fn)(obj, (tagNMHDR*)nm, &result);
                delete(nm);
                break;
            case AfxSig.Size:
                ((delegate*<void*, uint, int, int, void>)fn)(obj, (uint)a, b, c);
                break;
            case AfxSig.Key:
                ((delegate*<void*, uint, uint, uint, void>)fn)(obj, (uint)a, (uint)b, (uint)c);
                break;
            case AfxSig.Sizing:
                // A fresh rectangle, not the dragged window's, and any change the handler makes is
                // discarded. Windows passes the drag rectangle and uses the changed one.
                var rect = (tagRECT*)@new(16);
                ((delegate*<void*, uint, tagRECT*, void>)fn)(obj, (uint)a, rect);
                delete(rect);
                break;
            case AfxSig.Erase:
                ((delegate*<void*, CDC*, int>)fn)(obj, null);
                break;
            case AfxSig.Help:
                // Only cbSize is set, where Windows also fills the context type, ids and mouse
                // position.
                var help = (int*)@new(28);
                help[0] = 28;
                ((delegate*<void*, tagHELPINFO*, int>)fn)(obj, (tagHELPINFO*)help);
                delete(help);
                break;
            case AfxSig.Mouse:
                ((delegate*<void*, uint, CPoint, void>)fn)(obj, (uint)a, default);
                break;
        }
        return true;
    }

    /// <summary>A control tells its window: reflected to the control's own map first, then the window's; a dialog's OK and Cancel end it by default.</summary>
    private static unsafe void Notify(Wnd control, uint message, uint code)
    {
        // Only WM_NOTIFY is reflected here. MFC also reflects a control's WM_COMMAND notifications
        // to the control's own map before the owner's sees them.
        if (message == WM_NOTIFY && Dispatch(control.Object, WM_REFLECT_NOTIFY, code))
            return;
        var owner = control.Parent;
        if (Dispatch(owner.Object, message, code, (uint)control.Id) || message != WM_COMMAND || code != BN_CLICKED || !Modal.Contains(owner))
            return;
        // Since base maps are not searched, CDialog's OK and Cancel handling is supplied here for
        // modal dialogs. A class's own OnOK override runs only if its map lists IDOK, while in MFC
        // the virtual OnOK always runs.
        if (control.Id == IDOK)
            DialogOnOK((CDialog*)owner.Object);
        else if (control.Id == IDCANCEL)
            EndDialog((CDialog*)owner.Object, IDCANCEL);
    }

    private static readonly Stack<Wnd> Modal = new Stack<Wnd>();

    /// <summary>A menu command, routed as MFC does: frame, active view, its document, application.</summary>
    internal static unsafe void RouteCommand(uint id)
    {
        // The frame's own map is tried before the view's. MFC's frame tries the active view, and
        // through it the document, before its own handlers, then the application.
        void* doc = ActiveView == null ? null : (void*)*(int*)((byte*)ActiveView + 64);
        foreach (var target in new[] { (IntPtr)AfxMainFrame, (IntPtr)ActiveView, (IntPtr)doc, (IntPtr)AfxApp })
            if (target != IntPtr.Zero && Dispatch((void*)target, WM_COMMAND, 0, id))
                return;
        Print($"command {id} not handled");
    }

    /// <summary>
    /// The user's actions, one a line ('#' starts a comment), until the input ends or until is true:
    /// "&lt;window&gt; text|select|click|dblclick &lt;id&gt; [value]", "&lt;window&gt; key &lt;code&gt;",
    /// "&lt;window&gt; help", "&lt;window&gt; size &lt;cx&gt; &lt;cy&gt;", "command &lt;id&gt;".
    /// </summary>
    internal static void RunMessageLoop(Func<bool> until = null)
    {
        string line;
        while ((until == null || !until()) && (line = Input.ReadLine()) != null)
        {
            int hash = line.IndexOf('#');
            var words = (hash >= 0 ? line.Substring(0, hash) : line).Trim().Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0)
                Act(words);
        }
    }

    private static unsafe void Act(string[] words)
    {
        if (words[0] == "command")
        {
            RouteCommand(uint.Parse(words[1]));
            return;
        }
        var w = Windows.Values.Where(x => x.Parent == null && x.Name == words[0]).OrderBy(x => x.Handle).LastOrDefault();
        if (w == null || words.Length < 2)
        {
            Print($"no window {words[0]}");
            return;
        }
        if (DocumentViews.Values.Any(views => views.Contains((long)w.Object)))
            ActiveView = w.Object;
        int Arg(int i) => int.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words[1])
        {
            case "key":
                Dispatch(w.Object, WM_KEYDOWN, 0, 0, Arg(2), 1, 0);
                return;
            case "help":
                Dispatch(w.Object, WM_HELPINFO);
                return;
            case "size":
                Dispatch(w.Object, WM_SIZE, 0, 0, 0, Arg(2), Arg(3));
                return;
        }
        var control = Child(w, Arg(2));
        switch (words[1])
        {
            case "text":
                control.Text = words.Length > 3 ? words[3] : "";
                Notify(control, WM_COMMAND, EN_CHANGE);
                break;
            case "select" when control.Kind == "colour":
                // CMFCColorButton keeps its colour at +1904 and tells its window with BN_CLICKED.
                *(int*)((byte*)control.Object + 1904) = Arg(3);
                Notify(control, WM_COMMAND, BN_CLICKED);
                break;
            case "select":
                control.Sel = control.Count > 0 && (Arg(3) < 0 || Arg(3) >= control.Count) ? -1 : Arg(3);
                if (control.Kind == "combo")
                    Notify(control, WM_COMMAND, CBN_SELCHANGE);
                else if (control.Kind == "tab")
                    Notify(control, WM_NOTIFY, TCN_SELCHANGE);
                break;
            case "click":
                if (control.Kind == "check")
                    control.Sel = control.Sel == 1 ? 0 : 1;
                Notify(control, WM_COMMAND, BN_CLICKED);
                break;
            case "dblclick":
                Notify(control, WM_NOTIFY, NM_DBLCLK);
                break;
            default:
                Print($"no action {words[1]}");
                break;
        }
    }
}

/// <summary>An object's class as its vptr would give it: name, DoDataExchange, GetMessageMap, destructor.</summary>
internal unsafe struct AfxClass
{
    internal char* Name;
    internal void* DoDataExchange, GetMessageMap, Destroy;

    private static readonly System.Collections.Generic.Dictionary<string, IntPtr> ByName = new System.Collections.Generic.Dictionary<string, IntPtr>();

    /// <summary>The class of that name, made on first use.</summary>
    internal static AfxClass* Of<T>(string name, delegate*<T*, CDataExchange*, void> doDataExchange, delegate*<T*, AFX_MSGMAP*> getMessageMap, delegate*<T*, void> destroy = null) where T : unmanaged
    {
        if (ByName.TryGetValue(name, out var existing))
            return (AfxClass*)existing;
        var cls = (AfxClass*)Module1.@new((uint)sizeof(AfxClass));
        cls->Name = Module1.ArenaString(name);
        cls->DoDataExchange = doDataExchange;
        cls->GetMessageMap = getMessageMap;
        cls->Destroy = destroy;
        Module1.Classes.Add((long)cls);
        ByName[name] = (IntPtr)cls;
        return cls;
    }
}

internal enum AfxSig { Cmd, Notify, Size, Key, Sizing, Erase, Help, Mouse }

internal unsafe struct AFX_MSGMAP_ENTRY
{
    internal uint nMessage, nCode, nID, nLastID;
    internal AfxSig nSig;
    internal void* pfn;
}

internal unsafe struct AFX_MSGMAP
{
    internal int Count;
    internal AFX_MSGMAP_ENTRY* Entries;

    internal static AFX_MSGMAP* Make(params AFX_MSGMAP_ENTRY[] entries)
    {
        var map = (AFX_MSGMAP*)Module1.@new((uint)(sizeof(AFX_MSGMAP) + entries.Length * sizeof(AFX_MSGMAP_ENTRY)));
        map->Count = entries.Length;
        map->Entries = (AFX_MSGMAP_ENTRY*)(map + 1);
        for (int i = 0; i < entries.Length; i++)
            map->Entries[i] = entries[i];
        return map;
    }

    private static AFX_MSGMAP_ENTRY Entry(uint message, uint code, uint id, AfxSig sig, void* fn) =>
        new AFX_MSGMAP_ENTRY { nMessage = message, nCode = code, nID = id, nLastID = id, nSig = sig, pfn = fn };

    internal static AFX_MSGMAP_ENTRY OnCommand<T>(uint code, uint id, delegate*<T*, void> fn) where T : unmanaged => Entry(Module1.WM_COMMAND, code, id, AfxSig.Cmd, fn);
    internal static AFX_MSGMAP_ENTRY OnNotify<T>(uint code, uint id, delegate*<T*, tagNMHDR*, int*, void> fn) where T : unmanaged => Entry(Module1.WM_NOTIFY, code, id, AfxSig.Notify, fn);
    internal static AFX_MSGMAP_ENTRY OnNotifyReflect<T>(uint code, delegate*<T*, tagNMHDR*, int*, void> fn) where T : unmanaged => Entry(Module1.WM_REFLECT_NOTIFY, code, 0, AfxSig.Notify, fn);
    internal static AFX_MSGMAP_ENTRY OnSize<T>(delegate*<T*, uint, int, int, void> fn) where T : unmanaged => Entry(Module1.WM_SIZE, 0, 0, AfxSig.Size, fn);
    internal static AFX_MSGMAP_ENTRY OnKeyDown<T>(delegate*<T*, uint, uint, uint, void> fn) where T : unmanaged => Entry(Module1.WM_KEYDOWN, 0, 0, AfxSig.Key, fn);
    internal static AFX_MSGMAP_ENTRY OnSizing<T>(delegate*<T*, uint, tagRECT*, void> fn) where T : unmanaged => Entry(Module1.WM_SIZING, 0, 0, AfxSig.Sizing, fn);
    internal static AFX_MSGMAP_ENTRY OnEraseBkgnd<T>(delegate*<T*, CDC*, int> fn) where T : unmanaged => Entry(Module1.WM_ERASEBKGND, 0, 0, AfxSig.Erase, fn);
    internal static AFX_MSGMAP_ENTRY OnHelpInfo<T>(delegate*<T*, tagHELPINFO*, int> fn) where T : unmanaged => Entry(Module1.WM_HELPINFO, 0, 0, AfxSig.Help, fn);
    internal static AFX_MSGMAP_ENTRY OnLButtonUp<T>(delegate*<T*, uint, CPoint, void> fn) where T : unmanaged => Entry(Module1.WM_LBUTTONUP, 0, 0, AfxSig.Mouse, fn);
}

// MFC's classes, as far as the program's code points at them.
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CObject { }
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct CWnd { }
[StructLayout(LayoutKind.Sequential, Size = 184)] internal struct CDialog { }
[StructLayout(LayoutKind.Sequential, Size = 184)] internal struct CDialogEx { }
[StructLayout(LayoutKind.Sequential, Size = 184)] internal struct CFormView { }
[StructLayout(LayoutKind.Sequential, Size = 184)] internal struct CView { }
[StructLayout(LayoutKind.Sequential, Size = 216)]
internal struct CDocument
{
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CDocumentAdapter { }
}
[StructLayout(LayoutKind.Sequential, Size = 176)] internal struct CWinApp { }
[StructLayout(LayoutKind.Sequential, Size = 176)] internal struct CWinAppEx { }
[StructLayout(LayoutKind.Sequential, Size = 204)] internal struct CFrameWnd { }
[StructLayout(LayoutKind.Sequential, Size = 292)] internal struct CFrameWndEx { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CFrameImpl { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CDataExchange { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CRuntimeClass { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CDC { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CRect { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CPoint { }
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct CMFCButton { }
[StructLayout(LayoutKind.Sequential, Size = 52)] internal struct CMFCToolTipInfo { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CMFCToolBarButton { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CMFCPopupMenu { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CPane { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CDockablePane { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CPaneFrameWnd { }
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct CListCtrl { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CException { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CCommandLineInfo { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct __POSITION { }

// Win32's types.
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HWND__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HDC__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HBITMAP__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HINSTANCE__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HRSRC__ { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct tagNMHDR { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct tagRECT { }
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct tagMSG { }
[StructLayout(LayoutKind.Sequential, Size = 40)] internal struct tagMINMAXINFO { }
[StructLayout(LayoutKind.Sequential, Size = 92)] internal struct tagLOGFONTW { }
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct tagHELPINFO { }
[StructLayout(LayoutKind.Sequential, Size = 48)] internal struct tagCREATESTRUCTW { }
[StructLayout(LayoutKind.Sequential, Size = 48)] internal struct tagTOOLINFOW { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct tagVARIANT { }
[StructLayout(LayoutKind.Sequential, Size = 40)] internal struct tagBITMAPINFOHEADER { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct IDispatch { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _GUID { }

namespace Microsoft.VisualC.MFC
{
    /// <summary>CWinFormsControl of a GridListCtrl: m_hWnd +32, its control site +108.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 308)] internal struct CWinFormsControl { }
    /// <summary>A GCHandle of the hosted control at +0.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CWinFormsControlSite { }
}
