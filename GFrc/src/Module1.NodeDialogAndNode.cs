/*
 * Edits, checks and converts node data. A parameters dialog binds controls and fields at fixed
 * offsets, enables or disables controls as combo and check choices change, and refills a computed
 * break area. Node helpers check field ranges, map stored codes to 0-based list indexes and back,
 * and reach fixed-offset sub-objects. Hand-written container and wide string-buffer helpers work
 * on raw begin/end/capacity words, and a binary-exponent power routine feeds the area formulas.
 * Every dialog handler first pulls control values into the fields with UpdateData(…, 1), so the
 * checks that follow see what the user typed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Each control ID is bound once as a control object and, where it holds a value, again to a
	/// field further down the object. The value fields form a block starting at offset 3268. Only
	/// two bindings carry validation. The name is limited to 8 characters, the same limit
	/// ValidateNode uses. The count at 3296 must be 0 to 50.
	/// </summary>
	internal static unsafe void NodeDialogDoDataExchange(CNodeParametersDialog* dialog, CDataExchange* pDX)
	{
		DDX_Control(pDX, 1010, (CWnd*)((nint)dialog + 148L));
		DDX_Control(pDX, 1011, (CWnd*)((nint)dialog + 264L));
		DDX_Control(pDX, 1012, (CWnd*)((nint)dialog + 408L));
		DDX_Control(pDX, 1013, (CWnd*)((nint)dialog + 552L));
		DDX_Control(pDX, 1014, (CWnd*)((nint)dialog + 696L));
		DDX_Control(pDX, 1015, (CWnd*)((nint)dialog + 1992L));
		DDX_Control(pDX, 1016, (CWnd*)((nint)dialog + 840L));
		DDX_Control(pDX, 1004, (CWnd*)((nint)dialog + 984L));
		DDX_Control(pDX, 1005, (CWnd*)((nint)dialog + 1128L));
		DDX_Control(pDX, 1047, (CWnd*)((nint)dialog + 1848L));
		DDX_Control(pDX, 1018, (CWnd*)((nint)dialog + 2108L));
		DDX_Control(pDX, 1017, (CWnd*)((nint)dialog + 1272L));
		DDX_Control(pDX, 1019, (CWnd*)((nint)dialog + 2224L));
		DDX_Control(pDX, 1006, (CWnd*)((nint)dialog + 1416L));
		DDX_Control(pDX, 1007, (CWnd*)((nint)dialog + 1560L));
		DDX_Control(pDX, 1022, (CWnd*)((nint)dialog + 2340L));
		DDX_Control(pDX, 1023, (CWnd*)((nint)dialog + 1704L));
		DDX_Control(pDX, 1020, (CWnd*)((nint)dialog + 2456L));
		DDX_Control(pDX, 1021, (CWnd*)((nint)dialog + 2572L));
		DDX_Control(pDX, 1024, (CWnd*)((nint)dialog + 2688L));
		ATL.CString* nameField = (ATL.CString*)((nint)dialog + 3268L);
		DDX_Text(pDX, 1010, nameField);
		DDV_MaxChars(pDX, nameField, 8);
		DDX_TextD(pDX, 1011, (double*)((nint)dialog + 3272L));
		DDX_TextD(pDX, 1012, (double*)((nint)dialog + 3280L));
		DDX_TextD(pDX, 1013, (double*)((nint)dialog + 3288L));
		int* countField = (int*)((nint)dialog + 3296L);
		DDX_TextI(pDX, 1014, countField);
		// The int is cast to uint, so a negative count becomes a huge value and fails the 0..50
		// range check.
		DDV_MinMaxUInt(pDX, (uint)(*countField), 0U, 50U);
		DDX_CBIndex(pDX, 1015, (int*)((nint)dialog + 3300L));
		DDX_TextD(pDX, 1016, (double*)((nint)dialog + 3304L));
		DDX_TextD(pDX, 1004, (double*)((nint)dialog + 3312L));
		DDX_TextD(pDX, 1005, (double*)((nint)dialog + 3320L));
		DDX_TextD(pDX, 1047, (double*)((nint)dialog + 3384L));
		DDX_CBIndex(pDX, 1018, (int*)((nint)dialog + 3328L));
		DDX_TextD(pDX, 1017, (double*)((nint)dialog + 3336L));
		DDX_CBIndex(pDX, 1019, (int*)((nint)dialog + 3344L));
		DDX_TextD(pDX, 1006, (double*)((nint)dialog + 3352L));
		DDX_TextD(pDX, 1007, (double*)((nint)dialog + 3360L));
		DDX_CBIndex(pDX, 1022, (int*)((nint)dialog + 3368L));
		DDX_TextD(pDX, 1023, (double*)((nint)dialog + 3376L));
		DDX_Control(pDX, 1025, (CWnd*)((nint)dialog + 3392L));
		DDX_Control(pDX, IDOK, (CWnd*)((nint)dialog + 3508L));
		DDX_Control(pDX, 1026, (CWnd*)((nint)dialog + 2804L));
		DDX_Control(pDX, 1027, (CWnd*)((nint)dialog + 2920L));
		DDX_Control(pDX, 1028, (CWnd*)((nint)dialog + 3036L));
		DDX_Control(pDX, 1029, (CWnd*)((nint)dialog + 3152L));
		// The check box 1033 gets both a value binding (3624, the auto-area flag) and a control
		// binding (3636), so it can be read and also enabled or disabled.
		DDX_Check(pDX, 1033, (int*)((nint)dialog + 3624L));
		DDX_Control(pDX, 1033, (CWnd*)((nint)dialog + 3636L));
		DDX_Control(pDX, 1045, (CWnd*)((nint)dialog + 3752L));
	}

	internal static unsafe AFX_MSGMAP* GetNodeDialogMessageMap(CNodeParametersDialog* dialog)
	{
		return GetNodeDialogThisMessageMap();
	}

	internal static unsafe void NodeDialogOnPhaseChanged(CNodeParametersDialog* dialog)
	{
		UpdateData((CWnd*)dialog, 1);
		// The two controls at 1128 and 2804 are enabled only while the combo at 3300 has index 0.
		// Any other choice, including no choice (-1), disables them.
		int enableFirst = ((*(int*)((nint)dialog + 3300) == 0) ? 1 : 0);
		EnableWindow((CWnd*)((nint)dialog + 1128), enableFirst);
		int enableSecond = ((*(int*)((nint)dialog + 3300) == 0) ? 1 : 0);
		EnableWindow((CWnd*)((nint)dialog + 2804), enableSecond);
	}

	/// <summary>
	/// The combo at 3328 decides which controls are usable. Index 1 enables four controls. The
	/// limiter-dependent group is enabled only when index 1 is chosen and the combo at 3344 also
	/// has index 0.
	/// </summary>
	internal static unsafe void NodeDialogOnRuptureTypeOrLimiterChanged(CNodeParametersDialog* dialog)
	{
		UpdateData((CWnd*)dialog, 1);
		int isSecondRuptureType = ((*(int*)((nint)dialog + 3328) == 1) ? 1 : 0);
		int isFirstLimiter = ((*(int*)((nint)dialog + 3344) == 0) ? 1 : 0);
		int enableLimiterFields = ((isSecondRuptureType != 0) && (isFirstLimiter != 0)) ? 1 : 0;
		EnableWindow((CWnd*)((nint)dialog + 2224), isSecondRuptureType);
		EnableWindow((CWnd*)((nint)dialog + 1416), enableLimiterFields);
		EnableWindow((CWnd*)((nint)dialog + 1560), isSecondRuptureType);
		EnableWindow((CWnd*)((nint)dialog + 2340), enableLimiterFields);
		EnableWindow((CWnd*)((nint)dialog + 2920), isSecondRuptureType);
		EnableWindow((CWnd*)((nint)dialog + 2688), enableLimiterFields);
		EnableWindow((CWnd*)((nint)dialog + 3036), isSecondRuptureType);
		EnableWindow((CWnd*)((nint)dialog + 3152), enableLimiterFields);
		// The break area is recomputed before the auto-area check box is enabled or disabled, so
		// the displayed area follows the new type right away.
		NodeDialogComputeBreakArea(dialog);
		int enableAutoArea = ((*(int*)((nint)dialog + 3328) != 0) ? 1 : 0);
		EnableWindow((CWnd*)((nint)dialog + 3636), enableAutoArea);
		// Leaving index 1 resets the dependent values and pushes them back to the controls. The
		// doubles go to 0, the combo at 3344 goes to index 1, and the combo at 3368 goes to -1,
		// which means no selection.
		if (*(int*)((nint)dialog + 3328) != 1)
		{
			*(double*)((nint)dialog + 3360) = 0.0;
			*(int*)((nint)dialog + 3344) = 1;
			*(double*)((nint)dialog + 3352) = 0.0;
			*(int*)((nint)dialog + 3368) = -1;
			UpdateData((CWnd*)dialog, 0);
		}
	}

	internal static unsafe void NodeDialogOnOK(CNodeParametersDialog* dialog)
	{
		// If NodeDialogCheck fails, DialogOnOK is skipped and the dialog stays open.
		if (NodeDialogCheck(dialog))
		{
			DialogOnOK((CDialog*)dialog);
		}
	}

	internal static unsafe void NodeDialogOnAutoAreaClicked(CNodeParametersDialog* dialog)
	{
		// ComputeBreakArea calls UpdateData first, so the check state at 3624 read below is
		// current. While auto-area is on, the manual area control (1272) and the control at 2572
		// are disabled.
		NodeDialogComputeBreakArea(dialog);
		int enableAreaField = ((*(int*)((nint)dialog + 3624) == 0) ? 1 : 0);
		EnableWindow((CWnd*)((nint)dialog + 1272), enableAreaField);
		int enableAreaLabel = ((*(int*)((nint)dialog + 3624) == 0) ? 1 : 0);
		EnableWindow((CWnd*)((nint)dialog + 2572), enableAreaLabel);
	}

	internal static unsafe void NodeDialogOnDiameterChanged(CNodeParametersDialog* dialog)
	{
		NodeDialogComputeBreakArea(dialog);
	}

	internal static unsafe void NodeDialogOnThicknessChanged(CNodeParametersDialog* dialog)
	{
		NodeDialogComputeBreakArea(dialog);
	}

	/// <summary>
	/// The area is filled in only when auto-area is checked, diameter and thickness exceed double
	/// epsilon, and a type is chosen (index ≥ 0). Otherwise the field keeps its value. Index 3 uses
	/// bore × thickness / 4. Every other index uses the full bore circle, π/4 × bore². The result
	/// is truncated, not rounded, to three decimals. Example with diameter 630 and thickness 25:
	/// the bore is 580. Index 3 gives 580 × 0.25 × 25 = 3625.0. Any other index gives 580² × π/4 =
	/// 264207.942…, stored as 264207.942.
	/// </summary>
	internal static unsafe void NodeDialogComputeBreakArea(CNodeParametersDialog* dialog)
	{
		UpdateData((CWnd*)dialog, 1);
		if (*(int*)((nint)dialog + 3624) == 0)
		{
			return;
		}
		double diameter = *(double*)((nint)dialog + 3272);
		if (!(diameter > 2.220446049250313E-16))
		{
			return;
		}
		double thickness = *(double*)((nint)dialog + 3280);
		if (!(thickness > 2.220446049250313E-16))
		{
			return;
		}
		int ruptureType = *(int*)((nint)dialog + 3328);
		if (ruptureType < 0)
		{
			return;
		}
		double innerDiameter = diameter - thickness * 2.0;
		if (ruptureType == 3)
		{
			*(double*)((nint)dialog + 3336) = (double)((ulong)(innerDiameter * 0.25 * thickness * 1000.0)) / 1000.0;
		}
		else
		{
			*(double*)((nint)dialog + 3336) = (double)((ulong)(IntegerPower(innerDiameter, 2) * 0.7853981633974483 * 1000.0)) / 1000.0;
		}
		// Pushes the computed value back to control 1017.
		UpdateData((CWnd*)dialog, 0);
	}

	internal static unsafe void NodeDialogSetListener(CNodeParametersDialog* dialog, INodeParametersFormListener* listener)
	{
		*(int*)((nint)dialog + 5648) = (int)(nint)listener;
	}

	internal static unsafe void NodeDialogOnHelp(CNodeParametersDialog* dialog)
	{
		DDEHtmlHelp((CWnd*)dialog, 319U);
	}

	internal static unsafe int NodeDialogOnHelpInfo(CNodeParametersDialog* dialog, tagHELPINFO* pHelpInfo)
	{
		// Shows the same help topic as OnHelp, then passes the request on to the default handler
		// and returns its result.
		DDEHtmlHelp((CWnd*)dialog, 319U);
		return WndOnHelpInfo((CWnd*)dialog, pHelpInfo);
	}

	/// <summary>
	/// Clears both words of the target. If source and target differ, the target takes the source's
	/// two words and the source ends up zeroed. When both are the same object, it is just zeroed.
	/// </summary>
	internal static unsafe std.PtrBase* MovePtr(std.PtrBase* ptr, std.PtrBase* _Right)
	{
		*(int*)ptr = 0;
		*(int*)((nint)ptr + 4) = 0;
		if ((nint)ptr != (nint)_Right)
		{
			*(int*)((nint)ptr + 4) = *(int*)((nint)_Right + 4);
			*(int*)((nint)_Right + 4) = 0;
			int previous = *(int*)ptr;
			*(int*)ptr = *(int*)_Right;
			*(int*)_Right = previous;
		}
		return ptr;
	}

	internal static unsafe void cjj(std.jt* A_0)
	{
	}

	/// <summary>
	/// Computes _X to the power _Y by binary exponentiation: each set bit of |_Y| multiplies in the
	/// current square. Example with _X = 3 and _Y = 5 (binary 101): the product becomes 3, then the
	/// base squares to 9 and then to 81, and the product becomes 243. A negative exponent returns
	/// the reciprocal. An exponent of 0 returns 1.
	/// </summary>
	internal static double IntegerPower(double _X, int _Y)
	{
		uint exponent;
		if (_Y >= 0)
		{
			exponent = (uint)_Y;
		}
		else
		{
			exponent = (uint)(-_Y);
		}
		double product = 1.0;
		while (true)
		{
			if ((exponent & 1U) != 0U)
			{
				product *= _X;
			}
			exponent >>= 1;
			// Breaking before the next squaring skips one multiplication that would not be used.
			if (exponent == 0U)
			{
				break;
			}
			_X *= _X;
		}
		double result;
		if (_Y < 0)
		{
			result = 1.0 / product;
		}
		else
		{
			result = product;
		}
		return result;
	}

	/// <summary>
	/// Zeroes the two words, then stores a fresh head node in the first word. The two unnamed
	/// arguments are not used.
	/// </summary>
	internal static unsafe std.ji* ConstructList(std.ji* list, std.jh* _Parg, std.je* _Al)
	{
		*(int*)list = 0;
		*(int*)((nint)list + 4) = 0;
		*(int*)list = NewListHead((std.ListVal*)list);
		return list;
	}

	internal static unsafe std.ListNode* AllocateListNodes(uint _Count, std.ListNode* __unnamed001)
	{
		void* buffer = null;
		if (_Count != 0U)
		{
			// Each node is 28 bytes. 153391689 is the largest count whose byte size (153391689 ×
			// 28 = 4294967292) still fits in 32 bits, so a larger count throws before it can
			// overflow. A count of 0 returns null without allocating.
			if (153391689U < _Count)
			{
				ThrowLengthError();
				return null;
			}
			buffer = @new(_Count * 28U);
			if (buffer == null)
			{
				ThrowLengthError();
				return null;
			}
		}
		return (std.ListNode*)buffer;
	}

	internal static unsafe void ckd(std.jl* list, std.ListNode** _Ptr)
	{
	}

	internal static unsafe void cke(std.jg* storage)
	{
		// Frees the block whose address is stored in the first word of storage.
		delete(*(int*)storage);
	}

	internal static unsafe std.jo* ckt(std.jo* iterator, std.ListNode* _Pnode, std.jb* _Plist)
	{
		*(int*)iterator = (int)(nint)_Pnode;
		return iterator;
	}

	internal static unsafe void ckv(CException* e)
	{
	}

	internal static unsafe int GetNodeCount(CNodes* nodes)
	{
		// The node array runs from the pointer at 12 to the one at 16. Subtraction binds before
		// the shift, so this is the byte span divided by 8, one 8-byte entry per node.
		return *(int*)((nint)nodes + 16) - *(int*)((nint)nodes + 12) >> 3;
	}

	internal static unsafe double cll(CNodes* nodes)
	{
		// Reads the double at offset 24; clm writes the same field.
		return *(double*)((nint)nodes + 24);
	}

	internal static unsafe void clm(CNodes* nodes, double val)
	{
		*(double*)((nint)nodes + 24) = val;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool NodesHasStrings(CNodes* nodes)
	{
		// Looks at the three strings at offsets 0, 4 and 8. The result is true when at least one
		// of them is non-empty.
		bool allEmpty = CStringIsEmpty((ATL.CSimpleString*)((nint)nodes + 4)) && CStringIsEmpty((ATL.CSimpleString*)nodes) && CStringIsEmpty((ATL.CSimpleString*)((nint)nodes + 8));
		return !allEmpty;
	}

	internal static unsafe GraphicDescription* ConstructGraphicDescription(GraphicDescription* description)
	{
		*(int*)description = 0;
		*(int*)((nint)description + 4) = 0;
		*(int*)((nint)description + 8) = 0;
		return description;
	}

	internal static unsafe void DestroyGraphicDescription(GraphicDescription* description)
	{
		// Frees the vector storage and zeroes its three words. A description that was never filled
		// (first word 0) is left alone.
		TidyGraphicVector((std.GraphicVector*)description);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ValidateNode(CNode* node)
	{
		ATL.CSimpleString* name = (ATL.CSimpleString*)((nint)node + 4);
		if (CStringIsEmpty(name) || CStringGetLength(name) > 8)
		{
			return false;
		}
		double diameter = *(double*)((nint)node + 8);
		if (diameter < 10.0 || diameter > 5000.0)
		{
			return false;
		}
		double thickness = *(double*)((nint)node + 16);
		// 0.10000000149011612 is the float constant 0.1f widened to double, so a value of exactly
		// 0.1 entered as a double passes.
		if (thickness < 0.10000000149011612 || thickness >= diameter * 0.5)
		{
			return false;
		}
		double pressure = *(double*)((nint)node + 24);
		if (pressure < 10.0 || pressure > 1000000.0)
		{
			return false;
		}
		int count = *(int*)((nint)node + 32);
		if (count < 0 || count > 50)
		{
			return false;
		}
		int phase = *(int*)((nint)node + 36);
		if (phase < 1 || phase > 2)
		{
			return false;
		}
		double flowParameter = *(double*)((nint)node + 40);
		if (flowParameter < 0.10000000149011612 || flowParameter > 20.0)
		{
			return false;
		}
		double temperature = *(double*)((nint)node + 48);
		if (temperature < 0.10000000149011612 || temperature > 600.0)
		{
			return false;
		}
		if (phase == 1)
		{
			double quality = *(double*)((nint)node + 56);
			if (quality < 0.0 || quality > 1.0)
			{
				return false;
			}
		}
		double roughness = *(double*)((nint)node + 64);
		if (roughness < 0.0001 || roughness > 0.5)
		{
			return false;
		}
		int ruptureType = *(int*)((nint)node + 72);
		if (ruptureType < 1 || ruptureType > 4)
		{
			return false;
		}
		double* breakArea = (double*)((nint)node + 80);
		// The break area must be positive and no larger than the limit for its type. Types other
		// than 2 use the bore circle, π/4 × (d − 2t)². Type 2 uses π/2 × d². Example with d = 630
		// and t = 25: the limit is 264207.9 for the other types and 623468.9 for type 2.
		if (ruptureType != 2)
		{
			double innerDiameter = diameter - thickness * 2.0;
			double maxArea = IntegerPower(innerDiameter, 2) * 0.7853981633974483;
			if (*breakArea > maxArea)
			{
				return false;
			}
			if (*breakArea <= 0.0)
			{
				return false;
			}
		}
		else
		{
			double maxArea = IntegerPower(diameter, 2) * 1.5707963267948966;
			if (*breakArea > maxArea)
			{
				return false;
			}
			if (*breakArea <= 0.0)
			{
				return false;
			}
		}
		// Only type 2 checks the limiter and the width at 104. Limiter code 2 is rejected here but
		// allowed for the other types.
		if (*(int*)((nint)node + 72) == 2)
		{
			int flowLimiter = *(int*)((nint)node + 88);
			if (flowLimiter == 2)
			{
				return false;
			}
			// With limiter code 1, the area at 96 must be positive and smaller than the lesser of
			// two areas. One is the bore circle. The other is the ring between 1.25·d and d.
			// Example with d = 630 and t = 25: the bore is 264207.9 and the ring is (787.5² −
			// 630²) × π/4 = 175345.7, so the limiter area must be under 175345.7.
			if (flowLimiter == 1)
			{
				double innerDiameter = *(double*)((nint)node + 8) - *(double*)((nint)node + 16) * 2.0;
				double innerSquared = IntegerPower(innerDiameter, 2);
				double outerLimit = *(double*)((nint)node + 8) * 1.25;
				double outerLimitSquared = IntegerPower(outerLimit, 2);
				double outerDiameter = *(double*)((nint)node + 8);
				double limitArea;
				if (innerSquared * 0.7853981633974483 < (outerLimitSquared - IntegerPower(outerDiameter, 2)) * 0.7853981633974483)
				{
					double bore = *(double*)((nint)node + 8) - *(double*)((nint)node + 16) * 2.0;
					limitArea = IntegerPower(bore, 2) * 0.7853981633974483;
				}
				else
				{
					double ringOuter = *(double*)((nint)node + 8) * 1.25;
					double ringOuterSquared = IntegerPower(ringOuter, 2);
					double ringInner = *(double*)((nint)node + 8);
					limitArea = (ringOuterSquared - IntegerPower(ringInner, 2)) * 0.7853981633974483;
				}
				double limiterArea = *(double*)((nint)node + 96);
				if (limiterArea >= limitArea)
				{
					return false;
				}
				if (limiterArea <= 0.0)
				{
					return false;
				}
			}
			double ruptureWidth = *(double*)((nint)node + 104);
			// The width must stay below a quarter of the bore.
			if (ruptureWidth <= 0.0 || ruptureWidth >= (*(double*)((nint)node + 8) - *(double*)((nint)node + 16) * 2.0) * 0.25)
			{
				return false;
			}
		}
		else if (Math.Abs(*(double*)((nint)node + 104)) > 2.220446049250313E-16)
		{
			return false;
		}
		// An outlet diameter of zero (within float epsilon) skips this check. Otherwise the outlet
		// must be wider than a circle of the governing area, d = √(4A/π). That area is the limiter
		// area for limiter code 1 and the break area for code 0. Example: a limiter area of 100000
		// needs an outlet above about 356.8. Other limiter codes are not checked.
		double outletDiameter = *(double*)((nint)node + 120);
		if (Math.Abs(outletDiameter) > 1.1920928955078125E-07)
		{
			int limiterKind = *(int*)((nint)node + 88);
			if (limiterKind == 1)
			{
				if (outletDiameter <= Math.Sqrt(*(double*)((nint)node + 96) * 4.0 / 3.1415926535897931))
				{
					return false;
				}
			}
			else if (limiterKind == 0 && outletDiameter <= Math.Sqrt(*breakArea * 4.0 / 3.1415926535897931))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Maps stored phase 1→0 and 2→1. Any other value gives -1, which is the "no selection" index.
	/// </summary>
	internal static unsafe int GetPhaseIndex(CNode* node)
	{
		int phase = *(int*)((nint)node + 36);
		if (phase == 1)
		{
			return 0;
		}
		int index = 1;
		if (phase != 2)
		{
			index = -index;
		}
		return index;
	}

	/// <summary>
	/// Maps rupture types 1..4 to 0..3. Any other value gives -1.
	/// </summary>
	internal static unsafe int GetRuptureTypeIndex(CNode* node)
	{
		int ruptureType = *(int*)((nint)node + 72);
		int result;
		if (ruptureType == 1)
		{
			result = 0;
		}
		else if (ruptureType == 2)
		{
			result = 1;
		}
		else if (ruptureType == 3)
		{
			result = 2;
		}
		else
		{
			int index;
			if (ruptureType == 4)
			{
				index = 3;
			}
			else
			{
				index = -1;
			}
			result = index;
		}
		return result;
	}

	/// <summary>
	/// The order is swapped here: limiter code 0 gives index 1 and code 1 gives index 0. Anything
	/// else gives ~0, which is -1.
	/// </summary>
	internal static unsafe int GetFlowLimiterIndex(CNode* node)
	{
		int flowLimiter = *(int*)((nint)node + 88);
		if (flowLimiter == 0)
		{
			return 1;
		}
		int index = 0;
		if (flowLimiter != 1)
		{
			index = ~index;
		}
		return index;
	}

	internal static unsafe int GetJetBleedIndex(CNode* node)
	{
		int jetBleed = *(int*)((nint)node + 112);
		if (jetBleed == 1)
		{
			return 0;
		}
		int index = 1;
		if (jetBleed != 2)
		{
			index = -index;
		}
		return index;
	}

	/// <summary>
	/// The inverse of the three index getters and the jet-bleed getter. An index outside the known
	/// range stores 0 for phase, rupture type and jet bleed, but 2 for the flow limiter. So phase,
	/// type and bleed read back as -1, and the limiter reads back as -1 as well.
	/// </summary>
	internal static unsafe void SetNodeIndexes(CNode* node, int a_phase, int a_ruptureType, int a_flowLimiter, int a_jetBleed)
	{
		switch (a_phase)
		{
		case 0:
			*(int*)((nint)node + 36) = 1;
			break;
		case 1:
			*(int*)((nint)node + 36) = 2;
			break;
		default:
			*(int*)((nint)node + 36) = 0;
			break;
		}
		switch (a_ruptureType)
		{
		case 0:
			*(int*)((nint)node + 72) = 1;
			break;
		case 1:
			*(int*)((nint)node + 72) = 2;
			break;
		case 2:
			*(int*)((nint)node + 72) = 3;
			break;
		case 3:
			*(int*)((nint)node + 72) = 4;
			break;
		default:
			*(int*)((nint)node + 72) = 0;
			break;
		}
		switch (a_flowLimiter)
		{
		case 0:
			*(int*)((nint)node + 88) = 1;
			break;
		case 1:
			*(int*)((nint)node + 88) = 0;
			break;
		default:
			*(int*)((nint)node + 88) = 2;
			break;
		}
		switch (a_jetBleed)
		{
		case 0:
			*(int*)((nint)node + 112) = 1;
			break;
		case 1:
			*(int*)((nint)node + 112) = 2;
			break;
		default:
			*(int*)((nint)node + 112) = 0;
			break;
		}
	}

	internal static unsafe void SetNodeChecked(CNode* node, [MarshalAs(UnmanagedType.U1)] bool a_checkFlag)
	{
		*(int*)((nint)node + 132) = a_checkFlag ? 1 : 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNodeChecked(CNode* node)
	{
		return *(int*)((nint)node + 132) == 1;
	}

	internal static unsafe GraphicDescription* GetGraphicDescription(CNode* node, int graphicNum)
	{
		// Descriptions are 12-byte entries starting at offset 232, so number 2 is at 256. There is
		// no range check on graphicNum.
		return (GraphicDescription*)((nint)node + graphicNum * 12 + 232);
	}

	internal static unsafe Helper.CItemLineParam* GetLineParam(CNode* node)
	{
		// EditLineParam returns this same address.
		return (Helper.CItemLineParam*)((nint)node + 292);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsDefaultNode(CNode* node)
	{
		// True only when diameter is 630 and thickness is 25, each within double epsilon.
		return Math.Abs(*(double*)((nint)node + 8) - 630.0) < 2.220446049250313E-16 && Math.Abs(*(double*)((nint)node + 16) - 25.0) < 2.220446049250313E-16;
	}

	internal static unsafe Helper.CItemLineParam* EditLineParam(CNode* node)
	{
		return (Helper.CItemLineParam*)((nint)node + 292);
	}

	internal static unsafe JetThrustResult* ConstructJetThrust(JetThrustResult* jetThrust)
	{
		*(double*)jetThrust = 0.0;
		*(double*)((nint)jetThrust + 8) = 0.0;
		*(double*)((nint)jetThrust + 16) = 0.0;
		*(double*)((nint)jetThrust + 24) = 0.0;
		*(double*)((nint)jetThrust + 32) = 0.0;
		*(double*)((nint)jetThrust + 40) = 0.0;
		*(double*)((nint)jetThrust + 48) = 0.0;
		*(double*)((nint)jetThrust + 56) = 0.0;
		return jetThrust;
	}

	[SpecialName]
	internal static unsafe JetThrustResult* ConstructJetThrust(JetThrustResult* thrust, JetThrustResult* p)
	{
		*(double*)thrust = *(double*)p;
		*(double*)((nint)thrust + 8) = *(double*)((nint)p + 8);
		*(double*)((nint)thrust + 16) = *(double*)((nint)p + 16);
		*(double*)((nint)thrust + 24) = *(double*)((nint)p + 24);
		*(double*)((nint)thrust + 32) = *(double*)((nint)p + 32);
		*(double*)((nint)thrust + 40) = *(double*)((nint)p + 40);
		*(double*)((nint)thrust + 48) = *(double*)((nint)p + 48);
		*(double*)((nint)thrust + 56) = *(double*)((nint)p + 56);
		return thrust;
	}

	internal static unsafe void ClearJetThrust(JetThrustResult* jetThrust)
	{
		*(double*)jetThrust = 0.0;
		*(double*)((nint)jetThrust + 8) = 0.0;
		*(double*)((nint)jetThrust + 16) = 0.0;
		*(double*)((nint)jetThrust + 24) = 0.0;
		*(double*)((nint)jetThrust + 32) = 0.0;
		*(double*)((nint)jetThrust + 40) = 0.0;
		*(double*)((nint)jetThrust + 48) = 0.0;
		*(double*)((nint)jetThrust + 56) = 0.0;
	}

	[SpecialName]
	internal static unsafe JetImpactResult* CopyJetImpact(JetImpactResult* impact, JetImpactResult* p)
	{
		*(double*)impact = *(double*)p;
		*(double*)((nint)impact + 8) = *(double*)((nint)p + 8);
		*(double*)((nint)impact + 16) = *(double*)((nint)p + 16);
		*(double*)((nint)impact + 24) = *(double*)((nint)p + 24);
		return impact;
	}

	internal static unsafe void DestroyBleedAreas(std.BleedAreaVector* owner)
	{
		// The vector lives at offset 104 of the owner. Its elements are released before the
		// storage itself is freed.
		std.BleedAreaVector* bleedAreas = (std.BleedAreaVector*)((nint)owner + 104);
		FreeBleedAreas(bleedAreas);
		FreeVectorStorage((std.kd*)bleedAreas);
	}

	internal static unsafe PointF* ConstructPointF(PointF* point, int a_x, int a_y)
	{
		*(double*)point = (double)a_x;
		*(double*)((nint)point + 8) = (double)a_y;
		return point;
	}

	internal static unsafe PointF* ConstructPointF(PointF* point, double a_x, double a_y)
	{
		*(double*)point = a_x;
		*(double*)((nint)point + 8) = a_y;
		return point;
	}

	[SpecialName]
	internal static unsafe PointF* ConstructPointF(PointF* point, PointF* p)
	{
		*(double*)point = *(double*)p;
		*(double*)((nint)point + 8) = *(double*)((nint)p + 8);
		return point;
	}

	internal static unsafe void DestroyPointF(PointF* point)
	{
	}

	internal static unsafe PointF* AssignPointF(PointF* point, PointF* p)
	{
		*(double*)point = *(double*)p;
		*(double*)((nint)point + 8) = *(double*)((nint)p + 8);
		return point;
	}

	internal static unsafe void ClearGraphicVector(std.GraphicVector* vector)
	{
		// Sets the last pointer back to the first. Capacity and storage are kept, so the vector
		// can be refilled without reallocating.
		OrphanAll((std._Container_base0*)vector);
		*(int*)((nint)vector + 4) = *(int*)vector;
	}

	internal static unsafe uint GetNodePtrCount(std.NodePtrVector* vector)
	{
		// Same layout as GetNodeCount: (last − first) / 8 entries.
		return (uint)(*(int*)((nint)vector + 4) - *(int*)vector >> 3);
	}

	internal static unsafe void PushBackNodePtr(std.NodePtrVector* vector, std.NodePtr* _Val)
	{
		uint last = (uint)(*(int*)((nint)vector + 4));
		// Checks whether _Val points into the vector's own storage. Growing may reallocate, which
		// would leave _Val dangling. For that case the element's index is saved and the source
		// address is rebuilt after any growth.
		bool isInside = !((nuint)(nint)_Val >= last) && !((uint)(*(int*)vector) > (nuint)(nint)_Val);
		if (isInside)
		{
			nint index = (nint)_Val - *(int*)vector >> 3;
			// Last equal to capacity (offset 8) means the vector is full, so it grows by one
			// before the new slot is written.
			if ((int)last == *(int*)((nint)vector + 8))
			{
				GrowNodePtrVector(vector, 1U);
			}
			std.NodePtr* source = (std.NodePtr*)(index * 8 + *(int*)vector);
			std.NodePtr* target = (std.NodePtr*)(*(int*)((nint)vector + 4));
			bool constructed = false;
			try
			{
				if (target != null)
				{
					*(int*)target = 0;
					*(int*)((nint)target + 4) = 0;
					CopyPtr((std.PtrBase*)target, (std.PtrBase*)source);
				}
				constructed = true;
			}
			finally
			{
				// If CopyPtr throws, the target slot is released before the exception goes on, and
				// the size is not advanced.
				if (!constructed)
				{
					delete((void*)target, (void*)target);
				}
			}
			*(int*)((nint)vector + 4) += 8;
		}
		else
		{
			if ((int)last == *(int*)((nint)vector + 8))
			{
				GrowNodePtrVector(vector, 1U);
			}
			std.NodePtr* target = (std.NodePtr*)(*(int*)((nint)vector + 4));
			if (target != null)
			{
				*(int*)target = 0;
				*(int*)((nint)target + 4) = 0;
				CopyPtr((std.PtrBase*)target, (std.PtrBase*)_Val);
			}
			*(int*)((nint)vector + 4) += 8;
		}
	}

	/// <summary>
	/// 65535 serves as the end-of-stream value. Putting back is possible only when the read
	/// position is past the buffer start. A character different from the one already there is
	/// refused when bit 2 of the mode word at 60 is set. Putting back end-of-stream only steps back
	/// and returns 0, so the caller can tell success from failure.
	/// </summary>
	internal static unsafe ushort StringBufPutBack(std.wstringbuf* buffer, ushort _Meta)
	{
		if (Gptr((std.wstreambuf*)buffer) != null && (nuint)(nint)Gptr((std.wstreambuf*)buffer) > (nuint)(nint)Eback((std.wstreambuf*)buffer))
		{
			if (_Meta != 65535)
			{
				char* previous = (char*)((nint)Gptr((std.wstreambuf*)buffer) - 2);
				if (_Meta != *(ushort*)previous && (*(int*)((nint)buffer + 60) & 2) != 0)
				{
					return ushort.MaxValue;
				}
			}
			Gbump((std.wstreambuf*)buffer, -1);
			if (_Meta != 65535)
			{
				*(ushort*)Gptr((std.wstreambuf*)buffer) = _Meta;
			}
			int result;
			if (_Meta != 65535)
			{
				result = _Meta;
			}
			else
			{
				result = 0;
			}
			return (ushort)result;
		}
		return ushort.MaxValue;
	}

	/// <summary>
	/// Returns the current character if one remains. Otherwise, when mode bit 4 is clear and a
	/// write area exists, it extends the read end up to the high-water mark at 56, which is first
	/// raised to the write position, so text written since the last read becomes readable. In every
	/// other case it returns end-of-stream.
	/// </summary>
	internal static unsafe ushort StringBufUnderflow(std.wstringbuf* buffer)
	{
		if (Gptr((std.wstreambuf*)buffer) == null)
		{
			return ushort.MaxValue;
		}
		if ((nuint)(nint)Gptr((std.wstreambuf*)buffer) < (nuint)(nint)Egptr((std.wstreambuf*)buffer))
		{
			return *(ushort*)Gptr((std.wstreambuf*)buffer);
		}
		if ((*(int*)((nint)buffer + 60) & 4) == 0 && Pptr((std.wstreambuf*)buffer) != null)
		{
			if ((nuint)(nint)Pptr((std.wstreambuf*)buffer) > (nuint)(nint)Gptr((std.wstreambuf*)buffer) || (uint)(*(int*)((nint)buffer + 56)) > (nuint)(nint)Gptr((std.wstreambuf*)buffer))
			{
				if ((uint)(*(int*)((nint)buffer + 56)) < (nuint)(nint)Pptr((std.wstreambuf*)buffer))
				{
					*(int*)((nint)buffer + 56) = (int)(nint)Pptr((std.wstreambuf*)buffer);
				}
				Setg((std.wstreambuf*)buffer, Eback((std.wstreambuf*)buffer), Gptr((std.wstreambuf*)buffer), *(int*)((nint)buffer + 56));
				return *(ushort*)Gptr((std.wstreambuf*)buffer);
			}
		}
		return ushort.MaxValue;
	}

	/// <summary>
	/// Returns the character index of the first match of _Ptr[0.._Count) at or after _Off, or
	/// uint.MaxValue. An empty needle matches at _Off if _Off ≤ size. The length is at 16. A
	/// capacity at 20 of 8 or more means the text is on the heap, at the pointer in the first word.
	/// Otherwise it is stored inline.
	/// </summary>
	internal static unsafe uint FindInWString(std.wstring* text, char* _Ptr, uint _Off, uint _Count)
	{
		if (_Count == 0U && _Off <= (uint)(*(int*)((nint)text + 16)))
		{
			return _Off;
		}
		uint size = (uint)(*(int*)((nint)text + 16));
		if (_Off < size)
		{
			uint remaining = size - _Off;
			if (_Count <= remaining)
			{
				// This is the number of start positions that can still fit the needle. Example
				// with size 10, _Off 2 and _Count 3: 8 chars remain, so 6 starts are tried (2..7).
				remaining = 1U - _Count + remaining;
				char* data;
				if (8U <= (uint)(*(int*)((nint)text + 20)))
				{
					data = (char*)(*(int*)text);
				}
				else
				{
					data = (char*)text;
				}
				char* start = (char*)((int)(_Off * 2U) + (nint)data);
				while (remaining != 0U)
				{
					uint scanCount = remaining;
					char* match = start;
					ushort firstChar = *(ushort*)_Ptr;
					while (*(ushort*)match != firstChar)
					{
						match = (char*)((nint)match + 2);
						scanCount--;
						if (scanCount == 0U)
						{
							return uint.MaxValue;
						}
					}
					if (match == null)
					{
						return uint.MaxValue;
					}
					if (CompareChars(match, _Ptr, _Count) == 0)
					{
						char* origin;
						if (8U <= (uint)(*(int*)((nint)text + 20)))
						{
							origin = (char*)(*(int*)text);
						}
						else
						{
							origin = (char*)text;
						}
						return (uint)(int)((nint)match - (nint)origin >> 1);
					}
					// Drops the positions already scanned plus the failed match, then resumes one
					// character after it.
					remaining = (uint)(int)(-1 - ((nint)match - (nint)start >> 1) + (int)remaining);
					start = (char*)((nint)match + 2);
				}
			}
		}
		return uint.MaxValue;
	}

	internal static unsafe void TidyGraphicVector(std.GraphicVector* vector)
	{
		if (*(int*)vector != 0)
		{
			OrphanAll((std._Container_base0*)vector);
			delete(*(int*)vector);
			*(int*)vector = 0;
			*(int*)((nint)vector + 4) = 0;
			*(int*)((nint)vector + 8) = 0;
		}
	}

	/// <summary>
	/// Takes over _Right's storage words and zeroes them in _Right. No elements are copied.
	/// </summary>
	internal static unsafe void MoveNodePtrVector(std.NodePtrVector* vector, std.NodePtrVector* _Right)
	{
		SwapAll((std._Container_base0*)vector, (std._Container_base0*)_Right);
		*(int*)vector = *(int*)_Right;
		*(int*)((nint)vector + 4) = *(int*)((nint)_Right + 4);
		*(int*)((nint)vector + 8) = *(int*)((nint)_Right + 8);
		*(int*)_Right = 0;
		*(int*)((nint)_Right + 4) = 0;
		*(int*)((nint)_Right + 8) = 0;
	}

	internal static unsafe void StringBufTidy(std.wstringbuf* buffer)
	{
		// Bit 1 of the mode word marks a buffer that this object allocated. Only then is the block
		// at the buffer start freed. All pointers, the high-water mark and that bit are then
		// cleared in every case.
		if ((*(int*)((nint)buffer + 60) & 1) != 0)
		{
			if (Pptr((std.wstreambuf*)buffer) != null)
			{
				Epptr((std.wstreambuf*)buffer);
			}
			else
			{
				Egptr((std.wstreambuf*)buffer);
			}
			Eback((std.wstreambuf*)buffer);
			delete((void*)Eback((std.wstreambuf*)buffer));
		}
		Setg((std.wstreambuf*)buffer, null, null, 0);
		Setp((std.wstreambuf*)buffer, null, null);
		*(int*)((nint)buffer + 56) = 0;
		*(int*)((nint)buffer + 60) &= -2;
	}

	/// <summary>
	/// Turns open-mode bits into internal state bits. Without bit 1, state bit 4 is set. Without
	/// bit 2, bit 2 is set. Mode bit 8 sets 8, and mode bit 4 sets 16. Example: a mode of 1 gives
	/// 2, and a mode of 3 gives 0.
	/// </summary>
	internal static unsafe int StringBufGetState(std.wstringbuf* buffer, int _Mode)
	{
		int state = 0;
		int initial;
		if ((_Mode & 1) != 0)
		{
			initial = state;
		}
		else
		{
			initial = 4;
		}
		state = initial;
		if ((_Mode & 2) == 0)
		{
			state |= 2;
		}
		if ((_Mode & 8) != 0)
		{
			state |= 8;
		}
		if ((_Mode & 4) != 0)
		{
			state |= 16;
		}
		return state;
	}

	internal static unsafe void DestroyPoints(PointF* _First, PointF* _Last, std.PointAllocator* _Al)
	{
	}

	internal static unsafe void ReserveWString(std.wstring* text, uint _Newcap)
	{
		uint size = (uint)(*(int*)((nint)text + 16));
		// Does nothing if the requested capacity is below the current length or already equals the
		// capacity. After growing, it restores the saved length and writes the zero terminator,
		// looking up the data pointer again because the storage may have moved.
		if (size <= _Newcap && *(int*)((nint)text + 20) != (int)_Newcap)
		{
			uint savedSize = size;
			if (GrowWString(text, _Newcap, true))
			{
				*(int*)((nint)text + 16) = (int)savedSize;
				char* data;
				if (8U <= (uint)(*(int*)((nint)text + 20)))
				{
					data = (char*)(*(int*)text);
				}
				else
				{
					data = (char*)text;
				}
				*(short*)((int)(savedSize * 2U) + (nint)data) = 0;
			}
		}
	}
}
