/*
 * Covers the Util and FieldOp helpers: parsing numbers with radix suffixes and don't-care digits,
 * and number lists with range checks and error codes in ERR. It also covers bit extraction,
 * little-endian packing, field masks, clipping and comparing, sorted and named lists, and time and
 * tooltip strings. Lookups by name through reflection and queries on processes, ports, locks,
 * assemblies and the registry are covered too. Each assertion pins a worked value, so the expected
 * numbers show how each helper reads its arguments. Tests that switch MsgBox to automatic answers
 * restore it in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace BelriTia.Tests
{
    public class UtilTests
    {
        [Fact]
        public void ParsesIntegersWithRadixSuffixes()
        {
            int val = 0, radix = 0;
            // The h suffix overrides the default radix 10, so 1F reads as 31 and the radix
            // out-parameter reports 16.
            Assert.True(Util.ParseIntRadix("1Fh", 0, 10, ref val, ref radix));
            Assert.Equal(new[] { 31, 16 }, new[] { val, radix });
            Assert.True(Util.ParseIntRadix(" 101b ", ref val));
            Assert.Equal(5, val);
            // A d suffix forces decimal even though the default is 16, while plain 1F falls back
            // to the default 16.
            Assert.True(Util.ParseIntRadix("12d", 0, 16, ref val, ref radix));
            Assert.Equal(12, val);
            Assert.True(Util.ParseIntRadix("1F", 0, 16, ref val, ref radix));
            Assert.Equal(31, val);
            // FFFFFFFFh fills all 32 bits, which reads as -1 in an int.
            Assert.True(Util.ParseIntRadix("FFFFFFFFh", ref val));
            Assert.Equal(-1, val);
            // An unknown suffix fails and stores the default 7, and blank text does the same with
            // 9.
            Assert.False(Util.ParseIntRadix("12q", 7, ref val));
            Assert.Equal(7, val);
            Assert.False(Util.ParseIntRadix("  ", 9, ref val));
            Assert.Equal(9, val);

            uint u = 0;
            Assert.True(Util.ParseUIntRadix("FFFFFFFFh", ref u));
            Assert.Equal(uint.MaxValue, u);
            Assert.False(Util.ParseUIntRadix("-1", 3, ref u));
            Assert.Equal(3u, u);

            Assert.True(Util.ParseHexInt("ff", ref val));
            Assert.Equal(255, val);
            // ParseHexInt takes bare hex digits only and rejects the h suffix.
            Assert.False(Util.ParseHexInt("FFh", ref val));
        }

        [Fact]
        public void DontCareDigitsClearTheirMaskBits()
        {
            long val = 0;
            uint radix = 0;
            ulong mask = 0;
            // Each x digit counts as 0 in the value and clears its bits in the mask. 1x0 in binary
            // gives 100, which is 4, and only bit 1 is cleared, so the mask is 101, which is 5.
            Assert.True(Util.ParseInt64RadixDontCare("1x0b", 0, ref val, ref radix, ref mask));
            Assert.Equal(4, val);
            Assert.Equal(5ul, mask);
            // In hex each x clears four bits, so Ax3 gives 0xA03 with mask 0xF0F.
            Assert.True(Util.ParseInt64RadixDontCare("Ax3h", 0, ref val, ref radix, ref mask));
            Assert.Equal(0xA03, val);
            Assert.Equal(0xF0Ful, mask);
            Assert.True(Util.ParseInt64RadixDontCare("12", 0, ref val, ref radix, ref mask));
            Assert.Equal(12, val);
            Assert.Equal(10u, radix);
            Assert.Equal(0xFFFFFFFFFFFFFFul, mask);
            Assert.False(Util.ParseInt64RadixDontCare("1x", 6, ref val, ref radix, ref mask));
            Assert.Equal(6, val);

            uint v32 = 0, mask32 = 77;
            // The 32-bit form works the same way: x1h clears the high nibble, so the mask is 0xF,
            // replacing the 77 passed in.
            Assert.True(Util.ParseUIntRadixDontCare("x1h", 0, ref v32, ref radix, ref mask32));
            Assert.Equal(1u, v32);
            Assert.Equal(0xFu, mask32);
            // On failure the value takes the default 5, but the mask keeps its earlier value.
            Assert.False(Util.ParseUIntRadixDontCare("zz", 5, ref v32, ref radix, ref mask32));
            Assert.Equal(5u, v32);
            Assert.Equal(0xFu, mask32);
        }

        [Fact]
        public void ParsesListsWithRangeChecksAndErrorCodes()
        {
            int[] list;
            // Commas and spaces both separate items, and each item carries its own suffix: 1, 2h
            // and 11b give 1, 2, 3.
            Assert.Equal(0, Util.ParseIntRadixList("1, 2h 11b", "ctx: ", out list));
            Assert.Equal(new[] { 1, 2, 3 }, list);
            // With the range 0 to 255, the item 300 fails with -192. The list keeps the items
            // parsed before it, and ERR holds the code and a message that starts with the context
            // prefix.
            Assert.Equal(-192, Util.ParseIntRadixList("1 300", "ctx: ", 10, 0, 255, out list));
            Assert.Equal(new[] { 1 }, list);
            Assert.Equal(-192, ERR.m_errorCode);
            Assert.StartsWith("ctx: Parsed value out of range (300)", ERR.m_errorMsg);
            // An item that does not parse gives -305, again keeping the earlier items, and the
            // message names the bad item.
            Assert.Equal(-305, Util.ParseIntRadixList("4 5 zz", "ctx: ", out list));
            Assert.Equal(new[] { 4, 5 }, list);
            Assert.Equal("ctx: Can't parse value: zz", ERR.m_errorMsg);

            byte[] bytes;
            Assert.Equal(0, Util.ParseByteRadixList("FFh 7", "b: ", out bytes));
            Assert.Equal(new byte[] { 255, 7 }, bytes);
            Assert.Equal(0, Util.ParseByteRadixList("FF 7F", "b: ", 16, out bytes));
            Assert.Equal(new byte[] { 255, 127 }, bytes);
            Assert.Equal(0, Util.ParseIntRadixList("FF 7F", "ctx: ", 16, out list));
            Assert.Equal(new[] { 255, 127 }, list);
            // A byte list checks 0 to 255 itself, so 100h, which is 256, gives -192. An unparsable
            // first item leaves an empty array, not null.
            Assert.Equal(-192, Util.ParseByteRadixList("1 100h", "b: ", out bytes));
            Assert.Equal(-305, Util.ParseByteRadixList("q", "b: ", out bytes));
            Assert.Empty(bytes);

            int[] vals = null;
            // Empty items between commas and the tab separator are skipped, and the h suffix still
            // applies although the radix argument is 10.
            Assert.Equal(0, Util.ParseIntList("1,,2h\t3", "e", 10, ref vals));
            Assert.Equal(new[] { 1, 2, 3 }, vals);
            // The message is built from the text argument plus the 1-based position and value of
            // the bad item. Null text gives 0 and an empty array.
            Assert.Equal(-1, Util.ParseIntList("1 q", "e", 10, ref vals));
            Assert.Equal("e (position: 2 value: q)", ERR.m_errorMsg);
            Assert.Equal(0, Util.ParseIntList(null, "e", 10, ref vals));
            Assert.Empty(vals);
        }

        [Fact]
        public void ParsesDoublesDecimalsBoolsAndIntsWithDefaults()
        {
            double d = 0;
            Assert.True(Util.ParseDouble(" 2.5 ", ref d));
            Assert.Equal(2.5, d);
            Assert.False(Util.ParseDouble("", 7, ref d));
            Assert.Equal(7, d);
            // The last argument scales the parsed value: 2 times 1000 gives 2000.
            Assert.True(Util.ParseDouble("2", 0, 1000, ref d));
            Assert.Equal(2000, d);
            // Range fails for 5, which lies outside 0 to 1, yet still stores 5, while Clip
            // succeeds and stores the bound 1.
            Assert.False(Util.ParseDoubleRange("5", 0, 1, ref d));
            Assert.Equal(5, d);
            Assert.True(Util.ParseDoubleClip("5", 0, 1, ref d));
            Assert.Equal(1, d);
            // The Ret forms return the result directly and use the default on failure. 5 scaled by
            // 0.1 gives 0.5, compared to ten decimal places.
            Assert.Equal(3, Util.ParseDoubleRet("x", 3));
            Assert.Equal(0.5, Util.ParseDoubleRet("5", 0, 0.1), 10);

            decimal m = 0;
            Assert.True(Util.ParseDecimal("1.25", ref m));
            Assert.Equal(1.25m, m);
            // Exponent notation is refused for decimals, and the default 4 is stored.
            Assert.False(Util.ParseDecimal("1e3", 4m, ref m));
            Assert.Equal(4m, m);
            Assert.True(Util.ParseDecimalClip("-3", 0m, 9m, ref m));
            Assert.Equal(0m, m);
            Assert.False(Util.ParseDecimalRange("10", 0m, 9m, ref m));
            Assert.Equal(6m, Util.ParseDecimalRet("3", 0m, 2m));
            Assert.Equal(8m, Util.ParseDecimalRet("", 8m));

            bool b = false;
            Assert.True(Util.ParseBool("TRUE", ref b));
            Assert.True(b);
            Assert.False(Util.ParseBool("1", ref b));
            Assert.False(Util.ParseBoolRet("maybe", false));

            int i = 0;
            Assert.True(Util.ParseInt(" 12 ", ref i));
            Assert.Equal(12, i);
            // ParseInt takes no radix suffix, so 1Fh fails and stores the default 4.
            Assert.False(Util.ParseInt("1Fh", 4, ref i));
            Assert.Equal(4, i);
            Assert.False(Util.ParseIntRange("20", 0, 9, ref i));
            Assert.True(Util.ParseIntClip("20", 0, 9, ref i));
            Assert.Equal(9, i);
            Assert.Equal(5, Util.ParseIntRet("x", 5));

            Assert.Equal("1000", Util.RemoveChars("1_0_00", "_"));
            // Every character of the second string is removed wherever it occurs, so removing -
            // and b from a-b-c leaves ac.
            Assert.Equal("ac", Util.RemoveChars("a-b-c", "-b"));
            Assert.Null(Util.RemoveChars(null, "_"));
        }

        [Fact]
        public void ExtractsPacksAndMasksBits()
        {
            // Byte 2 is 0x08 and byte 3 is 0xB4. Bits are counted from the start index on through
            // the later bytes.
            byte[] data = { 0x00, 0x00, 0x08, 0xB4 };
            // Bit 12 counted from byte 2 is bit 4 of 0xB4, which is 1. A start index past the end
            // gives 0.
            Assert.Equal(1, Util.ExtractBit(data, 2, 3));
            Assert.Equal(1, Util.ExtractBit(data, 2, 12));
            Assert.Equal(0, Util.ExtractBit(data, 9, 0));
            Assert.Equal(1, Util.ExtractBit(new uint[] { 0, 0x100 }, 0, 40));
            // The two numbers are the lowest and highest bit, inclusive. Bits 2 to 5 of 0xB4 (1011
            // 0100) read 1101, which is 0xD, and a field that runs past the last byte gives 0.
            Assert.Equal(0xDu, Util.ExtractField(data, 3, 2, 5));
            Assert.Equal(0u, Util.ExtractField(data, 3, 2, 9));
            // 0x28 is 101000, so bits 3 to 5 give 101, which is 5, for both word sizes. A highest
            // bit below the lowest gives 0.
            Assert.Equal(0x5u, Util.ExtractField(new uint[] { 0, 0x28 }, 1, 3, 5));
            Assert.Equal(0x5u, Util.ExtractField(new ulong[] { 0x28 }, 0, 3, 5));
            Assert.Equal(0u, Util.ExtractField(new ulong[] { 0x28 }, 0, 5, 3));
            // With a list, the named bits are packed in list order from bit 0. Bit 6 of 0xB4 is 0
            // and bit 7 is 1, which gives 2.
            Assert.Equal(0x2u, Util.ExtractField(data, 3, new List<int> { 6, 7 }));
            Assert.Equal(0xB4080000u, Util.ExtractWord(data, 0));

            byte[] buf = new byte[16];
            Util.AssignWord(buf, 0, 0x12345678);
            Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, buf.Take(4));
            // A word starting at 14 would run past the 16-byte buffer, so nothing is written and
            // byte 14 stays 0.
            Util.AssignWord(buf, 14, 0xFFFFFFFF);
            Assert.Equal(0, buf[14]);
            Util.AssignWord(buf, 4, 0x9ABCDEF0);
            Assert.Equal(0x9ABCDEF012345678ul, Util.ExtractUInt64(buf, 0));

            Util.PackDouble(buf, 0, -2.5);
            Assert.Equal(-2.5, Util.UnpackDouble(buf, 0));
            Util.PackSingle(buf, 8, 1.5f);
            Assert.Equal(1.5f, Util.UnpackSingle(buf, 8));
            Util.PackInt32(buf, 12, -7);
            Assert.Equal(-7, Util.UnpackInt32(buf, 12));
            Util.PackUInt32(buf, 12, 7u);
            Assert.Equal(7u, Util.UnpackUInt32(buf, 12));
            Util.PackInt64(buf, 0, long.MinValue);
            Assert.Equal(long.MinValue, Util.UnpackInt64(buf, 0));
            Util.PackUInt64(buf, 8, ulong.MaxValue);
            Assert.Equal(ulong.MaxValue, Util.UnpackUInt64(buf, 8));
            // Eight bytes from index 12 do not fit in 16, and the pack throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Util.PackInt64(buf, 12, 1));

            // A mask has the given number of low bits set. The long mask of 64 stops at
            // long.MaxValue with the sign bit clear, while the int mask of 32 is all ones, which
            // is -1.
            Assert.Equal(0xFFFul, Util.ULMask(12));
            Assert.Equal(ulong.MaxValue, Util.ULMask(64));
            Assert.Equal(long.MaxValue, Util.LMask(64));
            Assert.Equal(-1, Util.IMask(32));
            Assert.Equal(0xFFu, Util.UIMask(8));
            // Mod keeps the result non-negative for a negative dividend: -7 mod 3 is 2, where the
            // % operator gives -1.
            Assert.Equal(2, Util.Mod(-7, 3));
            Assert.Equal(1, Util.Mod(7, 3));
        }

        [Fact]
        public void FieldOpSetsGetsOrsAndClearsBitFields()
        {
            uint v = 0xFFFF0000;
            // The arguments are value, start bit and width. 0x1AB is cut to 8 bits, 0xAB, and
            // placed at bit 4, replacing bits 4 to 11 of 0xFFFF0000 to give 0xFFFF0AB0.
            FieldOp.SetBitField(ref v, 0x1AB, 4, 8);
            Assert.Equal(0xFFFF0AB0u, v);
            uint field = 0;
            FieldOp.GetBitField(v, ref field, 4, 8);
            Assert.Equal(0xABu, field);
            // Or cuts 0xF to 2 bits, which is 3, and sets them at bit 0. AndNot then clears the
            // four bits from bit 16, turning the top FFFF into FFF0.
            FieldOp.OrBitField(ref v, 0xF, 0, 2);
            Assert.Equal(0xFFFF0AB3u, v);
            FieldOp.AndNotBitField(ref v, 0xF, 16, 4);
            Assert.Equal(0xFFF00AB3u, v);

            Assert.Equal(-1L, FieldOp.BuildFieldMask(0, 64));
            Assert.Equal(0L, FieldOp.BuildFieldMask(0, 65));
            Assert.Equal(0xF00L, FieldOp.BuildFieldMask(8, 4));
            // The Res forms return the new value: 28 bits from bit 4 of 0x100000009 are replaced
            // by 0x2345678, giving 0x123456789.
            Assert.Equal(0x123456789L, FieldOp.SetBitFieldRes(0x100000009L, 0x2345678L, 4, 28));
            Assert.Equal(0x2345678L, FieldOp.GetBitFieldRes(0x123456789L, 4, 28));
            // The top nibble comes back as 15 with no sign extension. 0x2 shifted to bit 4 is
            // 0x20, and or-ed with 0x10 it gives 0x30.
            Assert.Equal(15L, FieldOp.GetBitFieldRes(unchecked((long)0xF123456789ABCDEF), 60, 4));
            Assert.Equal(0x30L, FieldOp.OrBitFieldRes(0x10L, 0x2L, 4, 4));
            Assert.Equal(0x1L, FieldOp.AndNotBitFieldRes(0x31L, 0x3L, 4, 4));
        }

        [Serializable]
        class Named
        {
            public string name;
            public int[] data = { 1 };
            public override string ToString() { return name; }
        }

        [Fact]
        public void ValueHelpers()
        {
            int[] vals = { 1, 5, 3, 9 };
            Assert.Equal(1, Util.Min(vals));
            // The extra numbers limit the search to part of the array starting at index 1, so 5
            // and 3 give 3. From 9, 5, 3 a span past the end still excludes the 9 and gives 5, and
            // MinInx reports index 2 within the whole array.
            Assert.Equal(3, Util.Min(vals, 1, 2));
            Assert.Equal(9, Util.Max(vals));
            Assert.Equal(5, Util.Max(new[] { 9, 5, 3 }, 1, 5));
            Assert.Equal(2, Util.MinInx(vals, 1, 3));
            Assert.Equal(0, Util.MinInx(new int[0]));
            Assert.Equal(2.5, Util.Avg(new[] { 1.0, 4.0 }));
            Assert.Equal(0, Util.Avg(null));

            int c = 12;
            // Clip returns true when it changed the value, so 12 becomes 10 and the second call
            // leaves 10 alone. NaN clips to the lower bound.
            Assert.True(Util.Clip(0, 10, ref c));
            Assert.Equal(10, c);
            Assert.False(Util.Clip(0, 10, ref c));
            Assert.Equal(0.0, Util.ClipVal(0.0, 1.0, double.NaN));
            Assert.True(Util.InRange(1, 3, 3));
            Assert.False(Util.InRange(1, 3, 4));
            // byte and short compare by difference, not by -1/1.
            Assert.Equal((byte)10, Util.ClipVal<byte>(10, 20, 5));
            Assert.Equal((short)100, Util.ClipVal<short>(0, 100, 250));
            Assert.False(Util.InRange<byte>(10, 20, 200));
            int a = 1, b = 2;
            // A false third argument leaves the values unswapped, and the default swaps them.
            Util.Swap(ref a, ref b, false);
            Assert.Equal(new[] { 1, 2 }, new[] { a, b });
            Util.Swap(ref a, ref b);
            Assert.Equal(new[] { 2, 1 }, new[] { a, b });
            Assert.True(Util.IsEqual(1000.5, 1000, 10));
            Assert.False(Util.IsEqual(1001.0, 1000, 10));
            Assert.True(Util.IsEqual(0.0001m, 0m, 10));
        }

        [Fact]
        public void SortedAndNamedLists()
        {
            Assert.True(Util.CompareByName<string>(null, "a") < 0);
            Assert.Equal(0, Util.CompareByName<string>(null, null));
            Assert.True(Util.CompareByName("b", "a") > 0);

            var list = new List<string> { "b", "a" };
            Assert.False(Util.IsListSorted(list));
            bool sort = true;
            MsgBox.m_autoResponseEnable = true;
            try
            {
                MsgBox.m_autoResponse = false;
                // The list starts unsorted. With the automatic answer false, c is just appended
                // and sort is cleared.
                Util.AddItemToSortedList("c", list, "Things", true, ref sort);
                Assert.False(sort);
                Assert.Equal(new[] { "b", "a", "c" }, list);
                sort = true;
                MsgBox.m_autoResponse = true;
                // With the automatic answer true, the list is sorted, 0 goes in at its place and
                // sort stays true.
                Util.AddItemToSortedList("0", list, "Things", true, ref sort);
                Assert.True(sort);
                Assert.Equal(new[] { "0", "a", "b", "c" }, list);
            }
            finally
            {
                MsgBox.m_autoResponseEnable = false;
                MsgBox.m_autoResponse = true;
            }

            var items = new List<Named> { new Named { name = "x" }, new Named { name = "y" } };
            Assert.Equal(1, Util.GetNamedListItemIndex(items, "y"));
            Assert.Equal(-1, Util.GetNamedListItemIndex(items, ""));
            Assert.Same(items[0], Util.GetNamedListItem(items, "x", false));
            // With copy true the result is a new object whose array is also new, so it is a deep
            // copy. A name that matches nothing gives null.
            Named copy = Util.GetNamedListItem(items, "x", true);
            Assert.NotSame(items[0], copy);
            Assert.NotSame(items[0].data, copy.data);
            Assert.Equal("x", copy.name);
            Assert.Null(Util.GetNamedListItem(items, "z", true));
            Assert.True(Util.RemoveNamedListItem(items, "x"));
            Assert.False(Util.RemoveNamedListItem(items, "x"));
        }

        [Fact]
        public void BuildsTimeAndTooltipStrings()
        {
            // 300 ticks of 4 ns make 1.2 us, shown with three decimals and a leading space.
            Assert.Equal(" 1.200 us", Util.BuildTimeString(300L, 4e-9));
            // A double is already in seconds. The second argument sets the shown precision, so
            // 1e-9 gives six decimals of milliseconds and 1e-3 gives none.
            Assert.Equal("1.234568 ms", Util.BuildTimeString(1.2345678e-3, 1e-9).Trim());
            Assert.Equal("123 ms", Util.BuildTimeString(0.123, 1e-3));
            Assert.Equal(" 12 ps", Util.BuildTimeString(12e-12, 1e-12));

            string nl = Environment.NewLine;
            // Breaks fall at the first space at or after the width, so a width of 5 splits after
            // aaa bbb.
            Assert.Equal("aaa bbb" + nl + "ccc ddd", Util.BuildMultilineTooltipString("aaa bbb ccc ddd", 5));
            Assert.Equal("short", Util.BuildMultilineTooltipString("short", 80));
            // Text that already holds a line break is returned unchanged, even with width 1.
            Assert.Equal("a\nb c d e f", Util.BuildMultilineTooltipString("a\nb c d e f", 1));
            Assert.Equal("", Util.BuildMultilineTooltipString("", 5));
        }

        public class Target
        {
            public const int FIRST = 7;
            public const int SECOND = 8;
            public int count = 3;
            private string hidden = "h";
            public string Label { get { return "lbl" + hidden; } }
        }

        [Fact]
        public void FindsFieldsAndPropertiesByName()
        {
            var t = new Target();
            Assert.Equal(typeof(string), Util.GetFieldTypeInClass(t, "hidden"));
            Assert.Null(Util.GetFieldTypeInClass(t, "missing"));
            Assert.Equal(0, Util.SetFieldValueInClass(t, "count", 5));
            Assert.Equal(5, t.count);
            Assert.Equal(-1, Util.SetFieldValueInClass(t, "count", "five"));
            object val = null;
            // Value lookup ignores case but does not reach the private field.
            Assert.True(Util.FindFieldValueInClass(t, "COUNT", ref val));
            Assert.Equal(5, val);
            Assert.False(Util.FindFieldValueInClass(t, "hidden", ref val));
            string name = null;
            // The constant whose value is 8 is found and its name returned. No integer field holds
            // 3, because count is now 5.
            Assert.True(Util.FindIntFieldNameInClass(t, 8, ref name));
            Assert.Equal("SECOND", name);
            Assert.False(Util.FindIntFieldNameInClass(t, 3, ref name));
            Assert.True(Util.FindPropertyValueInClass(t, "label", ref val));
            Assert.Equal("lblh", val);

            // The result holds the class and method names followed by the source file and line.
            // The file and line need debugging symbols to be present.
            string where = new Util().GetCurrentMethodName();
            Assert.StartsWith("UtilTests.FindsFieldsAndPropertiesByName (", where);
            Assert.Contains("UtilTests.cs, line ", where);
        }

        [Fact]
        public void SystemQueries()
        {
            Assert.NotEqual(Util.Is32BitProcess(), Util.Is64BitProcess());
            Assert.Equal(Environment.UserName == "root", Util.IsAdministrator());
            Assert.True(Util.IsProcessRunning(Process.GetCurrentProcess().ProcessName));
            Assert.False(Util.IsProcessRunning("no-such-process-" + Guid.NewGuid()));

            // Port 0 lets the system pick a free port. That port is unavailable while the listener
            // holds it and available again after Stop.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Assert.False(Util.IsIPPortAvailable(port));
            listener.Stop();
            Assert.True(Util.IsIPPortAvailable(port));

            object gate = new object();
            Assert.False(Util.IsLocked(gate));
            using (var held = new ManualResetEvent(false))
            using (var release = new ManualResetEvent(false))
            {
                // The lock is held on another thread because Monitor locks are re-entrant: a probe
                // from the holding thread would succeed and report the object free.
                var holder = new Thread(() => { lock (gate) { held.Set(); release.WaitOne(); } });
                holder.Start();
                held.WaitOne();
                Assert.True(Util.IsLocked(gate));
                release.Set();
                holder.Join();
            }

            string library = typeof(Util).Assembly.Location;
            Assert.Equal(3, Util.DLLPlatformType(library));
            Assert.True(Util.IsManagedAssembly(library));
            // An x86 assembly carries ILOnly and Required32Bit.
            var x86 = new AssemblyName("x86" + Guid.NewGuid().ToString("N"));
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(x86, AssemblyBuilderAccess.Save, Path.GetTempPath());
            builder.DefineDynamicModule(x86.Name, x86.Name + ".dll");
            // Saving with these flags writes a 32-bit-only IL assembly to the temporary directory,
            // which gives 1, while the library's own file gives 3.
            builder.Save(x86.Name + ".dll", PortableExecutableKinds.ILOnly | PortableExecutableKinds.Required32Bit, ImageFileMachine.I386);
            string x86File = Path.Combine(Path.GetTempPath(), x86.Name + ".dll");
            Assert.Equal(1, Util.DLLPlatformType(x86File));
            File.Delete(x86File);
            string text = Path.GetTempFileName();
            File.WriteAllText(text, new string('x', 300));
            // A 300-byte text file is not an executable image, so it gives -104 and does not count
            // as managed.
            Assert.Equal(-104, Util.DLLPlatformType(text));
            Assert.False(Util.IsManagedAssembly(text));
            File.Delete(text);
        }

        [Fact]
        public void FindsAnApplicationInstallDirectoryInTheRegistry()
        {
            const string uninstall = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            string app = "BelriTiaTest" + Guid.NewGuid().ToString("N");
            // A fake uninstall entry with a unique name holds DisplayName and InstallLocation.
            // Lookup by display name returns the location, or an empty string for a name with no
            // entry, and the finally block deletes the entry.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(uninstall + "\\" + app))
            {
                key.SetValue("DisplayName", app);
                key.SetValue("InstallLocation", "/opt/" + app);
            }
            try
            {
                Assert.Equal("/opt/" + app, Util.FindApplicationInstallDirectory(app));
                Assert.Equal("", Util.FindApplicationInstallDirectory(app + "x"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(uninstall + "\\" + app);
            }
        }
    }
}
