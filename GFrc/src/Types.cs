using System.Runtime.InteropServices;

// The program's classes, as their layouts are fixed by the code (32-bit); members are read at
// offsets. Each object carries its class at +0.

/// <summary>The application: CWinAppEx flags at +172.</summary>
[StructLayout(LayoutKind.Sequential, Size = 256)] internal struct CGFrcApp { }

/// <summary>CDocument, then the resource id +216, its CNodes* +220, SaveAndCopyFlags +228.</summary>
[StructLayout(LayoutKind.Sequential, Size = 236)] internal struct CGFrcDoc { }

/// <summary>Frame impl +292, image list +4628, resize count +5160.</summary>
[StructLayout(LayoutKind.Sequential, Size = 5164)] internal struct CMainFrame { }

/// <summary>Tab 1006 +192, Controls.CGraphicCtrl 1009 +308.</summary>
[StructLayout(LayoutKind.Sequential, Size = 1876)] internal struct CGraphicsForm { }

/// <summary>IListCtrlExtObserver +192, node list 1000 +208 (its observer +84 in it).</summary>
[StructLayout(LayoutKind.Sequential, Size = 6492)] internal struct CNodesList { }

/// <summary>Three Controls.CTableCtrl +192, +504, +816; tab 1006 +1128.</summary>
[StructLayout(LayoutKind.Sequential, Size = 1260)] internal struct CTablesForm { }

/// <summary>Tab 1006 +184, edit 1038 +300, texts (results, listing, plot) +416, +420, +424.</summary>
[StructLayout(LayoutKind.Sequential, Size = 428)] internal struct CViewResultListings { }

/// <summary>Controls from +148, the node's fields from +3268 in CNode's order, listener +5648.</summary>
[StructLayout(LayoutKind.Sequential, Size = 5652)] internal struct CNodeParametersDialog { }

/// <summary>Colour button 1035 +152 (colour +2056), combos +2140, +2268, +2396 with indexes +2524..+2532, shared_ptr&lt;CNode&gt; +2536.</summary>
[StructLayout(LayoutKind.Sequential, Size = 2544)] internal struct CLineStyleSettingDialog { }

/// <summary>Link 1031 +184, text 1046 +2104 with its CString +2220.</summary>
[StructLayout(LayoutKind.Sequential, Size = 2224)] internal struct CAboutDlg { }

[StructLayout(LayoutKind.Sequential, Size = 184)] internal struct CHelpDlg { }
[StructLayout(LayoutKind.Sequential, Size = 1920)] internal struct CLinkCtrlEx { }

/// <summary>Name CString +4, doubles and ints to +132, five GraphicDescription +232, Helper.CItemLineParam +292.</summary>
[StructLayout(LayoutKind.Sequential, Size = 308)] internal struct CNode { }

/// <summary>Three CStrings +0, +4, +8; vector of shared_ptr&lt;CNode&gt; +12; a double +24.</summary>
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct CNodes { }

[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct GraphicDescription { }
[StructLayout(LayoutKind.Sequential, Size = 64)] internal struct JetThrustResult { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct JetImpactResult { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct PointF { }

internal enum SaveAndCopyFlags { None, Save, Copy, SaveAndCopy }

[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct INodeParametersFormListener { }

/// <summary>An interface: +0 holds the address of its one function, OnListAction.</summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct IListCtrlExtObserver
{
    internal enum ActionsType { DoubleClick }
}

[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CRegistrator { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CommandLineKeysValues { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CMyCommandLineInfo { }

/// <summary>gcroot of a table's delegate proxy.</summary>
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct DelegateProxyRoot { }

namespace d
{
    internal struct __l12
    {
        /// <summary>The integer sort's comparer: plain less-than.</summary>
        internal struct LessComparer { }
    }
}

namespace Helper
{
    /// <summary>Style word +4 (style bits 0-3, thickness 8-11, marker 16-31), colour +8, flag +12.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CItemLineParam { }
    [StructLayout(LayoutKind.Sequential, Size = 124)] internal struct CLegengOfGraph { }
    [StructLayout(LayoutKind.Sequential, Size = 36)] internal struct CStartParameters { }
    [StructLayout(LayoutKind.Sequential, Size = 20)] internal struct GraphicPointDescription { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CGraphicPointsTooltip { }
}

namespace Controls
{
    /// <summary>The MFC host of a DataLib.GridListCtrl: Microsoft.VisualC.MFC.CWinFormsControl, then the gcroot of its delegate proxy +308.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 312)]
    internal unsafe struct CTableCtrl
    {
        internal sealed class delegate_proxy_type
        {
            internal readonly CTableCtrl* Table;

            internal delegate_proxy_type(CTableCtrl* table)
            {
                Table = table;
            }
        }
    }

    /// <summary>The graph: m_hWnd +32, its GraphicType +84.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 88)]
    internal struct CGraphicCtrl
    {
        internal enum GraphicType { Graph1, Graph2, Graph3, Graph4, Graph5 }
    }
}
