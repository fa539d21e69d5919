/*
 * Stand-in for the C++ standard library pieces under the program's managed half (32-bit MSVC
 * layouts): vectors (begin +0, end +4, capacity end +8) growing from the arena, wide strings
 * (8-char inline buffer or heap pointer +0, size +16, capacity +20), list and tree head nodes,
 * shared_ptr counts (object +0, count block +4; uses +4, weaks +8 in the block) and the wide
 * stream buffer's pointers. Compiled into GFrc.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>Makes room for at least count more elements; elements move bitwise.</summary>
    private static unsafe void GrowVector(void* vector, uint count, int elementSize)
    {
        int* v = (int*)vector;
        uint size = (uint)(v[1] - v[0]) / (uint)elementSize, capacity = (uint)(v[2] - v[0]) / (uint)elementSize;
        if (size + count <= capacity)
            return;
        if (size + count > int.MaxValue / (uint)elementSize)
            ThrowLengthError();
        uint newCapacity = Math.Max(size + count, capacity + capacity / 2);
        var buffer = (byte*)@new(newCapacity * (uint)elementSize);
        if (v[0] != 0)
            memmove(buffer, (void*)v[0], size * (uint)elementSize);
        delete(v[0]);
        v[0] = (int)buffer;
        v[1] = (int)(buffer + size * elementSize);
        v[2] = (int)(buffer + newCapacity * elementSize);
    }

    internal static unsafe void GrowStringVector(std.StringVector* vector, uint count) => GrowVector(vector, count, 4);
    internal static unsafe void GrowUIntVector(std.UIntVector* vector, uint count) => GrowVector(vector, count, 4);
    internal static unsafe void GrowIntVector(std.IntVector* vector, uint count) => GrowVector(vector, count, 4);
    internal static unsafe void GrowNodePtrVector(std.NodePtrVector* vector, uint count) => GrowVector(vector, count, 8);

    private static unsafe char* StringChars(std.wstring* text) => 8 <= *(uint*)((byte*)text + 20) ? (char*)*(int*)text : (char*)text;

    /// <summary>wstring tidy: frees a heap buffer (keeping newSize characters inline) and empties the capacity to 7.</summary>
    internal static unsafe void TidyWString(std.wstring* text, bool built, uint newSize)
    {
        if (built && 8 <= *(uint*)((byte*)text + 20))
        {
            char* heap = (char*)*(int*)text;
            if (newSize > 0)
                memmove(text, heap, newSize * 2);
            delete(heap);
        }
        *(int*)((byte*)text + 20) = 7;
        SetWStringSize(text, newSize);
    }

    /// <summary>wstring grow: room for newSize characters; false when the result is empty.</summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GrowWString(std.wstring* text, uint newSize, [MarshalAs(UnmanagedType.U1)] bool trim)
    {
        if (newSize > 0x7FFFFFFE)
            ThrowLengthError();
        uint capacity = *(uint*)((byte*)text + 20), size = *(uint*)((byte*)text + 16);
        if (capacity < newSize)
        {
            uint newCapacity = Math.Max(newSize | 7, capacity + capacity / 2);
            var heap = (char*)@new((newCapacity + 1) * 2);
            memmove(heap, StringChars(text), size * 2);
            if (8 <= capacity)
                delete(*(int*)text);
            *(int*)text = (int)heap;
            *(int*)((byte*)text + 20) = (int)newCapacity;
            SetWStringSize(text, size);
        }
        else if (trim && newSize < 8)
            TidyWString(text, true, Math.Min(newSize, size));
        else if (newSize == 0)
            SetWStringSize(text, 0);
        return newSize > 0;
    }

    /// <summary>wstring assign of count characters.</summary>
    internal static unsafe std.wstring* AssignWString(std.wstring* text, char* source, uint count)
    {
        if (GrowWString(text, count, false))
        {
            memmove(StringChars(text), source, count * 2);
            SetWStringSize(text, count);
        }
        return text;
    }

    internal static unsafe PointF* CopyPoints(PointF* first, PointF* last, PointF* dest, std.PointAllocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (; first != last; first++, dest++)
            ConstructPoint(allocator, dest, (double*)first, (double*)first + 1);
        return dest;
    }

    /// <summary>
    /// The body is empty, so nothing is released; the library's sentry destructor unlocks the
    /// stream buffer it guards.
    /// </summary>
    internal static unsafe void DestroySentryBase(std.kh._Sentry_base* sentry) { }
    /// <summary>
    /// The body is empty, so nothing is freed; the library's exception destructor releases the
    /// message text the exception owns.
    /// </summary>
    internal static unsafe void DestroyException(std.exception* e) { }
    /// <summary>
    /// A .NET InvalidOperationException is thrown where the C++ library throws std::length_error.
    /// Wide-string growth through GrowWString raises the same vector message, while the library's
    /// string reports that the string is too long.
    /// </summary>
    internal static void ThrowLengthError() => throw new InvalidOperationException("vector<T> too long");

    /// <summary>shared_ptr copy: one more use.</summary>
    internal static unsafe void CopyPtr(std.PtrBase* ptr, std.PtrBase* right)
    {
        *(int*)ptr = *(int*)right;
        *(int*)((byte*)ptr + 4) = *(int*)((byte*)right + 4);
        if (*(int*)((byte*)ptr + 4) != 0)
            InterlockedIncrement((int*)(*(int*)((byte*)ptr + 4) + 4));
    }

    /// <summary>shared_ptr release: at no uses the object goes, at no weaks the count block.</summary>
    internal static unsafe void ReleaseNodePtr(std.NodePtr* ptr)
    {
        int block = *(int*)((byte*)ptr + 4);
        void* obj = (void*)*(int*)ptr;
        *(int*)ptr = 0;
        *(int*)((byte*)ptr + 4) = 0;
        if (block == 0 || InterlockedDecrement((int*)(block + 4)) != 0)
            return;
        DestroyObject(obj);
        if (InterlockedDecrement((int*)(block + 8)) == 0)
            delete(block);
    }

    /// <summary>List head node, linked to itself.</summary>
    internal static unsafe int NewListHead(std.ListVal* list)
    {
        var head = (int*)AllocateListNodes(1, null);
        head[0] = head[1] = (int)head;
        return (int)head;
    }

    // Tree nodes: left +0, parent +4, right +8, colour +12, is-nil +13.
    internal static unsafe void* NewTreeHead(std.TreeVal* tree, int unused, void* value)
    {
        var head = (byte*)@new(16);
        *(int*)head = *(int*)(head + 4) = *(int*)(head + 8) = (int)head;
        head[12] = 1;
        head[13] = 1;
        return head;
    }

    private static unsafe void FreeTree(byte* node)
    {
        if (node[13] != 0)
            return;
        FreeTree((byte*)*(int*)node);
        FreeTree((byte*)*(int*)(node + 8));
        delete(node);
    }

    internal static unsafe void TidyTree(std.Tree* tree)
    {
        var head = (byte*)*(int*)tree;
        if (head == null)
            return;
        FreeTree((byte*)*(int*)(head + 4));
        delete(head);
        *(int*)tree = *(int*)((byte*)tree + 4) = 0;
    }

    internal static unsafe void TidyList(std.List* list)
    {
        int head = *(int*)list;
        if (head == 0)
            return;
        for (int node = *(int*)head; node != head;)
        {
            int next = *(int*)node;
            delete(node);
            node = next;
        }
        delete(head);
        *(int*)list = *(int*)((byte*)list + 4) = 0;
    }

    private static unsafe void FreeVector(int* v)
    {
        delete(v[0]);
        v[0] = v[1] = v[2] = 0;
    }

    internal static unsafe void FreeBleedAreas(std.BleedAreaVector* vector) => FreeVector((int*)vector);
    internal static unsafe void FreeVectorStorage(std.kd* vector) => FreeVector((int*)vector);

    // Iterator debugging is off: nothing to orphan or swap.
    internal static unsafe void OrphanAll(std._Container_base0* container) { }
    internal static unsafe void SwapAll(std._Container_base0* container, std._Container_base0* right) { }

    // Wide stream buffer: eback +4, gptr +8, egptr +12, pbase +16, pptr +20, epptr +24.
    internal static unsafe char* Eback(std.wstreambuf* buffer) => (char*)*(int*)((byte*)buffer + 4);
    internal static unsafe char* Gptr(std.wstreambuf* buffer) => (char*)*(int*)((byte*)buffer + 8);
    internal static unsafe char* Egptr(std.wstreambuf* buffer) => (char*)*(int*)((byte*)buffer + 12);
    internal static unsafe char* Pptr(std.wstreambuf* buffer) => (char*)*(int*)((byte*)buffer + 20);
    internal static unsafe char* Epptr(std.wstreambuf* buffer) => (char*)*(int*)((byte*)buffer + 24);
    internal static unsafe void Gbump(std.wstreambuf* buffer, int count) => *(int*)((byte*)buffer + 8) += count * 2;

    internal static unsafe void Setg(std.wstreambuf* buffer, char* first, char* next, int last)
    {
        *(int*)((byte*)buffer + 4) = (int)first;
        *(int*)((byte*)buffer + 8) = (int)next;
        *(int*)((byte*)buffer + 12) = last;
    }

    internal static unsafe void Setp(std.wstreambuf* buffer, char* first, char* last)
    {
        *(int*)((byte*)buffer + 16) = *(int*)((byte*)buffer + 20) = (int)first;
        *(int*)((byte*)buffer + 24) = (int)last;
    }
}

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Container_base0 { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Nonscalar_ptr_iterator_tag { }
    // vectors
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct NodePtrVector { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct GraphicVector { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct UIntVector { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct StringVector { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct BleedAreaVector { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct kd { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct IntVector { }
    // shared_ptr
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NodePtr { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct PtrBase { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SharedPtr { }
    // wstring, exceptions
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct wstring { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct exception { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct runtime_error { }
    // lists, trees, their nodes, iterators and allocators
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct gf { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Tree { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct NodesRefCount { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct hi { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct hj { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct hk { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct hw { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct List { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct hy { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct hz { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct ia { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ic { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct il { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct io { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TreeVal { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct jb { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ListVal { }
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct ListNode { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct je { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct jg { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct jh { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ji { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct jl { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct jo { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct jt { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct PointAllocator { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IntPtrPair { }
    // wide streams
    [StructLayout(LayoutKind.Sequential, Size = 64)] internal struct wstringbuf { }
    [StructLayout(LayoutKind.Sequential, Size = 56)] internal struct wstreambuf { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct kw { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct kh
    {
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Sentry_base { }
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct sentry { }
    }
}
