/*
 * Stand-in for ATL/COM under the program's managed half: CString (4 bytes, the address of its
 * characters in the arena; empty holds none), BSTRs and interlocked counts. Compiled into GFrc.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
    private static unsafe char* EmptyChars;

    /// <summary>CString assignment: a copy of the source's characters replaces the old ones.</summary>
    internal static unsafe ATL.CString* CStringAssign(ATL.CString* str, ATL.CString* source)
    {
        if (str != source)
            SetCString(str, (char*)*(int*)source);
        return str;
    }

    internal static unsafe void SetCString(ATL.CString* str, char* chars)
    {
        int old = *(int*)str;
        *(int*)str = chars == null || *chars == 0 ? 0 : (int)ArenaString(new string(chars));
        delete(old);
    }

    internal static unsafe string ManagedString(ATL.CString* str) => *(int*)str == 0 ? "" : new string((char*)*(int*)str);

    internal static unsafe char* CStringGetString(ATL.CSimpleString* str)
    {
        if (*(int*)str != 0)
            return (char*)*(int*)str;
        if (EmptyChars == null)
            EmptyChars = ArenaString("");
        return EmptyChars;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CStringIsEmpty(ATL.CSimpleString* str) => *(int*)str == 0;

    /// <summary>
    /// Counts characters up to the first null on each call, where ATL reads its stored length, so a
    /// CString holding an embedded null reports a shorter length here.
    /// </summary>
    internal static unsafe int CStringGetLength(ATL.CSimpleString* str) => *(int*)str == 0 ? 0 : new string((char*)*(int*)str).Length;

    /// <summary>CString copy construction.</summary>
    internal static unsafe ATL.CString* CStringCopy(ATL.CString* str, ATL.CString* source)
    {
        *(int*)str = 0;
        return CStringAssign(str, source);
    }

    internal static unsafe void CStringDestroy(ATL.CString* str)
    {
        delete(*(int*)str);
        *(int*)str = 0;
    }

    internal static unsafe void DeleteArray(uint p) => delete((int)p);

    internal static unsafe char* SysAllocString(char* s) => s == null ? null : ArenaString(new string(s));
    internal static unsafe void SysFreeString(char* s) => delete(s);
    internal static unsafe void SysFreeString(uint s) => delete((int)s);

    internal static unsafe int InterlockedIncrement(int* p) => System.Threading.Interlocked.Increment(ref *p);
    internal static unsafe int InterlockedDecrement(int* p) => System.Threading.Interlocked.Decrement(ref *p);
}

namespace ATL
{
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CString { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CSimpleString { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IDocument { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CComBSTR { }
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct _bstr_t
{
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct Data_t { }
}
