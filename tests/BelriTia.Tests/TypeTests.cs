/*
 * Checks small shared types: DynArr growth, MyTuple copying, the colour change event delegate and
 * fixed enum values.
 */
using DravoRa;
using Xunit;

namespace BelriTia.Tests
{
    public class TypeTests
    {
        [Fact]
        public void DynArrGrowsOnAdd()
        {
            // Starting at capacity 2, five adds double it to 4 and then 8, while CurInx counts the
            // 5 items. A zero capacity grows to 1, and the default capacity is 100.
            var arr = new DynArr<int>(2);
            for (int i = 0; i < 5; i++)
                arr.Add(10 + i);
            Assert.Equal(5, arr.CurInx);
            Assert.Equal(8, arr.Length);
            Assert.Equal(14, arr[4]);
            var empty = new DynArr<string>(0);
            empty.Add("a");
            Assert.Equal(1, empty.Length);
            Assert.Equal(100, new DynArr<int>().Length);

            var tuple = new MyTuple<int, string, double>(1, "b", 2.5);
            var copy = new MyTuple<int, string, double>(tuple);
            Assert.Equal(new object[] { 1, "b", 2.5 }, new object[] { copy.arg1, copy.arg2, copy.arg3 });
            new MyTupleList<int, string>().Add(1, "a");
        }

        [Fact]
        public void ColorChangedEventCarriesItsArgs()
        {
            ColorChangedEventArgs seen = null;
            ColorChangedEventHandler handler = (sender, e) => seen = e;
            var args = new ColorChangedEventArgs();
            handler(this, args);
            Assert.Same(args, seen);
            // These pin the numeric values of the enum members, so reordering the members breaks
            // the test.
            Assert.Equal(ColorSortOrder.Unsorted, (ColorSortOrder)5);
            Assert.Equal(ColorSet.Custom, (ColorSet)2);
            Assert.Equal(ZAxis.green, (ZAxis)2);
        }
    }
}
