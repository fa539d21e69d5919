/*
 * Checks the node rules directly on native memory. Each case makes a freshly reset document,
 * changes fields of its first node by byte offset and asks Module1 to validate it. The cases cover
 * the range checks, the rupture type 2 rules, the mapping between combo indexes and stored codes,
 * and the dialog's break-area computation. Nodes come from DefaultNode, so no case sees another
 * case's changes.
 */
using System;
using Xunit;

namespace Tests
{
    /// <summary>The rules the jobs rest on, through Module1's own functions on arena memory.</summary>
    public unsafe class GFrcRuleTests
    {
        /// <summary>The node a document gets when it is reset.</summary>
        internal static CNode* DefaultNode()
        {
            // Creates a new document on every call, so each caller gets its own untouched default
            // node.
            var doc = (CGFrcDoc*)Module1.CreateDocument();
            Module1.ResetDocument(doc);
            return Module1.GetNode((CNodes*)*(int*)((byte*)doc + 220), 0);
        }

        static void Set(CNode* node, int offset, double value) => *(double*)((byte*)node + offset) = value;
        static void SetInt(CNode* node, int offset, int value) => *(int*)((byte*)node + offset) = value;

        /// <summary>
        /// The node passes through the lambda as an IntPtr because pointer types cannot be generic
        /// type arguments of Action.
        /// </summary>
        static bool ValidWith(Action<IntPtr> change)
        {
            var node = DefaultNode();
            change((IntPtr)node);
            return Module1.ValidateNode(node);
        }

        [Fact]
        public void NodeValidationChecksEachRange()
        {
            Assert.True(Module1.IsDefaultNode(DefaultNode()));
            Assert.True(ValidWith(n => { }));
            (int offset, double low, double high)[] doubles =
            {
                (8, 9.9, 5000.1), (16, 0.09, 315), (24, 9.9, 1000000.1), (40, 0.09, 20.1), (48, 0.09, 600.1),
                (56, -0.1, 1.1), (64, 0.00009, 0.51), (80, 0, 264208),
            };
            // Each tuple holds a value just below and a value just above an allowed range. For
            // offset 80, 264208 is just above pi/4·580² (about 264207.9), the area of the default
            // 580 bore.
            foreach (var (offset, low, high) in doubles)
            {
                Assert.False(ValidWith(n => Set((CNode*)n, offset, low)), "low at " + offset);
                Assert.False(ValidWith(n => Set((CNode*)n, offset, high)), "high at " + offset);
            }
            (int offset, int low, int high)[] ints = { (32, -1, 51), (36, 0, 3), (72, 0, 5) };
            // The ints at 32, 36 and 72 are checked the same way: -1 and 0 fall below their
            // ranges, and 51, 3 and 5 fall above.
            foreach (var (offset, low, high) in ints)
            {
                Assert.False(ValidWith(n => SetInt((CNode*)n, offset, low)), "low at " + offset);
                Assert.False(ValidWith(n => SetInt((CNode*)n, offset, high)), "high at " + offset);
            }
            // A nine-character name fails, matching the dialog's eight-character limit, and a null
            // name fails as well.
            var nine = Module1.ArenaString("ABCDEFGHI");
            Assert.False(ValidWith(n => Module1.SetCString((ATL.CString*)((byte*)n + 4), nine)));
            Assert.False(ValidWith(n => Module1.SetCString((ATL.CString*)((byte*)n + 4), null)));
            // Quality counts for phase 1 only; a rupture width belongs to type 2 alone.
            Assert.True(ValidWith(n => { SetInt((CNode*)n, 36, 2); Set((CNode*)n, 56, 5); }));
            Assert.False(ValidWith(n => Set((CNode*)n, 104, 1)));
        }

        [Fact]
        public void RuptureType2LimiterWidthAndOutletRules()
        {
            // D 630, t 25: bore 580, a quarter of it 145; the limiter ring pi/4 (787.5^2 - 630^2) = 175345.
            Action<IntPtr> type2 = n => { SetInt((CNode*)n, 72, 2); Set((CNode*)n, 104, 144); };
            // Width 144, one below the quarter-bore of 145, passes; 145, 200 and 0 fail.
            Assert.True(ValidWith(type2));
            // Under type 2, a break area of 600000 at offset 80 passes and 623460 fails, so the
            // default node's 264208 limit no longer applies.
            Assert.True(ValidWith(n => { type2(n); Set((CNode*)n, 80, 600000); }));
            Assert.False(ValidWith(n => { type2(n); Set((CNode*)n, 80, 623460); }));
            Assert.False(ValidWith(n => { type2(n); Set((CNode*)n, 104, 145); }));
            Assert.False(ValidWith(n => { type2(n); Set((CNode*)n, 104, 200); }));
            Assert.False(ValidWith(n => { type2(n); Set((CNode*)n, 104, 0); }));
            // Limiter code 2 is refused.
            Assert.False(ValidWith(n => { type2(n); SetInt((CNode*)n, 88, 2); }));
            Action<IntPtr> limiter = n => { type2(n); SetInt((CNode*)n, 88, 1); Set((CNode*)n, 96, 175000); };
            // A limiter area of 175000 fits under the ring's 175345; 175400 and 0 both fail.
            Assert.True(ValidWith(limiter));
            Assert.False(ValidWith(n => { limiter(n); Set((CNode*)n, 96, 175400); }));
            Assert.False(ValidWith(n => { limiter(n); Set((CNode*)n, 96, 0); }));

            // A non-zero outlet exceeds the equivalent diameter of the limiter area, or of the break area without one.
            Assert.True(ValidWith(n => { limiter(n); Set((CNode*)n, 120, 473); }));
            // The equivalent diameter of 175000 is sqrt(4·175000/pi), about 472.04, so an outlet
            // of 472 fails and 473 passes.
            Assert.False(ValidWith(n => { limiter(n); Set((CNode*)n, 120, 472); }));
            // Without a limiter the bore of 580 sets the bound, so 581 passes and 579 fails.
            Assert.True(ValidWith(n => Set((CNode*)n, 120, 581)));
            Assert.False(ValidWith(n => Set((CNode*)n, 120, 579)));
        }

        [Fact]
        public void ComboIndexesMapBothWays()
        {
            // One node is reused, since each conversion writes its field before reading the index.
            var node = DefaultNode();
            int[] phases = { 1, 2, 7 }, ruptures = { 1, 2, 3, 4, 0 }, limiters = { 1, 0, 5 }, bleeds = { 1, 2, 9 };
            Assert.Equal(new[] { 0, 1, -1 }, Array.ConvertAll(phases, v => { SetInt(node, 36, v); return Module1.GetPhaseIndex(node); }));
            Assert.Equal(new[] { 0, 1, 2, 3, -1 }, Array.ConvertAll(ruptures, v => { SetInt(node, 72, v); return Module1.GetRuptureTypeIndex(node); }));
            Assert.Equal(new[] { 0, 1, -1 }, Array.ConvertAll(limiters, v => { SetInt(node, 88, v); return Module1.GetFlowLimiterIndex(node); }));
            Assert.Equal(new[] { 0, 1, -1 }, Array.ConvertAll(bleeds, v => { SetInt(node, 112, v); return Module1.GetJetBleedIndex(node); }));

            // Indexes 1, 3, 0 and 1 store the codes 2, 4, 1 and 2, the reverse of the reads above.
            Module1.SetNodeIndexes(node, 1, 3, 0, 1);
            Assert.Equal(new[] { 2, 4, 1, 2 }, new[] { *(int*)((byte*)node + 36), *(int*)((byte*)node + 72), *(int*)((byte*)node + 88), *(int*)((byte*)node + 112) });
            // An unknown index stores a value that fails validation.
            Module1.SetNodeIndexes(node, -1, 9, -1, 5);
            // Phase -1, rupture 9 and bleed 5 store 0, while limiter -1 stores 2.
            Assert.Equal(new[] { 0, 0, 2, 0 }, new[] { *(int*)((byte*)node + 36), *(int*)((byte*)node + 72), *(int*)((byte*)node + 88), *(int*)((byte*)node + 112) });
        }

        [Fact]
        public void BreakAreaIsComputedOnlyWhenCheckedAndDimensionsArePositive()
        {
            // A dialog with no window: UpdateData exchanges nothing and the fields are read as they are.
            var dlg = (CNodeParametersDialog*)Module1.@new(5652);
            double Area(int check, double d, double t, int type)
            {
                *(int*)((byte*)dlg + 3624) = check;
                *(double*)((byte*)dlg + 3272) = d;
                *(double*)((byte*)dlg + 3280) = t;
                *(int*)((byte*)dlg + 3328) = type;
                *(double*)((byte*)dlg + 3336) = -1;
                Module1.NodeDialogComputeBreakArea(dlg);
                return *(double*)((byte*)dlg + 3336);
            }
            // For type 0 the bore is 120 - 2·10 = 100, and pi/4·100² = 7853.98163..., which is
            // kept as 7853.981: cut off at three decimals, not rounded.
            Assert.Equal(7853.981, Area(1, 120, 10, 0));
            Assert.Equal(250, Area(1, 120, 10, 3));
            // An unchecked box, a zero or negative dimension, or a type of -1 each leave the
            // result unset.
            Assert.Equal(-1, Area(0, 120, 10, 0));
            Assert.Equal(-1, Area(1, 0, 10, 0));
            Assert.Equal(-1, Area(1, 120, -1, 0));
            Assert.Equal(-1, Area(1, 120, 10, -1));
        }
    }
}
