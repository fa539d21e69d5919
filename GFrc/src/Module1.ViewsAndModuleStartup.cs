/*
 * Holds the low-level helpers behind a set of MFC views, plus the startup and shutdown of a mixed
 * native and managed module. The container helpers construct points, write wide-string characters,
 * append to int and uint vectors and order int ranges, reading each object's fields at fixed byte
 * offsets. The view helpers create the nodes list and tables form on the native heap and bind
 * dialog controls. They route key, tab and list events to the table or text that the current
 * selection picks. The startup code keeps shared static flags and a domain count, and stores the
 * current failure message behind a GCHandle. It runs exit callbacks once per domain and, for the
 * last domain, the domain exit callback as well.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
	/// <summary>
	/// Writes *x into the first 8 bytes of target and *y into the next 8, as two doubles. A null
	/// target writes nothing and counts as done. The constructed flag is set only after both
	/// stores, so the finally block frees the block only when a store throws.
	/// </summary>
	internal static unsafe void ConstructPoint(std.PointAllocator* allocator, PointF* target, double* x, double* y)
	{
		PointF* block = target;
		bool constructed = false;
		try
		{
			if (target == null)
			{
				constructed = true;
				return;
			}
			double xValue = *x;
			double yValue = *y;
			*(double*)target = xValue;
			*(double*)((byte*)target + 8) = yValue;
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				@delete(block, target);
			}
		}
	}

	/// <summary>
	/// Creates a default tag value whose type selects the CopyPoints overload taking that tag, and
	/// returns whatever CopyPoints returns.
	/// </summary>
	internal static unsafe PointF* UninitializedCopyPoints(PointF* first, PointF* last, PointF* dest, std.PointAllocator* allocator)
	{
		std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
		return CopyPoints(first, last, dest, allocator, tag);
	}

	/// <summary>
	/// Writes ch into count consecutive characters starting at offset, without changing the stored
	/// length. The word at byte 20 is compared with 8: at 8 or more, the first word holds a pointer
	/// to the characters; below 8, the characters lie inline from the start of the object. Example:
	/// offset 2, count 3 fills positions 2, 3 and 4.
	/// </summary>
	internal static unsafe void AssignChars(std.wstring* text, uint offset, uint count, [MarshalAs(UnmanagedType.U2)] char ch)
	{
		if (count == 1)
		{
			char* ptr;
			if (8u <= *(uint*)((byte*)text + 20))
			{
				ptr = (char*)*(int*)text;
			}
			else
			{
				ptr = (char*)text;
			}
			ptr[offset] = ch;
		}
		else
		{
			char* ptr2;
			if (8u <= *(uint*)((byte*)text + 20))
			{
				ptr2 = (char*)*(int*)text;
			}
			else
			{
				ptr2 = (char*)text;
			}
			uint num = count;
			char* ptr3 = ptr2 + offset;
			// The guard is needed because the loop body runs before its test; without it a count
			// of 0 would write once and then wrap num around to its maximum.
			if (0 < count)
			{
				do
				{
					*ptr3 = ch;
					ptr3++;
					num -= 1;
				}
				while (num > 0);
			}
		}
	}

	internal static unsafe void DestroyStreamBase(std.kw* stream)
	{
	}

	internal static unsafe void DestroySentry(std.kh.sentry* sentry)
	{
		DestroySentryBase((std.kh._Sentry_base*)sentry);
	}

	/// <summary>
	/// Compares count UTF-16 code units pairwise and returns -1 or 1 from the first pair that
	/// differs, by unsigned code-unit value. It returns 0 when all pairs match or count is 0.
	/// Example: "ab" against "ac" with count 2 returns -1 at the second pair.
	/// </summary>
	internal static unsafe int CompareChars(char* first1, char* first2, uint count)
	{
		for (; count > 0u; count--, first1++, first2++)
		{
			if (*first1 != *first2)
			{
				return *first1 < *first2 ? -1 : 1;
			}
		}
		return 0;
	}

	/// <summary>
	/// Zeros the words at bytes 16 and 20 before TidyWString, so the string starts with a capacity
	/// word below 8, which AssignChars reads as inline storage. It then counts characters up to the
	/// first nul and assigns them. An empty source skips the scan and assigns 0 characters; "abc"
	/// scans to the nul at index 3 and assigns 3.
	/// </summary>
	internal static unsafe std.wstring* ConstructString(std.wstring* text, char* source)
	{
		*(int*)((byte*)text + 16) = 0;
		*(int*)((byte*)text + 20) = 0;
		TidyWString(text, false, 0u);
		uint length = 0u;
		if (*source != '\0')
		{
			char* end = source;
			do
			{
				end++;
			}
			while (*end != '\0');
			length = (uint)(end - source);
		}
		AssignWString(text, source, length);
		return text;
	}

	internal static unsafe void DestroyRuntimeError(std.runtime_error* error)
	{
		DestroyException((std.exception*)error);
	}

	/// <summary>
	/// Allocates 6492 bytes for the list and constructs it in place; a failed allocation yields
	/// null without running the constructor. If ConstructNodesList throws, constructed stays false,
	/// and the finally block hands the memory to the unwind helper with DeleteBlock so it is
	/// released while the exception continues.
	/// </summary>
	internal static unsafe CObject* CreateNodesList()
	{
		CNodesList* memory = (CNodesList*)@new(6492u);
		bool constructed = false;
		CNodesList* list;
		try
		{
			if (memory != null)
			{
				list = ConstructNodesList(memory);
			}
			else
			{
				list = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor(&DeleteBlock, memory);
			}
		}
		return (CObject*)list;
	}

	internal static unsafe CRuntimeClass* GetNodesListRuntimeClass()
	{
		return GetFormViewClass();
	}

	/// <summary>
	/// Each control ID must stay paired with the byte offset of its member; the pairs are not in ID
	/// order, so 1005 comes before 1004.
	/// </summary>
	internal static unsafe void NodesListDoDataExchange(CNodesList* list, CDataExchange* pDX)
	{
		DDX_Control(pDX, 1000, (CWnd*)((byte*)list + 208));
		DDX_Control(pDX, 1001, (CWnd*)((byte*)list + 2104));
		DDX_Control(pDX, 1003, (CWnd*)((byte*)list + 4000));
		DDX_Control(pDX, 1005, (CWnd*)((byte*)list + 4116));
		DDX_Control(pDX, 1004, (CWnd*)((byte*)list + 4232));
		DDX_Control(pDX, 1008, (CWnd*)((byte*)list + 4348));
		DDX_Control(pDX, 1002, (CWnd*)((byte*)list + 6244));
		DDX_Control(pDX, 1032, (CWnd*)((byte*)list + 6372));
	}

	internal static unsafe AFX_MSGMAP* GetNodesListMessageMap(CNodesList* list)
	{
		return GetNodesListThisMessageMap();
	}

	/// <summary>
	/// Key code 32 opens the selected entry for editing; every other key goes to the window's
	/// default processing, and the repeat count and flags are not examined.
	/// </summary>
	internal static unsafe void NodesListOnKeyDown(CNodesList* list, uint nChar, uint nRepCnt, uint nFlags)
	{
		if (nChar == 32u)
		{
			NodesListEditSelected(list);
		}
		else
		{
			WndDefault((CWnd*)list);
		}
	}

	/// <summary>
	/// The observer pointer addresses a part of the list 192 bytes from its start, so subtracting
	/// 192 recovers the list itself. Only double-click actions edit the selection; other actions
	/// are ignored.
	/// </summary>
	internal static unsafe void NodesListOnListAction(CNodesList* observer, IListCtrlExtObserver.ActionsType at)
	{
		if (at == IListCtrlExtObserver.ActionsType.DoubleClick)
		{
			NodesListEditSelected((CNodesList*)((byte*)observer - 192));
		}
	}

	internal static unsafe void NodesListRefresh(CNodesList* list)
	{
		FillNodesList(list);
	}

	/// <summary>
	/// Appends *value, reading the words at bytes 0, 4 and 8 as first, last and end. When value
	/// points into the vector's own storage, its index is saved before GrowIntVector, which may
	/// move the storage, and the source is rebuilt from the new first. Example: value at element 2
	/// of a full vector gives index 2, so after growth the copy reads new first + 2.
	/// </summary>
	internal static unsafe void PushBackInt(std.IntVector* vector, int* value)
	{
		int* last = (int*)*(int*)((byte*)vector + 4);
		bool inside = value < last && (int*)*(int*)vector <= value;
		long index = inside ? value - (int*)*(int*)vector : 0;
		if (last == (int*)*(int*)((byte*)vector + 8))
		{
			GrowIntVector(vector, 1u);
		}
		int* source = inside ? (int*)*(int*)vector + index : value;
		int* slot = (int*)*(int*)((byte*)vector + 4);
		bool constructed = false;
		try
		{
			if (slot != null)
			{
				*slot = *source;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				@delete(slot, slot);
			}
		}
		*(int*)((byte*)vector + 4) += 4;
	}

	internal static unsafe void DestroyIntVector(std.IntVector* vector)
	{
		TidyIntVector(vector);
	}

	/// <summary>
	/// Performs the same append as PushBackInt for uint elements, except that only the case where
	/// value lies inside the storage guards the store with the constructed flag; an outside value
	/// is copied directly.
	/// </summary>
	internal static unsafe void PushBackUInt(std.UIntVector* vector, uint* value)
	{
		uint* last = (uint*)*(int*)((byte*)vector + 4);
		bool inside = value < last && (uint*)*(int*)vector <= value;
		long index = inside ? value - (uint*)*(int*)vector : 0;
		if (last == (uint*)*(int*)((byte*)vector + 8))
		{
			GrowUIntVector(vector, 1u);
		}
		uint* slot;
		if (inside)
		{
			uint* source = (uint*)*(int*)vector + index;
			slot = (uint*)*(int*)((byte*)vector + 4);
			bool constructed = false;
			try
			{
				if (slot != null)
				{
					*slot = *source;
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					@delete(slot, slot);
				}
			}
		}
		else
		{
			slot = (uint*)*(int*)((byte*)vector + 4);
			if (slot != null)
			{
				*slot = *value;
			}
		}
		*(int*)((byte*)vector + 4) += 4;
	}

	/// <summary>
	/// Frees the storage only when the first word is non-null, after OrphanAll on the container
	/// base. It then zeros first, last and end, so a second call does nothing.
	/// </summary>
	internal static unsafe void TidyIntVector(std.IntVector* vector)
	{
		if (*(int*)vector != 0)
		{
			OrphanAll((std._Container_base0*)vector);
			@delete((void*)*(int*)vector);
			*(int*)vector = 0;
			*(int*)((byte*)vector + 4) = 0;
			*(int*)((byte*)vector + 8) = 0;
		}
	}

	/// <summary>
	/// Splits [first, last) around a pivot placed by MedianOfInts and writes the pivot run's bounds
	/// into result, with the start at byte 0 and the end at byte 4. pivotFirst and pivotLast bound
	/// the run; greaterFirst scans right from pivotLast and greaterLast scans left from pivotFirst.
	/// The comparisons use &lt; on the ints directly, and pred is only passed on.
	/// </summary>
	internal static unsafe std.IntPtrPair* PartitionInts(std.IntPtrPair* result, int* first, int* last, d.__l12.LessComparer pred)
	{
		// mid is the middle element; last - 1 is passed because MedianOfInts takes the final
		// element rather than the end.
		int* mid = first + (last - first) / 2;
		MedianOfInts(first, mid, last - 1, pred);
		int* pivotFirst = mid;
		int* pivotLast = mid + 1;
		while (first < pivotFirst)
		{
			int previous = pivotFirst[-1];
			int current = *pivotFirst;
			if (!(previous < current) || !(current < previous))
			{
				break;
			}
			pivotFirst--;
		}
		while (pivotLast < last)
		{
			int pivot = *pivotFirst;
			int value = *pivotLast;
			if (!(value < pivot) || !(pivot < value))
			{
				break;
			}
			pivotLast++;
		}
		int* greaterFirst = pivotLast;
		int* greaterLast = pivotFirst;
		// Each pass runs both scans until each stops, then one of three branches decides which
		// swap to make. The loop ends only when both scans have reached their bounds.
		while (true)
		{
			for (; greaterFirst < last; greaterFirst++)
			{
				int pivot = *pivotFirst;
				int value = *greaterFirst;
				if (pivot < value)
				{
					if (!(value < pivot))
					{
						break;
					}
					int* swapWith = pivotLast++;
					int moved = *swapWith;
					*swapWith = value;
					*greaterFirst = moved;
				}
			}
			for (; first < greaterLast; greaterLast--)
			{
				int value = greaterLast[-1];
				int pivot = *pivotFirst;
				if (value < pivot)
				{
					if (!(pivot < value))
					{
						break;
					}
					pivotFirst--;
					int moved = *pivotFirst;
					*pivotFirst = value;
					greaterLast[-1] = moved;
				}
			}
			// The left scan is exhausted here, so the stopped right element is rotated in at the
			// start of the pivot run, moving the run one place right.
			if (greaterLast == first)
			{
				if (greaterFirst == last)
				{
					break;
				}
				if (pivotLast != greaterFirst)
				{
					int moved = *pivotFirst;
					*pivotFirst = *pivotLast;
					*pivotLast = moved;
				}
				pivotLast++;
				int kept = *pivotFirst;
				*pivotFirst = *greaterFirst;
				*greaterFirst = kept;
				pivotFirst++;
				greaterFirst++;
			}
			else if (greaterFirst == last)
			{
				greaterLast--;
				pivotFirst--;
				if (greaterLast != pivotFirst)
				{
					int moved = *greaterLast;
					*greaterLast = *pivotFirst;
					*pivotFirst = moved;
				}
				pivotLast--;
				int kept = *pivotFirst;
				*pivotFirst = *pivotLast;
				*pivotLast = kept;
			}
			else
			{
				greaterLast--;
				int moved = *greaterFirst;
				*greaterFirst = *greaterLast;
				*greaterLast = moved;
				greaterFirst++;
			}
		}
		*(int*)result = (int)pivotFirst;
		*(int*)((byte*)result + 4) = (int)pivotLast;
		return result;
	}

	/// <summary>
	/// last is the final element, not one past it. A distance of up to 40 uses a single median of
	/// three. Beyond that, three spread-out triples are each ordered, then the median of their
	/// middles is placed at mid. Example: count 80 gives step 10, with triples at first, +10, +20;
	/// mid-10, mid, mid+10; and last-20, last-10, last.
	/// </summary>
	internal static unsafe void MedianOfInts(int* first, int* mid, int* last, d.__l12.LessComparer pred)
	{
		int count = (int)(last - first);
		if (40 < count)
		{
			int step = (count + 1) / 8;
			int* lowMid = first + step;
			MedianOfThree(first, lowMid, first + 2 * step, pred);
			MedianOfThree(mid - step, mid, mid + step, pred);
			int* highMid = last - step;
			MedianOfThree(last - 2 * step, highMid, last, pred);
			MedianOfThree(lowMid, mid, highMid, pred);
		}
		else
		{
			MedianOfThree(first, mid, last, pred);
		}
	}

	/// <summary>
	/// Sorts [first, last) by insertion using &lt; directly, so larger values end up first. A value
	/// not below *first moves to the front with one memmove of all earlier elements. Otherwise
	/// *first is greater than value, so the backward walk stops there at the latest and needs no
	/// bounds check. Example: 3 then 7 becomes 7, 3.
	/// </summary>
	internal static unsafe void InsertionSortInts(int* first, int* last, d.__l12.LessComparer pred, int* valueTag)
	{
		if (first == last)
		{
			return;
		}
		for (int* next = first + 1; next != last; next++)
		{
			int value = *next;
			if (!(value < *first))
			{
				uint byteCount = (uint)((next - first) * 4);
				memmove(first + 1, first, byteCount);
				*first = value;
			}
			else
			{
				int* hole = next;
				int* previous = next;
				while (true)
				{
					previous--;
					int prior = *previous;
					if (value < prior)
					{
						break;
					}
					*hole = prior;
					hole = previous;
				}
				*hole = value;
			}
		}
	}

	/// <summary>
	/// Reorders the three values so that *first &gt;= *mid &gt;= *last under direct int comparison.
	/// Example: 1, 5, 3 becomes 5, 1, 3 after the first swap, then 5, 3, 1 after the second, and
	/// the final check leaves first in place.
	/// </summary>
	internal static unsafe void MedianOfThree(int* first, int* mid, int* last, d.__l12.LessComparer pred)
	{
		int midValue = *mid;
		int firstValue = *first;
		if (!(midValue < firstValue))
		{
			*mid = firstValue;
			*first = midValue;
		}
		int lastValue = *last;
		if (!(lastValue < *mid))
		{
			int moved = lastValue;
			*last = *mid;
			*mid = moved;
			firstValue = *first;
			if (!(moved < firstValue))
			{
				*mid = firstValue;
				*first = moved;
			}
		}
	}

	/// <summary>
	/// Moves the hole down to a leaf, then places *value on the way back up. Each step takes the
	/// left child 2h+1 unless the right child 2h+2 is smaller, so the smaller child moves up. If
	/// the walk ends with child equal to bottom, only a left child exists at bottom - 1, and it
	/// fills the hole. The second loop then lifts value while its parent is not below it, never
	/// above top.
	/// </summary>
	internal static unsafe void AdjustHeap(int* first, int hole, int bottom, int* value, d.__l12.LessComparer pred)
	{
		int top = hole;
		int child = hole * 2 + 2;
		while (child < bottom)
		{
			if (!(first[child] < first[child - 1]))
			{
				child--;
			}
			first[hole] = first[child];
			hole = child;
			child = child * 2 + 2;
		}
		if (child == bottom)
		{
			first[hole] = first[bottom - 1];
			hole = bottom - 1;
		}
		int index = hole;
		int parent = (hole - 1) / 2;
		while (top < index)
		{
			int parentValue = first[parent];
			if (parentValue < *value)
			{
				break;
			}
			first[index] = parentValue;
			index = parent;
			parent = (parent - 1) / 2;
		}
		first[index] = *value;
	}

	/// <summary>
	/// A position holds an item index plus one, so position 1 means item 0. The window handle is
	/// read from byte 32 of the control, and the search result plus one becomes the new position; a
	/// result of -1 stores a null position. Example: position 1 returns 0 and, if item 3 is found
	/// next, stores position 4.
	/// </summary>
	internal static unsafe int GetNextSelectedItem(CListCtrl* listCtrl, __POSITION** pos)
	{
		uint index = (uint)((int)*pos - 1);
		HWND__* window = (HWND__*)*(int*)((byte*)listCtrl + 32);
		*pos = (__POSITION*)(SendMessageW(window, 4108u, index, 2) + 1);
		return (int)index;
	}

	/// <summary>
	/// Passes the string pointer held in the object's first word to SysFreeString.
	/// </summary>
	internal static unsafe void FreeBstr(ATL.CComBSTR* bstr)
	{
		SysFreeString((char*)*(int*)bstr);
	}

	internal static unsafe CRegistrator* ConstructRegistrator(CRegistrator* registrator)
	{
		return registrator;
	}

	internal static unsafe void DestroyRegistrator(CRegistrator* registrator)
	{
	}

	/// <summary>
	/// Registers DestroyRegistratorAtExit through _atexit_m, so it runs when the exit callbacks are
	/// invoked.
	/// </summary>
	internal static unsafe void RegisterExitCleanup()
	{
		_atexit_m(&DestroyRegistratorAtExit);
	}

	internal static unsafe void DDX_TextD(CDataExchange* pDX, int nIDC, double* value)
	{
		AfxTextFloatFormat(pDX, nIDC, value, *value, 15, 5);
	}

	/// <summary>
	/// Follows the same allocate-and-construct pattern as CreateNodesList with a 1260-byte block: a
	/// null allocation returns null, and a throwing constructor releases the block.
	/// </summary>
	internal static unsafe CObject* CreateTablesForm()
	{
		CTablesForm* memory = (CTablesForm*)@new(1260u);
		bool constructed = false;
		CTablesForm* form;
		try
		{
			if (memory != null)
			{
				form = ConstructTablesForm(memory);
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
				___CxxCallUnwindDelDtor(&DeleteBlock, memory);
			}
		}
		return (CObject*)form;
	}

	internal static unsafe CRuntimeClass* GetTablesFormRuntimeClass()
	{
		return GetFormViewClass();
	}

	internal static unsafe void DestroyTableCtrl(Controls.CTableCtrl* table)
	{
		DeleteTable(table, 0);
	}

	internal static unsafe void TablesFormDoDataExchange(CTablesForm* form, CDataExchange* pDX)
	{
		DDX_Control(pDX, 1006, (CWnd*)((byte*)form + 1128));
	}

	internal static unsafe AFX_MSGMAP* GetTablesFormMessageMap(CTablesForm* form)
	{
		return GetTablesFormThisMessageMap();
	}

	/// <summary>
	/// Destroys the three table controls laid out back to back from byte 192, each taking 312
	/// bytes; TablesFormUpdateCurrentTable and TablesFormOnTabChanged rely on the same layout.
	/// </summary>
	internal static unsafe void DestroyTableCtrls(CTablesForm* form)
	{
		Controls.CTableCtrl* table = (Controls.CTableCtrl*)((byte*)form + 192);
		for (uint remaining = 3u; remaining > 0u; remaining--)
		{
			DestroyTable(table);
			table = (Controls.CTableCtrl*)((byte*)table + 312);
		}
	}

	/// <summary>
	/// Asks the tab control, whose handle sits at byte 1160, for the selected index and updates the
	/// matching table. The unsigned comparison also rejects negative results, so -1 touches no
	/// table. Example: index 2 selects the table at 192 + 2 * 312 = 816.
	/// </summary>
	internal static unsafe void TablesFormUpdateCurrentTable(CTablesForm* form)
	{
		int selected = SendMessageW((HWND__*)*(int*)((byte*)form + 1160), 4875u, 0u, 0);
		if ((uint)selected <= 2u)
		{
			UpdateTable((Controls.CTableCtrl*)((byte*)form + selected * 312 + 192));
		}
	}

	/// <summary>
	/// Shows the table for the selected tab, hides the other two and moves focus to it. An index
	/// outside 0..2 leaves every table as it was, and *pResult is set to 0 in either case.
	/// </summary>
	internal static unsafe void TablesFormOnTabChanged(CTablesForm* form, tagNMHDR* pNMHDR, int* pResult)
	{
		int selected = SendMessageW((HWND__*)*(int*)((byte*)form + 1160), 4875u, 0u, 0);
		if ((uint)selected <= 2u)
		{
			CWnd* current = (CWnd*)((byte*)form + selected * 312 + 192);
			ShowWindow(current, 5);
			CWnd* table = (CWnd*)((byte*)form + 192);
			for (int index = 0; index < 3; index++)
			{
				if (index != selected)
				{
					ShowWindow(table, 0);
				}
				table = (CWnd*)((byte*)table + 312);
			}
			SetFocus(current);
		}
		*pResult = 0;
	}

	/// <summary>
	/// Sizing goes straight to default processing, as do the erase and min-max handlers below.
	/// </summary>
	internal static unsafe void TablesFormOnSizing(CTablesForm* form, uint fwSide, tagRECT* pRect)
	{
		WndDefault((CWnd*)form);
	}

	internal static unsafe int TablesFormOnEraseBackground(CTablesForm* form, CDC* pDC)
	{
		return WndDefault((CWnd*)form);
	}

	internal static unsafe void OnGetMinMaxInfoDefault(CWnd* window, tagMINMAXINFO* lpMMI)
	{
		WndDefault(window);
	}

	internal static unsafe CRuntimeClass* GetResultListingsRuntimeClass()
	{
		return GetViewClass();
	}

	/// <summary>
	/// Binds control 1006 at byte 184 and 1038 at byte 300. ResultListingsShowSelected reads the
	/// window handles at 216 and 332, which lie 32 bytes into each of these members.
	/// </summary>
	internal static unsafe void ResultListingsDoDataExchange(CViewResultListings* view, CDataExchange* pDX)
	{
		DDX_Control(pDX, 1006, (CWnd*)((byte*)view + 184));
		DDX_Control(pDX, 1038, (CWnd*)((byte*)view + 300));
	}

	internal static unsafe AFX_MSGMAP* GetResultListingsMessageMap(CViewResultListings* view)
	{
		return GetResultListingsThisMessageMap();
	}

	internal static unsafe void ResultListingsOnTabChanged(CViewResultListings* view, tagNMHDR* pNMHDR, int* pResult)
	{
		ResultListingsShowSelected(view);
		*pResult = 0;
	}

	/// <summary>
	/// Stores three strings at bytes 416, 420 and 424, one per tab; ResultListingsShowSelected
	/// picks among them by tab index 0, 1 and 2.
	/// </summary>
	internal static unsafe void ResultListingsSetTexts(CViewResultListings* view, ATL.CString* res, ATL.CString* lis, ATL.CString* plo)
	{
		CStringAssign((ATL.CString*)((byte*)view + 416), res);
		CStringAssign((ATL.CString*)((byte*)view + 420), lis);
		CStringAssign((ATL.CString*)((byte*)view + 424), plo);
	}

	/// <summary>
	/// Reads the selected tab, sends two messages to the edit control, then sends it the string
	/// stored for that tab. A tab index other than 0, 1 or 2 leaves text null, so only the first
	/// two messages are sent.
	/// </summary>
	internal static unsafe void ResultListingsShowSelected(CViewResultListings* view)
	{
		int selected = SendMessageW((HWND__*)*(int*)((byte*)view + 216), 4875u, 0u, 0);
		HWND__* edit = (HWND__*)*(int*)((byte*)view + 332);
		SendMessageW(edit, 177u, 0u, -1);
		SendMessageW(edit, 183u, 0u, 0);
		ATL.CSimpleString* text = null;
		switch (selected)
		{
			case 0:
				text = (ATL.CSimpleString*)((byte*)view + 416);
				break;
			case 1:
				text = (ATL.CSimpleString*)((byte*)view + 420);
				break;
			case 2:
				text = (ATL.CSimpleString*)((byte*)view + 424);
				break;
		}
		if (text != null)
		{
			SendMessageW(edit, 194u, 0u, (int)CStringGetString(text));
		}
	}

	/// <summary>
	/// uint.MaxValue counts as outside; any other value counts as outside unless it is 0 or 1.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsOutsideDllMain()
	{
		if (__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
	}

	/// <summary>
	/// Carries both the exception that stopped the load and the one raised while cleaning up after
	/// it.
	/// </summary>
	internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
	}

	internal static void AddUnloadHandler(EventHandler handler)
	{
		CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// Builds the managed Guid from the 16-byte native layout: a 4-byte field, two 2-byte fields
	/// and eight single bytes, read in the machine's byte order.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe Guid ToManagedGuid(_GUID* guid)
	{
		byte* bytes = (byte*)guid;
		return new Guid(*(uint*)bytes, *(ushort*)(bytes + 4), *(ushort*)(bytes + 6), bytes[8], bytes[9], bytes[10], bytes[11], bytes[12], bytes[13], bytes[14], bytes[15]);
	}

	/// <summary>
	/// Returns 0 for every cookie.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe int DefaultDomainCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// Startup is pending in two cases: this is the default domain and per-process setup has not
	/// run, or the module has native code that is not yet set up and native startup is still
	/// uninitialized.
	/// </summary>
	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsStartupPending()
	{
		return IsDefaultDomain() && !HasPerProcess || HasNativeCode() && !HasNative && __native_startup_state == __enative_startup_state.__uninitialized;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsModuleInitialized()
	{
		return ModuleInitialized;
	}

	internal static void ResetDomainInitialized()
	{
		DomainInitialized = 0;
	}

	internal static void ResetDomainUninitialized()
	{
		DomainUninitialized = 0;
	}

	internal static void ResetStartupFlag()
	{
		StartupFlag = false;
	}

	internal static void ResetNativeProgress()
	{
		NativeProgress = CrtImplementationDetails.Progress.State.NotStarted;
	}

	internal static void ResetProcessProgress()
	{
		ProcessProgress = CrtImplementationDetails.Progress.State.NotStarted;
	}

	internal static void ResetAppDomainProgress()
	{
		AppDomainProgress = CrtImplementationDetails.Progress.State.NotStarted;
	}

	internal static void ResetVtableProgress()
	{
		VtableProgress = CrtImplementationDetails.Progress.State.NotStarted;
	}

	/// <summary>
	/// The message is stored before the callback, so a failure inside the callback leaves this text
	/// as the stored load message.
	/// </summary>
	[SecurityCritical]
	internal static unsafe void InitializeDefaultDomain(CrtImplementationDetails.LanguageSupport* support)
	{
		SetLoadMessage((LoadMessageRoot*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InvokeDefaultDomainCallback();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void RegisterUnloadEvents(CrtImplementationDetails.LanguageSupport* support)
	{
		SetLoadMessage((LoadMessageRoot*)support, "The C++ module failed to load during registration for the unload events.\n");
		AddUnloadHandler(new EventHandler(OnDomainUnload));
	}

	[SecurityCritical]
	internal static void InvokeAppExitCallback()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs the exit callback, then clears the per-process flag. Only when the native runtime was
	/// started does it call _cexit and return native startup to uninitialized, so a later start
	/// repeats native setup. HasNative is cleared either way.
	/// </summary>
	[SecurityCritical]
	internal static unsafe int DomainExitCallback(void* cookie)
	{
		_exit_callback();
		HasPerProcess = false;
		if (NativeRuntimeStarted)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			NativeRuntimeStarted = false;
		}
		HasNative = false;
		return 0;
	}

	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	internal static void OnDomainUnload(object source, EventArgs arguments)
	{
		// The exchange on DomainUninitialized makes the cleanup run at most once per domain even
		// when unload is raised more than once.
		if (DomainInitialized != 0 && Interlocked.Exchange(ref DomainUninitialized, 1) == 0)
		{
			// Each first unload decrements the count; only the domain that brings it to 0 also
			// runs the domain exit callback after the app exit callback. Example: with two loaded
			// domains, the first unload leaves 1 and the second leaves 0.
			bool lastDomain = Interlocked.Decrement(ref DomainCount) == 0;
			InvokeAppExitCallback();
			if (lastDomain)
			{
				InvokeDomainExitCallback();
			}
		}
	}

	/// <summary>
	/// Undoes the count taken by InitializeLanguageSupport and runs the same exit callbacks as a
	/// normal unload. Any failure here is rethrown as a nested load exception holding the original
	/// one. A throw that is not an Exception passes null as the nested one.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static unsafe void CleanupAfterFailedLoad(CrtImplementationDetails.LanguageSupport* support, Exception innerException)
	{
		try
		{
			bool lastDomain = Interlocked.Decrement(ref DomainCount) == 0;
			InvokeAppExitCallback();
			if (lastDomain)
			{
				InvokeDomainExitCallback();
			}
		}
		catch (Exception nestedException)
		{
			ThrowNestedModuleLoadException(innerException, nestedException);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	[SecurityCritical]
	internal static unsafe CrtImplementationDetails.LanguageSupport* ConstructLanguageSupport(CrtImplementationDetails.LanguageSupport* support)
	{
		AllocateMessageHandle((LoadMessageRoot*)support);
		return support;
	}

	[SecurityCritical]
	internal static unsafe void DestroyLanguageSupport(CrtImplementationDetails.LanguageSupport* support)
	{
		FreeMessageHandle((LoadMessageRoot*)support);
	}

	/// <summary>
	/// Stores a general failure message, counts this domain, then runs InitializeModule. The
	/// increment sits in the finally of an empty constrained try, so it cannot be interrupted
	/// between the increment and setting counted. counted then decides whether the catch must undo
	/// it. Any failure throws a load exception carrying the last stored message, which later steps
	/// replace with their own text.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	internal static unsafe void InitializeLanguageSupport(CrtImplementationDetails.LanguageSupport* support)
	{
		bool counted = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetLoadMessage((LoadMessageRoot*)support, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref DomainCount);
				counted = true;
			}
			InitializeModule(support);
		}
		catch (Exception exception)
		{
			if (counted)
			{
				CleanupAfterFailedLoad(support, exception);
			}
			ThrowModuleLoadException(GetLoadMessage((LoadMessageRoot*)support), exception);
		}
		catch
		{
			if (counted)
			{
				CleanupAfterFailedLoad(support, null);
			}
			ThrowModuleLoadException(GetLoadMessage((LoadMessageRoot*)support), null);
		}
	}

	/// <summary>
	/// Allocates a GCHandle with no target and keeps its value in the holder's first 4-byte word.
	/// SetLoadMessage and GetLoadMessage rebuild the handle from that word, so this must run before
	/// them and FreeMessageHandle after them.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal static unsafe LoadMessageRoot* AllocateMessageHandle(LoadMessageRoot* holder)
	{
		*(int*)holder = (int)(IntPtr)GCHandle.Alloc(null);
		return holder;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeMessageHandle(LoadMessageRoot* holder)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
		handle.Free();
		*(int*)holder = 0;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe LoadMessageRoot* SetLoadMessage(LoadMessageRoot* holder, string t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
		handle.Target = t;
		return holder;
	}

	[SecuritySafeCritical]
	internal static unsafe string GetLoadMessage(LoadMessageRoot* holder)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
		return (string)handle.Target;
	}

	/// <summary>
	/// Returns the handle boxed as a ValueType so that a missing lock can be reported as null;
	/// HasLockObject relies on this.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe ValueType GetLockHandle()
	{
		if (LockHandle != null)
		{
			return GCHandle.FromIntPtr(new IntPtr(LockHandle));
		}
		return null;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void SetLockObject(object value)
	{
		LockHandle = null;
		SetLockHandle(value);
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasLockObject()
	{
		return GetLockHandle() != null;
	}

	/// <summary>
	/// On the first reference, the lock object is created and the count reset to 0, so the
	/// increment leaves it at 1. Each call must be matched by ReleaseLockReference.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void AddLockReference()
	{
		if (!HasLockObject())
		{
			SetLockObject(new object());
			LockReferenceCount = 0;
		}
		LockReferenceCount = LockReferenceCount + 1;
	}

	/// <summary>
	/// When the count falls to 0 the lock handle is freed, and the next AddLockReference creates a
	/// new object. Example: two adds then two releases free the handle on the second release.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ReleaseLockReference()
	{
		LockReferenceCount = LockReferenceCount - 1;
		if (LockReferenceCount == 0)
		{
			FreeLockHandle();
		}
	}
}
