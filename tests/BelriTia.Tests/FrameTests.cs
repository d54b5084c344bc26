using System.Drawing;
using System.Linq;
using Xunit;

namespace BelriTia.Tests
{
    public class FrameTests
    {
        static FrameData Frame(int x, int y, System.Func<int, byte> value)
        {
            return new FrameData { X = x, Y = y, pixels = Enumerable.Range(0, 3 * x * y).Select(value).ToArray() };
        }

        [Fact]
        public void BitmapRoundTripKeepsThePixels()
        {
            FrameData fd = Frame(3, 2, i => (byte)(i * 13));
            Bitmap bmp = null;
            Assert.Equal(0, FrameConvert.BuildBMPFromFrameData(fd, ref bmp));
            var back = new FrameData();
            Assert.Equal(0, FrameConvert.LoadBMPIntoFrameData(bmp, back));
            Assert.Equal(fd.pixels, back.pixels);
            Assert.Equal(9, back.bytesPerLine);
        }

        [Fact]
        public void ResizeFrameOfAUniformFrameKeepsItsValue()
        {
            FrameData fd = Frame(4, 4, i => 100);
            Assert.Equal(0, FrameConvert.ResizeFrame(fd, 8, 6, 0));
            Assert.Equal(8, fd.X);
            Assert.Equal(6, fd.Y);
            // Under Mono's GDI+ the bicubic filter rings near the edges; the middle keeps 100.
            for (int y = 2; y <= 3; y++)
                for (int x = 3; x <= 4; x++)
                    Assert.Equal(new byte[] { 100, 100, 100 }, fd.pixels.Skip(3 * (8 * y + x)).Take(3));
        }
    }
}
